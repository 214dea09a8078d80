/*
 * Shows a floating "+amount" label with an icon. After Init it waits a few frames, then on each
 * LateUpdate moves up and fades out until fully transparent, and finally hides its game object.
 * Init resets position, colours and counters, so one instance can be reused for successive
 * pickups.
 */
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
    public class AmountPickUpIndicatorView : BaseUIView
    {
        [SerializeField]
        private Image amountImage;

        [SerializeField]
        private TMP_Text amountText;

        [SerializeField]
        private Sprite[] iconSprites;

        /// <summary>
        /// Shared alpha for the icon and the text. It starts at 1 and drops by AlphaDecrement each
        /// frame, so at 0.02 the fade lasts about 50 frames.
        /// </summary>
        private float indicatorAlpha;

        private float yPosition;

        private float yPositionIncrement;

        /// <summary>
        /// Counts frames before movement starts. DelayComplete becomes true on the sixth frame,
        /// once the count exceeds the StartDelay of 5.
        /// </summary>
        private uint delayCounter;

        private const float AlphaDecrement = 0.02f;

        private const uint StartDelay = 5;

        private bool animationComplete;

        private const float PositionDefaultIncrement = 1;

        public bool DelayComplete
        {
            get;
            set;
        } = true;

        public AmountPickUpIndicatorView()
        {
        }

        public void Init(int amount, int imageType)
        {
            rectTransform = GetComponent<RectTransform>();

            ResetValues();
            yPositionIncrement = PositionDefaultIncrement;
            SetImage(imageType);
            // For example, amount 25 shows as +25.
            amountText.ApplyLiteral("+" + amount);
            Show();
        }

        private void ResetValues()
        {
            rectTransform.anchoredPosition = Vector2.zero;
            animationComplete = false;
            yPosition = rectTransform.anchoredPosition.y;
            indicatorAlpha = 1;
            DelayComplete = false;
            delayCounter = 0;
            amountImage.color = Color.white;
            amountText.color = Color.white;
        }

        private void SetImage(int imageIndex)
        {
            // imageType is one-based: 1 selects the first sprite in iconSprites.
            amountImage.sprite = iconSprites[imageIndex - 1];
        }

        private void LateUpdate()
        {
            if(!animationComplete)
            {
                UpdateAmmoIndicator();
            }
        }

        private void UpdateAmmoIndicator()
        {
            // Movement and fade advance by fixed steps per frame, so their length is counted in
            // frames rather than seconds.
            if(DelayComplete)
            {
                if(indicatorAlpha > 0)
                {
                    yPosition += yPositionIncrement;
                    rectTransform.anchoredPosition = new Vector2(0, yPosition);
                    indicatorAlpha -= AlphaDecrement;
                    Color alpha = new Color(1, 1, 1, indicatorAlpha);
                    amountImage.color = alpha;
                    amountText.color = alpha;
                }
                else
                {
                    OnAnimationComplete();
                }
            }
            else
            {
                delayCounter++;
                if(delayCounter > StartDelay)
                {
                    DelayComplete = true;
                }
            }

        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);
            // Activating the object is what lets LateUpdate run. Hide deactivates it, which stops
            // the animation.
            gameObject.SetActive(true); 
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
           base.Hide(animated, recursively);
            gameObject.SetActive(false);
        }

        public void OnAnimationComplete()
        {
            animationComplete = true;
            Hide();
        }
    }
}
