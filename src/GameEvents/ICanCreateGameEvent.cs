namespace SelviNia.GameEvents
{
    /// <summary>
    /// A creation condition on a game event object: every one on the object must agree before the
    /// event is created.
    /// </summary>
    public interface ICanCreateGameEvent
    {
        bool CanCreate();
    }
}
