/*
 * Shows a countdown that ticks once per registered timer callback, updates its label and
 * dispatches EventComplete when it reaches zero. Init sets up the count, a timer id unique to this
 * instance and its callback, and can play an intro tween. The intro drops the view, scales it up
 * and then moves it back while scaling down, and shows the countdown object only when the tween
 * ends. OnDestroy removes the tween and the timer so no callback fires after destruction.
 */
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.Time;
using UnityEngine;
using TMPro;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameCountdownView : BaseUIView
    {
        public const string EventComplete = "GameCountdownView.Complete";

        [SerializeField] private TMP_Text text;
        [SerializeField] private TMP_Text durationText;

        [SerializeField] private GameObject countdownGameObject;

        private uint duration;
        private string localeId;

        /// <summary>
        /// Built from GetHashCode so each instance gets its own timer.
        /// </summary>
        private string timerId = string.Empty;
        private bool autoDestroy;

        private Vector2 endPosition;

        private const float ScaleUpDuration = 0.5f;
        private const float MoveDuration = 1f;
        private const float PositionMargin = 100f;
        private const float ScaleUpSize = 1.2f;

        private GoTweenFlow tweenFlow;

        /// <summary>
        /// Calling Init again is possible: the timer is stopped and the callback removed before
        /// both are set up again, so the callback is never registered twice.
        /// </summary>
        public void Init(string id, BaseUIView parent, uint duration, string localeId, bool autoDestroy, bool tweenIn = false)
        {
            Init(id, parent);

            this.duration = duration;
            this.localeId = localeId;
            this.autoDestroy = autoDestroy;

            ShowDuration();
            UpdateText();

            timerId = $"timer:countdown:{GetHashCode()}";

            TimeManager.StopTimer(timerId);
            TimeManager.UnregisterTimerCallback(timerId, TimeManagerOnOneSecondTimer);

            TimeManager.StartTimer(timerId, 1f);
            TimeManager.RegisterTimerCallback(timerId, TimeManagerOnOneSecondTimer);

            if (tweenIn)
            {
                InitTweenIn();
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Overwrites both labels, but the next tick's UpdateText replaces durationText, and
        /// replaces text too when localeId is non-empty.
        /// </summary>
        public void SetText(string text, string durationText)
        {
            this.text.ApplyLiteral(text);
            this.durationText.ApplyLiteral(durationText);
        }

        public void HideDuration()
        {
            durationText.gameObject.SetActive(false);
        }

        public void ShowDuration()
        {
            durationText.gameObject.SetActive(true);
        }

        /// <summary>
        /// Runs for 1.5s in total: scale to 1.2 over 0.5s, then from 0.5s scale back to 1 and move
        /// to endPosition together over 1s.
        /// </summary>
        private void InitTweenIn()
        {
            CenterCountdown();

            tweenFlow = new GoTweenFlow();

            GoTween scaleUpGoTween = new GoTween(rectTransform, ScaleUpDuration, new GoTweenConfig()
                .vector3Prop("localScale", new Vector3(ScaleUpSize, ScaleUpSize, 1f)).setEaseType(GoEaseType.CircIn));

            scaleUpGoTween.autoRemoveOnComplete = true;

            GoTween scaleDownGoTween = new GoTween(rectTransform, MoveDuration, new GoTweenConfig()
                .vector3Prop("localScale", Vector3.one).setEaseType(GoEaseType.CircIn));

            scaleDownGoTween.autoRemoveOnComplete = true;

            GoTween moveGoTween = new GoTween(rectTransform, MoveDuration, new GoTweenConfig()
                .vector3Prop("position", endPosition).setEaseType(GoEaseType.CircIn));

            moveGoTween.autoRemoveOnComplete = true;

            tweenFlow.insert(0f, scaleUpGoTween);
            tweenFlow.insert(ScaleUpDuration, scaleDownGoTween);
            tweenFlow.insert(ScaleUpDuration, moveGoTween);
            tweenFlow.setOnCompleteHandler(OnTweenFlowComplete);

            countdownGameObject.SetActive(false);
            gameObject.SetActive(true);

            tweenFlow.play();
        }

        /// <summary>
        /// Uses the current position as the target and starts the view PositionMargin (100) units
        /// below it.
        /// </summary>
        private void CenterCountdown()
        {
            endPosition = transform.position;
            transform.position = new Vector2(endPosition.x, endPosition.y - PositionMargin);
        }

        private void OnTweenFlowComplete(AbstractGoTween tween)
        {
            tween.destroy();

            countdownGameObject.SetActive(true);
        }

        /// <summary>
        /// A count already at zero is ignored. For example, a duration of 3 shows 2, then 1, and on
        /// the third tick it dispatches, stops the timer, hides the view and still shows 0.
        /// </summary>
        private void TimeManagerOnOneSecondTimer(string timerId, float intervalSeconds)
        {
            if (duration == 0)
            {
                return;
            }

            duration--;

            if (duration == 0)
            {
                EventManager.Dispatch(this, EventComplete);

                TimeManager.StopTimer(timerId);
                TimeManager.UnregisterTimerCallback(timerId, TimeManagerOnOneSecondTimer);

                gameObject.SetActive(false);
            }

            UpdateText();
        }

        private void UpdateText()
        {
            if (!string.IsNullOrEmpty(localeId))
            {
                text.ApplyLocaleId(localeId);
            }

            durationText.ApplyLiteral(duration.ToString());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (tweenFlow != null)
            {
                tweenFlow.destroy();
                tweenFlow = null;
            }

            TimeManager.StopTimer(timerId);
            TimeManager.UnregisterTimerCallback(timerId, TimeManagerOnOneSecondTimer);
        }
    }
}
