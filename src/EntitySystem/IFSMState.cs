/*
 * One state with an integer id and enter, update and exit hooks, each returning the entity.
 */
namespace SelviNia.EntitySystem
{
    public interface IFSMState
    {
        int GetID { get; }

        IEntity OnEnter(IEntity entity);
        IEntity OnUpdate(IEntity entity, int index);
        IEntity OnExit(IEntity entity);
    }
}
