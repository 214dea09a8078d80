// Stand-in for the Outpost backend (game server not rebuilt): the backend's rules over a user, read from the data folder:
// new users, user levels, crates (unlock, force cost, contents rolled from the crate's progressions), mercenary xp and
// upgrades, quests (contracts: generation, progress, claim, cooldown, skip) and the contract crate. Callers hold the
// user store's lock.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OutpostServer
{
    internal sealed class Economy
    {
        private readonly GameData data;
        private readonly Random random = new Random();

        public Economy(GameData data)
        {
            this.data = data;
        }

        private GameModel Model => data.Model;
        private ServerRules Rules => data.Rules;

        // Users ///////////////////////////////////////////////////////////////////////////////////////////////////////

        public void SetUpNewUser(User user, DateTime now)
        {
            user.SoftCurrency = Rules.NewUser.SoftCurrency;
            user.HardCurrency = Rules.NewUser.HardCurrency;
            foreach (ModelClass cmClass in Model.Classes.Where(c => c.Initial).OrderBy(c => c.Index))
            {
                user.Mercenaries.Add(new UserMercenary { Id = user.NextMercenaryId++, ClassId = cmClass.Id });
            }

            AddReward(user, Rules.NewUser.FreeRewardId, now);
            foreach (string rewardId in Rules.NewUser.DefaultRewardIds)
            {
                AddReward(user, rewardId, now);
            }

            EnsureQuests(user, now);
        }

        // Adds xp to the user; each level reached grants its contract points (Config.LevelUpgradeQuestRewardPoints)
        public void AddUserXp(User user, uint xp)
        {
            user.Xp += xp;
            uint level = Model.UserLevelForXp(user.Xp);
            while (user.Level < level)
            {
                user.Level++;
                int[] points = data.Config.LevelUpgradeQuestRewardPoints;
                int index = (int)user.Level - 2;
                if (index >= 0 && points.Length > 0)
                {
                    user.QuestRewardPoints += (uint)points[Math.Min(index, points.Length - 1)];
                }
            }
        }

        public void AddMedals(User user, int medals)
        {
            user.Medals = (uint)Math.Max(0, (int)user.Medals + medals);
            user.ArenaIndex = Math.Max(user.ArenaIndex, Model.ArenaIndexForMedals(user.Medals));
        }

        // Mercenaries /////////////////////////////////////////////////////////////////////////////////////////////////

        // The reason a mercenary cannot be upgraded now, or null; cost is the soft currency the upgrade takes
        public string UpgradeRefusal(User user, UserMercenary mercenary, out uint cost)
        {
            cost = 0;
            ModelRarity rarity = Model.Rarity(Model.Class(mercenary.ClassId)?.RarityId);
            if (rarity == null || mercenary.Level >= rarity.LevelXp.Length)
            {
                return "max_level";
            }

            if (mercenary.Xp < rarity.LevelXp[mercenary.Level])
            {
                return "not_enough_xp";
            }

            cost = (uint)rarity.UpgradeSoftCurrencyCost[Math.Min((int)mercenary.Level - 1, rarity.UpgradeSoftCurrencyCost.Length - 1)];
            return user.SoftCurrency < cost ? "not_enough_soft_currency" : null;
        }

        public void Upgrade(User user, UserMercenary mercenary, uint cost)
        {
            ModelRarity rarity = Model.Rarity(Model.Class(mercenary.ClassId).RarityId);
            int[] increments = rarity.UpgradeUserXpIncrement;
            uint userXp = increments.Length == 0 ? 0 : (uint)increments[Math.Min((int)mercenary.Level - 1, increments.Length - 1)];
            user.SoftCurrency -= cost;
            mercenary.Level++;
            AddUserXp(user, userXp);
        }

        // Adds mercenary xp (a new class joins the user); returns whether the class is new
        public bool AddMercenaryXp(User user, string classId, uint xp, List<UserMercenary> changed)
        {
            UserMercenary mercenary = user.MercenaryByClass(classId);
            bool isNew = mercenary == null;
            if (isNew)
            {
                mercenary = new UserMercenary { Id = user.NextMercenaryId++, ClassId = classId };
                user.Mercenaries.Add(mercenary);
            }

            mercenary.Xp += xp;
            if (!changed.Contains(mercenary))
            {
                changed.Add(mercenary);
            }

            return isNew;
        }

        // Rewards /////////////////////////////////////////////////////////////////////////////////////////////////////

        public UserReward AddReward(User user, string rewardId, DateTime now)
        {
            ModelReward model = Model.Reward(rewardId);
            if (model == null)
            {
                return null;
            }

            var reward = new UserReward { Id = user.NextRewardId++, RewardId = rewardId, Type = model.Type, UserLevel = user.Level };
            // a free crate unlocks by itself; a victory crate is ready at once; a default crate waits to be started
            if (model.Type == "free" || model.Type == "victory")
            {
                reward.UnlockEndDate = now.AddSeconds(model.UnlockTime);
            }

            user.Rewards.Add(reward);
            return reward;
        }

        // Time checks allow the client's clock (set from the config's ServerTime) to run this much ahead
        public static readonly TimeSpan ClockSlack = TimeSpan.FromSeconds(2);

        public static bool IsUnlocked(UserReward reward, DateTime now) => reward.UnlockEndDate != DateTime.MinValue && reward.UnlockEndDate <= now + ClockSlack;

        // As the client's Reward.ForceHardCurrencyCost: the minutes still to wait (the whole unlock time when it has
        // not started) times the crate's force factor, rounded up; nothing once unlocked
        public uint ForceCost(UserReward reward, DateTime now)
        {
            ModelReward model = Model.Reward(reward.RewardId);
            if (model == null || IsUnlocked(reward, now))
            {
                return 0;
            }

            double minutes = reward.UnlockEndDate == DateTime.MinValue ? model.UnlockTime / 60.0 : (reward.UnlockEndDate - now).TotalMinutes;
            return (uint)Math.Ceiling(minutes * model.ForceHardCurrencyFactor);
        }

        // Rolls a crate's contents for the user's arena and gives them to the user
        public RewardContentData Open(User user, string rewardId, List<UserMercenary> changed)
        {
            ModelReward model = Model.Reward(rewardId);
            uint arena = user.ArenaIndex;
            var content = new RewardContentData
            {
                SoftCurrency = Roll(model.MinSoftCurrencyId, model.MaxSoftCurrencyId, arena),
                HardCurrency = Roll(model.MinHardCurrencyId, model.MaxHardCurrencyId, arena)
            };

            var cards = new List<(string ClassId, uint Xp)>();
            for (int i = 0; i < model.ClassRarityIds.Length; i++)
            {
                uint min = (uint)Model.ProgressionValue(At(model.MinRarityClassesIds, i), arena);
                uint max = (uint)Model.ProgressionValue(At(model.MaxRarityClassesIds, i), arena);
                float bias = i < model.ClassRarityRandomBiases.Length ? model.ClassRarityRandomBiases[i] : 0;
                uint count = max > min && random.NextDouble() < bias ? (uint)random.Next((int)min, (int)max + 1) : min;
                List<ModelClass> candidates = Model.Classes
                    .Where(c => c.RarityId == model.ClassRarityIds[i] && c.MinArenaIndex <= arena && !c.IsMystery).ToList();
                for (uint n = 0; n < count && candidates.Count > 0; n++)
                {
                    ModelClass pick = candidates[random.Next(candidates.Count)];
                    candidates.Remove(pick);
                    cards.Add((pick.Id, Roll(At(model.MinRarityMercenaryXpIds, i), At(model.MaxRarityMercenaryXpIds, i), arena)));
                }
            }

            for (int i = 0; i < model.ForcedClassIds.Length; i++)
            {
                cards.Add((model.ForcedClassIds[i], i < model.ForcedClassXps.Length ? (uint)model.ForcedClassXps[i] : 1));
            }

            uint maxXp = string.IsNullOrEmpty(model.MaxMercenaryXpId) ? uint.MaxValue : (uint)Model.ProgressionValue(model.MaxMercenaryXpId, arena);
            content.Mercenaries = cards.GroupBy(c => c.ClassId)
                .Select(g => new RewardMercenaryData { ClassId = g.Key, Xp = Math.Max(1, Math.Min(maxXp, (uint)g.Sum(c => c.Xp))) })
                .ToArray();

            user.SoftCurrency += content.SoftCurrency;
            user.HardCurrency += content.HardCurrency;
            foreach (RewardMercenaryData card in content.Mercenaries)
            {
                card.IsNew = AddMercenaryXp(user, card.ClassId, card.Xp, changed);
            }

            return content;
        }

        private uint Roll(string minId, string maxId, uint arena)
        {
            int min = (int)Math.Round(Model.ProgressionValue(minId, arena));
            int max = Math.Max(min, (int)Math.Round(Model.ProgressionValue(maxId, arena)));
            return (uint)Math.Max(0, random.Next(min, max + 1));
        }

        private static string At(string[] ids, int index) => index < ids.Length ? ids[index] : null;

        // Quests //////////////////////////////////////////////////////////////////////////////////////////////////////

        public void EnsureQuests(User user, DateTime now)
        {
            while (user.Quests.Count < Rules.QuestCount)
            {
                user.Quests.Add(NewQuest(user, now, null));
            }
        }

        // A new quest of a kind the user does not have yet (if there is one)
        public UserQuest NewQuest(User user, DateTime now, UserQuest replaced)
        {
            var taken = new HashSet<string>(user.Quests.Where(q => q != replaced).Select(q => q.Template.Type));
            if (replaced != null)
            {
                taken.Add(replaced.Template.Type);
            }

            List<QuestTemplate> pool = Rules.QuestTemplates.Where(t => !taken.Contains(t.Type)).ToList();
            if (pool.Count == 0)
            {
                pool = Rules.QuestTemplates.ToList();
            }

            return new UserQuest
            {
                QuestId = user.NextQuestId++,
                Template = pool[random.Next(pool.Count)],
                CreationDate = now,
                SkipTimeoutEndDate = now.AddSeconds(Rules.QuestRules.SkipTimeout)
            };
        }

        public void ReplaceQuest(User user, UserQuest old, UserQuest fresh)
        {
            user.Quests[user.Quests.IndexOf(old)] = fresh;
        }

        // As the client's Quest.ForceSkipCurrencyCost: the skip factor per minute left of the skip timeout, at least the minimum
        public uint ForceSkipCost(UserQuest quest, DateTime now)
        {
            double minutes = Math.Max(0, (quest.SkipTimeoutEndDate - now).TotalMinutes);
            uint cost = (uint)Math.Ceiling(minutes * Rules.QuestRules.SkipCostFactor);
            return Math.Max(cost, Rules.QuestRules.SkipMinimumCost);
        }

        // Advances the user's open quests of a type; returns how many it finished
        public int ProgressQuests(User user, string type, uint amount, Func<UserQuest, bool> filter = null)
        {
            int finished = 0;
            if (amount == 0)
            {
                return 0;
            }

            foreach (UserQuest quest in user.Quests.Where(q => q.Template.Type == type && !q.IsClaimed && !q.IsFinished))
            {
                if (filter != null && !filter(quest))
                {
                    continue;
                }

                quest.Progression = Math.Min(quest.Template.Goals, quest.Progression + amount);
                if (quest.IsFinished)
                {
                    finished++;
                }
            }

            return finished;
        }

        // When the user's contract points reach the target, the contract crate is opened for them (its contents become
        // pending rewards on the client) and the points start over
        public List<(string RewardId, RewardContentData Content)> ContractRewards(User user, List<UserMercenary> changed)
        {
            var rewards = new List<(string, RewardContentData)>();
            while (Rules.TargetRewardPoints > 0 && user.QuestRewardPoints >= Rules.TargetRewardPoints)
            {
                user.QuestRewardPoints -= Rules.TargetRewardPoints;
                rewards.Add((Rules.ContractRewardId, Open(user, Rules.ContractRewardId, changed)));
            }

            return rewards;
        }
    }
}
