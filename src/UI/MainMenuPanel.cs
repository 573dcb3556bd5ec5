namespace SelviNia.UI
{
    /// <summary>
    /// Content panel of the main menu; it shows and hides like any Panel.
    /// </summary>
    public class MainMenuPanel : Panel
    {
    }
}
