/*
 * Places a HUD arrow on the screen edge, pointing from the game camera's target towards a map
 * position on the XZ plane. Each Init overload goes through InitCompass, which sets the type,
 * timer and minDistance, then sets a fixed position or a transform to follow, and calls
 * UpdateCompass once so the arrow is placed before the first frame. Each frame, Update counts down
 * a positive duration and disposes the view when it runs out; otherwise it calls UpdateCompass
 * again.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// A HUD arrow at the edge of the screen that points from the camera's target (the user's mercenary) towards a
    /// place on the map: a supply drop area, a team mate (followed while it moves) or the shrinking zone
    /// (ShrinkCompassView). Positions are on the map's XZ plane. The arrow hides while the target is within
    /// minDistance, and the view disposes of itself once its duration (seconds; not positive = no end) has passed.
    /// </summary>
    public class CompassView : BaseUIView
    {
        [SerializeField] private RectTransform arrowRectTransform;
        [SerializeField] private GameObject contentGameObject;
        [SerializeField] private float edgeMargin = 80f;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public CompassType CompassType { get; private set; }

        /// <summary>
        /// Stored as given; the position overload passes -1 unless told otherwise.
        /// </summary>
        public int DropAlertId { get; private set; }

        // Protected properties ////////////////////////////////////////////////////////////////////////////////////////

        protected float minDistance;
        /// <summary>
        /// Map X and Z stored as the Vector2's x and y.
        /// </summary>
        protected Vector2 targetPosition;

        // Private properties //////////////////////////////////////////////////////////////////////////////////////////

        private Transform targetTransform;
        /// <summary>
        /// True only when a non-null transform was given; it stays true if that object is later
        /// destroyed, so UpdateCompass hides the arrow rather than point at the last position.
        /// </summary>
        private bool followsTarget;
        private float remainingDuration;
        /// <summary>
        /// Fixed at init: a duration of 0 or below means the compass never disposes itself.
        /// </summary>
        private bool timed;

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public void Init(string id, BaseUIView parent, CompassType compassType, float duration, Vector2 position,
            int dropAlertId = -1)
        {
            InitCompass(id, parent, compassType, duration, dropAlertId);

            targetTransform = null;
            followsTarget = false;
            targetPosition = position;

            UpdateCompass();
        }

        public void Init(string id, BaseUIView parent, CompassType compassType, float duration, Transform target,
            int dropAlertId)
        {
            InitCompass(id, parent, compassType, duration, dropAlertId);

            targetTransform = target;
            followsTarget = target != null;
            if (followsTarget)
            {
                targetPosition = new Vector2(target.position.x, target.position.z);
            }

            UpdateCompass();
        }

        // Unity messages //////////////////////////////////////////////////////////////////////////////////////////////

        private void Update()
        {
            if (!Initialised || Disposed)
            {
                return;
            }

            if (timed)
            {
                // With duration 3 at 60 fps this lasts about 180 frames; the frame that reaches
                // zero disposes without moving the arrow.
                remainingDuration -= UnityEngine.Time.deltaTime;
                if (remainingDuration <= 0f)
                {
                    Dispose();
                    return;
                }
            }

            UpdateCompass();
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private void InitCompass(string id, BaseUIView parent, CompassType compassType, float duration, int dropAlertId)
        {
            base.Init(id, parent);

            CompassType = compassType;
            DropAlertId = dropAlertId;
            timed = duration > 0f;
            remainingDuration = duration;
            // With 0 the arrow hides only when the target sits exactly on the origin; being
            // protected, a derived view can raise it after Init.
            minDistance = 0f;
        }

        private void UpdateCompass()
        {
            if (followsTarget)
            {
                if (targetTransform == null)
                {
                    // the team mate's view is gone
                    SetArrowVisible(false);
                    return;
                }

                targetPosition = new Vector2(targetTransform.position.x, targetTransform.position.z);
            }

            var gameCamera = GameCamera.Instance;
            if (gameCamera == null)
            {
                // Without a camera, the arrow keeps its last placement and visibility.
                return;
            }

            var origin = new Vector2(gameCamera.TargetPosition.x, gameCamera.TargetPosition.z);
            var direction = targetPosition - origin;

            if (direction.magnitude <= minDistance)
            {
                SetArrowVisible(false);
                return;
            }

            SetArrowVisible(true);

            // Angle from the map's +X axis: a target straight along +Z gives π/2.
            var angle = Mathf.Atan2(direction.y, direction.x);
            // Separate half-width and half-height put the view on an ellipse inset by edgeMargin:
            // angle π/2 gives (0, halfHeight), the top centre.
            var halfWidth = UIManager.ReferenceWidthDiv2 - edgeMargin;
            var halfHeight = UIManager.ReferenceHeightDiv2 - edgeMargin;

            if (rectTransform != null)
            {
                rectTransform.anchoredPosition = new Vector2(Mathf.Cos(angle) * halfWidth, Mathf.Sin(angle) * halfHeight);
            }

            // A target along +X gives angle 0 and a -90° rotation, turning the sprite to face
            // right.
            if (arrowRectTransform != null)
            {
                // the arrow sprite points up
                arrowRectTransform.localEulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg - 90f);
            }
        }

        private void SetArrowVisible(bool visible)
        {
            // Checking activeSelf first makes the per-frame calls a no-op while the state is
            // unchanged.
            if (contentGameObject != null && contentGameObject.activeSelf != visible)
            {
                contentGameObject.SetActive(visible);
            }
        }
    }
}
