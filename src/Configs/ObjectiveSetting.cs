using System;

namespace SelviNia.Configs
{
    /// <summary>
    /// Config entry of one objective; the objectives config looks it up by id.
    /// </summary>
    [Serializable]
    public class ObjectiveSetting : GameEventSetting
    {
    }
}
