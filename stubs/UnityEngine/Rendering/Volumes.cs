// Stand-in for UnityEngine.Rendering and the HD render pipeline (UnityEngine.Rendering.HighDefinition): holders that keep what is set on them. Not the real engine.
namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled,
        Never,
        Less,
        Equal,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
        Always
    }

    // A post-processing settings asset.
    public class VolumeProfile : ScriptableObject
    {
    }

    // Applies its profile to the camera in the engine; here it keeps it.
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    // The render pipeline's debug menu; named by a using directive only.
    public class DebugUI
    {
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode
        {
            None,
            FastApproximateAntialiasing,
            TemporalAntialiasing,
            SubpixelMorphologicalAntiAliasing
        }

        public AntialiasingMode antialiasing = AntialiasingMode.None;
    }
}
