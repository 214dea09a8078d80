/*
 * Runs a level-up popup that shakes the old level number, swaps in the new one, then flies in the
 * gold and crate reward lines before offering an OK button. Init shows the previous level, hides
 * the level-up label and the OK button, collapses the starburst to zero scale, raises a foreground
 * disable overlay and starts the tween flow. The flow's callbacks reveal the label, start the
 * per-frame starburst spin and finally remove the overlay and show OK. Clicking OK destroys the
 * popup.
 */
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;

namespace Pellabex.Outpost.UI.View
{
    public class UserUpgradePopupView : BaseUIView
    {
        [SerializeField]
        private TMP_Text levelUpText;
        [SerializeField]
        private TMP_Text levelText;
        [SerializeField]
        private Transform levelContainer;
        [SerializeField]
        private GameObject starburst;
        [SerializeField]
        private TMP_Text goldRewardText;
        [SerializeField]
        private TMP_Text crateRewardText;
        [SerializeField]
        private Button okButton;
        [SerializeField]
        private TMP_Text okButtonLabelText;

        private uint currentLevel;
        private GoTweenFlow upgradeTweenFlow;
        /// <summary>
        /// Set when the shake finishes; Update rotates the starburst only while this is true.
        /// </summary>
        private bool startStarburstSpin;

        private const float shakeDuration = 2.0f;
        private const float popInDuration = 0.1f;
        private const float flyInDuration = 0.5f;
        private const float buttonRevealDelay = 0.5f;
        private const float shakeMagnitude = 10f;
        private const float popInScale = 1.5f;

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            // The popup starts from Level - 1 and shows currentLevel + 1 after the shake, so
            // AppUser.Level is read as the level just reached.
            currentLevel = AppUser.Instance.Level - 1;
            startStarburstSpin = false;

            LocalisationManager.ApplyLocaleId(levelUpText, "user_level_up_label");
            LocalisationManager.ApplyLiteral(levelText, currentLevel.ToString());
            LocalisationManager.ApplyLocaleId(goldRewardText, "user_level_up_gold_label");
            LocalisationManager.ApplyLocaleId(crateRewardText, "user_level_up_reward_label");
            LocalisationManager.ApplyLocaleId(okButtonLabelText, "option_accept");
            okButton.gameObject.SetActive(false);
            levelUpText.gameObject.SetActive(false);
            starburst.transform.localScale = Vector3.zero;

            UIManager.ShowDisableOverlay(UILayer.Foreground, 2);

            StartUpgradeFlow();
        }

        private void StartUpgradeFlow()
        {
            upgradeTweenFlow = new GoTweenFlow();

            var shakeTween = levelText.gameObject.transform.shake(shakeDuration, new Vector3(shakeMagnitude, shakeMagnitude), GoShakeType.Position);
            shakeTween.setOnCompleteHandler(OnLevelShakeComplete);
            var starburstTween = starburst.transform.scaleTo(shakeDuration, new Vector3(0.8f, 0.8f));
            var levelUpTween = new GoTweenConfig();
            levelUpTween.scale(new Vector3(popInScale, popInScale));
            levelUpTween.setIterations(2);
            levelUpTween.setEaseType(GoEaseType.CircOut);
            levelUpTween.loopType = GoLoopType.PingPong;
            var levelTween = Go.to(levelContainer, popInDuration, levelUpTween);
            var goldRewardRectTransform = goldRewardText.gameObject.transform;
            // Each reward line starts one reference width to the left of the origin and tweens to
            // local x 0, keeping its y.
            goldRewardRectTransform.localPosition = new Vector3(-UIManager.ReferenceWidth, goldRewardRectTransform.localPosition.y);
            var goldRewardTween = Go.to(goldRewardRectTransform, flyInDuration, new GoTweenConfig().vector3Prop("localPosition", new Vector3(0.0f, goldRewardRectTransform.localPosition.y)).setEaseType(GoEaseType.BounceInOut));
            var crateRewardRectTransform = crateRewardText.gameObject.transform;
            crateRewardRectTransform.localPosition = new Vector3(-UIManager.ReferenceWidth, crateRewardRectTransform.localPosition.y);
            var crateRewardTween = Go.to(crateRewardText.gameObject.transform, flyInDuration,
                new GoTweenConfig().vector3Prop("localPosition", new Vector3(0.0f, crateRewardRectTransform.localPosition.y)).setEaseType(GoEaseType.BounceInOut));

            // Timeline: the shake and starburst growth run from 0 to 2 s, the level pop runs at 2
            // s (0.1 s up and 0.1 s back), gold starts at 3 s and crate at 4 s, and each reward
            // line flies in for 0.5 s.
            upgradeTweenFlow.insert(0, shakeTween);
            upgradeTweenFlow.insert(0, starburstTween);
            upgradeTweenFlow.insert(shakeDuration, levelTween);
            upgradeTweenFlow.insert(3f, goldRewardTween);
            upgradeTweenFlow.insert(4f, crateRewardTween);

            // This tween has an empty config and animates no property; it only stretches the flow
            // to 5.5 s, so the complete handler and the OK button come after the crate line has
            // landed.
            upgradeTweenFlow.insert(5f, new GoTween(transform, flyInDuration, new GoTweenConfig()));

            upgradeTweenFlow.setOnCompleteHandler(OnUpgradeFlowComplete);

            upgradeTweenFlow.play();
        }

        private void OnLevelShakeComplete(AbstractGoTween tween)
        {
            // The finished shake tween is destroyed here; the null check covers a call made
            // without a tween.
            if (tween != null)
            {
                tween.destroy();
            }

            // Only once the shake is complete do we update the level text.
            LocalisationManager.ApplyLiteral(levelText, (currentLevel + 1).ToString());

            levelUpText.gameObject.SetActive(true);
            startStarburstSpin = true;
        }

        private void OnUpgradeFlowComplete(AbstractGoTween tween)
        {
            // The overlay raised in Init is removed only here, so input outside the popup's layer
            // stays blocked for the whole animation.
            UIManager.HideDisableOverlay();
            okButton.gameObject.SetActive(true);

            if (tween != null)
            {
                tween.destroy();
            }
        }

        private void Update()
        {
            if (startStarburstSpin)
            {
                // The starburst turns one degree per frame, so its spin speed follows the frame
                // rate.
                starburst.transform.Rotate(0, 0, 1f);
            }
        }

        [UsedImplicitly]
        public void OnOkClick()
        {
            if (!Active)
            {
                return;
            }

            startStarburstSpin = false;

            this.SafeDestroy();
        }
    }
}
