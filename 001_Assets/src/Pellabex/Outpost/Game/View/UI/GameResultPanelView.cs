/*
 * Shows the end-of-game result panel. Init fills the header, match duration, both team rosters,
 * the game mode and the reward widgets from a GameResultPanelData. It then slides the header and
 * body in from off-screen with a tween chain while input is disabled. When that chain completes,
 * the panel enters the Results state and its buttons become clickable. Accept either opens a
 * Rewards page (when ShowRewards is set) or raises Closed with watch=false and destroys the panel.
 * Watch raises Closed with watch=true and also destroys it.
 */
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Game;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameResultPanelView : BaseUIView
    {
        /// <summary>
        /// watch is true only when raised from WatchButtonClick; every accept path passes false.
        /// </summary>
        public delegate void ClosedEventHandler (GameResultPanelView source, bool watch);

        public event ClosedEventHandler Closed;

        [SerializeField] private GameObject headerGameObject;
        [SerializeField] private RectTransform headerRectTransform;
        [SerializeField] private GameObject headerWinGameObject;
        [SerializeField] private GameObject headerLoseGameObject;
        [SerializeField] private GameObject headerPlainGameObject;
        [SerializeField] private TMP_Text headerText;


        [SerializeField] private GameObject bodyGameObject;
        [SerializeField] private RectTransform bodyRectTransform;
        [SerializeField] private TMP_Text gameDurationText;

        [SerializeField] private GameObject topTeamGameObject;
        [SerializeField] private Transform topTeamMercenaryContainer;

        [SerializeField] private GameObject bottomTeamGameObject;
        [SerializeField] private TMP_Text resultText;
        [SerializeField] private TMP_Text bottomTeamNameText;
        [SerializeField] private Transform bottomTeamMercenaryContainer;


        [SerializeField] private GameObject rewardGameObject;
        [SerializeField] private TMP_Text gameModeText;
        [SerializeField] private TMP_Text rewardLabelText;
        [SerializeField] private TMP_Text medalText;
        [SerializeField] private TMP_Text medalIncrementText;
        [SerializeField] private GameObject [] victoryRewardGameObjects;
        [SerializeField] private TMP_Text victoryRewardPointText;
        [SerializeField] private TMP_Text softCurrencyText;
        [SerializeField] private TMP_Text softCurrencyIncrementText;
        [SerializeField] private GameObject rewardContainerGameObject;
        [SerializeField] private Image rewardImage;
        [SerializeField] private TMP_Text rewardNameText;

        [SerializeField] private Button acceptButton;
        [SerializeField] private TMP_Text acceptButtonText;
        [SerializeField] private Button watchButton;
        [SerializeField] private TMP_Text watchButtonText;

        [SerializeField] private GameObject gameResultTeamMemberPrefabGameobject;

        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy, so it refers to the most recently awakened
        /// panel until that panel is destroyed.
        /// </summary>
        public static GameResultPanelView Instance;

        /// <summary>
        /// Changed only through SwitchState: to Results when the intro tween ends, and to Rewards
        /// when accept is pressed on a panel that shows rewards.
        /// </summary>
        private GameResultPanelState State;
        private GameResultPanelData gameResultPanelData;
        private bool enableWatchButton;
        /// <summary>
        /// The designer-placed positions are captured in Awake before being overwritten; the intro
        /// tween animates back to them.
        /// </summary>
        private Vector2 initialHeaderAnchoredPosition;
        private Vector2 initialBodyAnchoredPosition;

        protected override void Awake ()
        {
            base.Awake ();
        
            initialHeaderAnchoredPosition = headerRectTransform.anchoredPosition;
            initialBodyAnchoredPosition = bodyRectTransform.anchoredPosition;

            // Parks header and body at x = -Screen.height, so the tween in Init slides them in
            // from the left; the saved positions above are the targets.
            headerRectTransform.anchoredPosition = new Vector2 (-Screen.height, 0);
            bodyRectTransform.anchoredPosition = new Vector2 (-Screen.height, 0);

            Instance = this;
        }

        public void Init (string id, BaseUIView parent, GameResultPanelData gameResultPanelData, bool enableWatchButton)
        {
            base.Init (id, parent);

            this.gameResultPanelData = gameResultPanelData;
            this.enableWatchButton = enableWatchButton;

            // The defeat-time label is the default for Lose, Draw and None; only the Win case
            // below swaps in the victory-time label.
            var gameDurationTimeLocaleId = "game_result_defeat_time";

            // Team 0's result drives the header icons and title; a value outside these four cases
            // leaves the header as the prefab set it.
            switch (gameResultPanelData.Team0GameResult)
            {
                case GameResult.Lose:
                {
                    headerWinGameObject.SetActive (false);
                    headerLoseGameObject.SetActive (true);
                    headerPlainGameObject.SetActive (false);
                    LocalisationManager.ApplyLocaleId (headerText, "game_result_lose");
                    break;
                }

                case GameResult.Draw:
                {
                    headerWinGameObject.SetActive (false);
                    headerLoseGameObject.SetActive (false);
                    headerPlainGameObject.SetActive (true);
                    LocalisationManager.ApplyLocaleId (headerText, "game_result_draw");
                    break;
                }

                case GameResult.Win:
                {
                    headerWinGameObject.SetActive (true);
                    headerLoseGameObject.SetActive (false);
                    headerPlainGameObject.SetActive (false);
                    LocalisationManager.ApplyLocaleId (headerText, "game_result_win");
                    gameDurationTimeLocaleId = "game_result_victory_time";
                    break;
                }

                case GameResult.None:
                {
                    headerWinGameObject.SetActive (false);
                    headerLoseGameObject.SetActive (false);
                    headerPlainGameObject.SetActive (true);
                    headerText.text = string.Empty;
                    break;
                }
            }

            // GameDuration is read as seconds, e.g. 125 becomes a TimeSpan of 2 min 5 s before
            // DateUtils formats it.
            LocalisationManager.ApplyFormattedLocaleId (gameDurationText, gameDurationTimeLocaleId, DateUtils.TimespanToFormattedString (System.TimeSpan.FromSeconds (gameResultPanelData.GameDuration)));

            // Team 0 members go into the top container and team 1 into the bottom; each member
            // gets its own team's result, which selects its pose.
            foreach (var gameResultMercenaryData in gameResultPanelData.Team0Mercenaries)
            {
                AddTeamMemberView (gameResultMercenaryData, 0, gameResultPanelData.Team0GameResult);
            }

            foreach (var gameResultMercenaryData in gameResultPanelData.Team1Mercenaries)
            {
                AddTeamMemberView (gameResultMercenaryData, 1, gameResultPanelData.Team1GameResult);
            }

            // Each team section is hidden when its data list is empty; the count comes from the
            // data, not from how many member views survive their own Init.
            topTeamGameObject.SetActive (gameResultPanelData.Team0Mercenaries.Count > 0);
            bottomTeamGameObject.SetActive (gameResultPanelData.Team1Mercenaries.Count > 0);

            // The bottom result text reflects team 1's outcome, while the header above reflects
            // team 0's.
            switch (gameResultPanelData.Team1GameResult)
            {
                case GameResult.Lose:
                {
                    LocalisationManager.ApplyLocaleId (resultText, "game_result_lose");
                    break;
                }
                
                case GameResult.Draw:
                {
                    LocalisationManager.ApplyLocaleId(resultText, "game_result_draw");
                    break;
                }

                case GameResult.Win:
                {
                    LocalisationManager.ApplyLocaleId(resultText, "game_result_win");
                    break;
                }

                case GameResult.None:
                {
                    resultText.text = string.Empty;
                    break;
                }
            }

            bottomTeamNameText.text = string.Empty;
            
            switch(gameResultPanelData.GameMode)
            {
                case GameMode.None:
                {
                    gameModeText.text = string.Empty;
                    break;
                }

                case GameMode.Supply:
                {
                    LocalisationManager.ApplyLocaleId (gameModeText, "supply_mode");
                    break;
                }

                case GameMode.Survival:
                {
                    LocalisationManager.ApplyLocaleId (gameModeText, "survival_mode");
                    break;
                }
            }

            LocalisationManager.ApplyLocaleId(rewardLabelText, "game_result_rewards");

            // ShowRewards only decides whether the numbers are filled in or blanked; the reward
            // section itself stays hidden until the accept step.
            if (gameResultPanelData.ShowRewards)
            {
                medalText.text = gameResultPanelData.Medals.ToString ();

                // A positive increment gets a "+" prefix, a negative one already carries its minus
                // sign and is tinted red (e.g. -15 shows "-15"), and zero is blanked.
                if (gameResultPanelData.MedalIncrement > 0)
                {
                    medalIncrementText.text = string.Format ("+{0}", gameResultPanelData.MedalIncrement);
                }

                else if (gameResultPanelData.MedalIncrement < 0)
                {
                    medalIncrementText.text = string.Format ("{0}", gameResultPanelData.MedalIncrement);
                    medalIncrementText.faceColor = Color.red;
                }

                else
                {
                    medalIncrementText.text = string.Empty;
                }

                // Lights the first N icons, where N is VictoryRewardPoints. With 3 icons and 2
                // points, icons 0 and 1 are on and icon 2 is off; values above the array length
                // light all of them.
                for (int i = 0; i < victoryRewardGameObjects.Length; i++)
                {
                    victoryRewardGameObjects[i].SetActive(i < gameResultPanelData.VictoryRewardPoints);
                }

                victoryRewardPointText.text = string.Format ("+{0}", gameResultPanelData.VictoryRewardPoints);
                softCurrencyText.text = gameResultPanelData.SoftCurrency.ToString ();

                // Zero or negative soft-currency increments show nothing.
                if (gameResultPanelData.SoftCurrencyIncrement > 0)
                {
                    softCurrencyIncrementText.text = string.Format ("+{0}", gameResultPanelData.SoftCurrencyIncrement);
                }

                else
                {
                    softCurrencyIncrementText.text = string.Empty;
                }

                if (!string.IsNullOrEmpty(gameResultPanelData.RewardModelId))
                {
                    var reward = ConfigManager.ConfigModel.GetRewardById(gameResultPanelData.RewardModelId);

                    if (reward != null)
                    {
                        // Looks up "<AssetId>_sprite" first, then the bare AssetId. If both are
                        // missing, the image keeps whatever sprite and colour the prefab had.
                        var rewardImageSprite = AssetManager.GetObject<Sprite>(string.Format("{0}_sprite", reward.AssetId));

                        if (rewardImageSprite == null)
                        {
                            rewardImageSprite = AssetManager.GetObject<Sprite>(string.Format ("{0}", reward.AssetId));
                        }

                        if (rewardImageSprite != null)
                        {
                            rewardImage.sprite = rewardImageSprite;
                            // White leaves the found sprite untinted.
                            rewardImage.color = Color.white;
                        }

                        LocalisationManager.ApplyLocaleId(rewardNameText, reward.LocaleId);
                    }

                    else
                    {
                        rewardNameText.text = string.Empty;
                    }
                }
                
                else
                {
                    rewardNameText.text = string.Empty;
                }
            }

            else
            {
                medalText.text = string.Empty;
                medalIncrementText.text = string.Empty;

                for (int i = 0; i < victoryRewardGameObjects.Length; i++)
                {
                    victoryRewardGameObjects[i].SetActive(false);
                }

                victoryRewardPointText.text = string.Empty;
                softCurrencyText.text = string.Empty;
                softCurrencyIncrementText.text = string.Empty;
            }

            // Hidden here in every case; AcceptButtonClick reveals it when moving from Results to
            // Rewards.
            rewardGameObject.SetActive (false);

            LocalisationManager.ApplyLocaleId(acceptButtonText, "game_result_accept_button_label");
            LocalisationManager.ApplyLocaleId(watchButtonText, "game_result_watch_button_label");

            // When a rewards page follows, the watch button stays hidden here and can appear after
            // accept, on the Rewards page, if enableWatchButton is set.
            if (!gameResultPanelData.ShowRewards && enableWatchButton)
            {
                watchButton.gameObject.SetActive(true);
            }

            else
            {
                watchButton.gameObject.SetActive(false);
            }

            // Disabling before the tween keeps both buttons non-interactable during the slide-in;
            // OnInitTweenComplete re-enables them.
            Disable (true);

            // The chain plays the header and then the body one after the other, each taking 0.5 s,
            // so the panel becomes usable after about 1 s.
            var initTweenSequence = new GoTweenChain ();

            var headerAnimation = Go.to(headerRectTransform, 0.5f, new GoTweenConfig ()
                .vector2Prop ("anchoredPosition", initialHeaderAnchoredPosition)
                .setEaseType (GoEaseType.CircOut));

            var bodyAnimation = Go.to (bodyRectTransform, 0.5f, new GoTweenConfig ()
                .vector2Prop ("anchoredPosition", initialBodyAnchoredPosition)
                .setEaseType (GoEaseType.CircOut));

            initTweenSequence.append (headerAnimation);
            initTweenSequence.append (bodyAnimation);

            initTweenSequence.setOnCompleteHandler (OnInitTweenComplete);

            initTweenSequence.play ();
        }

        private void SwitchState (GameResultPanelState state)
        {
            State = state;
        }

        /// <summary>
        /// Instantiates the member prefab under the top container for team index 0 and the bottom
        /// container otherwise, initialises it, and registers it as a child UI view of this panel.
        /// </summary>
        private void AddTeamMemberView (GameResulMercenaryData gameResulMercenaryData, uint teamIndex, GameResult gameResult)
        {
            var gameObject = UnityObjectUtils.InstantiateGameObjectWithComponent<GameResultTeamMemberView> (
                gameResultTeamMemberPrefabGameobject,
                "GameResultTeamMemberView",
                (teamIndex == 0) ? topTeamMercenaryContainer : bottomTeamMercenaryContainer, false);

            gameObject.Init (gameObject.name, this, gameResulMercenaryData, gameResult);
            AddChildrenUIView (gameObject);
        }

        /// <summary>
        /// Runs once the header and body have both arrived; only from this point does
        /// AcceptButtonClick react.
        /// </summary>
        private void OnInitTweenComplete (AbstractGoTween tween)
        {
            SwitchState(GameResultPanelState.Results);
            Enable (true);
        }

        /// <summary>
        /// Besides the base behaviour, turns on both buttons' interactable flag.
        /// </summary>
        public override void Enable (bool recursively = true)
        {
            base.Enable (recursively);
            acceptButton.interactable = true;
            watchButton.interactable = true;
        }

        /// <summary>
        /// Besides the base behaviour, turns off both buttons' interactable flag, so clicks are
        /// blocked even while the buttons are visible.
        /// </summary>
        public override void Disable (bool recursively = true)
        {
            base.Disable (recursively);
            acceptButton.interactable = false;
            watchButton.interactable = false;
        }

        protected override void OnDestroy ()
        {
            base.OnDestroy ();

            // Removes every subscriber, so the handlers are no longer referenced by the destroyed
            // panel.
            if (Closed != null)
            {
                foreach (System.Delegate d in Closed.GetInvocationList ())
                {
                    Closed -= (ClosedEventHandler) d;
                }
            }

            Instance = null;
        }

        [UsedImplicitly]
        public void AcceptButtonClick ()
        {
            // Clicks are ignored while the panel is not active, e.g. during the intro tween after
            // Disable.
            if (!Active)
            {
                return;
            }

            switch (State)
            {
                // The intro has not finished yet, so nothing happens.
                case GameResultPanelState.Initial:
                    break;

                case GameResultPanelState.Results:
                {
                    // On the first accept, the header switches to the plain style, the bottom team
                    // is hidden and the rewards are shown; a second accept in Rewards closes the
                    // panel.
                    if (gameResultPanelData.ShowRewards)
                    {
                        headerWinGameObject.SetActive(false);
                        headerLoseGameObject.SetActive(false);
                        headerPlainGameObject.SetActive(true);
                        bottomTeamGameObject.SetActive(false);

                        rewardGameObject.SetActive (true);

                        SwitchState(GameResultPanelState.Rewards);

                        if (enableWatchButton)
                        {
                            watchButton.gameObject.SetActive (true);
                        }
                    }

                    else
                    {
                        // Closed fires before SafeDestroy, so listeners run while the panel still
                        // exists.
                        if (Closed != null)
                        {
                            Closed.Invoke(this, false);
                        }

                        this.SafeDestroy();
                    }

                    break;
                }

                case GameResultPanelState.Rewards:
                {
                    if (Closed != null)
                    {
                        Closed.Invoke(this, false);
                    }

                    this.SafeDestroy();

                    break;
                }
            }
        }

        [UsedImplicitly]
        public void WatchButtonClick ()
        {
            // There is no Active or State check here; clicks are blocked only by the button's
            // interactable flag, which Disable clears.
            if (Closed != null)
            {
                Closed.Invoke(this, true);
            }

            this.SafeDestroy ();
        }
    }
}
