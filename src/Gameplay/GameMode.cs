/*
 * Five game modes: free, challenge, two multiplayer kinds and sandbox.
 */
namespace SelviNia.Gameplay
{
    [System.Serializable]
    public enum GameMode
    {
        Free,
        Challenge,
        MultiplayerVS,
        MultiplayerCoop,
        Sandbox
    }
}
