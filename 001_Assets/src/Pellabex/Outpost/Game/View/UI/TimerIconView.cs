/*
 * Spins a UI image's hand in discrete steps by chaining Go tweens. StartTicking moves a running
 * target angle one step further and tweens tickerTemp toward it. Each update copies tickerTemp
 * into the hand's z rotation. On completion the finished tween is destroyed and the next step is
 * started, so ticking repeats until the component is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
    public class TimerIconView : MonoBehaviour
    {
        #region Inspector

        [SerializeField]
        private Image tickerHand;

        [SerializeField]
        private float rotationPerTick;

        [SerializeField]
        private float tickLength;

        #endregion

        #region Public members

        /// <summary>
        /// The tween sets this through its name, passed with nameof in StartTicking, so it must
        /// stay a public property the tween can write.
        /// </summary>
        public float tickerTemp { get; set; }

        [SerializeField]
        private GoEaseType easeType = GoEaseType.SineOut;

        [SerializeField]
        private bool clockwise = true;

        [SerializeField]
        private bool startOnAwake = true;

        #endregion

        #region Private

        /// <summary>
        /// Accumulated angle that is never wrapped: with rotationPerTick 30 and clockwise on, it
        /// runs 0, -30, -60 and so on, and Quaternion.Euler accepts any of these.
        /// </summary>
        private float tickerTarget;
        private GoTween tickTween;

        #endregion

        #region Overrides

        private void Awake()
        {
            if (startOnAwake)
            {
                StartTicking();   
            }
        }

        #endregion

        public void StartTicking()
        {
            if (clockwise)
            {
                // Unity's positive z rotation turns an image counterclockwise on screen, so
                // clockwise steps subtract.
                tickerTarget -= rotationPerTick;
            }
            else
            {
                tickerTarget += rotationPerTick;
            }

            var tickConfig = new GoTweenConfig();
            tickConfig.easeType = easeType;
            tickConfig.floatProp(nameof(tickerTemp), tickerTarget);
            tickConfig.onUpdate(OnTickUpdate);
            tickConfig.onComplete(OnTickComplete);
            tickTween = Go.to(this, tickLength, tickConfig);
        }

        private void OnTickUpdate(AbstractGoTween obj)
        {
            // Only z is replaced, so any x and y rotation already on the hand is kept.
            Vector3 euler = tickerHand.rectTransform.localRotation.eulerAngles;
            euler.z = tickerTemp;
            tickerHand.rectTransform.localRotation = Quaternion.Euler(euler);
        }

        private void OnTickComplete(AbstractGoTween obj)
        {
            // The finished tween is destroyed and its reference cleared before StartTicking stores
            // the next one.
            ClearTween();
            StartTicking();
        }

        private void ClearTween()
        {
            if (tickTween == null)
            {
                return;
            }

            tickTween.destroy();
            tickTween = null;
        }

        private void OnDestroy()
        {
            ClearTween();
        }
    }
}
