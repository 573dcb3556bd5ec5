using System;

namespace SelviNia.EntitySystem
{
    /// <summary>
    /// A link from a meta node to another node.
    /// </summary>
    [Serializable]
    public class NodeLinkData
    {
    }
}
