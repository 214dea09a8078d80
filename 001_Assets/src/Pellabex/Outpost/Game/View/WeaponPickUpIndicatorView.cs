/*
 * Shows a floating pickup label with a weapon's image and name. It waits a few frames, then drifts
 * upward while fading, and hides itself. Either Init overload resets position, alpha, delay and
 * colours, then fills in content from a weapon config or a locale id and shows the view.
 * LateUpdate drives UpdateWeaponIndicator until OnAnimationComplete sets the completion flag. The
 * delay, the rise and the fade all advance per frame, not per second.
 */
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
    public class WeaponPickUpIndicatorView : BaseUIView
    {
        /// <summary>
        /// ResetValues sets this to false. Setting it to true from outside skips the rest of the
        /// delay.
        /// </summary>
        public bool DelayComplete { get; set; } = true;

        /// <summary>
        /// The counter must exceed 5, so the first six updates only count, and movement starts on
        /// the seventh.
        /// </summary>
        private const uint StartDelay = 5;
        /// <summary>
        /// From an alpha of 1, the fade lasts about 50 frames, and the label rises about 50 units
        /// at the default increment.
        /// </summary>
        private const float AlphaDecrement = 0.02f;
        private const float PositionDefaultIncrement = 1f;

        [SerializeField] private Image weaponImage;
        [SerializeField] private TMP_Text weaponNameText;
        [SerializeField] private Sprite specialWeaponSprite;

        private float indicatorAlpha;
        private float yPosition;
        private float yPositionIncrement;
        private uint delayCounter;
        private bool animationComplete;
        private Color weaponNameTextColor;

        public void Init(CMWeapon cMWeapon)
        {
            rectTransform = GetComponent<RectTransform>();

            ResetValues();

            yPositionIncrement = PositionDefaultIncrement;

            SetImage(cMWeapon);
            LocalisationManager.ApplyLocaleId(weaponNameText, cMWeapon.NameLocaleId);
            // The name keeps the rarity's secondary colour throughout the fade, overriding the
            // white set by ResetValues.
            weaponNameTextColor = ColorUtils.HexToColor(cMWeapon.WeaponRarity.SecondaryColor);
            weaponNameText.color = weaponNameTextColor;
            Show(false, true);
        }

        /// <summary>
        /// Text-only variant: the name stays white, and the special sprite is shown only when
        /// showIcon is true.
        /// </summary>
        public void Init(string localeId, bool showIcon = false)
        {
            rectTransform = GetComponent<RectTransform>();

            ResetValues();

            yPositionIncrement = PositionDefaultIncrement;
            if (showIcon)
            {
                weaponImage.sprite = specialWeaponSprite;
                weaponImage.gameObject.SetActive(true);
            }

            weaponNameTextColor = Color.white;
            LocalisationManager.ApplyLocaleId(weaponNameText, localeId);
            Show(false, true);
        }

        private void ResetValues()
        {
            // Position is zeroed before yPosition is read, so every rise starts from the anchor
            // point.
            rectTransform.anchoredPosition = Vector2.zero;
            animationComplete = false;
            yPosition = rectTransform.anchoredPosition.y;
            indicatorAlpha = 1.0f;
            DelayComplete = false;
            delayCounter = 0;
            weaponImage.color = Color.white;
            weaponNameText.color = Color.white;
        }

        private void SetImage(CMWeapon cMWeapon)
        {
            // Lookup order: a cached render sprite, then a sprite loaded by prefab id, and
            // otherwise the image is hidden.
            if (GameUIView.WeaponRenderSprites.ContainsKey(cMWeapon.Id))
            {
                weaponImage.sprite = GameUIView.WeaponRenderSprites[cMWeapon.Id];
                weaponImage.preserveAspect = true;
                weaponImage.gameObject.SetActive(true);
            }
            else if (!string.IsNullOrEmpty(cMWeapon.PrefabId))
            {
                var renderSprite = Utils.WeaponsPathUtils.WeaponRenderSprite(cMWeapon.PrefabId);

                if (renderSprite != null)
                {
                    weaponImage.sprite = renderSprite;
                    weaponImage.preserveAspect = true;
                    weaponImage.gameObject.SetActive(true);
                }
                else
                {
                    weaponImage.gameObject.SetActive(false);
                }
            }
            else
            {
                weaponImage.gameObject.SetActive(false);
            }
        }

        private void LateUpdate()
        {
            if (animationComplete)
            {
                return;
            }

            UpdateWeaponIndicator();
        }

        private void UpdateWeaponIndicator()
        {
            if (DelayComplete)
            {
                if (indicatorAlpha > 0)
                {
                    // Each frame adds the increment to y and subtracts 0.02 from alpha, until
                    // alpha reaches 0 or below.
                    yPosition += yPositionIncrement;
                    rectTransform.anchoredPosition = new Vector2(0f, yPosition);
                    indicatorAlpha -= AlphaDecrement;
                    var col = weaponNameTextColor;
                    col.a = indicatorAlpha;
                    // The image fades from plain white whatever its earlier tint.
                    var imageColor = Color.white;
                    imageColor.a = indicatorAlpha;
                    weaponImage.color = imageColor;
                    weaponNameText.color = col;
                }
                else
                {
                    OnAnimationComplete();
                }
            }
            else
            {
                // The counter is reset only by ResetValues.
                delayCounter++;

                if (delayCounter > StartDelay)
                {
                    DelayComplete = true;
                }
            }
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            // The GameObject itself is also activated, so LateUpdate runs again; Hide deactivates
            // it, which stops LateUpdate.
            gameObject.SetActive(true);
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            gameObject.SetActive(false);
        }

        public void OnAnimationComplete()
        {
            // The flag is set before Hide, so a re-shown view stays idle until the next Init
            // clears it.
            animationComplete = true;
            Hide();
        }
    }
}
