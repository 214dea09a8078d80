/*
 * Tests the contracts panel against the backend's stored user, which MetaMenu.Start's callback
 * changes before the client logs in. The first test finishes contract 0 with points just short of
 * the crate target and gives the claimed contract 2 a one-second cooldown. It waits for that
 * contract to renew, then claims contract 0 and checks the crate reveal, the currencies and the
 * points on both sides. The second test skips one contract for hard currency and one whose skip
 * timeout is over for nothing, each through the Skip helper. The third checks that an unfinished
 * contract hides its claim part and that a claim the backend refuses changes nothing.
 */
using System;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.UI.Components;
using UnityEngine;
using Xunit;

namespace Outpost.Tests.Menu
{
    // The contracts panel lists, claims, renews and skips contracts; the contract crate opens.
    public class ContractTests
    {
        [Fact]
        public void AFinishedContractIsClaimedItsCrateOpenedAndAClaimedOneRenewed()
        {
            if (Isolated.Run(this)) return;

            // Set inside the setUp callback, so it holds the stored quest's id from before any
            // renewal replaces it.
            uint renewedId = 0;
            using OutpostRun run = MetaMenu.Start(user =>
            {
                renewedId = user.Quests[2].QuestId;   // read before the client starts: it may renew the quest while it logs in
                user.Quests[0].Progression = user.Quests[0].Template.Goals;
                // Example: if the template gives 10 points, this sets 95; the claim adds 10 to
                // reach 105, and the crate's 100 leaves the 5 asserted after the claim.
                user.QuestRewardPoints = 105 - user.Quests[0].Template.QuestPoints;   // the claim reaches the target (100)
                user.Quests[2].CooldownEndDate = DateTime.UtcNow.AddSeconds(1);   // claimed, its cooldown ends in a second
                user.Mercenaries.RemoveAll(m => m.ClassId != "class_1");   // the crate's first card, a common one, is new
                // With only class_1 mercenaries left, the first becomes class_2, so a class count
                // above one after the claim shows that the crate added a class.
                user.Mercenaries[0].ClassId = "class_2";
            });
            OutpostServer.User stored = Menu.User(run);
            // Waits up to 8 seconds for the backend to swap out the renewed quest id, then waits
            // for the client's copy to follow; the one-second cooldown ends well inside that time.
            run.RunUntil(() => stored.Quests.All(q => q.QuestId != renewedId), "quest/renew once the cooldown ends", 8f);
            run.RunUntil(() => AppUser.Instance.Quests.All(q => q.QuestId != renewedId), "the renewed contract");

            // Single fails unless exactly one contract is finished, which makes contract 0 the one
            // claimed.
            QuestItemView finished = OutpostRun.FindAll<QuestItemView>().Single(v => v.Quest.IsFinished);
            uint gold = AppUser.Instance.SoftCurrency;
            MetaMenu.Tap(finished, "completeGameObject/claimButton");
            // the contract crate (reward_quest, ShowReward false) reveals its first mercenary, a new one
            run.RunUntil(() => OutpostRun.Find<MercenaryRevealPanelView>() != null, "the contract crate's new mercenary");
            Assert.True(AppUser.Instance.MercenaryClassMap.Count > 1);   // a common class joins class_2
            Assert.Equal(5u, AppUser.Instance.QuestPoints);   // less the 100 the crate took
            Assert.True(AppUser.Instance.SoftCurrency > gold);
            // After the claim, the client's soft currency must equal the stored user's.
            Assert.Equal(stored.SoftCurrency, AppUser.Instance.SoftCurrency);
            MercenaryRevealPanelView reveal = OutpostRun.Find<MercenaryRevealPanelView>();
            // The close part is tapped only once it is shown, because MetaMenu.Tap asserts that
            // the part is active in the hierarchy.
            run.RunUntil(() => MetaMenu.Part<Transform>(reveal, "closeButtonGameObject").gameObject.activeSelf, "the reveal's close button");
            MetaMenu.Tap(reveal, "closeButtonGameObject");
            run.RunFor(0.1f);
            Assert.True(reveal == null);
            QuestItemView claimed = OutpostRun.FindAll<QuestItemView>().Single(v => v.Quest.IsClaimed);
            // After the reveal closes, the claimed contract shows its cooldown state.
            Assert.True(MetaMenu.Part<Transform>(claimed, "cooldownStateGameObject").gameObject.activeSelf);
            MetaMenu.NoException(run);
        }

        [Fact]
        public void TheSkipPopupSkipsAContractForHardCurrencyOrForNothingOnceItsTimeoutIsOver()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start(user => user.Quests[1].SkipTimeoutEndDate = DateTime.UtcNow.AddMinutes(-1));
            run.RunUntil(() => OutpostRun.FindAll<QuestItemView>().Length == 3, "the contracts");
            OutpostServer.User stored = Menu.User(run);
            uint forcedId = stored.Quests[0].QuestId, freeId = stored.Quests[1].QuestId;
            // The cost is read before the skip, because the skipped quest leaves
            // AppUser.Instance.Quests.
            uint cost = AppUser.Instance.Quests.Single(q => q.QuestId == forcedId).ForceSkipCurrencyCost;
            uint hardCurrency = AppUser.Instance.HardCurrency;

            Skip(run, forcedId);
            run.RunUntil(() => AppUser.Instance.Quests.All(q => q.QuestId != forcedId), "quest/skip/force");
            // Hard currency falls by exactly the force cost, on the client and in the stored user
            // alike.
            Assert.Equal(hardCurrency - cost, AppUser.Instance.HardCurrency);
            Assert.Equal(stored.HardCurrency, AppUser.Instance.HardCurrency);

            Skip(run, freeId);
            run.RunUntil(() => AppUser.Instance.Quests.All(q => q.QuestId != freeId), "quest/skip");
            // The free skip leaves the stored hard currency where the forced skip put it.
            Assert.Equal(hardCurrency - cost, stored.HardCurrency);
            // Each skipped contract is replaced, so the panel still shows three, and the quest ids
            // on both sides match once sorted.
            Assert.Equal(3, OutpostRun.FindAll<QuestItemView>().Length);
            Assert.Equal(stored.Quests.Select(q => q.QuestId).OrderBy(id => id), AppUser.Instance.Quests.Select(q => q.QuestId).OrderBy(id => id));
            MetaMenu.NoException(run);
        }

        // A tap on the contract opens its skip popup, whose skip button skips it
        private static void Skip(OutpostRun run, uint questId)
        {
            // A tap on the contract's active state part opens its skip popup.
            MetaMenu.Tap(OutpostRun.FindAll<QuestItemView>().Single(v => v.Quest.QuestId == questId), "activeStateGameObject");
            QuestSkipView popup = OutpostRun.Find<QuestSkipView>();
            Assert.True(Menu.Interactable(popup, "skipButton"));
            MetaMenu.Tap(popup, "skipButton");
            run.RunFor(0.1f);
            // The skip closes the popup, and the destroyed popup then compares equal to null.
            Assert.True(popup == null);
        }

        [Fact]
        public void AContractNotFinishedCannotBeClaimed()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start(user => user.Quests[0].Progression = user.Quests[0].Template.Goals);
            run.RunUntil(() => OutpostRun.FindAll<QuestItemView>().Length == 3, "the contracts");
            QuestItemView unfinished = OutpostRun.FindAll<QuestItemView>().First(v => !v.Quest.IsFinished);
            Assert.False(MetaMenu.Part<Transform>(unfinished, "completeGameObject").gameObject.activeSelf);

            // Finished here, not on the backend (stale): quest/claim is refused, the error popup offers a retry
            QuestItemView finished = OutpostRun.FindAll<QuestItemView>().Single(v => v.Quest.IsFinished);
            // The stored user is changed under the same lock MetaMenu.Start holds while it sets up
            // the user.
            lock (run.Backend.Users.Lock)
            {
                // Only the backend loses the progress; the client still shows contract 0 as
                // finished and lets it be claimed.
                Menu.User(run).Quests[0].Progression = 0;
            }
            uint gold = AppUser.Instance.SoftCurrency;
            MetaMenu.Tap(finished, "completeGameObject/claimButton");
            // The claim button turns non-interactable right after the tap, before the refusal
            // comes back.
            Assert.False(Menu.Interactable(finished, "completeGameObject/claimButton"));
            run.RunUntil(() => OutpostRun.Find<PopupView>() != null, "the error popup");
            // After the refusal, gold, the stored claimed flag and the absence of any reveal all
            // show that nothing changed.
            Assert.Equal(gold, AppUser.Instance.SoftCurrency);
            Assert.False(Menu.User(run).Quests[0].IsClaimed);
            Assert.Null(OutpostRun.Find<MercenaryRevealPanelView>());
        }
    }
}
