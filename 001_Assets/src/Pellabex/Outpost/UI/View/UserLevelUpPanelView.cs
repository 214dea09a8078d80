/*
 * Plays a one-shot level-up reward sequence: a rendered mercenary slides in, the level number and
 * "Level Up" label pulse, and the contract point reward counts up from zero, after which a close
 * button appears. Init reads the reward for the level reached, fills the labels, hides the
 * elements that appear later and calls InitTweenFlow. InitTweenFlow places every tween on one
 * GoTweenFlow timeline and starts it. Tween begin and complete callbacks reveal each element in
 * turn, and CloseButtonClick tears down the renderer and the panel before raising Closed.
 */
using System.Globalization;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using JetBrains.Annotations;
using UnityEngine;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
    public class UserLevelUpPanelView : BaseUIView
    {
        #region Delegates and Events

        /// <summary>
        /// Raised by CloseButtonClick right after the panel is destroyed, so subscribers learn that
        /// the sequence has been dismissed.
        /// </summary>
        public delegate void ClosedEventHandler();
        public event ClosedEventHandler Closed;

        #endregion

        #region Fields, Properties and Events

        [SerializeField]
        private RawImage mercenaryImage;
        [SerializeField]
        private GameObject closeButtonGameObject;
        [SerializeField]
        private TextMeshProUGUI closeButtonText;

        [SerializeField]
        private RectTransform bannerRectTransform;
        [SerializeField]
        private RectTransform levelIconRectTransform;
        [SerializeField]
        private TextMeshProUGUI userLevelUpText;
        [SerializeField]
        private TextMeshProUGUI userLevelText;
        [SerializeField]
        private TextMeshProUGUI contractPointsHeaderText;
        [SerializeField]
        private TextMeshProUGUI contractPointsAmountText;
        [SerializeField]
        private GameObject rewardContainer;

        /// <summary>
        /// Renders the selected mercenary into mercenaryImage; it is created in Init and destroyed
        /// on close.
        /// </summary>
        private RenderTextureRenderer renderTextureRenderer;

        private GoTweenFlow tweenFlow;

        /// <summary>
        /// Start and end values of the contract point count-up; Init sets them to 0 and to the
        /// configured reward.
        /// </summary>
        private int oldQuantity;
        private int newQuantity;

        private int _dynamicNumber;
        /// <summary>
        /// The count-up tween drives this property through the name string "DynamicNumber", so
        /// renaming it would break the animation.
        /// </summary>
        public int DynamicNumber
        {
            get
            {
                return _dynamicNumber;
            }
            set
            {
                _dynamicNumber = value;
            }
        }

        /// <summary>
        /// Durations in seconds; the mercenary reveal duration also serves as the start offset of
        /// the level tweens in the flow.
        /// </summary>
        private const float InitialTweenDelay = 0.0f;
        private const float MercenaryRevealDuration = 0.5f;
        private const float LevelScaleUpDuration = 0.2f;
        private const float UserLevelUpDuration = 0.5f;
        private const float ContractPointCountDuration = 0.5f;
        private const float LevelScale = 1.5f;
        private const float MoveTweenDuration = 0.5f;

        #endregion

        #region Initialisation

        public void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            // The panel shows Level - 1 as the old level and Level as the new one, so the reward
            // table is indexed from reaching level 2: reaching level 5 reads index 3.
            var contractPointReward = ConfigManager.Config.LevelUpgradeQuestRewardPoints[AppUser.Instance.Level - 2u];

            newQuantity = contractPointReward;
            oldQuantity = 0;

            // LOCALISATION

            LocalisationManager.ApplyLocaleId(userLevelUpText, "user_level_up_label");
            LocalisationManager.ApplyLocaleId(closeButtonText, "reward_panel_close_button");
            LocalisationManager.ApplyLocaleId(contractPointsHeaderText, "contract_points_label");
            // The old level is shown first; UpdateUserLevelText swaps in the new level when the
            // icon pulse begins.
            LocalisationManager.ApplyLiteral(userLevelText, (AppUser.Instance.Level - 1u).ToString());
            LocalisationManager.ApplyLiteral(contractPointsAmountText, "+" + contractPointReward);

            // Set the mercenary off the screen and create the mercenary card.
            mercenaryImage.rectTransform.anchoredPosition = new Vector2(-mercenaryImage.rectTransform.rect.width, mercenaryImage.rectTransform.anchoredPosition.y);
            var rect = mercenaryImage.rectTransform.rect;
            renderTextureRenderer = RenderTextureRenderer.CreateVictoryMercenaryRenderer(AppUser.Instance.SelectedMercenary.CmClass, mercenaryImage, Mathf.CeilToInt(rect.width), Mathf.CeilToInt(rect.height), 180f);

            // The reward container, close button, level icon and level-up text all start hidden,
            // and the tween callbacks turn them on in order.
            rewardContainer.SetActive(false);

            // Hide the level icon, user level up text object and close button.
            closeButtonGameObject.SetActive(false);
            levelIconRectTransform.gameObject.SetActive(false);
            userLevelUpText.gameObject.SetActive(false);

            InitTweenFlow();
        }

        private void InitTweenFlow()
        {
            tweenFlow = new GoTweenFlow();
            tweenFlow.setOnCompleteHandler(OnFlowComplete);

            // Tween the mercenary onto the screen from the left.
            var config = new GoTweenConfig();
            config.vector2Prop("anchoredPosition", new Vector2(0, mercenaryImage.rectTransform.anchoredPosition.y));
            config.setEaseType(GoEaseType.CircOut);
            var mercImageTween = new GoTween(mercenaryImage.rectTransform, MercenaryRevealDuration, config);
            mercImageTween.setOnCompleteHandler(OnMercenaryRevealComplete);
            mercImageTween.autoRemoveOnComplete = true; // This ensures the tween is removed after sequence has been played

            // Tween the level icon up
            var scaleConfig = new GoTweenConfig();
            scaleConfig.vector3Prop("localScale", new Vector3(LevelScale, LevelScale, 1f));
            scaleConfig.setEaseType(GoEaseType.CircOut);
            // PingPong with two iterations scales up to 1.5 and back to 1 at 0.2 s each way; the
            // "Level Up" text tween reuses this config, so both elements pulse the same way.
            scaleConfig.loopType = GoLoopType.PingPong;
            scaleConfig.iterations = 2;
            var levelIconTween = new GoTween(levelIconRectTransform, LevelScaleUpDuration, scaleConfig);
            levelIconTween.setOnBeginHandler(UpdateUserLevelText);
            levelIconTween.autoRemoveOnComplete = true;

            // Tween 'Level Up' text up
            var userLevelUpTween = new GoTween(userLevelUpText.rectTransform, LevelScaleUpDuration, scaleConfig);
            userLevelUpTween.setOnBeginHandler(OnShowLevelUpText);

            // Tween contract point count up
            DynamicNumber = oldQuantity;

            var contractPointsTweenConfig = new GoTweenConfig();
            contractPointsTweenConfig.onUpdate(OnNumberTweenUpdate);
            // Animates DynamicNumber from oldQuantity, set just above, to newQuantity over
            // ContractPointCountDuration, and OnNumberTweenUpdate rewrites the label on every
            // step.
            contractPointsTweenConfig.intProp("DynamicNumber", newQuantity);

            var contractPointAmpConfig = new GoTweenConfig();
            contractPointAmpConfig.onUpdate(OnNumberTweenUpdate);
            contractPointAmpConfig.loopType = GoLoopType.PingPong;
            contractPointAmpConfig.easeType = GoEaseType.QuintOut;
            contractPointAmpConfig.scale(1.1f);
            // One ping-pong scale pulse per point: with a reward of 5, five iterations of 0.5 / 5
            // = 0.1 s each make the pulsing last exactly as long as the count-up.
            contractPointAmpConfig.setIterations(newQuantity);

            var contractPointsTween = new GoTween(this, ContractPointCountDuration, contractPointsTweenConfig);   
            contractPointsTween.setOnBeginHandler(OnContractPointCountUp);

            // Both contract point tweens call OnContractPointCountUp when they begin, and both
            // calls just activate the reward container.
            var contractPointsAmpTween = Go.to(contractPointsAmountText.gameObject.transform, ContractPointCountDuration / newQuantity, contractPointAmpConfig);
            contractPointsAmpTween.setOnBeginHandler(OnContractPointCountUp);

            #region Build the flow sequence
            
            // Timeline: the mercenary slide starts at 0 s, both level pulses at 0.5 s, and the
            // count-up with its pulse at 0.7 s, just after the first half of the level pulse. The
            // flow's complete handler then shows the close button.
            tweenFlow.insert(InitialTweenDelay, mercImageTween);
            tweenFlow.insert(MercenaryRevealDuration, levelIconTween);
            tweenFlow.insert(MercenaryRevealDuration, userLevelUpTween);
            tweenFlow.insert(MercenaryRevealDuration + 0.2f, contractPointsTween);
            tweenFlow.insert(MercenaryRevealDuration + 0.2f, contractPointsAmpTween);

            #endregion

            // Play the complete flow
            tweenFlow.play();
        }

        #region Counting TMP Contract points and updating user level

        void OnNumberTweenUpdate(AbstractGoTween tween)
        {
            SetAmountText();
        }

        private void SetAmountText()
        {
            // Uses the invariant culture with thousands separators, so 1234 shows as "+1,234"
            // regardless of the device locale.
            LocalisationManager.ApplyLiteral(contractPointsAmountText, "+" + DynamicNumber.ToString("N0", CultureInfo.InvariantCulture));
        }

        private void UpdateUserLevelText(AbstractGoTween tween)
        {
            LocalisationManager.ApplyLiteral(userLevelText, AppUser.Instance.Level.ToString());
        }

        #endregion

        /// <summary>
        /// The level icon is activated only once the mercenary has finished sliding in, which is
        /// also when its pulse tween is scheduled to begin.
        /// </summary>
        private void OnMercenaryRevealComplete(AbstractGoTween tween)
        {
            levelIconRectTransform.gameObject.SetActive(true);
        }

        private void OnShowLevelUpText(AbstractGoTween tween)
        {
            userLevelUpText.gameObject.SetActive(true);
            // The mercenary's victory animation starts at the same moment the "Level Up" label
            // appears.
            renderTextureRenderer.TriggerGameResultVictoryAnimation();
        }

        private void OnContractPointCountUp(AbstractGoTween tween)
        {
            rewardContainer.SetActive(true);
        }

        private void OnFlowComplete(AbstractGoTween tween)
        {
            ShowCloseButton();
        }

        private void ShowCloseButton()
        {
            closeButtonGameObject.SetActive(true);
        }

        #endregion

        #region Interaction Handling Methods

        [UsedImplicitly]
        public void CloseButtonClick()
        {
            if (!Active)
            {
                return;
            }

            // The renderer created in Init is released together with the panel; Unity's Destroy
            // takes effect at the end of the frame, so Closed handlers run before the object
            // disappears.
            renderTextureRenderer.SafeDestroy();
            Destroy(this.gameObject);
            if (Closed != null) Closed();
        }

        #endregion
    }
}
