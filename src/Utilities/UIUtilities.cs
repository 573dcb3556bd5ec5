namespace SelviNia
{
    /// <summary>
    /// Home of UI helpers imported with "using static"; nothing in it is called yet.
    /// </summary>
    public static class UIUtilities
    {
    }
}
