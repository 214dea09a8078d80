/*
 * Displays a title message for a set number of ticks of the shared "TimeManager.OneSecondTimer"
 * and then dispatches EventComplete and destroys itself. Init stores the title and count, sets the
 * text and registers the tick callback, and OnDestroy unregisters it. Awake calls Init right away
 * with a fixed title and a count of 5.
 */
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameInfoMessageView : BaseUIView
    {
        public const string EventComplete = "GameInfoMessageView.Complete";

        [SerializeField] private TMP_Text text;

        [SerializeField] private bool animated;
        [SerializeField] private Color32 highlightColor;

        private uint duration;
        private bool observed;

        private string titleMessage;

        private GoTween appearTween;
        private GoTween disappearTween;

        protected override void Awake()
        {
            base.Awake();

            Init(gameObject.name, this, "STORM APPROACHING", 5);
        }

        public void Init(string id, BaseUIView parent, string titleMessage, uint duration)
        {
            base.Init(id, parent);

            // Adds one so the message stays for the full requested count. For example, 5 becomes
            // 6, and the sixth tick reaches zero and ends it.
            this.duration = duration + 1;

            this.titleMessage = titleMessage;

            SetText();

            TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", TimeManagerOnOneSecondTimer);
        }

        private void TimeManagerOnOneSecondTimer(string timerId, float intervalSeconds)
        {
            duration--;

            // When animated is false, the game object is destroyed on the tick that reaches zero.
            if (duration == 0)
            {
                EventManager.Dispatch(this, EventComplete);

                if (animated)
                {
                    ShrinkAndRemove();
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        private void ShrinkAndRemove()
        {
        }

        private void OnShrinkComplete()
        {
            Destroy(gameObject);
        }

        private void SetText()
        {
            // titleMessage is applied as a locale id, not as literal text.
            text.ApplyLocaleId(titleMessage);
        }

        private void ClearTweens()
        {
            if (appearTween != null)
            {
                appearTween.destroy();
                appearTween = null;
            }

            if (disappearTween != null)
            {
                disappearTween.destroy();
                disappearTween = null;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", TimeManagerOnOneSecondTimer);
        }
    }
}
