namespace SelviNia.HintSystem
{
    /// <summary>
    /// Whether the hint fires when its target appears or disappears, or is started by its
    /// condition (Manual).
    /// </summary>
    public enum HintTrigger
    {
        Appears,
        Disappears,
        Manual
    }
}
