/*
 * A node container that returns all child nodes or one by integer id.
 */
using System.Collections.Generic;

namespace SelviNia.EntitySystem
{
    public interface IMetaNodeGroup
    {
        IMetaNode FindChildByID(int id);

        List<IMetaNode> GetChildNodes();
    }
}
