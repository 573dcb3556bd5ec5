namespace SelviNia.Loca
{
    /// <summary>
    /// How LocaTags.StyleText wraps a text: in the tag's colour, in bold, or in the notification
    /// colour style of the text style sheet.
    /// </summary>
    public enum LocaStyleType
    {
        color,
        Bold,
        STYLE_COLOR_NOTIFICATION,
    }
}
