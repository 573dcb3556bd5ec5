namespace SelviNia.Audio
{
    /// <summary>
    /// The mixer channel a sound belongs to; Overdrive is for world sounds that must cut through.
    /// </summary>
    public enum AudioChannel
    {
        Music,
        Sfx,
        UI,
        System,
        Overdrive,
    }
}
