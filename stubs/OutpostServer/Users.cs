// Stand-in for the Outpost backend (game server not rebuilt): the users, kept in memory (and, when a file is given,
// written there after each change and read back at start, so a client that kept its id and uid can sign in again).
// A user has an id, a uid (the device's secret) and a session token; currencies, xp and level, medals and arena;
// mercenaries; rewards (crates); quests (contracts). All access goes through the store's lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace OutpostServer
{
    public class UserMercenary
    {
        public uint Id;
        public string ClassId;
        public uint Xp, Level = 1, Medals;
    }

    public class UserReward
    {
        public uint Id;
        public string RewardId, Type;
        public DateTime UnlockEndDate;   // MinValue: not unlocking
        public uint UserLevel;
    }

    public class UserQuest
    {
        public uint QuestId;
        public QuestTemplate Template;
        public uint Progression;
        public DateTime CreationDate, SkipTimeoutEndDate, CooldownEndDate;   // CooldownEndDate MinValue: not claimed

        public bool IsFinished => Progression >= Template.Goals;
        public bool IsClaimed => CooldownEndDate != DateTime.MinValue;
    }

    public class User
    {
        public uint Id;
        public string Uid, Token, PublicId, Name = string.Empty, DeviceId, PlatformUserId = string.Empty, PlatformUserName = string.Empty;
        public string PlatformId, LanguageId, NotificationToken;
        public int TimeZone, BuildVersion;
        public uint SoftCurrency, HardCurrency, Xp, Level = 1, Elo = 1000, ArenaIndex, Medals, Games;
        public bool TutorialComplete, Banned;
        public uint VictoryRewardPoints, QuestRewardPoints;
        public DateTime VictoryRewardDate;
        public List<UserMercenary> Mercenaries = new List<UserMercenary>();
        public List<UserReward> Rewards = new List<UserReward>();
        public List<UserQuest> Quests = new List<UserQuest>();
        public uint NextMercenaryId = 1, NextRewardId = 1, NextQuestId = 1;

        public UserMercenary MercenaryByClass(string classId) => Mercenaries.FirstOrDefault(m => m.ClassId == classId);
    }

    public sealed class UserStore
    {
        private class Saved
        {
            public uint NextUserId;
            public List<User> Users;
        }

        private readonly string file;
        private readonly Dictionary<uint, User> users = new Dictionary<uint, User>();
        private uint nextUserId = 1;

        public UserStore(string file)
        {
            this.file = string.IsNullOrEmpty(file) ? null : Path.GetFullPath(file);
            if (this.file != null && File.Exists(this.file))
            {
                Saved saved = Json.Read<Saved>(File.ReadAllText(this.file));
                foreach (User user in saved.Users ?? new List<User>())
                {
                    users[user.Id] = user;
                }

                nextUserId = Math.Max(saved.NextUserId, users.Keys.DefaultIfEmpty(0u).Max() + 1);
            }
        }

        public object Lock { get; } = new object();

        // The user who signed in last: the session of a client that keeps no cookie
        public User LastSignedIn { get; set; }

        public IEnumerable<User> All => users.Values;

        public User Get(uint id) => users.TryGetValue(id, out User user) ? user : null;

        public User ByToken(string token) => string.IsNullOrEmpty(token) ? null : users.Values.FirstOrDefault(u => u.Token == token);

        public User ByPlatformUserId(string platformUserId) =>
            string.IsNullOrEmpty(platformUserId) ? null : users.Values.FirstOrDefault(u => u.PlatformUserId == platformUserId);

        public User Create()
        {
            var user = new User
            {
                Id = nextUserId++,
                Uid = NewSecret(16),
                Token = NewSecret(24),
                PublicId = NewSecret(6).ToUpperInvariant()
            };
            users[user.Id] = user;
            return user;
        }

        // A new session token for each sign-in
        public void NewToken(User user)
        {
            user.Token = NewSecret(24);
        }

        public void Save()
        {
            if (file == null)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string temp = file + ".tmp";
            File.WriteAllText(temp, Json.Write(new Saved { NextUserId = nextUserId, Users = users.Values.ToList() }));
            File.Move(temp, file, true);
        }

        private static string NewSecret(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
    }
}
