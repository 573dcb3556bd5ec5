/*
 * An entity part with initialize, per-update and remove hooks plus a done flag.
 */
namespace SelviNia.EntitySystem
{
    public interface IEntityComponent
    {
        bool IsDone { get; }
        IEntity Initialize(IEntity entity);
        IEntity OnUpdate(IEntity entity, int index);
        void OnRemove(IEntity entity);
    }
}
