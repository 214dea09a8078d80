using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// The player's controls in the battle HUD (a child of GameUIView): the movement joystick, the secondary (aim)
    /// joystick, the special weapon button, the autoaim charge ring, the current weapon with the ammo counts, and the
    /// fall-speed-up and exit-vehicle buttons. GameUIView.Refresh, GameController, the message processors and the
    /// tutorial show and hide each element as the match goes on. GameInputManager listens to the same joysticks.
    /// </summary>
    public class ControlView : BaseUIView
    {
        private const string UseSecondaryJoystickKey = "use_secondary_joystick";

        [SerializeField] private com.just.joystick.Joystick joystick;
        [SerializeField] private com.just.joystick.Joystick secondaryJoystick;
        [SerializeField] private SpecialWeaponButtonView specialWeaponButtonView;
        [SerializeField] private Image autoaimFillImage;
        [SerializeField] private GameObject weaponGameObject;
        [SerializeField] private Image weaponImage;
        [SerializeField] private TMP_Text weaponNameText;
        [SerializeField] private TMP_Text lightAmmoText;
        [SerializeField] private TMP_Text mediumAmmoText;
        [SerializeField] private TMP_Text heavyAmmoText;
        [SerializeField] private GameObject fallSpeedUpButtonGameObject;
        [SerializeField] private GameObject exitVehicleButtonGameObject;
        [SerializeField] private GameObject fireTutorialTextGameObject;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public com.just.joystick.Joystick Joystick => joystick;

        public com.just.joystick.Joystick SecondaryJoystick => secondaryJoystick;

        public SpecialWeaponButtonView SpecialWeaponButtonView => specialWeaponButtonView;

        public CMWeapon Weapon { get; private set; }

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            // base.Show runs first; the GameObject is then switched on (off in Hide) whatever the
            // animated flag is.
            gameObject.SetActive(true);
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides every control (the view itself stays as it is).
        /// </summary>
        public void HideAll()
        {
            // Each hide skips a missing reference.
            HideJoystick();
            HideSecondaryJoystick();
            HideSpecialWeaponButtonView();
            HideAutoaimFill();
            HideWeapon();
            HideFallSpeedUpButton();
            HideExitVehicleButton();
            HideFireTutorialText();
        }

        // Joysticks

        public void ShowJoystick()
        {
            SetActive(joystick, true);
        }

        public void HideJoystick()
        {
            SetActive(joystick, false);
        }

        /// <summary>
        /// Shows the aim joystick, unless the user switched it off in the settings.
        /// </summary>
        public void ShowSecondaryJoystick()
        {
            // The key defaults to 1, so the joystick shows unless the setting is stored as
            // something other than 1.
            SetActive(secondaryJoystick, PlayerPrefs.GetInt(UseSecondaryJoystickKey, 1) == 1);
        }

        public void HideSecondaryJoystick()
        {
            SetActive(secondaryJoystick, false);
        }

        // Special weapon

        public void ShowSpecialWeaponButtonView()
        {
            if (specialWeaponButtonView != null)
            {
                // No animation, children included.
                specialWeaponButtonView.Show(false, true);
            }
        }

        public void HideSpecialWeaponButtonView()
        {
            if (specialWeaponButtonView != null)
            {
                specialWeaponButtonView.Hide(false, true);
            }
        }

        public void UpdateSpecialWeaponButtonViewFill(float fill)
        {
            if (specialWeaponButtonView != null)
            {
                // The fill is passed on as given, without clamping.
                specialWeaponButtonView.Fill = fill;
            }
        }

        /// <summary>
        /// Fired: the special was used up, so the button charges again from empty.
        /// Inactive: the special was put away unused, so the button goes back to what it showed before it was active.
        /// Any other state is shown as it is.
        /// </summary>
        public void UpdateSpecialWeaponButtonViewState(SpecialWeaponButtonViewState state)
        {
            if (specialWeaponButtonView == null)
            {
                return;
            }

            switch (state)
            {
                case SpecialWeaponButtonViewState.Fired:
                    // The button goes to Charging and the fill restarts at 0.
                    specialWeaponButtonView.SwitchState(SpecialWeaponButtonViewState.Charging);
                    specialWeaponButtonView.Fill = 0f;
                    break;

                case SpecialWeaponButtonViewState.Inactive:
                    // Inactive is ignored unless the button is currently Active.
                    if (specialWeaponButtonView.State == SpecialWeaponButtonViewState.Active)
                    {
                        specialWeaponButtonView.RestorePreviousState();
                    }
                    break;

                default:
                    specialWeaponButtonView.SwitchState(state);
                    break;
            }
        }

        // Autoaim

        public void ShowAutoaimFill()
        {
            SetActive(autoaimFillImage, true);
        }

        public void HideAutoaimFill()
        {
            SetActive(autoaimFillImage, false);
        }

        public void SetAutoaimFill(float fill, Color color)
        {
            if (autoaimFillImage == null)
            {
                return;
            }

            // The fill is clamped to 0..1; the colour is applied as given.
            autoaimFillImage.fillAmount = Mathf.Clamp01(fill);
            autoaimFillImage.color = color;
        }

        // Weapon and ammo

        public void ShowWeapon()
        {
            SetActive(weaponGameObject, true);
        }

        public void HideWeapon()
        {
            SetActive(weaponGameObject, false);
        }

        /// <summary>
        /// Shows the weapon's render (GameUIView.WeaponRenderSprites) and name.
        /// </summary>
        public void SetWeapon(CMWeapon weapon)
        {
            // Weapon is stored even when null. A null weapon leaves the previous render and name
            // on screen.
            Weapon = weapon;

            if (weapon == null)
            {
                return;
            }

            if (weaponImage != null)
            {
                Sprite sprite;
                var hasSprite = GameUIView.WeaponRenderSprites.TryGetValue(weapon.Id, out sprite);
                // Without a render the image is disabled instead of being drawn with no sprite.
                // preserveAspect keeps the render's proportions.
                weaponImage.sprite = hasSprite ? sprite : null;
                weaponImage.preserveAspect = true;
                weaponImage.enabled = hasSprite;
            }

            if (weaponNameText != null)
            {
                // The name comes from its locale id, not from literal text.
                weaponNameText.ApplyLocaleId(weapon.NameLocaleId);
            }
        }

        /// <summary>
        /// The ammo the user's mercenary carries, by calibre (1 light, 2 medium, 3 heavy).
        /// </summary>
        public void SetAmmo(int lightAmmo, int mediumAmmo, int heavyAmmo)
        {
            // Null text fields are skipped, and the values show as plain integers.
            SetText(lightAmmoText, lightAmmo);
            SetText(mediumAmmoText, mediumAmmo);
            SetText(heavyAmmoText, heavyAmmo);
        }

        // Buttons and tutorial text

        public void ShowFallSpeedUpButton()
        {
            SetActive(fallSpeedUpButtonGameObject, true);
        }

        public void HideFallSpeedUpButton()
        {
            SetActive(fallSpeedUpButtonGameObject, false);
        }

        public void ShowExitVehicleButton()
        {
            SetActive(exitVehicleButtonGameObject, true);
        }

        public void HideExitVehicleButton()
        {
            SetActive(exitVehicleButtonGameObject, false);
        }

        public void ShowFireTutorialText()
        {
            SetActive(fireTutorialTextGameObject, true);
        }

        public void HideFireTutorialText()
        {
            SetActive(fireTutorialTextGameObject, false);
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private static void SetActive(Component component, bool active)
        {
            // Missing references are skipped. This overload toggles the component's whole
            // GameObject, not just the component.
            if (component != null)
            {
                component.gameObject.SetActive(active);
            }
        }

        private static void SetActive(GameObject targetGameObject, bool active)
        {
            if (targetGameObject != null)
            {
                targetGameObject.SetActive(active);
            }
        }

        private static void SetText(TMP_Text text, int value)
        {
            if (text != null)
            {
                text.text = value.ToString();
            }
        }
    }
}
