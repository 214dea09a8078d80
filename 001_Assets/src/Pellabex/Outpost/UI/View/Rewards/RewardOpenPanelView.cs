/*
 * Runs the reward-opening screen as a tap-driven state machine: soft currency, then hard currency,
 * then each mercenary, then a summary, then completion. Init sets up the reward render texture,
 * disables input, and calls ProcessNext after 1.5s. Every later background tap calls ProcessNext
 * again, and each step spawns a RewardContentCardView through ProcessCard, stacking it a little
 * lower and to the right of the one before. Each spawned card is recorded in revealedCardsViews.
 * When the mercenaries run out, ShowSummary builds a GoTweenFlow that moves each revealed card
 * onto a matching card in the summary layout. When that flow ends, the close button appears, and
 * CloseButtonClick raises Closed and destroys the panel.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class RewardOpenPanelView : BaseUIView
    {
        #region Events

        /// <summary>
        /// Raised by CloseButtonClick just before the panel destroys its own GameObject.
        /// </summary>
        public delegate void ClosedEventHandler(RewardOpenPanelView source);

        public event ClosedEventHandler Closed;

        #endregion Events

        #region Variables

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private TMP_Text closeButtonText;

        [SerializeField]
        private GameObject cardGameObject;

        [SerializeField]
        private TMP_Text nameText;

        [SerializeField]
        private TMP_Text rarityText;

        [SerializeField]
        private GameObject remainingContainerGameObject;

        [SerializeField]
        private TMP_Text remainingText;

        [SerializeField]
        private RawImage rewardImage;

        [SerializeField]
        private GameObject rewardContentCardPrefabGameObject;

        [SerializeField]
        private GameObject mercenaryHolder;

        [SerializeField]
        private RawImage mercenaryImage;

        [SerializeField]
        private GameObject summaryHolder;

        [SerializeField]
        private TMP_Text summaryLabel;

        [SerializeField]
        private Transform summaryCardsContainer;

        /// <summary>
        /// Starts at its default value, which ProcessNext treats as Initial. Each Process method
        /// sets the state it handles, so the next tap moves on to the following stage.
        /// </summary>
        private RewardOpenPanelState state;
        private RewardContentData rewardContentData;
        /// <summary>
        /// A working copy of the reward's mercenaries that ProcessNextMercenary uses up from the
        /// front. The original array stays whole for the summary.
        /// </summary>
        private List<RewardMercenaryData> rewardMecenaryDataList;
        private RewardContentCardView currentCard;
        private RenderTextureRenderer renderTextureRenderer;
        private UserMercenary userMercenary;
        /// <summary>
        /// Counts every card spawned by ProcessCard and sets how far each new card is offset from
        /// the card anchor.
        /// </summary>
        private int nextCardIndex;
        /// <summary>
        /// Holds the cards in reveal order: soft currency, then hard currency, then mercenaries.
        /// ShowSummary walks this list backwards.
        /// </summary>
        private List<RewardContentCardView> revealedCardsViews;

        /// <summary>
        /// Walks revealedCardsViews from the last card to the first. Each AddSummaryCard call takes
        /// one card and moves the index back by one.
        /// </summary>
        private int summaryIndex;
        private GoTweenFlow summaryRevealFlow;

        private const float SummaryPositionTweenDuration = 0.25f;
        private const float SummaryPopTweenDuration = 0.15f;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Both the summary label and the summary holder start hidden, and the close button stays
        /// inactive until OnSummaryFlowComplete.
        /// </summary>
        public void Init(string id, BaseUIView parent, RewardContentData rewardContentData, CMReward cMReward)
        {
            base.Init(id, parent);

            this.rewardContentData = rewardContentData;
            rewardMecenaryDataList = rewardContentData.Mercenaries.ToList();

            LocalisationManager.ApplyLocaleId(closeButtonText, "reward_panel_close_button");

            remainingText.text = rewardMecenaryDataList.Count.ToString();

            LocalisationManager.ApplyLocaleId(summaryLabel, "reward_panel_summary_label");
            summaryLabel.gameObject.SetActive(false);

            summaryHolder.SetActive(false);

            HideContents();

            closeButton.gameObject.SetActive(false);

            // Forces a layout pass so rewardImage's rect has its laid-out size before that size
            // becomes the render texture size. For example, a width of 255.3 is rounded up to 256.
            Canvas.ForceUpdateCanvases();

            Rect rewardImageRect = rewardImage.rectTransform.rect;

            renderTextureRenderer = RenderTextureRenderer.CreateRewardRenderer(cMReward, rewardImage, Mathf.CeilToInt(rewardImageRect.width), Mathf.CeilToInt(rewardImageRect.height));

            revealedCardsViews = new List<RewardContentCardView>();

            // Input stays disabled until the delayed ProcessNext call re-enables it, so early taps
            // have no effect.
            Disable(true);

            Invoke("ProcessNext", 1.5f);
        }

        /// <summary>
        /// Ties the close button's interactable state to the panel's own enable state.
        /// OnAndroidBackButton checks that state.
        /// </summary>
        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            closeButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);

            closeButton.interactable = false;
        }

        private void HideContents()
        {
            LocalisationManager.ApplyLiteral(nameText, string.Empty);

            LocalisationManager.ApplyLiteral(rarityText, string.Empty);

            remainingContainerGameObject.SetActive(false);
        }

        /// <summary>
        /// Each call advances one stage. Stages with nothing to show call ProcessNext again
        /// straight away, so a single tap can skip several empty stages.
        /// </summary>
        private void ProcessNext()
        {
            Enable();

            switch (state)
            {
                case RewardOpenPanelState.Initial:
                    ProcessSoftCurrency();
                    break;

                case RewardOpenPanelState.SoftCurrency:
                    ProcessHardCurrency();
                    break;

                // HardCurrency and Mercenaries both lead to ProcessNextMercenary, which sets the
                // state to Mercenaries. Later taps keep taking the next mercenary until the list
                // is empty.
                case RewardOpenPanelState.HardCurrency:
                    ProcessNextMercenary();
                    break;

                case RewardOpenPanelState.Mercenaries:
                    ProcessNextMercenary();
                    break;

                // A tap during the summary jumps the summary flow to its end, so its completion
                // handler can show the close button.
                case RewardOpenPanelState.Summary:
                    summaryRevealFlow?.goToAndPlay(summaryRevealFlow.duration);
                    break;
            }
        }

        /// <summary>
        /// A zero soft currency amount spawns no card and moves straight on to hard currency. This
        /// matches AddSoftCurrencySummary, so revealed cards and summary cards stay paired.
        /// </summary>
        private void ProcessSoftCurrency()
        {
            state = RewardOpenPanelState.SoftCurrency;

            if (rewardContentData.SoftCurrency > 0)
            {
                // Tries the "_sprite" asset first and falls back to the asset with the base name.
                Sprite softCurrencyImage = AssetManager.GetObject<Sprite>("reward_soft_currency_sprite");

                if (softCurrencyImage == null)
                {
                    softCurrencyImage = AssetManager.GetObject<Sprite>("reward_soft_currency");
                }

                ProcessCard(softCurrencyImage, rewardContentData.SoftCurrency);

                LocalisationManager.ApplyFormattedLocaleId(nameText, "soft_currency_price", rewardContentData.SoftCurrency);
                LocalisationManager.ApplyLiteral(rarityText, string.Empty);
            }
            else
            {
                ProcessNext();
            }
        }

        /// <summary>
        /// Works the same way as the soft currency step. A zero amount skips straight on to the
        /// first mercenary.
        /// </summary>
        private void ProcessHardCurrency()
        {
            state = RewardOpenPanelState.HardCurrency;

            if (rewardContentData.HardCurrency > 0)
            {
                Sprite hardCurrencyImage = AssetManager.GetObject<Sprite>("reward_hard_currency_sprite");

                if (hardCurrencyImage == null)
                {
                    hardCurrencyImage = AssetManager.GetObject<Sprite>("reward_hard_currency");
                }

                ProcessCard(hardCurrencyImage, rewardContentData.HardCurrency);

                LocalisationManager.ApplyFormattedLocaleId(nameText, "hard_currency_price", rewardContentData.HardCurrency);
                LocalisationManager.ApplyLiteral(rarityText, string.Empty);
            }
            else
            {
                ProcessNext();
            }
        }

        /// <summary>
        /// Takes the first remaining mercenary and shows how many are left after it. When none are
        /// left, it moves the panel into the summary.
        /// </summary>
        private void ProcessNextMercenary()
        {
            state = RewardOpenPanelState.Mercenaries;

            if (rewardMecenaryDataList.Count > 0)
            {
                RewardMercenaryData rewardMecenaryData = rewardMecenaryDataList[0];

                rewardMecenaryDataList.RemoveAt(0);

                remainingText.text = rewardMecenaryDataList.Count.ToString();
                remainingContainerGameObject.SetActive(true);

                string classId = rewardMecenaryData.ClassId;
                CMClass cMMercenary;
                ConfigManager.ConfigModel.ClassMap.TryGetValue(classId, out cMMercenary);

                // A class id that is missing from ClassMap spawns no card and moves on to the next
                // mercenary. AddMercenariesSummary skips the same ids, which keeps the card
                // pairing aligned.
                if (cMMercenary != null)
                {
                    ProcessMercenary(cMMercenary);
                }
                else
                {
                    ProcessNext();
                }
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// Stages the reveal of a newly gained mercenary. It fades the reward image out, replaces
        /// renderTextureRenderer with a mercenary renderer, shows that model as a silhouette, and
        /// hides the name behind a placeholder until OnMercenaryRevealed.
        /// </summary>
        private void ProcessNewMercenary(UserMercenary userMercenary, RewardMercenaryData rewardMercenaryData)
        {
            // A transparent overlay on the top layer blocks input during the reveal.
            // OnRevealFlowComplete removes it.
            UIManager.ShowDisableOverlay(UILayer.Uberground, 2, new Color(0f, 0f, 0f, 0f));

            HideContents();

            rewardImage.CrossFadeAlpha(0f, 2f, true);

            Sprite sprite = AssetManager.GetObject<Sprite>($"{userMercenary.CmClass.PortraitId}_sprite");

            if (sprite == null)
            {
                sprite = AssetManager.GetObject<Sprite>($"{userMercenary.CmClass.PortraitId}");
            }

            string rarityColor = userMercenary.CmClassRarity.RarityColor;

            ProcessCard(sprite, 0, true, rarityColor);

            Rect mercenaryImageRect = mercenaryImage.rectTransform.rect;

            renderTextureRenderer = RenderTextureRenderer.CreateMercenaryRenderer(userMercenary.CmClass, mercenaryImage, Mathf.CeilToInt(mercenaryImageRect.width), Mathf.CeilToInt(mercenaryImageRect.height), 150f, false);

            // This is a global shader keyword, so every material that checks SILHOUETTE is
            // affected until OnMercenaryRevealed disables it.
            Shader.EnableKeyword("SILHOUETTE");

            mercenaryHolder.SetActive(true);

            mercenaryImage.CrossFadeAlpha(1f, 3f, true);

            LocalisationManager.ApplyLocaleId(nameText, "???");

            LocalisationManager.ApplyLocaleId(rarityText, userMercenary.CmClass.ClassRarity.NameLocaleId);
        }

        /// <summary>
        /// The portrait is loaded from the "mercenaries" bundle, trying the "_sprite" file first
        /// and then the plain file name.
        /// </summary>
        private void ProcessMercenary(CMClass userMercenary)
        {
            Sprite sprite = AssetManager.LoadFromBundleAndPath<Sprite>("mercenaries", $"Assets/Outpost/Textures/Mercenary/{userMercenary.PortraitId}_sprite.png");

            if (sprite == null)
            {
                sprite = AssetManager.LoadFromBundleAndPath<Sprite>("mercenaries", $"Assets/Outpost/Textures/Mercenary/{userMercenary.PortraitId}.png");
            }

            ProcessCard(sprite, 0, false);

            LocalisationManager.ApplyLocaleId(nameText, userMercenary.NameLocaleId);

            LocalisationManager.ApplyLocaleId(rarityText, userMercenary.ClassRarity.NameLocaleId);
        }

        /// <summary>
        /// Pushes any running card animation to its end, then spawns, records and animates the next
        /// card. It also plays the tap animation on the current render texture renderer.
        /// </summary>
        private void ProcessCard(Sprite sprite, uint amount, bool isNew = false, string rarityColorHex = "FFFFFFFF")
        {
            if (currentCard != null)
            {
                currentCard.SkipTweenFlow();
            }

            RewardContentCardView newCardView = UnityObjectUtils.InstantiateGameObjectWithComponent<RewardContentCardView>(rewardContentCardPrefabGameObject, "RewardContentCardView", transform, false);

            revealedCardsViews.Add(newCardView);

            currentCard = newCardView;

            // Each card is offset from the anchor by 10 more units to the right and 10 more units
            // down. Index 0 lands at +100, +40 and index 2 lands at +120, +20.
            Vector3 targetPosition = cardGameObject.transform.position + new Vector3(100 + (nextCardIndex * 10), 40 + (-nextCardIndex * 10), 0);

            newCardView.Init(newCardView.gameObject.name, null, sprite, amount);

            // The card rises from 300 units below its anchored origin into the stack.
            newCardView.Animate(new Vector3(0, -300, 0), targetPosition);

            nextCardIndex++;

            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.TriggerRewardTapAnimation();
            }
        }

        /// <summary>
        /// Ends the silhouette state, plays the mercenary upgrade animation, and unsubscribes so
        /// that this card can trigger it only once.
        /// </summary>
        private void OnMercenaryRevealed(RewardContentCardView rewardContentCardView)
        {
            Shader.DisableKeyword("SILHOUETTE");

            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.TriggerMercenaryUpgradeAnimation();
            }

            rewardContentCardView.OnMercenaryRevealed -= OnMercenaryRevealed;

            if (userMercenary != null)
            {
                LocalisationManager.ApplyLocaleId(nameText, userMercenary.CmClass.NameLocaleId);
            }
        }

        /// <summary>
        /// Unsubscribes, brings the reward image back in place of the mercenary, and removes the
        /// input-blocking overlay.
        /// </summary>
        private void OnRevealFlowComplete(RewardContentCardView rewardContentCardView)
        {
            rewardContentCardView.OnRevealFlowComplete -= OnRevealFlowComplete;

            HideMercenary();

            UIManager.HideDisableOverlay();
        }

        /// <summary>
        /// Both fades last 3s, so the reward image and the mercenary cross over each other.
        /// </summary>
        private void HideMercenary()
        {
            rewardImage.CrossFadeAlpha(1f, 3f, true);

            mercenaryImage.CrossFadeAlpha(0f, 3f, true);
        }

        /// <summary>
        /// Finishes the last card's flow so that no card is still moving when the summary tweens
        /// pick up the cards.
        /// </summary>
        private void Complete()
        {
            state = RewardOpenPanelState.Summary;

            if (currentCard != null)
            {
                currentCard.SkipTweenFlow();
            }

            nameText.text = string.Empty;
            rarityText.text = string.Empty;

            remainingContainerGameObject.SetActive(false);

            ShowSummary();
        }

        /// <summary>
        /// Builds the summary flow one card at a time. Each AddSummaryCard call appends its tweens
        /// after the flow's current end, so the cards fly into the summary one after another.
        /// </summary>
        private void ShowSummary()
        {
            summaryLabel.gameObject.SetActive(true);

            summaryRevealFlow = new GoTweenFlow();

            summaryRevealFlow.setOnCompleteHandler(OnSummaryFlowComplete);

            // Summary cards are added in the order mercenaries (last to first), then hard
            // currency, then soft currency. That is exactly the reveal order reversed, so index
            // Count - 1 pairs with the first summary card.
            summaryIndex = revealedCardsViews.Count - 1;

            AddMercenariesSummary();
            AddHardCurrencySummary();
            AddSoftCurrencySummary();

            summaryRevealFlow.play();

            summaryHolder.SetActive(true);
        }

        /// <summary>
        /// Marks the panel Complete, which makes BackgroundPointerDown ignore taps, and shows the
        /// close button.
        /// </summary>
        private void OnSummaryFlowComplete([JetBrains.Annotations.CanBeNull] AbstractGoTween tween)
        {
            tween?.destroy();

            state = RewardOpenPanelState.Complete;

            closeButton.gameObject.SetActive(true);
        }

        private void AddSoftCurrencySummary()
        {
            uint softCurrency = rewardContentData.SoftCurrency;

            if (softCurrency > 0)
            {
                Sprite softCurrencyImage = AssetManager.GetObject<Sprite>("reward_soft_currency_sprite");

                if (softCurrencyImage == null)
                {
                    softCurrencyImage = AssetManager.GetObject<Sprite>("reward_soft_currency");
                }

                AddSummaryCard(softCurrencyImage, softCurrency);
            }
        }

        private void AddHardCurrencySummary()
        {
            uint hardCurrency = rewardContentData.HardCurrency;

            if (hardCurrency > 0)
            {
                Sprite hardCurrencyImage = AssetManager.GetObject<Sprite>("reward_hard_currency_sprite");

                if (hardCurrencyImage == null)
                {
                    hardCurrencyImage = AssetManager.GetObject<Sprite>("reward_hard_currency");
                }

                AddSummaryCard(hardCurrencyImage, hardCurrency);
            }
        }

        /// <summary>
        /// Goes backwards through the mercenaries so they match revealedCardsViews read from its
        /// end.
        /// </summary>
        private void AddMercenariesSummary()
        {
            for (int i = rewardContentData.Mercenaries.Length - 1; i >= 0; i--)
            {
                string classId = rewardContentData.Mercenaries[i].ClassId;

                CMClass cMMercenary;
                ConfigManager.ConfigModel.ClassMap.TryGetValue(classId, out cMMercenary);

                if (cMMercenary == null)
                {
                    continue;
                }

                Sprite sprite = AssetManager.LoadFromBundleAndPath<Sprite>("mercenaries", $"Assets/Outpost/Textures/Mercenary/{cMMercenary.PortraitId}_sprite.png");

                if (sprite == null)
                {
                    sprite = AssetManager.LoadFromBundleAndPath<Sprite>("mercenaries", $"Assets/Outpost/Textures/Mercenary/{cMMercenary.PortraitId}.png");
                }

                uint xp = rewardContentData.Mercenaries[i].Xp;

                AddSummaryCard(sprite, 0);
            }
        }

        /// <summary>
        /// Spawns a card in the summary layout, then appends two tweens to summaryRevealFlow. The
        /// next revealed card flies to the new card's position while shrinking to zero, and then
        /// the new card pops up to full scale.
        /// </summary>
        private void AddSummaryCard(Sprite sprite, uint amount)
        {
            RewardContentCardView newCardView = UnityObjectUtils.InstantiateGameObjectWithComponent<RewardContentCardView>(rewardContentCardPrefabGameObject, "RewardContentCardView", summaryCardsContainer, false);

            // The LayoutElement lets the container's layout group place this card. The layout pass
            // below then fixes its position before that position is read.
            newCardView.gameObject.AddComponent<LayoutElement>();

            newCardView.Init(newCardView.gameObject.name, null, sprite, amount);

            Canvas.ForceUpdateCanvases();

            // The index drops by one per call, so there must be one revealed card for each summary
            // card.
            RewardContentCardView revealedCardsView = revealedCardsViews[summaryIndex--];

            GoTween revealedMoveTween = Go.to(revealedCardsView.transform, SummaryPositionTweenDuration, new GoTweenConfig().vector3Prop("position", newCardView.transform.position).setEaseType(GoEaseType.ExpoIn));

            GoTween revealedReturnTween = Go.to(revealedCardsView.transform, SummaryPositionTweenDuration, new GoTweenConfig().vector3Prop("localScale", Vector3.zero).setEaseType(GoEaseType.BackOut));

            // Each pair takes 0.25s for the move and shrink plus 0.15s for the pop, starting where
            // the flow currently ends. With three cards the flow lasts 1.2s.
            float duration = summaryRevealFlow.duration;
            summaryRevealFlow.insert(duration, revealedMoveTween);
            summaryRevealFlow.insert(duration, revealedReturnTween);

            GoTween newShowTween = Go.to(newCardView.transform, SummaryPopTweenDuration, new GoTweenConfig().vector3Prop("localScale", Vector3.one).setEaseType(GoEaseType.BackOut));

            summaryRevealFlow.insert(summaryRevealFlow.duration, newShowTween);
        }

        /// <summary>
        /// Destroys the GameObject of whichever renderer was stored last.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Destroy(renderTextureRenderer.gameObject);
        }

        /// <summary>
        /// Hooked to the background tap. Taps are ignored while the panel is inactive or after the
        /// summary has finished.
        /// </summary>
        [UsedImplicitly]
        public void BackgroundPointerDown()
        {
            if (!Active)
            {
                return;
            }

            if (state == RewardOpenPanelState.Complete)
            {
                return;
            }

            ProcessNext();
        }

        /// <summary>
        /// Raises Closed before the panel destroys itself, so listeners still receive a live panel.
        /// </summary>
        [UsedImplicitly]
        public void CloseButtonClick()
        {
            if (!Active)
            {
                return;
            }

            Closed?.Invoke(this);

            Destroy(gameObject);
        }

        /// <summary>
        /// Closes the panel only when the close button could have been pressed, that is, when the
        /// panel is not disposed and the button is interactable.
        /// </summary>
        protected override bool OnAndroidBackButton()
        {
            if (!Disposed && closeButton != null && closeButton.interactable)
            {
                CloseButtonClick();
            }

            return false;
        }

        #endregion Methods
    }
}
