/*
 * Shows a percentage that eases toward a target value each frame and scrolls the font's face
 * texture to match.
 */
using TMPro;
using UnityEngine;
using Pellabex.Parzival.UI.View;

namespace Pellabex.Outpost.UI.View
{
    public class ProgressTextView : BaseUIView
    {
        [SerializeField] private TextMeshProUGUI textMesh;

        private const float MinValue = -0.6f;
        private const float MaxValue = 0.5f;
        private const float ValueDif = 1.1f;

        private const string FaceTextureId = "_FaceTex";

        private float ratio;
        private float targetRatio;

        public void SetTextProgress(float ratio)
        {
            targetRatio = ratio;
        }

        private void Update()
        {
            // Closes a fifth of the remaining gap per frame, so 0 toward 1 gives 0.2, then 0.36.
            // The face offset runs from 0.5 at ratio 0 to -0.6 at ratio 1.
            ratio += (targetRatio - ratio) / 5;

            textMesh.fontMaterial.SetTextureOffset(FaceTextureId, new Vector2(0f, MinValue + ValueDif * (1f - ratio)));

            ratio = Mathf.Clamp01(ratio);

            var percent = Mathf.FloorToInt(ratio * 100);
            textMesh.text = $"{percent}<size=-30>%";
        }
    }
}
