namespace SelviNia.Configs.Objectives
{
    /// <summary>
    /// Icon of a displayed objective: none, a trophy by rank, or the tier's own icon (CustomTier).
    /// </summary>
    public enum ObjectiveIconType
    {
        None,
        Trophy_1,
        Trophy_2,
        Trophy_3,
        Trophy_4,
        CustomTier,
    }
}
