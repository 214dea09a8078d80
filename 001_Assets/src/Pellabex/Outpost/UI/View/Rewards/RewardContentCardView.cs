/*
 * Drives one animated reward card: it shows either a currency card with an optional "+amount"
 * label or a mercenary card with a coloured rarity starburst and a cover image that is wiped away.
 * Callers pick one of the two Init overloads, which sets isNewMercenary and shrinks the card to
 * zero scale, and then call Animate. Animate builds a GoTweenFlow that slides the card in and
 * scales it up, and adds a longer reveal timeline for mercenary cards. The flow raises the card's
 * callbacks at set points, and Update spins the starburst while spinRarityStarburst is set.
 * SkipTweenFlow and OnDestroy both act on the stored flow.
 */
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class RewardContentCardView : BaseUIView
    {
        #region Variables

        /// <summary>
        /// Used only by mercenary cards. It starts at zero scale, grows at 6s into the reveal,
        /// fades in and spins while spinRarityStarburst is true, and then shrinks back to zero when
        /// the flow ends.
        /// </summary>
        [SerializeField]
        private Image rarityStarburst;

        [SerializeField]
        private Image cardImage;

        /// <summary>
        /// Hidden for amount cards. For mercenary cards with a sprite it shows that same sprite,
        /// and its fillAmount is tweened down to 0 during the reveal.
        /// </summary>
        [SerializeField]
        private Image revealCardImage;

        [SerializeField]
        private TMP_Text text;

        #endregion Variables

        #region Events

        public delegate void OnCardRevealedDelegate();

        public delegate void OnMercenaryRevealedDelegate(RewardContentCardView rewardContentCardView);

        public delegate void OnRevealFlowCompleteDelegate(RewardContentCardView rewardContentCardView);

        #endregion Events

        #region Variables

        private const float PositionTweenDuration = 1f;
        private const float ScaleTweenDuration = 0.5f;
        private const float ShakeTweenDuration = 2f;
        private const float RevealTweenDuration = 5f;
        private const float RevealPunchDuration = 0.05f;
        private const float StarburstScaleDuration = 0.1f;

        /// <summary>
        /// These are public delegate fields rather than events, so assigning with = replaces any
        /// existing subscribers, and any holder of the card can invoke them.
        /// </summary>
        public OnCardRevealedDelegate OnCardRevealed;
        public OnMercenaryRevealedDelegate OnMercenaryRevealed;
        public OnRevealFlowCompleteDelegate OnRevealFlowComplete;

        /// <summary>
        /// Created anew by each Animate call and kept so that SkipTweenFlow and OnDestroy can reach
        /// the flow that is currently running.
        /// </summary>
        private GoTweenFlow goTweenFlow;
        private bool isNewMercenary;
        private bool spinRarityStarburst;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Sets the card up as a currency card, so Animate plays only the slide-and-grow part of
        /// the flow. A null sprite keeps whatever sprite the prefab already has.
        /// </summary>
        public void Init(string id, BaseUIView parent, Sprite sprite, uint amount)
        {
            base.Init(id, parent);

            isNewMercenary = false;

            spinRarityStarburst = false;

            if (sprite != null)
            {
                cardImage.sprite = sprite;
            }

            revealCardImage.gameObject.SetActive(false);

            // A zero amount leaves the label blank; for example, an amount of 250 shows "+250".
            if (amount == 0)
            {
                LocalisationManager.ApplyLiteral(text, string.Empty);
            }
            else
            {
                LocalisationManager.ApplyLiteral(text, $"+{amount}");
            }

            // The card starts invisible, and the scale tween in Animate grows it to Vector3.one.
            transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Sets the card up as a mercenary card, so Animate adds the reveal timeline. The reveal
        /// overlay is turned on only when a sprite is given.
        /// </summary>
        public void Init(string id, BaseUIView parent, Sprite sprite, Color rarityColor)
        {
            base.Init(id, parent);

            isNewMercenary = true;

            spinRarityStarburst = false;

            if (sprite != null)
            {
                cardImage.sprite = sprite;
                revealCardImage.sprite = sprite;
                revealCardImage.gameObject.SetActive(true);
            }

            // The starburst is active but collapsed, so it stays unseen until the starburst scale
            // tween at 6s.
            rarityStarburst.transform.localScale = Vector3.zero;

            rarityStarburst.gameObject.SetActive(true);

            rarityStarburst.color = rarityColor;

            LocalisationManager.ApplyLiteral(text, string.Empty);

            transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// The start is applied as an anchored position, while the target is tweened through the
        /// world-space "position" property. Callers therefore pass the start in anchored units and
        /// the target in world units.
        /// </summary>
        public void Animate(Vector3 initialPosition, Vector3 targetPosition)
        {
            rectTransform.anchoredPosition3D = initialPosition;

            goTweenFlow = new GoTweenFlow();

            GoTween positionTween = Go.to(transform, PositionTweenDuration, new GoTweenConfig().vector3Prop("position", targetPosition).setEaseType(GoEaseType.QuadOut));

            GoTween scaleTween = Go.to(transform, ScaleTweenDuration, new GoTweenConfig().vector3Prop("localScale", Vector3.one).setEaseType(GoEaseType.BackOut));

            // Both tweens start at time 0, so the card reaches full scale after 0.5s, halfway
            // through its 1s move.
            goTweenFlow.insert(0f, positionTween);
            goTweenFlow.insert(0f, scaleTween);

            goTweenFlow.setOnCompleteHandler(OnCardRevealComplete);

            // AddNewMercenaryRevealFlow sets the flow's completion handler again, so a mercenary
            // card ends in OnNewMercenaryFlowComplete instead of OnCardRevealComplete. It must run
            // after the handler above is set.
            if (isNewMercenary)
            {
                AddNewMercenaryRevealFlow(goTweenFlow);
            }

            goTweenFlow.autoRemoveOnComplete = true;

            goTweenFlow.play();
        }

        /// <summary>
        /// Destroys the finished flow and then tells the listener that the card has landed.
        /// </summary>
        private void OnCardRevealComplete([JetBrains.Annotations.CanBeNull] AbstractGoTween tween)
        {
            tween?.destroy();

            OnCardRevealed?.Invoke();
        }

        /// <summary>
        /// The panel calls this when a newer card arrives or the summary starts, so a running flow
        /// is pushed to its end instead of overlapping the next animation.
        /// </summary>
        public void SkipTweenFlow()
        {
            goTweenFlow?.complete();
        }

        /// <summary>
        /// Adds the reveal timeline to the flow: the overlay fill goes from 1s to 6s; four shakes
        /// of amplitude 1 to 4 start at 2, 3, 4 and 5s and each lasts 2s, so they overlap; the
        /// punch and the starburst growth start at 6s; and an empty 3s tween at 6.1s keeps the flow
        /// running until 9.1s.
        /// </summary>
        private void AddNewMercenaryRevealFlow(GoTweenFlow goTweenFlow)
        {
            GoTween revealTween = Go.to(revealCardImage, RevealTweenDuration, new GoTweenConfig().floatProp("fillAmount", 0f).setEaseType(GoEaseType.QuadIn));

            GoTween revealShake1Tween = Go.to(transform, ShakeTweenDuration, new GoTweenConfig().shake(new Vector3(1f, 1f, 0f), GoShakeType.Position));

            GoTween revealShake2Tween = Go.to(transform, ShakeTweenDuration, new GoTweenConfig().shake(new Vector3(2f, 2f, 0f), GoShakeType.Position));

            GoTween revealShake3Tween = Go.to(transform, ShakeTweenDuration, new GoTweenConfig().shake(new Vector3(3f, 3f, 0f), GoShakeType.Position));

            GoTween revealShake4Tween = Go.to(transform, ShakeTweenDuration, new GoTweenConfig().shake(new Vector3(4f, 4f, 0f), GoShakeType.Position));

            goTweenFlow.insert(1f, revealTween);
            goTweenFlow.insert(2f, revealShake1Tween);
            goTweenFlow.insert(3f, revealShake2Tween);
            goTweenFlow.insert(4f, revealShake3Tween);
            goTweenFlow.insert(5f, revealShake4Tween);

            // The scale goes out to 1.5 on x and y and comes back in a ping-pong of two
            // iterations, each 0.05s long, so the punch takes 0.1s.
            GoTweenConfig revealPunchTween = new GoTweenConfig();
            revealPunchTween.scale(new Vector3(1.5f, 1.5f, 0f));
            revealPunchTween.easeType = GoEaseType.QuadInOut;
            revealPunchTween.loopType = GoLoopType.PingPong;
            revealPunchTween.iterations = 2;

            GoTween revealPunchAnimation = Go.to(transform, RevealPunchDuration, revealPunchTween);

            revealPunchAnimation.setOnCompleteHandler(OnNewMercenaryRevealComplete);

            goTweenFlow.insert(6f, revealPunchAnimation);

            GoTween starburstScaleTween = Go.to(rarityStarburst.transform, StarburstScaleDuration, new GoTweenConfig().vector3Prop("localScale", Vector3.one).setEaseType(GoEaseType.QuadOut));

            goTweenFlow.insert(6f, starburstScaleTween);

            // An empty config makes this tween a pure 3s wait that holds the starburst on screen
            // before the flow ends.
            GoTween delayTween = Go.to(transform, 3f, new GoTweenConfig());

            goTweenFlow.insert(6.1f, delayTween);

            goTweenFlow.setOnCompleteHandler(OnNewMercenaryFlowComplete);
        }

        /// <summary>
        /// Runs when the punch finishes. It fades the starburst in over 2s, starts its spin, and
        /// reports the revealed card to the subscriber.
        /// </summary>
        private void OnNewMercenaryRevealComplete([JetBrains.Annotations.CanBeNull] AbstractGoTween tween)
        {
            rarityStarburst.CrossFadeAlpha(1f, 2f, true);

            spinRarityStarburst = true;

            tween?.destroy();

            OnMercenaryRevealed?.Invoke(this);
        }

        /// <summary>
        /// Runs when the whole mercenary flow ends. It stops the spin, shrinks the starburst to
        /// zero over 1s, and then reports that the flow is complete.
        /// </summary>
        private void OnNewMercenaryFlowComplete([JetBrains.Annotations.CanBeNull] AbstractGoTween tween)
        {
            tween?.destroy();

            spinRarityStarburst = false;

            GoTween starburstScaleTween = Go.to(rarityStarburst.transform, 1f, new GoTweenConfig().vector3Prop("localScale", Vector3.zero).setEaseType(GoEaseType.QuadOut));

            starburstScaleTween.play();

            OnRevealFlowComplete?.Invoke(this);
        }

        /// <summary>
        /// Rotates the starburst by 1 degree per frame, so the spin speed depends on the frame
        /// rate.
        /// </summary>
        private void Update()
        {
            if (spinRarityStarburst)
            {
                rarityStarburst.transform.Rotate(0, 0, 1);
            }
        }

        /// <summary>
        /// Destroys the stored flow so that none of its tweens keep driving this card's transforms
        /// after the object is gone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            goTweenFlow?.destroy();
        }

        #endregion Methods
    }
}
