// Stand-in for Mirror (networking library): network messages. Not the real library.
namespace Mirror
{
    public interface NetworkMessage { }

    public enum SceneOperation : byte
    {
        Normal,
        LoadAdditive,
        UnloadAdditive
    }

    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
        public bool customHandling;
    }
}
