namespace SelviNia.TickSystem
{
    /// <summary>
    /// How often a tick listener is called: Highest every frame, the others at the fixed interval
    /// of unscaled time that TimeTickSystem gives them.
    /// </summary>
    public enum TickType
    {
        Highest,
        Tick_0,
        Tick_0_2,
        Frequent,
        Seconds,
    }
}
