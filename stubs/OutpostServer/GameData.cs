// Stand-in for the Outpost backend (game server not rebuilt): the data folder. config.json is the client's Config
// ({base} and {now} filled in when served), model.json the client's ConfigModel (served with the rows of locales.json as
// its Locales), server.json the backend's own rules (new users, quests, matches, shop), maps/*.json the maps (written in
// MapReader's binary format when served). The server reads the same files for its own answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace OutpostServer
{
    internal static class Json
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNamingPolicy = null,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static string Write(object value) => JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);

        public static T Read<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    // The parts of the game model the server computes with (the client's CM* types hold more; their other fields are
    // served as they are in model.json)

    public class ModelClass
    {
        public string Id, RarityId, NameLocaleId, WeaponId, SpecialWeaponId;
        public int Index, MinArenaIndex;
        public bool IsMystery, Initial;
        public float Energy, ForwardSpeed, ColliderRadius;
    }

    public class ModelRarity
    {
        public string Id;
        public int[] LevelXp = Array.Empty<int>(), UpgradeSoftCurrencyCost = Array.Empty<int>(), UpgradeUserXpIncrement = Array.Empty<int>();
    }

    public class ModelWeapon
    {
        public string Id, Type, ProjectileId, EnemyEffectId;
        public int Projectiles, Calibre, InitialAmmo;
        public float MaxRadius, AutoaimRadius, FiringDuration, ReloadDuration;
    }

    public class ModelProjectile
    {
        public string Id, EnemyEffectId, ExpireEffectId;
        public float Range;
    }

    public class ModelEffect
    {
        public string Id, ExplosionId;
        public float Damage;
    }

    public class ModelExplosion
    {
        public string Id, EnemyEffectId;
        public float EffectRadius;
    }

    public class ModelArena
    {
        public string Id, SupplyMapPath, SurvivalMapPath;
        public int Index, Medals, SurvivalTeamCount, SupplyTeamCount, SupplyTeamSize;
    }

    public class ModelProgression
    {
        public string Id, Type;
        public float[] Factors = Array.Empty<float>(), HardValues = Array.Empty<float>();
        public int[] HardExceptions = Array.Empty<int>();

        // As the client's CMProgression.Apply: a hard exception, else a constant, linear or quadratic value of the input
        public float Apply(float input)
        {
            int exception = input == (int)input ? Array.IndexOf(HardExceptions, (int)input) : -1;
            if (exception != -1)
            {
                return HardValues[exception];
            }

            switch (Type)
            {
                case "hard_values": return Factors.Length > 0 ? Factors[0] : 0;
                case "linear": return Factors[0] + Factors[1] * input;
                case "quadratic": return Factors[0] + Factors[1] * input + Factors[2] * input * input;
                default: return 0;
            }
        }
    }

    public class ModelReward
    {
        public string Id, Type, MinSoftCurrencyId, MaxSoftCurrencyId, MinHardCurrencyId, MaxHardCurrencyId, MaxMercenaryXpId;
        public int UnlockTime;
        public float ForceHardCurrencyFactor;
        public int[] HardCurrencyPrice = Array.Empty<int>();
        public string[] ClassRarityIds = Array.Empty<string>(), MinRarityClassesIds = Array.Empty<string>(), MaxRarityClassesIds = Array.Empty<string>();
        public string[] MinRarityMercenaryXpIds = Array.Empty<string>(), MaxRarityMercenaryXpIds = Array.Empty<string>(), ForcedClassIds = Array.Empty<string>();
        public float[] ClassRarityRandomBiases = Array.Empty<float>();
        public int[] ForcedClassXps = Array.Empty<int>();
    }

    public class ModelUserLevel
    {
        public int Level, LevelXp;
    }

    public class ModelLevelModifier
    {
        public string Type, TargetId, Property;
        public int[] IValues;
        public float[] FValues;
    }

    public class ModelAssetBundle
    {
        public string Id;
    }

    public class GameModel
    {
        public ModelLevelModifier[] LevelModifiers;
        public ModelUserLevel[] UserLevels;
        public ModelClass[] Classes;
        public ModelRarity[] ClassRarities;
        public ModelWeapon[] Weapons;
        public ModelProjectile[] Projectiles;
        public ModelEffect[] Effects;
        public ModelExplosion[] Explosions;
        public ModelArena[] Arenas;
        public ModelProgression[] Progressions;
        public ModelReward[] Rewards;
        public ModelAssetBundle[] AssetBundles = Array.Empty<ModelAssetBundle>();

        public ModelClass Class(string id) => Classes.FirstOrDefault(c => c.Id == id);
        public ModelRarity Rarity(string id) => ClassRarities.FirstOrDefault(r => r.Id == id);
        public ModelWeapon Weapon(string id) => Weapons.FirstOrDefault(w => w.Id == id);
        public ModelProjectile Projectile(string id) => Projectiles.FirstOrDefault(p => p.Id == id);
        public ModelEffect Effect(string id) => Effects.FirstOrDefault(e => e.Id == id);
        public ModelExplosion Explosion(string id) => Explosions.FirstOrDefault(e => e.Id == id);
        public ModelReward Reward(string id) => Rewards.FirstOrDefault(r => r.Id == id);
        public ModelProgression Progression(string id) => Progressions.FirstOrDefault(p => p.Id == id);

        public ModelArena ArenaByIndex(uint index) =>
            Arenas.Where(a => a.Index <= index).OrderByDescending(a => a.Index).FirstOrDefault() ?? Arenas.OrderBy(a => a.Index).First();

        // The arena whose medal threshold the medals reach
        public uint ArenaIndexForMedals(uint medals) =>
            (uint)Arenas.Where(a => a.Medals <= medals).Select(a => a.Index).DefaultIfEmpty(0).Max();

        // The user level the xp reaches (levels start at their LevelXp)
        public uint UserLevelForXp(uint xp) =>
            (uint)UserLevels.Where(l => l.LevelXp <= xp).Select(l => l.Level).DefaultIfEmpty(1).Max();

        public float ProgressionValue(string id, uint arenaIndex) => Progression(id)?.Apply(arenaIndex) ?? 0;

        // A value as the client's level modifiers give it for a mercenary level (the last value past the end)
        public float LevelValue(string type, string targetId, string property, uint level, float fallback)
        {
            ModelLevelModifier modifier = LevelModifiers.FirstOrDefault(m => m.Type == type && m.TargetId == targetId && m.Property == property);
            if (modifier == null || level == 0)
            {
                return fallback;
            }

            int index = (int)level - 1;
            if (modifier.FValues != null && modifier.FValues.Length > 0)
            {
                return modifier.FValues[Math.Min(index, modifier.FValues.Length - 1)];
            }

            return modifier.IValues != null && modifier.IValues.Length > 0 ? modifier.IValues[Math.Min(index, modifier.IValues.Length - 1)] : fallback;
        }

        // The damage one hit of a weapon does: its own enemy effect, else its projectile's, else the projectile's blast
        public float WeaponDamage(string weaponId, uint level)
        {
            ModelWeapon weapon = Weapon(weaponId);
            if (weapon == null)
            {
                return 0;
            }

            string effectId = weapon.EnemyEffectId;
            ModelProjectile projectile = string.IsNullOrEmpty(weapon.ProjectileId) ? null : Projectile(weapon.ProjectileId);
            if (string.IsNullOrEmpty(effectId) && projectile != null)
            {
                effectId = !string.IsNullOrEmpty(projectile.EnemyEffectId) ? projectile.EnemyEffectId : projectile.ExpireEffectId;
            }

            ModelEffect effect = string.IsNullOrEmpty(effectId) ? null : Effect(effectId);
            if (effect != null && effect.Damage <= 0 && !string.IsNullOrEmpty(effect.ExplosionId))
            {
                ModelExplosion explosion = Explosion(effect.ExplosionId);
                effect = explosion == null ? null : Effect(explosion.EnemyEffectId);
            }

            return effect == null ? 0 : LevelValue("Effects", effect.Id, "Damage", level, effect.Damage) * Math.Max(1, weapon.Projectiles);
        }
    }

    public class NewUserRules
    {
        public uint SoftCurrency, HardCurrency;
        public string FreeRewardId;
        public string[] DefaultRewardIds = Array.Empty<string>();
    }

    public class QuestTemplate
    {
        public string Type, QuestDifficulty, Icon, TitleLocaleId;
        public uint Goals, QuestPoints, SoftCurrency, HardCurrency;
        public string[] RequiredClassIds = Array.Empty<string>(), RequiredWeaponIds = Array.Empty<string>();
    }

    public class QuestRules
    {
        public int GameMode;
        public bool Skippable;
        public int SkipTimeout, Cooldown;
        public float SkipCostFactor;
        public uint SkipMinimumCost;
        public string ProgressLocaleId, InfoLocaleId;
    }

    public class MatchRules
    {
        // the match's settings (GameConfig and the SurvivalGame / SupplyDropGame arguments), seconds where timed
        public int Duration, Countdown, HandshakeTimeout, BeginCountdown, TileRegeneration, CrateEnergy, SupplyDropInterval, RespawnTime, EventVoteTime;
        public float MatchmakingTime, DropHeight, FallSpeed, SpawnInvulnerability, ShrinkDamage, ShrinkWarningTime, ShrinkDamageInterval, EventWarningTime;
        public string[] BotNames = Array.Empty<string>();
        public uint SoftCurrencyPerKill, DeathBetSoftCurrency;
        public uint[] SoftCurrencyByRank = Array.Empty<uint>();
        public int MedalsWin, MedalsLoss;
    }

    public class SoftProduct
    {
        public string Id, NameLocaleId, DescriptionLocaleId, Image;
        public uint Index, HardCurrencyPrice, SoftCurrency;
    }

    public class ShopRules
    {
        public SoftProduct[] SoftProducts = Array.Empty<SoftProduct>();
        public JsonElement HardProducts;
        public string[] RewardProducts = Array.Empty<string>();
        public uint MercenaryXp, MercenaryXpPrice;
    }

    public class ServerRules
    {
        public bool Maintenance;
        public NewUserRules NewUser;
        public string VictoryRewardId, ContractRewardId;
        public string[] WinRewardIds = Array.Empty<string>();
        public int MaxDefaultRewards, QuestCount;
        public uint TargetRewardPoints;
        public QuestTemplate[] QuestTemplates;
        public QuestRules QuestRules;
        public MatchRules Match;
        public ShopRules Shop;
        public JsonElement News;
    }

    // The Config values the server's own rules use
    public class ConfigValues
    {
        public int ServerUpdateFrequency, VictoryRewardTimeout, VictoryRewardPoints, KillXp, CompleteGameXp, MinBuildVersion;
        public int[] PositionXp = Array.Empty<int>(), LevelUpgradeQuestRewardPoints = Array.Empty<int>(), BushidoCustomErrorStatusCodes = Array.Empty<int>();
    }

    public sealed class GameData
    {
        private readonly string configText;
        private readonly Lazy<Pellabex.Senso.Model.Config.ConfigModel> configModel;

        public GameData(string folder)
        {
            Folder = Path.GetFullPath(folder);
            configText = File.ReadAllText(Path.Combine(Folder, "config.json"));
            Config = Json.Read<ConfigValues>(configText);

            var model = JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, "model.json"))).AsObject();
            model["Locales"] = JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, "locales.json")));
            ModelJson = model.ToJsonString(Json.Options);
            Model = Json.Read<GameModel>(ModelJson);
            configModel = new Lazy<Pellabex.Senso.Model.Config.ConfigModel>(() =>
            {
                var model = (Pellabex.Senso.Model.Config.ConfigModel)Pellabex.Parzival.Reflection.ReflectionUtils.JsonUtilityFromJsonByType(typeof(Pellabex.Senso.Model.Config.ConfigModel), ModelJson);
                model.PostProcess();

                // The model's entities read the client's Config (Entity: ConfigManager.Config.Prediction): a server on its own
                // gives them the config it serves, less the client's prediction of its user's mercenary
                if (Pellabex.Outpost.Model.Config.ConfigManager.Config == null)
                {
                    var config = (Pellabex.Outpost.Model.Config.Config)Pellabex.Parzival.Reflection.ReflectionUtils.JsonUtilityFromJsonByType(
                        typeof(Pellabex.Outpost.Model.Config.Config), ConfigJson(string.Empty, DateTime.UtcNow));
                    config.Prediction = false;
                    typeof(Pellabex.Outpost.Model.Config.ConfigManager).GetProperty(nameof(Pellabex.Outpost.Model.Config.ConfigManager.Config)).SetValue(null, config);
                }

                return model;
            });

            Rules = Json.Read<ServerRules>(File.ReadAllText(Path.Combine(Folder, "server.json")));

            Maps = new Dictionary<string, GameMap>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in Directory.GetFiles(Path.Combine(Folder, "maps"), "*.json"))
            {
                Maps[Path.GetFileNameWithoutExtension(file) + ".map"] = GameMap.FromJson(File.ReadAllText(file));
            }
        }

        public string Folder { get; }
        public ConfigValues Config { get; }
        public GameModel Model { get; }
        public string ModelJson { get; }

        // The same model as the project's own ConfigModel, read and post-processed as the client's ConfigManager does, for the match
        public Pellabex.Senso.Model.Config.ConfigModel ConfigModel => configModel.Value;
        public ServerRules Rules { get; }
        public Dictionary<string, GameMap> Maps { get; }

        // An asset bundle the model lists, as the client's engine stand-in reads one (asset_bundles/{id}.json: its name and
        // asset paths; the art itself does not exist); null for another id
        public byte[] AssetBundle(string id)
        {
            string file = Path.Combine(Folder, "asset_bundles", id + ".json");
            return Model.AssetBundles.Any(b => b.Id == id) && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public int CommandErrorStatus => Config.BushidoCustomErrorStatusCodes.Length > 0 ? Config.BushidoCustomErrorStatusCodes[0] : 460;

        public string ConfigJson(string baseUri, DateTime now) =>
            configText.Replace("{base}", baseUri).Replace("{now}", Dates.Format(now));

        // The default location of the data folder: beside the program (copied to the output), else the source folder
        public static string DefaultFolder()
        {
            string beside = Path.Combine(AppContext.BaseDirectory, "Data");
            if (File.Exists(Path.Combine(beside, "config.json")))
            {
                return beside;
            }

            for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
            {
                string candidate = Path.Combine(dir, "stubs", "OutpostServer", "Data");
                if (File.Exists(Path.Combine(candidate, "config.json")))
                {
                    return candidate;
                }
            }

            return beside;
        }
    }

    internal static class Dates
    {
        public static string Format(DateTime utc) => utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
    }
}
