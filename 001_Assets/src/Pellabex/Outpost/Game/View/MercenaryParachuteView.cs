using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// The parachute above something that falls from the sky (a mercenary dropped on the map, a crate). Show opens it
    /// (it grows to its full size), then it sways gently until Hide folds it away on landing.
    /// </summary>
    public class MercenaryParachuteView : MonoBehaviour
    {
        [SerializeField]
        private Transform canopy;

        [SerializeField]
        private float openDuration = 0.35f;

        [SerializeField]
        private float swayAngle = 6f;

        [SerializeField]
        private float swaySpeed = 1.5f;

        private float openTimer;
        private float swayTimer;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public bool Visible { get; private set; }

        /// <summary>
        /// 0 when just shown, 1 once fully open.
        /// </summary>
        public float OpenRatio => openDuration <= 0f ? 1f : Mathf.Clamp01(openTimer / openDuration);

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public void Show()
        {
            // A second Show while visible does not restart the opening.
            if (Visible)
            {
                return;
            }

            Visible = true;
            openTimer = 0f;
            swayTimer = 0f;

            // Applied before activation, so the first visible frame shows the small, just-opened
            // state rather than the last size.
            ApplyOpening();

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            Visible = false;

            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        // Unity events ////////////////////////////////////////////////////////////////////////////////////////////////

        private void Update()
        {
            if (!Visible)
            {
                return;
            }

            openTimer += Time.deltaTime;
            swayTimer += Time.deltaTime;

            ApplyOpening();
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private void ApplyOpening()
        {
            // Without a canopy, the root itself is scaled and swayed.
            Transform target = canopy != null ? canopy : transform;

            float open = OpenRatio;
            // Ease-out from 0.2 to full size: scale = lerp(0.2, 1, 1 - (1 - open)^2). For example,
            // open 0.5 gives 0.2 + 0.8 * 0.75 = 0.8.
            float scale = Mathf.Lerp(0.2f, 1f, 1f - (1f - open) * (1f - open));
            target.localScale = new Vector3(scale, scale, scale);

            // swaySpeed is in cycles per second, so 1.5 gives about a 0.67 s period of ±6 degrees
            // about z. Multiplying by open makes the sway grow in as the canopy opens.
            float sway = Mathf.Sin(swayTimer * swaySpeed * Mathf.PI * 2f) * swayAngle * open;
            target.localRotation = Quaternion.Euler(0f, 0f, sway);
        }
    }
}
