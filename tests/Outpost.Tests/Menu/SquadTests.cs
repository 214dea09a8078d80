/*
 * Drives the squad page's mercenary cards, the mercenary info popup and the selection panel,
 * checking both the client's AppUser and the backend's stored user. An upgrade is only seen once
 * the backend answers, so that test runs frames until the level changes. With too little gold the
 * upgrade turns into a shop offer, and the backend keeps level 1.
 */
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using UnityEngine;
using Xunit;

namespace Outpost.Tests.Menu
{
    // The squad page selects a mercenary and saves the choice; the info popup upgrades it through
    // mercenary/upgrade, or offers the shop; the selection popup.
    public class SquadTests
    {
        [Fact]
        public void SquadSelectsAMercenaryAndItsInfoPopupUpgradesIt()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start(user => user.MercenaryByClass("class_1").Xp = 20);
            // Cards are picked by their GameObject name; Single fails if none or several match.
            MercenaryItemView soldier = OutpostRun.FindAll<MercenaryItemView>().Single(v => v.name == "MercenaryItemView:class_1");
            MetaMenu.Tap(soldier, "button");
            Assert.Equal("class_1", AppUser.Instance.SelectedMercenary.ClassId);
            Assert.Equal("class_1", PlayerPrefs.GetString("selected_user_mercenary_class_id"));
            MetaMenu.Tap(OutpostRun.FindAll<MercenaryItemView>().Single(v => v.name == "MercenaryItemView:class_2"), "button");
            Assert.Equal("class_1", AppUser.Instance.SelectedMercenary.ClassId);   // not owned yet

            MetaMenu.Tap(soldier, "infoButton");
            MercenaryInfoPopupView popup = OutpostRun.Find<MercenaryInfoPopupView>();
            Assert.NotNull(popup);
            // With that Xp the popup hides notUpgradableButton.
            Assert.False(MetaMenu.Part<Transform>(popup, "notUpgradableButton").gameObject.activeSelf);
            // Gold is read before the tap so the cost can be checked afterwards: 5 less than this
            // value.
            uint gold = AppUser.Instance.SoftCurrency;
            MetaMenu.Tap(popup, "upgradeButton");
            // The upgrade waits on the backend's answer, so frames run until the card's mercenary
            // reaches level 2.
            run.RunUntil(() => soldier.UserMercenary.Level == 2, "the upgrade");
            OutpostServer.User stored = run.Backend.Users.Get(AppUser.Instance.Id);
            Assert.Equal(2u, stored.MercenaryByClass("class_1").Level);
            Assert.Equal(gold - 5, stored.SoftCurrency);
            // The client's currency must match the backend's stored value, not just its own
            // arithmetic.
            Assert.Equal(stored.SoftCurrency, AppUser.Instance.SoftCurrency);
            Assert.Equal("Level 2", MetaMenu.Part<TMPro.TMP_Text>(popup, "levelText").text);
            // At level 2 the two buttons swap.
            Assert.False(MetaMenu.Part<Transform>(popup, "upgradeButton").gameObject.activeSelf);
            Assert.True(MetaMenu.Part<Transform>(popup, "notUpgradableButton").gameObject.activeSelf);
            MetaMenu.NoException(run);
        }

        [Fact]
        public void UpgradingWithTooLittleGoldOffersTheShop()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start(user =>
            {
                user.MercenaryByClass("class_1").Xp = 20;
                // Four gold is one short of the 5 the upgrade charged in the test above.
                user.SoftCurrency = 4;
            });
            // The popup is opened through UIManager directly, not from a card.
            UIManager.ShowMercenaryInfoPopup(AppUser.Instance.GetMercenaryByClassId("class_1"));
            MercenaryInfoPopupView info = OutpostRun.Find<MercenaryInfoPopupView>();
            MetaMenu.Tap(info, "upgradeButton");
            PopupView shop = OutpostRun.Find<PopupView>();
            Assert.NotNull(shop);

            MetaMenu.Tap(shop, "optionButtons1");
            // RunFor(1f) steps 60 frames, giving the popup time to close and the root panel time
            // to switch to the shop.
            run.RunFor(1f);
            Assert.True(info == null, "the info popup is gone");
            Assert.Equal(RootPanel.Shop, OutpostView.Instance.CurrentRootPanel);
            // The backend still holds level 1, so nothing was upgraded on the way to the shop.
            Assert.Equal(1u, run.Backend.Users.Get(AppUser.Instance.Id).MercenaryByClass("class_1").Level);
        }

        [Fact]
        public void SelectionPopupSelectsAndAccepts()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            MercenarySelectionPanelView panel = UIManager.ShowMercenarySelectionPanel();
            bool accepted = false;
            // The handler is attached before any tap, so an acceptance from the info tap below is
            // recorded.
            panel.Accepted += source => accepted = true;
            MercenaryItemView[] cards = panel.GetComponentsInChildren<MercenaryItemView>();
            // One card per mercenary the user has.
            Assert.Equal(AppUser.Instance.MercenaryCount, cards.Length);

            MetaMenu.Tap(cards.Last(), "button");
            Assert.Same(cards.Last().UserMercenary, AppUser.Instance.SelectedMercenary);
            // On this panel, the card's infoButton raises Accepted rather than only showing info.
            MetaMenu.Tap(cards.Last(), "infoButton");   // the card's info accepts it
            Assert.True(accepted);
            Assert.Contains(Firebase.Analytics.FirebaseAnalytics.LoggedEvents, e => e.Name == "MercenarySelectionAccepted");
        }
    }
}
