using Pellabex.Parzival.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// The screen-edge vignette of the battle, behind the HUD (UIManager keeps one, on the back layer). It flashes an
    /// effect (the user's mercenary took damage) that fades out, and holds a "special" state with a hint text while
    /// the user aims something special (death bet, event trigger) until it is deactivated.
    /// </summary>
    public class VignetteView : MonoBehaviour
    {
        private const float DefaultEffectDuration = 0.5f;

        [SerializeField] private Image damageImage;
        [SerializeField] private Image specialImage;
        [SerializeField] private TMP_Text specialHintText;

        private Image effectImage;
        private float effectDuration;
        private float effectTimeLeft;
        private bool specialActive;

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Flashes an effect that fades out over the duration (a default one when the duration is not positive).
        /// </summary>
        public void ShowEffect(VignetteEffect vignetteEffect, float duration)
        {
            // A value without a case keeps the previous effectImage.
            switch (vignetteEffect)
            {
                case VignetteEffect.Damage:
                    effectImage = damageImage;
                    break;
            }

            // A duration of zero or less falls back to 0.5 s.
            effectDuration = duration > 0f ? duration : DefaultEffectDuration;
            effectTimeLeft = effectDuration;

            gameObject.SetActive(true);

            if (effectImage != null)
            {
                effectImage.gameObject.SetActive(true);
                SetAlpha(effectImage, 1f);
            }
        }

        public void ActivateSpecial(string hintLocale)
        {
            specialActive = true;

            gameObject.SetActive(true);

            if (specialImage != null)
            {
                specialImage.gameObject.SetActive(true);
            }

            if (specialHintText != null)
            {
                // A null or empty hint hides the text.
                specialHintText.gameObject.SetActive(!string.IsNullOrEmpty(hintLocale));

                if (!string.IsNullOrEmpty(hintLocale))
                {
                    specialHintText.ApplyLocaleId(hintLocale);
                }
            }
        }

        public void DeactivateSpecial()
        {
            specialActive = false;

            if (specialImage != null)
            {
                specialImage.gameObject.SetActive(false);
            }

            if (specialHintText != null)
            {
                specialHintText.gameObject.SetActive(false);
            }

            // Hides the object only if no effect is still fading.
            HideWhenIdle();
        }

        public void Hide()
        {
            // Time left is zeroed first so that HideWhenIdle, reached through DeactivateSpecial,
            // can hide the object.
            effectTimeLeft = 0f;
            StopEffect();
            DeactivateSpecial();

            gameObject.SetActive(false);
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private void Update()
        {
            // Runs only while the object is active. It does nothing when no effect is fading.
            if (effectTimeLeft <= 0f)
            {
                return;
            }

            effectTimeLeft -= Time.deltaTime;

            if (effectTimeLeft > 0f)
            {
                if (effectImage != null)
                {
                    // Linear fade: a 0.5 s effect with 0.2 s left has alpha 0.4.
                    SetAlpha(effectImage, effectTimeLeft / effectDuration);
                }

                return;
            }

            StopEffect();
            HideWhenIdle();
        }

        private void StopEffect()
        {
            if (effectImage != null)
            {
                SetAlpha(effectImage, 0f);
                effectImage.gameObject.SetActive(false);
            }

            effectImage = null;
        }

        private void HideWhenIdle()
        {
            // The object stays active while the special state is on or an effect is still fading.
            if (!specialActive && effectTimeLeft <= 0f)
            {
                gameObject.SetActive(false);
            }
        }

        private static void SetAlpha(Image image, float alpha)
        {
            var color = image.color;
            color.a = Mathf.Clamp01(alpha);
            image.color = color;
        }
    }
}
