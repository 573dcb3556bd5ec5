/*
 * Single-method contract that returns a list of NodeLinkData link entries.
 */
using System.Collections.Generic;
using SelviNia.Map;
using SelviNia.Configs;

namespace SelviNia.EntitySystem
{
    public interface IMetaNodeLink
    {
        List<NodeLinkData> GetLinks();
    }
}
