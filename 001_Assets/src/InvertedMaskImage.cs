/*
 * Draws as a UI Image whose rendering material uses a NotEqual stencil comparison, inverting the
 * usual mask test.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class InvertedMaskImage : Image {

    public override Material materialForRendering
    {
        get
        {
            Material forRendering = base.materialForRendering;
            forRendering.SetInt("_StencilComp", (int)CompareFunction.NotEqual);
            return forRendering;
        }
    }
}
