/*
 * Tests the crate slots and the free and victory crates against the stored user; the Overview
 * helper waits for the crate overview popup. An idle default crate is started, which gives it a
 * future unlock end date on the backend. It is then forced by buying, confirming and tapping
 * through its contents, after which no default crate remains on either side. Other tests start a
 * crate while maintenance is on, force a crate with no hard currency, which pages to the shop
 * instead, and let a free crate's two-second countdown end before opening it and a victory crate
 * that then cools down.
 */
using System;
using System.Linq;
using OutpostServer;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.UI.Components;
using UnityEngine;
using Xunit;

namespace Outpost.Tests.Menu
{
    // The crate slots (unlock, force with hard currency, open), the free and the victory crate.
    public class CrateTests
    {
        [Fact]
        public void ACrateIsStartedThenForcedWithHardCurrency()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            DefaultRewardView slot = OutpostRun.Find<DefaultRewardView>();
            MetaMenu.Tap(slot, "idleRewardView/button");
            CrateOverviewView overview = Overview(run);
            // An idle crate's overview offers start, not buy.
            Assert.False(MetaMenu.Part<Transform>(overview, "buyButton").gameObject.activeSelf);

            MetaMenu.Tap(overview, "startButton");
            // The slot's own reward object moves to Unlocking once the start is answered.
            run.RunUntil(() => slot.Reward.State == RewardState.Unlocking, "the crate to unlock");
            Assert.True(Menu.User(run).Rewards.Single(r => r.Id == slot.Reward.Id).UnlockEndDate > DateTime.UtcNow);
            Assert.True(overview == null);

            // Buy now: the cost again, a confirmation, then reward/force spends hard currency and shows what the crate held
            uint hardCurrency = AppUser.Instance.HardCurrency;
            MetaMenu.Tap(slot, "unlockingRewardView/button");
            MetaMenu.Tap(Overview(run), "buyButton");
            run.RunUntil(() => OutpostRun.Find<PopupView>() != null, "the force confirmation");
            // optionButtons1 carries on with the force here; when the currency is short, the same
            // option pages to the shop.
            MetaMenu.Tap(OutpostRun.Find<PopupView>(), "optionButtons1");
            run.RunUntil(() => OutpostRun.Find<RewardOpenPanelView>() != null, "the crate's contents");
            Assert.True(AppUser.Instance.HardCurrency < hardCurrency);
            Assert.Equal(Menu.User(run).HardCurrency, AppUser.Instance.HardCurrency);
            // Forcing uses up the default crate, so neither the client nor the backend lists one
            // of type "default".
            Assert.Empty(AppUser.Instance.DefaultRewards);
            Assert.Empty(Menu.User(run).Rewards.Where(r => r.Type == "default"));
            Menu.TapThrough(run, OutpostRun.Find<RewardOpenPanelView>());
            MetaMenu.NoException(run);
        }

        [Fact]
        public void MaintenanceWhileStartingACrateShowsOnlyTheMaintenancePopup()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            DefaultRewardView slot = OutpostRun.Find<DefaultRewardView>();
            MetaMenu.Tap(slot, "idleRewardView/button");
            CrateOverviewView overview = Overview(run);
            // Maintenance is switched on only after the overview has opened, so it is the start
            // request that meets it.
            run.Backend.Data.Rules.Maintenance = true;
            MetaMenu.Tap(overview, "startButton");
            run.RunUntil(() => OutpostRun.Find<PopupView>() != null, "the maintenance popup");
            // The extra half second lets any second popup appear before Assert.Single requires
            // exactly one.
            run.RunFor(0.5f);
            PopupView popup = Assert.Single(OutpostRun.FindAll<PopupView>());
            Assert.Contains(popup.GetComponentsInChildren<TMPro.TMP_Text>(), text => text.text == "Maintenance");
            // The refused start leaves the slot Default and asks for no quit.
            Assert.Equal(RewardState.Default, slot.Reward.State);
            Assert.False(Host.QuitRequested);
        }

        [Fact]
        public void ForcingWithoutEnoughHardCurrencyOffersTheShop()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start(user =>
            {
                user.HardCurrency = 0;
                // An unlock end ten minutes ahead puts the slot in Unlocking from the start, so
                // its overview offers buy.
                user.Rewards.Single(r => r.Type == "default").UnlockEndDate = DateTime.UtcNow.AddMinutes(10);
            });
            DefaultRewardView slot = OutpostRun.Find<DefaultRewardView>();
            Assert.Equal(RewardState.Unlocking, slot.Reward.State);
            MetaMenu.Tap(slot, "unlockingRewardView/button");
            MetaMenu.Tap(Overview(run), "buyButton");
            run.RunUntil(() => OutpostRun.Find<PopupView>() != null, "the unaffordable popup");
            MetaMenu.Tap(OutpostRun.Find<PopupView>(), "optionButtons1");
            run.RunUntil(() => OutpostView.Instance.CurrentRootPanel == RootPanel.Shop, "the shop page");
            Assert.Equal(RewardState.Unlocking, slot.Reward.State);
            // Declining into the shop spends nothing and opens no contents.
            Assert.Equal(0u, Menu.User(run).HardCurrency);
            Assert.Null(OutpostRun.Find<RewardOpenPanelView>());
        }

        [Fact]
        public void TheFreeCrateCountsDownThenOpensAndTheVictoryCrateCoolsDown()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start(user =>
            {
                // The countdown ends two seconds after set-up, and the button is waited on for up
                // to 8 seconds.
                user.Rewards.Single(r => r.Type == "free").UnlockEndDate = DateTime.UtcNow.AddSeconds(2);
                // The victory crate is already unlocked, since its end date is now; the
                // post-increment takes the next free id and moves NextRewardId past it.
                user.Rewards.Add(new UserReward { Id = user.NextRewardId++, RewardId = "reward_key", Type = "victory", UnlockEndDate = DateTime.UtcNow, UserLevel = 1 });
                user.VictoryRewardPoints = 10;
            });
            FreeRewardPanelView free = OutpostRun.Find<FreeRewardPanelView>();
            Assert.False(Menu.Interactable(free, "button"));
            run.RunUntil(() => Menu.Interactable(free, "button"), "the free crate's countdown", 8f);
            uint freeId = AppUser.Instance.FreeReward.Id;
            MetaMenu.Tap(free, "button");
            run.RunUntil(() => OutpostRun.Find<RewardOpenPanelView>() != null, "the free crate's contents");
            // Opening hands out a new free crate with a different id, and its button goes back to
            // non-interactable.
            Assert.NotEqual(freeId, AppUser.Instance.FreeReward.Id);
            Assert.False(Menu.Interactable(free, "button"));
            // The contents panel is destroyed instead of tapped through; Unity destroys at the end
            // of a frame, so the short run lets that happen.
            UnityEngine.Object.Destroy(OutpostRun.Find<RewardOpenPanelView>().gameObject);
            run.RunFor(0.1f);

            VictoryRewardPanelView victory = OutpostRun.Find<VictoryRewardPanelView>();
            MetaMenu.Tap(victory, "button");
            run.RunUntil(() => OutpostRun.Find<RewardOpenPanelView>() != null, "the victory crate's contents");
            // The victory slot empties and its cooldown shows close to an hour, as either 1h or
            // 59m.
            Assert.Null(AppUser.Instance.VictoryReward);
            Assert.True(MetaMenu.Part<Transform>(victory, "rewardCooldownContainer").gameObject.activeSelf);
            Assert.Matches("^(1h|59m)", MetaMenu.Part<TMPro.TMP_Text>(victory, "rewardCooldownTime").text.Trim());
            MetaMenu.NoException(run);
        }

        private static CrateOverviewView Overview(OutpostRun run)
        {
            // The overview may appear only after some frames, so the helper waits for it before
            // returning it.
            run.RunUntil(() => OutpostRun.Find<CrateOverviewView>() != null, "the crate overview");
            return OutpostRun.Find<CrateOverviewView>();
        }
    }
}
