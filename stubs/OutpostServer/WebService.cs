// Stand-in for the Outpost backend (game server not rebuilt): the web service. Answers every route the client registers
// (config, model, user, quest, reward, mercenary, game/server, news, shop) and serves the static files (maps, asset bundles) under
// /static. Request bodies are the JSON of the client's WebServiceRequestData types (or form fields holding JSON);
// answers are the JSON the route's mapped type reads. The session is the token given at sign-in: sent back as a cookie
// (or an "Authorization: Bearer" header); a client that keeps neither is taken to be the user who signed in last.
// Errors: 400 for a request the rules refuse (body: the reason), 401 without a session, 404 for an unknown route or item,
// and the config's custom status code with "maintenance" or "ban" as the body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Web;

namespace OutpostServer
{
    internal sealed class WebService
    {
        public const string SessionCookie = "outpost_session";

        private readonly Backend backend;
        private readonly GameData data;
        private readonly UserStore users;
        private readonly Economy economy;

        public WebService(Backend backend)
        {
            this.backend = backend;
            data = backend.Data;
            users = backend.Users;
            economy = backend.Economy;
        }

        private sealed class RouteError : Exception
        {
            public RouteError(int status, string message) : base(message)
            {
                Status = status;
            }

            public int Status { get; }
        }

        // A request body: a JSON object, or form fields whose values are JSON (merged)
        private sealed class Body
        {
            private readonly Dictionary<string, JsonElement> fields = new Dictionary<string, JsonElement>(StringComparer.Ordinal);

            public Body(HttpRequest request)
            {
                string text = request.BodyText.Trim();
                if (text.Length == 0)
                {
                    return;
                }

                if (text.StartsWith("{"))
                {
                    Merge(text);
                    return;
                }

                foreach (string pair in text.Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    string key = HttpUtility.UrlDecode(eq >= 0 ? pair.Substring(0, eq) : pair);
                    string value = eq >= 0 ? HttpUtility.UrlDecode(pair.Substring(eq + 1)) : string.Empty;
                    if (value.TrimStart().StartsWith("{"))
                    {
                        Merge(value);
                    }
                    else
                    {
                        fields[key] = JsonDocument.Parse(JsonSerializer.Serialize(value)).RootElement.Clone();
                    }
                }
            }

            private void Merge(string json)
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    {
                        fields[property.Name] = property.Value.Clone();
                    }
                }
            }

            public string Str(string name) =>
                fields.TryGetValue(name, out JsonElement e) ? (e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.ToString()) : null;

            public uint UInt(string name) =>
                fields.TryGetValue(name, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetUInt32(out uint v) ? v
                : uint.TryParse(Str(name), out uint parsed) ? parsed : throw new RouteError(400, $"missing {name}");

            public int Int(string name, int fallback = 0) =>
                fields.TryGetValue(name, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : fallback;
        }

        public HttpResponse Handle(HttpRequest request)
        {
            string path = request.Path.Trim('/');
            try
            {
                HttpResponse response = Route(path, request);
                return response;
            }
            catch (RouteError e)
            {
                return HttpResponse.Text(e.Message, e.Status);
            }
            catch (JsonException e)
            {
                return HttpResponse.Text("bad json: " + e.Message, 400);
            }
        }

        private HttpResponse Route(string path, HttpRequest request)
        {
            DateTime now = DateTime.UtcNow;
            string[] parts = path.Split('/');

            // Open to everyone, in maintenance too
            switch (parts[0])
            {
                case "config" when parts.Length == 2 && int.TryParse(parts[1], out _):
                    return HttpResponse.Json(data.ConfigJson(backend.HttpBaseUri, now));
                case "model" when parts.Length == 2 && int.TryParse(parts[1], out _):
                    return HttpResponse.Json(data.ModelJson);
                case "static":
                    return Static(parts);
                case "links" when parts.Length == 2:
                    return HttpResponse.Text($"Outpost on {parts[1]}", 200);
            }

            if (data.Rules.Maintenance)
            {
                throw new RouteError(data.CommandErrorStatus, "maintenance");
            }

            var body = new Body(request);
            lock (users.Lock)
            {
                switch (path)
                {
                    case "user/check/platform":
                        return Ok(new { Exists = users.ByPlatformUserId(body.Str("PlatformUserId")) != null });
                    case "user/auth":
                        return Auth(body);
                    case "user/create":
                        return Create(body, now);
                    case "news":
                        return HttpResponse.Json("{\"News\":" + data.Rules.News.GetRawText() + "}");
                }

                User user = SessionUser(request);
                if (user.Banned)
                {
                    throw new RouteError(data.CommandErrorStatus, "ban");
                }

                HttpResponse response = UserRoute(path, user, body, now);
                users.Save();
                return response;
            }
        }

        private HttpResponse UserRoute(string path, User user, Body body, DateTime now)
        {
            switch (path)
            {
                case "user/update/name":
                    return UpdateName(user, body);
                case "user/update/platform":
                    return UpdatePlatform(user, body);
                case "user/update/notifications":
                    user.NotificationToken = body.Str("Token");
                    return Ok(new { });
                case "user/tutorial/complete":
                {
                    var before = new UserSnapshot(user);
                    user.TutorialComplete = true;
                    return Ok(new { UserUpdateData = before.Diff(user) });
                }
                case "quest":
                    economy.EnsureQuests(user, now);
                    return Ok(new { Quests = QuestList(user), user.QuestRewardPoints, TargetRewardPoints = data.Rules.TargetRewardPoints });
                case "quest/claim":
                    return QuestClaim(user, body, now);
                case "quest/renew":
                    return QuestReplace(user, body, now, "renew");
                case "quest/skip":
                    return QuestReplace(user, body, now, "skip");
                case "quest/skip/force":
                    return QuestReplace(user, body, now, "force");
                case "reward/unlock":
                    return RewardUnlock(user, body, now);
                case "reward/force/cost":
                {
                    UserReward reward = FindReward(user, body);
                    return Ok(new { RewardId = reward.Id, HardCurrencyCost = economy.ForceCost(reward, now) });
                }
                case "reward/force":
                    return RewardOpen(user, body, now, true);
                case "reward/open":
                    return RewardOpen(user, body, now, false);
                case "mercenary/upgrade":
                    return MercenaryUpgrade(user, body);
                case "game/server":
                    return Ok(new { HostIPV4 = backend.GameHost, HostIPV6 = string.Empty, TcpPort = (uint)backend.TcpPort, UdpPort = (uint)backend.UdpPort });
                case "shop":
                case "shop/soft/amount":
                    return Ok(new
                    {
                        SoftProducts = data.Rules.Shop.SoftProducts,
                        HardProducts = data.Rules.Shop.HardProducts,
                        RewardProducts = data.Rules.Shop.RewardProducts.Select(id => new { RewardId = id, Price = RewardPrice(id) }).ToArray()
                    });
                case "shop/soft":
                    return ShopSoft(user, body);
                case "shop/reward":
                    return ShopReward(user, body, now);
                case "shop/mercenary":
                    return ShopMercenary(user, body);
                case "shop/hard":
                    // in-app purchases go through the store, which answers unpaid here
                    throw new RouteError(402, "unpaid");
                default:
                    throw new RouteError(404, "no route " + path);
            }
        }

        // Sign-in /////////////////////////////////////////////////////////////////////////////////////////////////////

        private HttpResponse Auth(Body body)
        {
            // Mode 2: platform credentials; 1: id and session token; otherwise id and uid
            User user;
            switch (body.Int("Mode"))
            {
                case 2:
                    user = users.ByPlatformUserId(body.Str("PlatformUserId"));
                    break;
                case 1:
                    user = users.Get(body.UInt("Id"));
                    user = user != null && user.Token == body.Str("Token") ? user : null;
                    break;
                default:
                    user = users.Get(body.UInt("Id"));
                    user = user != null && user.Uid == body.Str("Uid") ? user : null;
                    break;
            }

            if (user == null)
            {
                return Ok(new { Auth = false });
            }

            if (user.Banned)
            {
                throw new RouteError(data.CommandErrorStatus, "ban");
            }

            user.TimeZone = body.Int("TimeZone", user.TimeZone);
            user.BuildVersion = body.Int("BuildVersion", user.BuildVersion);
            users.NewToken(user);
            economy.EnsureQuests(user, DateTime.UtcNow);
            return SignedIn(user);
        }

        private HttpResponse Create(Body body, DateTime now)
        {
            User user = users.Create();
            string platformUserId = body.Str("PlatformUserId");
            if (!string.IsNullOrEmpty(platformUserId) && users.ByPlatformUserId(platformUserId) == null)
            {
                user.PlatformUserId = platformUserId;
                user.PlatformUserName = body.Str("PlatformUserName") ?? string.Empty;
            }

            user.DeviceId = body.Str("DeviceId");
            user.PlatformId = body.Str("PlatformId");
            user.LanguageId = body.Str("LanguageId");
            user.TimeZone = body.Int("TimeZone");
            user.BuildVersion = body.Int("BuildVersion");
            economy.SetUpNewUser(user, now);
            return SignedIn(user);
        }

        private HttpResponse SignedIn(User user)
        {
            users.LastSignedIn = user;
            users.Save();
            HttpResponse response = Ok(UserResponses.Profile(user));
            response.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", $"{SessionCookie}={user.Token}; Path=/; HttpOnly"));
            return response;
        }

        private User SessionUser(HttpRequest request)
        {
            string token = request.Cookie(SessionCookie);
            string authorization = request.Header("Authorization");
            if (token == null && authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                token = authorization.Substring(7).Trim();
            }

            User user = token != null ? users.ByToken(token) : users.LastSignedIn;
            return user ?? throw new RouteError(401, "not signed in");
        }

        private HttpResponse UpdateName(User user, Body body)
        {
            string name = (body.Str("Name") ?? string.Empty).Trim();
            if (name.Length < 3 || name.Length > 16)
            {
                throw new RouteError(400, "name must have 3 to 16 characters");
            }

            user.Name = name;
            return Ok(new { user.Name });
        }

        private HttpResponse UpdatePlatform(User user, Body body)
        {
            string platformUserId = body.Str("PlatformUserId") ?? string.Empty;
            User holder = users.ByPlatformUserId(platformUserId);
            if (holder != null && holder != user)
            {
                // the platform account moves to this user
                holder.PlatformUserId = string.Empty;
                holder.PlatformUserName = string.Empty;
            }

            user.PlatformUserId = platformUserId;
            user.PlatformUserName = body.Str("PlatformUserName") ?? string.Empty;
            return Ok(new { user.PlatformUserId, user.PlatformUserName });
        }

        // Quests //////////////////////////////////////////////////////////////////////////////////////////////////////

        private QuestData[] QuestList(User user) => user.Quests.Select(q => QuestData.From(q, data.Rules.QuestRules)).ToArray();

        private UserQuest FindQuest(User user, Body body)
        {
            uint id = body.UInt("QuestId");
            return user.Quests.FirstOrDefault(q => q.QuestId == id) ?? throw new RouteError(404, "no quest " + id);
        }

        private HttpResponse QuestClaim(User user, Body body, DateTime now)
        {
            UserQuest quest = FindQuest(user, body);
            if (!quest.IsFinished || quest.IsClaimed)
            {
                throw new RouteError(400, quest.IsClaimed ? "already claimed" : "not finished");
            }

            var before = new UserSnapshot(user);
            var changed = new List<UserMercenary>();
            user.SoftCurrency += quest.Template.SoftCurrency;
            user.HardCurrency += quest.Template.HardCurrency;
            user.QuestRewardPoints += quest.Template.QuestPoints;
            quest.CooldownEndDate = now.AddSeconds(data.Rules.QuestRules.Cooldown);
            List<(string RewardId, RewardContentData Content)> rewards = economy.ContractRewards(user, changed);

            return Ok(new
            {
                user.QuestRewardPoints,
                Quests = QuestList(user),
                UserUpdateData = before.Diff(user),
                Mercenaries = changed.Select(MercenaryData.From).ToArray(),
                ContractReward = rewards.Count > 0 ? rewards[0].Content : new RewardContentData(),
                HasContractReward = rewards.Count > 0,
                RewardsData = rewards.Select(r => r.Content).ToArray(),
                RewardIds = rewards.Select(r => r.RewardId).ToArray(),
                HasRewards = rewards.Count > 0
            });
        }

        private HttpResponse QuestReplace(User user, Body body, DateTime now, string how)
        {
            UserQuest quest = FindQuest(user, body);
            var before = new UserSnapshot(user);
            switch (how)
            {
                case "renew":
                    if (!quest.IsClaimed || quest.CooldownEndDate > now + Economy.ClockSlack)
                    {
                        throw new RouteError(400, quest.IsClaimed ? "cooldown not over" : "not claimed");
                    }

                    break;
                case "skip":
                    if (!data.Rules.QuestRules.Skippable || quest.IsClaimed || quest.SkipTimeoutEndDate > now + Economy.ClockSlack)
                    {
                        throw new RouteError(400, "cannot skip yet");
                    }

                    break;
                default:
                    uint cost = economy.ForceSkipCost(quest, now);
                    if (!data.Rules.QuestRules.Skippable || quest.IsClaimed)
                    {
                        throw new RouteError(400, "cannot skip");
                    }

                    if (user.HardCurrency < cost)
                    {
                        throw new RouteError(400, "not_enough_hard_currency");
                    }

                    user.HardCurrency -= cost;
                    break;
            }

            UserQuest fresh = economy.NewQuest(user, now, quest);
            economy.ReplaceQuest(user, quest, fresh);
            QuestData questData = QuestData.From(fresh, data.Rules.QuestRules);
            return how == "force" ? Ok(new { Quest = questData, UserUpdateData = before.Diff(user) }) : Ok(new { Quest = questData });
        }

        // Rewards /////////////////////////////////////////////////////////////////////////////////////////////////////

        private UserReward FindReward(User user, Body body)
        {
            uint id = body.UInt("RewardId");
            return user.Rewards.FirstOrDefault(r => r.Id == id) ?? throw new RouteError(404, "no reward " + id);
        }

        private HttpResponse RewardUnlock(User user, Body body, DateTime now)
        {
            UserReward reward = FindReward(user, body);
            if (reward.Type != "default" || reward.UnlockEndDate != DateTime.MinValue)
            {
                throw new RouteError(400, "already unlocking");
            }

            if (user.Rewards.Any(r => r.Type == "default" && r.UnlockEndDate > now))
            {
                throw new RouteError(400, "another crate is unlocking");
            }

            reward.UnlockEndDate = now.AddSeconds(data.Model.Reward(reward.RewardId).UnlockTime);
            return Ok(new { Reward = RewardData.From(reward) });
        }

        private HttpResponse RewardOpen(User user, Body body, DateTime now, bool force)
        {
            UserReward reward = FindReward(user, body);
            var before = new UserSnapshot(user);
            uint cost = 0;
            if (force)
            {
                cost = economy.ForceCost(reward, now);
                if (user.HardCurrency < cost)
                {
                    throw new RouteError(400, "not_enough_hard_currency");
                }

                user.HardCurrency -= cost;
            }
            else if (!Economy.IsUnlocked(reward, now))
            {
                throw new RouteError(400, "locked");
            }

            var changed = new List<UserMercenary>();
            user.Rewards.Remove(reward);
            RewardContentData content = economy.Open(user, reward.RewardId, changed);
            UserReward next = null;
            if (reward.Type == "free")
            {
                next = economy.AddReward(user, data.Rules.NewUser.FreeRewardId, now);
            }
            else if (reward.Type == "victory")
            {
                // the victory points start over after the cooldown (Config.VictoryRewardTimeout)
                user.VictoryRewardPoints = 0;
                user.VictoryRewardDate = now;
            }

            return Ok(new
            {
                RewardId = reward.Id,
                HardCurrencyCost = cost,
                UserUpdateData = before.Diff(user),
                MercenaryUpdateData = changed.Select(MercenaryData.From).ToArray(),
                FreeReward = next != null ? RewardData.From(next) : new RewardData { RewardId = string.Empty, Type = string.Empty, UnlockEndDate = string.Empty },
                RewardContentData = content
            });
        }

        // Mercenaries /////////////////////////////////////////////////////////////////////////////////////////////////

        private HttpResponse MercenaryUpgrade(User user, Body body)
        {
            uint id = body.UInt("MercenaryId");
            UserMercenary mercenary = user.Mercenaries.FirstOrDefault(m => m.Id == id) ?? throw new RouteError(404, "no mercenary " + id);
            string refusal = economy.UpgradeRefusal(user, mercenary, out uint cost);
            if (refusal != null)
            {
                throw new RouteError(400, refusal);
            }

            var before = new UserSnapshot(user);
            economy.Upgrade(user, mercenary, cost);
            return Ok(new { SoftCurrencyCost = cost, Mercenary = MercenaryData.From(mercenary), UserUpdateData = before.Diff(user) });
        }

        // Shop ////////////////////////////////////////////////////////////////////////////////////////////////////////

        private uint RewardPrice(string rewardId)
        {
            int[] prices = data.Model.Reward(rewardId)?.HardCurrencyPrice ?? Array.Empty<int>();
            return prices.Length > 0 ? (uint)prices[0] : 0;
        }

        private HttpResponse ShopSoft(User user, Body body)
        {
            string id = body.Str("Id");
            SoftProduct product = data.Rules.Shop.SoftProducts.FirstOrDefault(p => p.Id == id) ?? throw new RouteError(404, "no product " + id);
            if (user.HardCurrency < product.HardCurrencyPrice)
            {
                throw new RouteError(400, "not_enough_hard_currency");
            }

            var before = new UserSnapshot(user);
            user.HardCurrency -= product.HardCurrencyPrice;
            user.SoftCurrency += product.SoftCurrency;
            return Ok(new { UserUpdateData = before.Diff(user) });
        }

        private HttpResponse ShopReward(User user, Body body, DateTime now)
        {
            string rewardId = body.Str("RewardId");
            if (!data.Rules.Shop.RewardProducts.Contains(rewardId))
            {
                throw new RouteError(404, "no product " + rewardId);
            }

            uint price = RewardPrice(rewardId);
            if (user.HardCurrency < price)
            {
                throw new RouteError(400, "not_enough_hard_currency");
            }

            if (user.Rewards.Count(r => r.Type == "default") >= data.Rules.MaxDefaultRewards)
            {
                throw new RouteError(400, "no free slot");
            }

            var before = new UserSnapshot(user);
            user.HardCurrency -= price;
            UserReward reward = economy.AddReward(user, rewardId, now);
            return Ok(new { Reward = RewardData.From(reward), UserUpdateData = before.Diff(user) });
        }

        private HttpResponse ShopMercenary(User user, Body body)
        {
            string classId = body.Str("ClassId");
            ModelClass cmClass = data.Model.Class(classId);
            if (cmClass == null || cmClass.IsMystery || cmClass.MinArenaIndex > user.ArenaIndex)
            {
                throw new RouteError(404, "no mercenary offer " + classId);
            }

            if (user.SoftCurrency < data.Rules.Shop.MercenaryXpPrice)
            {
                throw new RouteError(400, "not_enough_soft_currency");
            }

            var before = new UserSnapshot(user);
            var changed = new List<UserMercenary>();
            user.SoftCurrency -= data.Rules.Shop.MercenaryXpPrice;
            economy.AddMercenaryXp(user, classId, data.Rules.Shop.MercenaryXp, changed);
            return Ok(new { Mercenary = MercenaryData.From(changed[0]), UserUpdateData = before.Diff(user) });
        }

        // Static files ////////////////////////////////////////////////////////////////////////////////////////////////

        private HttpResponse Static(string[] parts)
        {
            // maps/{name}.map; asset_bundles/{platform}/{id}: the bundles the model lists, the same for every platform
            if (parts.Length == 3 && parts[1] == "maps" && data.Maps.TryGetValue(parts[2], out GameMap map))
            {
                return HttpResponse.Bytes(parts[2] == "training.map" ? map.FormattedBytes() : map.Bytes);
            }

            if (parts.Length == 4 && parts[1] == "asset_bundles" && data.AssetBundle(parts[3]) is byte[] bundle)
            {
                return HttpResponse.Bytes(bundle);
            }

            throw new RouteError(404, "no file " + string.Join("/", parts));
        }

        private static HttpResponse Ok(object value) => HttpResponse.Json(Json.Write(value));
    }
}
