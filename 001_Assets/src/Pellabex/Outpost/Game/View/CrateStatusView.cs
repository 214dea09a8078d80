/*
 * Keeps a crate's overhead health widget placed and filled. Init binds the widget to a CrateView,
 * picks the team or enemy bar sprite and activates the object. After that, every LateUpdate
 * re-anchors the widget a fixed distance above the crate's anchored position. Fill changes arrive
 * through UpdateHealthBarFill, which sets the GumSlider at once, with no tween and no bounce.
 * InitReset forgets the crate and restores full fill for reuse, while Reset only stops the
 * slider's tweens.
 */
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// The health bar over a crate (pooled by OutpostGameObjectPoolManager from Prefabs/BattleUI/Universal/CrateStatus),
    /// the twin of TurretStatusView: it follows its crate's screen position, and the crate shows its bar only once it
    /// has been damaged.
    /// </summary>
    public class CrateStatusView : BaseUIView
    {
        /// <summary>
        /// Screen offset above the crate. Awake divides it by UIManager.AspectRatioFactor, so with
        /// a factor of 1.1 the bar sits 50 units above the crate.
        /// </summary>
        private const float YOffset = 55f;

        [SerializeField]
        private GameObject healthBarGameObject = default;

        [SerializeField]
        private Image healthBarFillImage = default;

        [SerializeField]
        private GumSlider healthBarFillSlider = default;

        [SerializeField]
        private TextMeshProUGUI healthText = default;

        [SerializeField]
        private Sprite teamHPBarSprite = default;

        [SerializeField]
        private Sprite enemyHPBarSprite = default;

        private Vector2 offsetVector;
        private CrateView crateView;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// The health shown by the bar, 0 to 1.
        /// </summary>
        public float Fill { get; private set; } = 1f;

        /// <summary>
        /// Reads false when no bar object is assigned, instead of failing.
        /// </summary>
        public bool HealthBarVisible => healthBarGameObject != null && healthBarGameObject.activeSelf;

        // Unity events ////////////////////////////////////////////////////////////////////////////////////////////////

        protected override void Awake()
        {
            base.Awake();

            // Computed once per instance; a later change of the aspect factor does not move bars
            // that already exist.
            offsetVector = new Vector2(0, YOffset / UIManager.AspectRatioFactor);

            // disable by default so that update fill works in reset
            gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            UpdatePosition();
        }

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public void Init(string id, BaseUIView parent, CrateView crateView, bool showAsSecondaryTeam)
        {
            base.Init(id, parent);

            this.crateView = crateView;
            healthBarFillImage.sprite = showAsSecondaryTeam ? enemyHPBarSprite : teamHPBarSprite;

            UpdatePosition();

            gameObject.SetActive(true);
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            gameObject.SetActive(true);
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            gameObject.SetActive(false);
        }

        public override void Reset()
        {
            healthBarFillSlider.ClearTween();
        }

        /// <summary>
        /// Clamped before it is stored and passed on, so Fill stays in 0..1; an input of 1.4 shows
        /// as 1, and -0.2 shows as 0.
        /// </summary>
        public void UpdateHealthBarFill(float fill)
        {
            Fill = Mathf.Clamp01(fill);
            // Sets the value directly with no tween and no bounce, so the bar jumps straight to
            // the new health.
            healthBarFillSlider.SetFill(Fill, false, false);
        }

        public void UpdateHealthText(float energy)
        {
            // Mathf.RoundToInt rounds halves to the even integer, so 2.5 shows as 2 and 3.5 shows
            // as 4.
            healthText.text = Mathf.RoundToInt(energy).ToString();
        }

        public void ShowHealthBar()
        {
            healthBarGameObject.SetActive(true);
        }

        public void HideHealthBar()
        {
            healthBarGameObject.SetActive(false);
        }

        public void UpdatePosition()
        {
            // Skips when no crate is bound, and also when the crate's GameObject compares equal to
            // null, as a destroyed Unity object does. The bar then stays where it was.
            if (crateView == null || crateView.gameObject.Equals(null))
            {
                return;
            }

            // The crate's anchored position plus the offset puts the bar above the crate, in the
            // same anchored space.
            rectTransform.anchoredPosition = crateView.AnchoredPosition + offsetVector;
        }

        // Protected methods ///////////////////////////////////////////////////////////////////////////////////////////

        protected override void InitReset()
        {
            base.InitReset();

            // Drops the crate so that a pooled bar reused before its next Init does not keep
            // following the old crate.
            crateView = null;
            Fill = 1f;
            rectTransform.localScale = Vector3.one;
        }
    }
}
