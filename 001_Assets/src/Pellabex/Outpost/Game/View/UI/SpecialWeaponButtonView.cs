/*
 * Drives the special weapon button as a four-state machine: Charging, Charged, Active and Flare.
 * Raising Fill to 1 moves Charging to Charged, and each SwitchState call sets interactability,
 * sprites and background images for the new state while remembering the old one so
 * RestorePreviousState can step back. Awake initialises the view without a parent, starting in
 * Charging with an empty fill.
 */
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI {
    public class SpecialWeaponButtonView : BaseUIView {
        [SerializeField]
        private Button button;
        [SerializeField]
        private Image fillImage;
        [SerializeField]
        private Image normalBG;
        [SerializeField]
        private Image chargedBG;
        [SerializeField]
        private Image activeBG;
        [SerializeField]
        private Image chargingImage;
        [SerializeField]
        private Image activeImage;
        [SerializeField]
        private Image glowingBG;
        [SerializeField]
        private Sprite specialInactiveImage;
        [SerializeField]
        private Sprite specialActiveImage;
        [SerializeField]
        private Sprite flareInactiveImage;
        [SerializeField]
        private Sprite flareActiveImage;

        /// <summary>
        /// The stored fill is clamped to 0..1 but the charged check uses the raw value: 1.3 stores
        /// 1 and, from Charging, switches to Charged; in any other state the state is kept.
        /// </summary>
        public float Fill {
            get {
                return fillImage.fillAmount;
            }
            set {
                fillImage.fillAmount = Mathf.Clamp01(value);
                if (value >= 1.0f && State == SpecialWeaponButtonViewState.Charging) {
                    SwitchState(SpecialWeaponButtonViewState.Charged);
                }
            }
        }

        public SpecialWeaponButtonViewState State { get; private set; }
        /// <summary>
        /// Written by each real state change and read by RestorePreviousState.
        /// </summary>
        private SpecialWeaponButtonViewState previousState;

        protected override void Awake() {
            base.Awake();

            Init(gameObject.name, null);
        }

        public override void Init(string id, BaseUIView parent) {
            base.Init(id, parent);

            SwitchState(SpecialWeaponButtonViewState.Charging);
            // Entering Charging does not clear the fill, so it is reset here.
            fillImage.fillAmount = 0.0f;
            activeImage.gameObject.SetActive(false);
        }

        public override void Enable(bool recursively = true) {
            base.Enable(recursively);

            // Interactability follows the view's enabled state, which each state switch sets.
            button.interactable = true;
        }

        public override void Disable(bool recursively = true) {
            base.Disable(recursively);

            button.interactable = false;
        }

        public override void Show(bool animated = false, bool recursively = true) {
            base.Show(animated, recursively);
            // Showing and hiding also toggle the GameObject itself.
            gameObject.SetActive(true);
        }

        public override void Hide(bool animated = false, bool recursively = true) {
            base.Hide(animated, recursively);
            gameObject.SetActive(false);
        }

        public void SwitchState(SpecialWeaponButtonViewState newState) {
            // A switch to the current state does nothing and leaves previousState unchanged.
            if (State == newState) {
                return;
            }

            previousState = State;
            State = newState;

            switch (State) {
                case SpecialWeaponButtonViewState.Charging:
                    Disable();
                    SetButtonSprites(specialInactiveImage, specialActiveImage);
                    chargingImage.gameObject.SetActive(true);
                    activeImage.gameObject.SetActive(false);
                    normalBG.gameObject.SetActive(true);
                    chargedBG.gameObject.SetActive(false);
                    activeBG.gameObject.SetActive(false);
                    glowingBG.gameObject.SetActive(false);
                    break;

                case SpecialWeaponButtonViewState.Charged:
                    // Charged and Flare accept clicks and force the fill full; Charging and Active
                    // lock the button.
                    Enable();
                    fillImage.fillAmount = 1.0f;
                    SetButtonSprites(specialInactiveImage, specialActiveImage);
                    chargingImage.gameObject.SetActive(true);
                    activeImage.gameObject.SetActive(true);
                    normalBG.gameObject.SetActive(false);
                    chargedBG.gameObject.SetActive(true);
                    activeBG.gameObject.SetActive(false);
                    glowingBG.gameObject.SetActive(false);
                    break;

                // Active keeps whatever sprites the last state set and lights the active and
                // glowing backgrounds.
                case SpecialWeaponButtonViewState.Active:
                    Disable();
                    chargingImage.gameObject.SetActive(false);
                    activeImage.gameObject.SetActive(true);
                    normalBG.gameObject.SetActive(false);
                    chargedBG.gameObject.SetActive(false);
                    activeBG.gameObject.SetActive(true);
                    glowingBG.gameObject.SetActive(true);
                    break;

                // Flare swaps in the flare sprites but leaves the normal, charged and active
                // backgrounds as the previous state left them.
                case SpecialWeaponButtonViewState.Flare:
                    Enable();
                    fillImage.fillAmount = 1.0f;
                    SetButtonSprites(flareInactiveImage, flareActiveImage);
                    chargingImage.gameObject.SetActive(true);
                    activeImage.gameObject.SetActive(false);
                    glowingBG.gameObject.SetActive(false);
                    break;
            }
        }

        private void SetButtonSprites(Sprite inactive, Sprite active) {
            this.chargingImage.sprite = inactive;
            this.activeImage.sprite = active;
        }

        /// <summary>
        /// Because SwitchState overwrites previousState, repeated calls alternate: after Charged
        /// then Active, one call gives Charged and another gives Active again.
        /// </summary>
        public void RestorePreviousState() {
            SwitchState(previousState);
        }

        public override void InternalDispose() {
            base.InternalDispose();
        }
    }
}
