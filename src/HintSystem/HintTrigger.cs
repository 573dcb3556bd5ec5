namespace SelviNia.HintSystem
{
    /// <summary>
    /// Whether the hint fires when its target appears or disappears.
    /// </summary>
    public enum HintTrigger
    {
        Appears,
        Disappears
    }
}
