/*
 * Shows the end-of-match result for the local team. Awake registers the static Instance and pushes
 * the header, result and button panels off-screen by their own widths. Init then picks the
 * better-ranked of the first two team-0 mercenaries, derives the placing, chooses the victory or
 * default layout, fills the texts, builds a render-texture view of the mercenary and slides the
 * panels back in. A winner's animation starts when its renderer is made; a defeated mercenary
 * animates after the slide-in ends. Closing exits the game and raises Closed, and OnDestroy drops
 * handlers, renderer, tweens and Instance.
 */
using System.Linq;
using Pellabex.Outpost.Model.Config;
using UnityEngine;
using JetBrains.Annotations;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Game;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.Graphics;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI {
    public class NewSurvivalGameResultPanelView : BaseUIView {
        // Victory
        [SerializeField] private GameObject victoryBackground;
        [SerializeField] private GameObject victoryHeaderGameObject;
        [SerializeField] private RectTransform victoryHeaderRectTransform;

        // Default
        [SerializeField] private GameObject defaultHeaderGameObject;
        [SerializeField] private RectTransform defaultHeaderRectTransform;

        // Common
        [SerializeField] private GameObject buttonGameObject;
        [SerializeField] private RectTransform buttonRectTransform;
        [SerializeField] private GameObject resultGameObject;
        [SerializeField] private RectTransform resultRectTransform;

        // Victory
        [Header("Victory")]
        [SerializeField] private RawImage victoryRawImage;
        [SerializeField] private TMPro.TMP_Text victoryHeaderText;

        // Header
        [SerializeField] private TMPro.TMP_Text defaultHeaderPositionText;
        [SerializeField] private TMPro.TMP_Text defaultHeaderUserNameText;

        // Button
        [SerializeField] private Button playAgainButton;
        [SerializeField] private TMPro.TMP_Text playAgainButtonText;
        [SerializeField] private Button menuButton;
        [SerializeField] private TMPro.TMP_Text menuButtonText;
        [SerializeField] private RoosterView menuButtonRoosterView;

        // Results
        [SerializeField] private GameObject mercenaryBackground;
        [SerializeField] private RawImage mercenaryImage;
        [SerializeField] private TMPro.TMP_Text resultText;
        [SerializeField] private TMPro.TMP_Text medalText;
        [SerializeField] private TMPro.TMP_Text positionLabelText;
        [SerializeField] private TMPro.TMP_Text positionText;
        [SerializeField] private GameObject killGameObject;
        [SerializeField] private TMPro.TMP_Text killLabelText;
        [SerializeField] private TMPro.TMP_Text killText;
        [SerializeField] private TMPro.TMP_Text rankXpTotalText;
        [SerializeField] private TMPro.TMP_Text killXpTotalText;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it refers to a panel only while one exists; a
        /// second panel's Awake would overwrite it.
        /// </summary>
        public static NewSurvivalGameResultPanelView Instance;

        /// <summary>
        /// Either the victory or the default header, chosen in Init; Animate slides whichever one
        /// is held here.
        /// </summary>
        private GameObject headerGameObject;
        private GameResultPanelData gameResultPanelData;
        private GameResulMercenaryData userGameResultMercenaryData;
        private string userName;
        private int position;
        private int medals;
        private int kills;

        /// <summary>
        /// Timing for Animate: header and mercenary image start at 0 with the image taking 0.5 s,
        /// results start at 0.8 + 0.3 = 1.1 s and buttons at 2.2 s, so the whole sequence ends at
        /// 3.0 s.
        /// </summary>
        private const float MercenaryRevealDuration = 0.5f;
        private const float TweenDuration = 0.8f;
        private const float TweenDelay = 0.3f;

        private RenderTextureRenderer renderTextureRenderer;
        private GoTweenFlow tweenFlow;

        public event ClosedEventHandler Closed;

        protected override void Awake() {
            base.Awake();

            Instance = this;

            // Headers start to the left of their resting place by their own width, and results and
            // buttons start to the right; Animate tweens each x back to 0, so these offsets set
            // where each slide-in begins.
            victoryHeaderRectTransform.anchoredPosition = new Vector2(-victoryHeaderRectTransform.rect.width, victoryHeaderRectTransform.anchoredPosition.y);
            defaultHeaderRectTransform.anchoredPosition = new Vector2(-defaultHeaderRectTransform.rect.width, defaultHeaderRectTransform.anchoredPosition.y);
            buttonRectTransform.anchoredPosition = new Vector2(buttonRectTransform.rect.width, buttonRectTransform.anchoredPosition.y);
            resultRectTransform.anchoredPosition = new Vector2(resultRectTransform.rect.width, resultRectTransform.anchoredPosition.y);

            // Makes both buttons interactable through the Enable override below.
            Enable();
        }

        #region Initialization

        /// <summary>
        /// Rank is zero-based, so a shown entry with Rank 0 becomes position 1 and gets the victory
        /// layout; any other rank gets the default layout.
        /// </summary>
        public void Init(string id, BaseUIView parent, GameResultPanelData gameResultPanelData) {
            // Store game result
            this.gameResultPanelData = gameResultPanelData;
            // Starts from the first team-0 entry, so the list needs at least one entry.
            userGameResultMercenaryData = gameResultPanelData.Team0Mercenaries[0];

            // Check round players
            if (gameResultPanelData.Team0Mercenaries.Count > 1 && gameResultPanelData.Team0Mercenaries[1].Rank < userGameResultMercenaryData.Rank) {
                // A second entry with a lower Rank replaces the first: ranks 3 and 1 select the
                // second entry, shown as position 2.
                userGameResultMercenaryData = gameResultPanelData.Team0Mercenaries[1];
            }

            // Initialize common variables
            position = userGameResultMercenaryData.Rank + 1;

            // Check result
            if (position == 1) {
                // Victory
                victoryBackground.SetActive(true);
                mercenaryBackground.SetActive(false);
                victoryHeaderGameObject.SetActive(true);
                defaultHeaderGameObject.SetActive(false);
                headerGameObject = victoryHeaderGameObject;
                // A win always shows +20 medals, whatever MedalIncrement holds.
                medals = 20;
            } else {
                // Defeat
                victoryBackground.SetActive(false);
                mercenaryBackground.SetActive(true);
                victoryHeaderGameObject.SetActive(false);
                defaultHeaderGameObject.SetActive(true);
                headerGameObject = defaultHeaderGameObject;
                // Any other placing shows the increment from the result data, which InitLocales
                // also formats when negative.
                medals = gameResultPanelData.MedalIncrement;
            }

            userName = userGameResultMercenaryData.Name;
            // Kills are read from the live user mercenary only when the shown entry belongs to the
            // signed-in user; otherwise the kill row is hidden and kills keeps its prior value, 0
            // on a fresh panel.
            if (userGameResultMercenaryData != null && userGameResultMercenaryData.UserId == AppUser.Instance.Id && GameController.Instance.UserMercenary != null) {
                kills = GameController.Instance.UserMercenary.Kills;
            } else {
                killGameObject.SetActive(false);
            }

            // Texts and renderer are set before Animate, which reads the victory image position
            // that InitRenderTextureRenderer moves off-screen.
            InitLocales();
            InitRenderTextureRenderer();

            Animate();
        }

        #endregion

        #region Locales

        /// <summary>
        /// Writes every label from the fields Init filled, so it must run after position, medals,
        /// userName and kills are set.
        /// </summary>
        private void InitLocales() {
            LocalisationManager.ApplyLocaleId(victoryHeaderText, "game_result_win");

            LocalisationManager.ApplyLiteral(defaultHeaderPositionText, string.Format("#{0}", position));
            LocalisationManager.ApplyLiteral(defaultHeaderUserNameText, userName);

            LocalisationManager.ApplyLocaleId(playAgainButtonText, "game_result_play_again_button_label");
            LocalisationManager.ApplyLocaleId(menuButtonText, "game_result_close_button_label");

            LocalisationManager.ApplyLocaleId(resultText, "game_result_results");

            // Non-negative counts get an explicit plus sign, so 20 shows "+20" and 0 shows "+0",
            // while -5 keeps its own sign as "-5".
            if (medals >= 0) {
                LocalisationManager.ApplyLiteral(medalText, string.Format("+{0}", medals));
            } else {
                LocalisationManager.ApplyLiteral(medalText, string.Format("{0}", medals));
            }

            LocalisationManager.ApplyLocaleId(positionLabelText, "game_result_position");
            LocalisationManager.ApplyLiteral(positionText, string.Format("#{0}", position));

            LocalisationManager.ApplyLocaleId(killLabelText, "game_result_kill_label");

            // XP
            var positionXpValue = Mathf.Max(ConfigManager.Config.PositionXp[position - 1] + ConfigManager.Config.CompleteGameXp, 0);
            LocalisationManager.ApplyFormattedLocaleId(rankXpTotalText, "user_level_reward_xp_label", positionXpValue);
            rankXpTotalText.gameObject.SetActive(true);

            // With 3 kills and KillXp 50 the kill line is formatted with 3 and 50 and the XP total
            // shows 150; with no kills only the count is written and the XP total is hidden.
            if (kills > 0) {
                int killsXpValue = ConfigManager.Config.KillXp;
                int killsXpTotal = kills * killsXpValue;
                LocalisationManager.ApplyFormattedLocaleId(killText, "game_result_kills", kills, killsXpValue);
                LocalisationManager.ApplyFormattedLocaleId(killXpTotalText, "user_level_reward_xp_label", killsXpTotal);
                killXpTotalText.gameObject.SetActive(true);
            } else {
                LocalisationManager.ApplyLiteral(killText, kills.ToString());
                killXpTotalText.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Renderer

        /// <summary>
        /// Looks up the class config at the mercenary's level; if none is found no renderer is
        /// made, both images keep their scene state and the defeat animation is later skipped.
        /// </summary>
        private void InitRenderTextureRenderer() {
            var config = ConfigManager.ConfigModel.GetClassById(userGameResultMercenaryData.ClassId, userGameResultMercenaryData.Level);

            if ( config != null) {
                if (position == 1) {
                    // The rect is read before the move so the render texture matches the image
                    // size, rounded up to whole pixels; the image is shifted left by its width so
                    // Animate can slide it to x = 0.
                    Rect rect = victoryRawImage.rectTransform.rect;
                    victoryRawImage.rectTransform.anchoredPosition = new Vector2(-victoryRawImage.rectTransform.rect.width, victoryRawImage.rectTransform.anchoredPosition.y);
                    renderTextureRenderer = RenderTextureRenderer.CreateVictoryMercenaryRenderer(config, victoryRawImage, Mathf.CeilToInt(rect.width), Mathf.CeilToInt(rect.height), 185f, true, true);
                    // The victory animation starts at once; only the defeat animation waits for
                    // the slide-in sequence to finish.
                    renderTextureRenderer.TriggerGameResultVictoryAnimation();
                    mercenaryImage.gameObject.SetActive(false);
                } else {
                    // A defeat uses a fixed 512 by 512 texture drawn into the result panel image.
                    renderTextureRenderer = RenderTextureRenderer.CreateMercenaryRenderer(config, mercenaryImage, 512, 512, 180f);
                    victoryRawImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Called once the tween sequence ends; does nothing for a win or when no renderer was
        /// made.
        /// </summary>
        private void PlayMercenaryAnimation() {
            if(position != 1 && renderTextureRenderer != null) {
                renderTextureRenderer.TriggerGameResultDefeatAnimation();
            }
        }

        #endregion

        #region Animation

        /// <summary>
        /// Any running sequence is destroyed first, so calling Animate again restarts from the
        /// current positions instead of stacking flows.
        /// </summary>
        private void Animate() {
            ClearTweenFlow();

            GoTweenConfig currentPositionBgSizeConfig = new GoTweenConfig();
            // Targets x = 0 at the image's current height; after a defeat the victory image is
            // hidden but is still tweened.
            currentPositionBgSizeConfig.vector2Prop("anchoredPosition", new Vector2(0, victoryRawImage.rectTransform.anchoredPosition.y), false);
            currentPositionBgSizeConfig.setEaseType(GoEaseType.CircOut);

            RectTransform headerRT = headerGameObject.GetComponent<RectTransform>();
            // Header, result and button tweens each take TweenDuration to reach x = 0 at their
            // current height.
            GoTween headerTween = Go.to(headerRT, TweenDuration, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, headerRT.anchoredPosition.y), false).setEaseType(GoEaseType.CircOut));
            GoTween currentPositionBgTween = new GoTween(victoryRawImage.rectTransform, MercenaryRevealDuration, currentPositionBgSizeConfig, null);
            currentPositionBgTween.autoRemoveOnComplete = true;

            GoTween resultTween = Go.to(resultRectTransform, TweenDuration, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, resultRectTransform.anchoredPosition.y), false).setEaseType(GoEaseType.QuintOut));
            GoTween buttonTween = Go.to(buttonRectTransform, TweenDuration, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, buttonRectTransform.anchoredPosition.y), false).setEaseType(GoEaseType.QuintOut));

            tweenFlow = new GoTweenFlow();
            tweenFlow.insert(0, headerTween);
            tweenFlow.insert(0, currentPositionBgTween);
            // Each later group starts one full tween plus TweenDelay after the previous one:
            // results at 1.1 s, buttons at 2.2 s.
            tweenFlow.insert(TweenDuration + TweenDelay, resultTween);
            tweenFlow.insert(TweenDuration + TweenDelay + TweenDuration + TweenDelay, buttonTween);

            tweenFlow.setOnCompleteHandler(OnTweenFlowComplete);
            tweenFlow.play();
        }

        /// <summary>
        /// Drops the finished flow before starting the defeat animation.
        /// </summary>
        private void OnTweenFlowComplete(AbstractGoTween tween) {
            ClearTweenFlow();
            PlayMercenaryAnimation();
        }

        #endregion

        /// <summary>
        /// Keeps both buttons in step with the view's enabled state; Awake calls this, so the
        /// buttons start interactable.
        /// </summary>
        public override void Enable(bool recursively = true) {
            base.Enable(recursively);
            playAgainButton.interactable = true;
            menuButton.interactable = true;
        }

        public override void Disable(bool recursively = true) {
            base.Disable(recursively);
            playAgainButton.interactable = false;
            menuButton.interactable = false;
        }

        /// <summary>
        /// Destroys and forgets the flow, and does nothing when none exists.
        /// </summary>
        private void ClearTweenFlow() {
            if(tweenFlow != null) {
                tweenFlow.destroy();
                tweenFlow = null;
            }
        }

        #region Events / Actions

        [UsedImplicitly]
        public void PlayAgainButtonClick() {
            // Hands off to GameController; no Closed event is raised on replay.
            GameController.Instance.Replay();
        }

        [UsedImplicitly]
        public void CloseButtonClick() {
            // The game is exited before any listener receives Closed.
            GameController.Instance.Exit();
            Closed?.Invoke(this);
        }

        #endregion

        /// <summary>
        /// Receives the panel that was closed.
        /// </summary>
        public delegate void ClosedEventHandler(NewSurvivalGameResultPanelView source);

        #region Dispose

        protected override void OnDestroy() {
            base.OnDestroy();

            // Removes every subscriber so the destroyed panel holds no handler references.
            if (Closed != null) {
                foreach (var del in Closed.GetInvocationList()) {
                    Closed -= (ClosedEventHandler)del;
                }
            }

            if (renderTextureRenderer != null) {
                // The renderer lives on its own GameObject, which is destroyed along with the
                // panel.
                Destroy(renderTextureRenderer.gameObject);
                renderTextureRenderer = null;
            }

            ClearTweenFlow();

            Instance = null;
        }

        #endregion
    }
}
