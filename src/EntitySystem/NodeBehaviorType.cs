namespace SelviNia.EntitySystem
{
    /// <summary>
    /// What an entity does at a meta node.
    /// </summary>
    public enum NodeBehaviorType
    {
        None,
    }
}
