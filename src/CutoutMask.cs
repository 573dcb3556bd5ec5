using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// An Image that draws only where the stencil does not match, turning a masked area into a hole.
/// </summary>
public class CutoutMask : Image
{
    public override Material materialForRendering
    {
        get
        {
            // Copies the material so the stencil change does not alter the shared base material;
            // this runs on every read.
            Material modifiedMaterial = new Material(base.materialForRendering);
            // NotEqual inverts the usual mask test, so pixels inside the mask are dropped.
            modifiedMaterial.SetInt("_StencilComp", (int)CompareFunction.NotEqual);
            return modifiedMaterial;
        }
    }
}
