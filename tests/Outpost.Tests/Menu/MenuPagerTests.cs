using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.UI.Scroll;
using Pellabex.Senso.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Outpost.Tests.Menu
{
    // The menu's pager, its panels' buttons, and the play buttons into the Game scene.
    public class MenuPagerTests
    {
        [Fact]
        public void ThePagerPagesAndSupplyEntersTheGameScene()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            OutpostView menu = OutpostView.Instance;
            Assert.Equal(RootPanel.Main, menu.CurrentRootPanel);

            // A finger's drag to the right shows the previous page (shop), then one to the left back to the main menu, whose
            // parts are on again
            Drag(run, MetaMenu.Part<SnapScrollRect>(menu, "snapScrollRect"), 700f);
            run.RunUntil(() => menu.CurrentRootPanel == RootPanel.Shop, "the shop page");
            Drag(run, MetaMenu.Part<SnapScrollRect>(menu, "snapScrollRect"), -700f);
            run.RunUntil(() => menu.CurrentRootPanel == RootPanel.Main, "the main page");

            MainMenuPanelView main = MetaMenu.Part<MainMenuPanelView>(menu, "mainMenuPanelView");
            MetaMenu.Tap(main, "settingButton");
            Assert.NotNull(OutpostRun.Find<SettingPanelView>());

            // The contracts panel's info button: the contract crate's overview with the points so far
            QuestPanelView quests = MetaMenu.Part<QuestPanelView>(main, "questPanelView");
            MetaMenu.Tap(quests, "infoButton");
            CrateOverviewView overview = OutpostRun.Find<CrateOverviewView>();
            // A new user starts with 0 of the crate's 100 points.
            Assert.Equal("0/100", MetaMenu.Part<TMPro.TMP_Text>(overview, "progressContainer/progressText").text);
            // While the overview is open the info button is disabled, and closing the overview
            // enables it again.
            Assert.False(Menu.Interactable(quests, "infoButton"));
            MetaMenu.Tap(overview, "closeButton");
            Assert.True(Menu.Interactable(quests, "infoButton"));
            MetaMenu.NoException(run);

            MetaMenu.Tap(main, "supplyGameModePlayButton");
            // The loading panel shows at once after the tap, before any frame is run.
            Assert.NotNull(OutpostRun.Find<LoadingPanelView>());
            run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Game, "the Game scene");
            Assert.NotNull(OutpostRun.Find<GameController>());
            var data = (GameSceneData) OutpostModel.LoadSceneData;
            Assert.Equal(GameMode.Supply, data.GameMode);
            Assert.Equal(GameUserMode.Player, data.GameUserMode);
        }

        // What the device stand-in sends for "drag": down, begin, ten steps over dx, end, up
        private static void Drag(OutpostRun run, Component part, float dx)
        {
            // The pointer is pressed at the origin, so each step's position is a fraction of dx.
            var pointer = new PointerEventData(EventSystem.current) { position = Vector2.zero, pressPosition = Vector2.zero };
            ExecuteEvents.ExecuteHierarchy(part.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            // initializePotentialDrag is sent before the drag begins, as a real pointer's events
            // arrive in that order.
            ExecuteEvents.ExecuteHierarchy(part.gameObject, pointer, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.ExecuteHierarchy(part.gameObject, pointer, ExecuteEvents.beginDragHandler);
            // Ten steps of dx / 10 each, for example 70 for a dx of 700, over about half a second.
            for (int i = 1; i <= 10; i++)
            {
                run.RunFor(0.05f);
                Vector2 next = new Vector2(dx * i / 10f, 0f);
                pointer.delta = next - pointer.position;
                pointer.position = next;
                ExecuteEvents.ExecuteHierarchy(part.gameObject, pointer, ExecuteEvents.dragHandler);
            }
            ExecuteEvents.ExecuteHierarchy(part.gameObject, pointer, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(part.gameObject, pointer, ExecuteEvents.pointerUpHandler);
        }
    }
}
