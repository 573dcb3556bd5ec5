namespace SelviNia.GameEvents
{
    /// <summary>
    /// A component that decides when its game event may be shown (triggered) and when it may be
    /// completed. The event initializes its triggers and asks all of them.
    /// </summary>
    public interface IGameEventTrigger
    {
        bool IsTriggered { get; }

        void Initialize(GameEvent gameEvent);
        bool CanTrigger();
        bool CanComplete();
        void OnTrigger();
    }
}
