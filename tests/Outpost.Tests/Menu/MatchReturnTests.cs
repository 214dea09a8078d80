using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.UI.View;
using Pellabex.Senso.Model.Net;
using UnityEngine;
using Xunit;

namespace Outpost.Tests.Menu
{
    // Back from a match, the menu bursts the xp gained into the bar; a level gained opens the level-up
    // popup, whose close hands on to the contracts panel, which bursts the contract points the level brought.
    public class MatchReturnTests
    {
        [Fact]
        public void ALevelGainedInAMatchOpensTheLevelUpPopupOnTheWayBack()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            MainMenuPanelView main = OutpostRun.Find<MainMenuPanelView>();
            MetaMenu.Tap(main, "survivalGameModePlayButton");
            run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Game, "the Game scene");

            // What the match's result brings (the match itself is MatchTests'): level 2, then the game exits to the menu
            lock (run.Backend.Users.Lock)
            {
                // The backend is given level 2 under the users' Lock, as MetaMenu.Start does.
                OutpostServer.User stored = Menu.User(run);
                (stored.Xp, stored.Level, stored.QuestRewardPoints) = (120, 2, 10);   // level 2's contract points
            }
            // The client is told the same xp and level the backend now holds.
            AppUser.Instance.ProcessUserUpdateData(new UserUpdateData { UpdateXp = true, Xp = 120, UpdateLevel = true, Level = 2 }, true);
            OutpostRun.Find<GameController>().Exit();
            run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Main, "the menu");
            run.RunUntil(() => OutpostRun.FindAll<CurrencyExplosionView>().Length > 1, "the xp burst");   // the prefab's, its instance

            int questRequests = 0;
            // The handler is registered before the popup closes, so the close's Quests.OpenPanel
            // event is counted.
            Pellabex.Parzival.Event.EventManager.On("Quests.OpenPanel", (source, data0, data1) => questRequests++);
            run.RunUntil(() => OutpostRun.Find<UserLevelUpPanelView>() != null, "the level-up popup");
            UserLevelUpPanelView popup = OutpostRun.Find<UserLevelUpPanelView>();
            Assert.Equal("+10", MetaMenu.Part<TMPro.TMP_Text>(popup, "contractPointsAmountText").text);   // LevelUpgradeQuestRewardPoints[0]
            run.RunUntil(() => MetaMenu.Part<Transform>(popup, "closeButtonGameObject").gameObject.activeSelf, "the popup's close button");
            Assert.Equal("2", MetaMenu.Part<TMPro.TMP_Text>(popup, "userLevelText").text);
            MetaMenu.Tap(popup, "closeButtonGameObject");
            run.RunUntil(() => questRequests > 0, "the contracts panel to refresh");
            QuestPanelView quests = OutpostRun.Find<QuestPanelView>();
            // The burst lands at 10 of the crate's 100 target.
            run.RunUntil(() => MetaMenu.Part<TMPro.TMP_Text>(quests, "progressText").text == "10/100", "the contract points' burst");
            Assert.Equal(10u, AppUser.Instance.QuestPoints);
            Assert.True(popup == null);
            // The 120 xp, less level 1's 100, leaves 20 of level 2's 150.
            Assert.Equal("20/150", MetaMenu.Part<TMPro.TMP_Text>(OutpostRun.Find<UserCurrencyPanelView>(), "xPText").text);
        }
    }
}
