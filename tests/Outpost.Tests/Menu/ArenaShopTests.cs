/*
 * Starts a returning user at the main menu with MetaMenu.Start, then checks the arena ladder and
 * the shop page through the parts of their prefabs. The arena test opens the ladder from the arena
 * widget and expects one row per configured arena. It then opens the info popup for arena 1's
 * class_2 mercenary, taps arena 2's locked mercenary for a vanishing text, and closes the ladder.
 * The shop test pages straight to the shop and checks its header, its hidden timer and the guild
 * panel's Initialised flag.
 */
using System.Linq;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.UI.View;
using TMPro;
using UnityEngine;
using Xunit;

namespace Outpost.Tests.Menu
{
    // The arena widget opens the arena ladder, whose mercenaries open their info or say where they
    // unlock; also the shop and guild pages as far as their code goes.
    public class ArenaShopTests
    {
        [Fact]
        public void ArenaWidgetOpensTheLadderWithItsMercenaries()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            MetaMenu.Tap(OutpostRun.Find<ArenaView>(), "button");
            ArenaProgressionPanel ladder = OutpostRun.Find<ArenaProgressionPanel>();
            ArenaListItemView[] arenas = ladder.GetComponentsInChildren<ArenaListItemView>();
            // One ArenaListItemView per entry in the config's Arenas array, so the count follows
            // the config.
            Assert.Equal(ConfigManager.ConfigModel.Arenas.Length, arenas.Length);

            ArenaListItemView first = arenas.Single(a => a.ArenaNumber == 1);
            MercenaryItemView gunner = first.GetComponentsInChildren<MercenaryItemView>().Single(m => m.UserMercenary.ClassId == "class_2");
            MetaMenu.Tap(gunner, "infoButton");
            Assert.Equal("class_2", OutpostRun.Find<MercenaryInfoPopupView>().UserMercenary.ClassId);

            LockedMercenaryItemView locked = arenas.Single(a => a.ArenaNumber == 2).GetComponentInChildren<LockedMercenaryItemView>();
            MetaMenu.Tap(locked, "button");
            // The text only has to contain "2", the arena where this mercenary unlocks; the rest
            // of its wording is free.
            Assert.Contains("2", MetaMenu.Part<TMP_Text>(OutpostRun.Find<VanishingTextPopupView>(), "textContent").text);

            MetaMenu.Tap(ladder, "closeButton");
            run.RunFor(0.1f);
            // Unity's overloaded == reports a destroyed object as null, so this holds once the
            // close has destroyed the ladder during the short run.
            Assert.True(ladder == null, "the ladder is closed");
            MetaMenu.NoException(run);
        }

        [Fact]
        public void ShopAndGuildPagesShowWhatTheirCodeHolds()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
            run.RunFor(1f);
            Assert.Equal(RootPanel.Shop, OutpostView.Instance.CurrentRootPanel);
            ShopPanelView shop = OutpostRun.Find<ShopPanelView>();
            Assert.Equal("Shop", MetaMenu.Part<TMP_Text>(shop, "headerText").text);
            Assert.False(MetaMenu.Part<Transform>(shop, "rewardCategoryTimerGameObject").gameObject.activeSelf);
            Assert.True(OutpostRun.Find<GuildPanelView>().Initialised);
        }
    }
}
