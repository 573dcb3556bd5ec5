using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// An Image that draws only where the stencil does not match, turning a masked area into a hole.
/// </summary>
public class CutoutMask : Image
{
    private Material baseMaterial;
    private Material modifiedMaterial;

    public override Material materialForRendering
    {
        get
        {
            // Copies the material so the stencil change does not alter the shared base material;
            // the copy is made again only when the base material changes, and the old one is
            // destroyed, so repeated reads create no new materials.
            Material currentBaseMaterial = base.materialForRendering;
            if (modifiedMaterial == null || baseMaterial != currentBaseMaterial)
            {
                if (modifiedMaterial != null)
                    Destroy(modifiedMaterial);
                baseMaterial = currentBaseMaterial;
                modifiedMaterial = new Material(baseMaterial);
                // NotEqual inverts the usual mask test, so pixels inside the mask are dropped.
                modifiedMaterial.SetInt("_StencilComp", (int)CompareFunction.NotEqual);
            }
            return modifiedMaterial;
        }
    }
}
