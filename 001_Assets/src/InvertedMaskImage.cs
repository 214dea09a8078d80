using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class InvertedMaskImage : Image {

    private Material sourceMaterial;
    private Material invertedMaterial;

    public override Material materialForRendering
    {
        get
        {
            Material forRendering = base.materialForRendering;
            if (forRendering != sourceMaterial)
            {
                // the base material is shared (default or pooled stencil material): invert a copy of it
                sourceMaterial = forRendering;
                invertedMaterial = new Material(forRendering);
                invertedMaterial.SetInt("_StencilComp", (int)CompareFunction.NotEqual);
            }
            return invertedMaterial;
        }
    }
}
