namespace SelviNia.GameEvents
{
    /// <summary>
    /// Life state of a game event. Stored as a number in objective saves, so new values go at the
    /// end; Inactive (0) is the state of a record that was never touched.
    /// </summary>
    public enum GameEventState
    {
        Inactive,
        Running,
        Active,
        Activate,
        Completed,
        CompleteNew,
        Failed,
        Archived,
        WasObjective,
    }
}
