/*
 * Holds the loaded game configuration as arrays and, once PostProcess has run, serves it through
 * lookup tables and per-level modified copies. PostProcess builds one dictionary per array, keyed
 * by Id (user levels by Level), and calls Init(this) on every entry. It then applies the level
 * modifiers: each one picks a class, weapon, projectile, explosion or effect by target id and
 * writes one field by reflection into up to ten per-level copies, stored under keys of the form
 * id:level. The getters read these tables, and the level overloads prefer a modified copy over the
 * base entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Pellabex.Senso.Reflection;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// The public arrays are the serialized form. The maps and the modifier tables are not
    /// DataMembers, so they stay null after deserialization until PostProcess fills them.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ConfigModel
    {
        /// <summary>
        /// Each row names a Type, a TargetId, a Property and value arrays. These rows get no lookup
        /// map and are read only by PostProcess.
        /// </summary>
        [DataMember]
        public CMLevelModifier[] LevelModifiers;

        /// <summary>
        /// These entries are keyed by their int Level in UserLevelMap rather than by a string Id.
        /// </summary>
        [DataMember]
        public CMUserLevel[] UserLevels;
        
        [DataMember]
        public CMClass[] Classes;

        [DataMember]
        public CMClassRarity[] ClassRarities;
        
        [DataMember]
        public CMWeapon[] Weapons;
        
        [DataMember]
        public CMWeaponRarity[] WeaponRarities;
        
        [DataMember]
        public CMProjectile[] Projectiles;

        [DataMember]
        public CMExplosion[] Explosions;
        
        [DataMember]
        public CMEffect[] Effects;
        
        [DataMember]
        public CMVehicle[] Vehicles;

        [DataMember]
        public CMCrate[] Crates;
        
        [DataMember]
        public CMItemCollection[] ItemCollections;

        [DataMember]
        public CMItem[] Items;

        [DataMember]
        public CMArena[] Arenas;

        [DataMember]
        public CMShrink[] Shrinks;

        [DataMember]
        public CMEvent[] Events;
        
        /// <summary>
        /// Asset bundles and locales are given Init(this) in PostProcess but get no lookup map or
        /// getter.
        /// </summary>
        [DataMember]
        public CMAssetBundle[] AssetBundles;

        [DataMember]
        public CMProgression[] Progressions;

        [DataMember]
        public CMLocale[] Locales;

        [DataMember]
        public CMReward[] Rewards;

        /// <summary>
        /// Lookup tables built by PostProcess from the arrays above. They are null until then, so
        /// any getter that reads one throws NullReferenceException if PostProcess has not run.
        /// </summary>
        public Dictionary<int, CMUserLevel> UserLevelMap { get; private set; }
        public Dictionary<string, CMClass> ClassMap { get; private set; }
        public Dictionary<string, CMClassRarity> ClassRarityMap { get; private set; }
        public Dictionary<string, CMWeapon> WeaponMap { get; private set; }
        public Dictionary<string, CMWeaponRarity> WeaponRarityMap { get; private set; }
        public Dictionary<string, CMProjectile> ProjectileMap { get; private set; }
        public Dictionary<string, CMExplosion> ExplosionMap { get; private set; }
        public Dictionary<string, CMEffect> EffectMap { get; private set; }
        public Dictionary<string, CMVehicle> VehicleMap { get; private set; }
        public Dictionary<string, CMCrate> CrateMap { get; private set; }
        public Dictionary<string, CMItemCollection> ItemCollectionMap { get; private set; }
        public Dictionary<string, CMItem> ItemMap { get; private set; }
        public Dictionary<string, CMArena> ArenaMap { get; private set; }
        public Dictionary<string, CMShrink> ShrinkMap { get; private set; }
        public Dictionary<string, CMEvent> EventMap { get; private set; }
        public Dictionary<string, CMProgression> ProgressionMap { get; private set; }
        public Dictionary<string, CMReward> RewardMap{ get; private set; }
        /// <summary>
        /// Per-level copies keyed by "TargetId:level", for example "X:3" for level 3 of target X.
        /// Only targets named by some level modifier get entries, and only for levels 1 to
        /// MercenaryLevels.
        /// </summary>
        private Dictionary<string, CMClass> AppliedLevelModifierClassMap;
        private Dictionary<string, CMWeapon> AppliedLevelModifierWeaponMap;
        private Dictionary<string, CMProjectile> AppliedLevelModifierProjectileMap;
        private Dictionary<string, CMExplosion> AppliedLevelModifierExplosionMap;
        private Dictionary<string, CMEffect> AppliedLevelModifierEffectMap;

        /// <summary>
        /// Number of per-level copies made for each modified target. Levels above this have no
        /// entry and resolve to the unmodified base entry.
        /// </summary>
        private const uint MercenaryLevels = 10;
        
        /// <summary>
        /// Must run once after deserialization and before any lookup. Every array has to be
        /// non-null, because ToDictionary and foreach throw on null. Ids within each array must be
        /// unique and non-null, because ToDictionary throws ArgumentException on a duplicate key
        /// and ArgumentNullException on a null key. Calling it again builds new maps and new
        /// modifier tables.
        /// </summary>
        public void PostProcess()
        {
            // A duplicate or null key in any array makes ToDictionary throw here, and PostProcess
            // stops before any Init call.
            UserLevelMap = UserLevels.ToDictionary((x) => x.Level, (x) => x);
            ClassMap = Classes.ToDictionary((x) => x.Id, (x) => x);
            ClassRarityMap = ClassRarities.ToDictionary((x) => x.Id, (x) => x);
            WeaponMap = Weapons.ToDictionary((x) => x.Id, (x) => x);
            WeaponRarityMap = WeaponRarities.ToDictionary((x) => x.Id, (x) => x);
            ProjectileMap = Projectiles.ToDictionary((x) => x.Id, (x) => x);
            ExplosionMap = Explosions.ToDictionary((x) => x.Id, (x) => x);
            EffectMap = Effects.ToDictionary((x) => x.Id, (x) => x);
            VehicleMap = Vehicles.ToDictionary((x) => x.Id, (x) => x);
            CrateMap = Crates.ToDictionary((x) => x.Id, (x) => x);
            ItemCollectionMap = ItemCollections.ToDictionary((x) => x.Id, (x) => x);
            ItemMap = Items.ToDictionary((x) => x.Id, (x) => x);
            ArenaMap = Arenas.ToDictionary((x) => x.Id, (x) => x);
            ShrinkMap = Shrinks.ToDictionary((x) => x.Id, (x) => x);
            EventMap = Events.ToDictionary((x) => x.Id, (x) => x);
            ProgressionMap = Progressions.ToDictionary((x) => x.Id, (x) => x);
            RewardMap = Rewards.ToDictionary((x) => x.Id, (x) => x);

            // initialize all the references
            foreach (var userLevel in UserLevels)
            {
                // Every map is assigned above before the first Init call, so Init can look up any
                // other base entry through this. The level tables are still null at this point, so
                // the mercenaryLevel overloads of the getters would throw if called from Init.
                userLevel.Init(this);
            }

            foreach (var @class in Classes)
            {
                @class.Init(this);
            }
            
            foreach (var classRarity in ClassRarities)
            {
                classRarity.Init(this);
            }
            
            foreach (var weapon in Weapons)
            {
                weapon.Init(this);
            }
            
            foreach (var weaponRarity in WeaponRarities)
            {
                weaponRarity.Init(this);
            }
            
            foreach (var projectile in Projectiles)
            {
                projectile.Init(this);
            }
            
            foreach (var explosion in Explosions)
            {
                explosion.Init(this);
            }

            foreach (var effect in Effects)
            {
                effect.Init(this);
            }
            
            foreach (var vehicle in Vehicles)
            {
                vehicle.Init(this);
            }

            foreach (var item in Items)
            {
                item.Init(this);
            }
            
            foreach (var itemCollection in ItemCollections)
            {
                itemCollection.Init(this);
            }
            
            foreach (var crate in Crates)
            {
                crate.Init(this);
            }

            foreach (var arena in Arenas)
            {
                arena.Init(this);
            }

            foreach (var shrink in Shrinks)
            {
                shrink.Init(this);
            }

            foreach (var e in Events)
            {
                e.Init(this);
            }
            
            foreach (var assetBundle in AssetBundles)
            {
                assetBundle.Init(this);
            }

            foreach (var progression in Progressions)
            {
                progression.Init(this);
            }

            foreach (var locale in Locales)
            {
                locale.Init(this);
            }

            foreach (var reward in Rewards)
            {
                reward.Init(this);
            }
            
            // Apply level modifier
            AppliedLevelModifierClassMap = new Dictionary<string, CMClass>();
            AppliedLevelModifierWeaponMap = new Dictionary<string, CMWeapon>();
            AppliedLevelModifierProjectileMap = new Dictionary<string, CMProjectile>();
            AppliedLevelModifierExplosionMap = new Dictionary<string, CMExplosion>();
            AppliedLevelModifierEffectMap = new Dictionary<string, CMEffect>();

            // Modifiers run in array order. Several modifiers for the same target share one copy
            // per level, so each writes one more field on it; when two set the same Property, the
            // later one wins. A Type other than the five listed matches no case and is ignored.
            foreach (var levelModifier in LevelModifiers)
            {
                switch (levelModifier.Type)
                {
                    case "Classes":
                        ProcessClassLevelModifier(levelModifier);
                        break;
                    case "Weapons":
                        ProcessWeaponLevelModifier(levelModifier);
                        break;
                    case "Projectiles":
                        ProcessProjectileLevelModifier(levelModifier);
                        break;
                    case "Explosions":
                        ProcessExplosionLevelModifier(levelModifier);
                        break;
                    case "Effects":
                        ProcessEffectLevelModifier(levelModifier);
                        break;
                }
            }
            
            // Copies get their references only after every modifier has written its field, so each
            // copy is handled once with its final values. The level is read back from the text
            // after the colon, so "X:7" gives 7.
            foreach (var modifiedClassKey in AppliedLevelModifierClassMap.Keys)
            {
                uint mercenaryLevel = Convert.ToUInt32(modifiedClassKey.Split(':')[1]);
                var cmClass = AppliedLevelModifierClassMap[modifiedClassKey];
                cmClass.ApplyLevelModifierReferences(this, mercenaryLevel);
            }

            foreach (var modifiedWeaponKey in AppliedLevelModifierWeaponMap.Keys)
            {
                uint mercenaryLevel = Convert.ToUInt32(modifiedWeaponKey.Split(':')[1]);
                var cmWeapon = AppliedLevelModifierWeaponMap[modifiedWeaponKey];
                cmWeapon.ApplyLevelModifierReferences(this, mercenaryLevel);
            }

            foreach (var modifiedProjectileKey in AppliedLevelModifierProjectileMap.Keys)
            {
                uint mercenaryLevel = Convert.ToUInt32(modifiedProjectileKey.Split(':')[1]);
                var cmProjectile = AppliedLevelModifierProjectileMap[modifiedProjectileKey];
                cmProjectile.ApplyLevelModifierReferences(this, mercenaryLevel);
            }

            foreach (var modifiedExplosionKey in AppliedLevelModifierExplosionMap.Keys)
            {
                uint mercenaryLevel = Convert.ToUInt32(modifiedExplosionKey.Split(':')[1]);
                var cmExplosion = AppliedLevelModifierExplosionMap[modifiedExplosionKey];
                cmExplosion.ApplyLevelModifierReferences(this, mercenaryLevel);
            }

            foreach (var modifiedEffectKey in AppliedLevelModifierEffectMap.Keys)
            {
                uint mercenaryLevel = Convert.ToUInt32(modifiedEffectKey.Split(':')[1]);
                var cmEffect = AppliedLevelModifierEffectMap[modifiedEffectKey];
                cmEffect.ApplyLevelModifierReferences(this, mercenaryLevel);
            }

            // Loot rolls draw from this model
            Pellabex.Senso.Utils.ItemUtils.Init(this);
        }

        /// <summary>
        /// Picks one level's value from the first non-empty array, checking IValues, then FValues,
        /// then BValues; the other arrays are ignored even if filled. Level 1 maps to index 0, and
        /// a level past the end reuses the last element: FValues of length 3 at level 5 gives index
        /// 4, clamped to 2. Returns null when all three arrays are null or empty; otherwise the
        /// element is boxed.
        /// </summary>
        private static object GetLevelModifierValue(CMLevelModifier levelModifier, uint mercenaryLevel)
        {
            object value = null;
            // A mercenaryLevel of 0 would give index -1 and throw on the array access. The callers
            // in this class pass only 1 to MercenaryLevels.
            int index = (int) mercenaryLevel - 1;
                            
            if (levelModifier.IValues != null && levelModifier.IValues.Length > 0)
            {
                if(levelModifier.IValues.Length <= index)
                {
                    index = levelModifier.IValues.Length - 1;
                }
                value = levelModifier.IValues[index];
            }
            else if (levelModifier.FValues != null && levelModifier.FValues.Length > 0)
            {
                if(levelModifier.FValues.Length <= index)
                {
                    index = levelModifier.FValues.Length - 1;
                }
                value = levelModifier.FValues[index];
            }
            else if (levelModifier.BValues != null && levelModifier.BValues.Length > 0)
            {
                if(levelModifier.BValues.Length <= index)
                {
                    index = levelModifier.BValues.Length - 1;
                }
                value = levelModifier.BValues[index];
            }

            return value;
        }

        /// <summary>
        /// Writes the modifier's value into the named field of a per-level copy of the target
        /// class, for each level from 1 to MercenaryLevels. The member must resolve to a field: a
        /// property or an unknown name gives null after the as cast, and the whole modifier is
        /// skipped.
        /// </summary>
        private void ProcessClassLevelModifier(CMLevelModifier levelModifier)
        {
            var memberInfo = ReflectionUtils.GetMemberInfo(typeof(CMClass), levelModifier.Property) as FieldInfo;
            
            if (memberInfo == null) return;

            for (uint i = 1; i <= MercenaryLevels; i++)
            {
                // This key format is shared with the level getters and with the parsing loops in
                // PostProcess, so changing it here means changing all of them.
                string key = $"{levelModifier.TargetId}:{i}";

                CMClass cmClass;

                // A later modifier for the same target reuses the copy already stored, so the
                // fields written by earlier modifiers are kept.
                if (AppliedLevelModifierClassMap.ContainsKey(key))
                {
                    cmClass = AppliedLevelModifierClassMap[key];
                }
                else
                {
                    // SetValue below writes to the object returned by Clone and stored in this
                    // table, not to the entry held in ClassMap. A missing target ends the method
                    // at level 1 with nothing stored.
                    cmClass = GetClassById(levelModifier.TargetId)?.Clone();

                    if (cmClass == null) return;

                    AppliedLevelModifierClassMap[key] = cmClass;
                }

                var value = GetLevelModifierValue(levelModifier, i);
                // Null means the modifier has no values at all, so this exits at level 1 after the
                // unchanged copy for level 1 has been stored. Later lookups for level 1 return
                // that copy, and the other levels fall back to the base entry.
                if(value == null)return;
                
                // FieldInfo.SetValue throws when the boxed value cannot be assigned to the field's
                // type, so the value array that gets chosen must suit the field.
                memberInfo.SetValue(cmClass, value);
            }
        }

        /// <summary>
        /// Follows the same steps as ProcessClassLevelModifier, on CMWeapon fields, weapon copies
        /// and the weapon table.
        /// </summary>
        private void ProcessWeaponLevelModifier(CMLevelModifier levelModifier)
        {
            var memberInfo = ReflectionUtils.GetMemberInfo(typeof(CMWeapon), levelModifier.Property) as FieldInfo;
            
            if (memberInfo == null) return;

            for (uint i = 1; i <= MercenaryLevels; i++)
            {
                string key = $"{levelModifier.TargetId}:{i}";

                CMWeapon cmWeapon;

                if (AppliedLevelModifierWeaponMap.ContainsKey(key))
                {
                    cmWeapon = AppliedLevelModifierWeaponMap[key];
                }
                else
                {
                    cmWeapon = GetWeaponById(levelModifier.TargetId)?.Clone();

                    if (cmWeapon == null) return;

                    AppliedLevelModifierWeaponMap[key] = cmWeapon;
                }

                var value = GetLevelModifierValue(levelModifier, i);
                if(value == null)return;
                
                memberInfo.SetValue(cmWeapon, value);
            }
        }
        
        /// <summary>
        /// Follows the same steps as ProcessClassLevelModifier, on CMProjectile fields and the
        /// projectile table.
        /// </summary>
        private void ProcessProjectileLevelModifier(CMLevelModifier levelModifier)
        {
            var memberInfo = ReflectionUtils.GetMemberInfo(typeof(CMProjectile), levelModifier.Property) as FieldInfo;
            
            if (memberInfo == null) return;

            for (uint i = 1; i <= MercenaryLevels; i++)
            {
                string key = $"{levelModifier.TargetId}:{i}";

                CMProjectile cmProjectile;

                if (AppliedLevelModifierProjectileMap.ContainsKey(key))
                {
                    cmProjectile = AppliedLevelModifierProjectileMap[key];
                }
                else
                {
                    cmProjectile = GetProjectileById(levelModifier.TargetId)?.Clone();

                    if (cmProjectile == null) return;

                    AppliedLevelModifierProjectileMap[key] = cmProjectile;
                }

                var value = GetLevelModifierValue(levelModifier, i);
                if(value == null)return;
                
                memberInfo.SetValue(cmProjectile, value);
            }
        }
        
        /// <summary>
        /// Follows the same steps as ProcessClassLevelModifier, on CMExplosion fields and the
        /// explosion table.
        /// </summary>
        private void ProcessExplosionLevelModifier(CMLevelModifier levelModifier)
        {
            var memberInfo = ReflectionUtils.GetMemberInfo(typeof(CMExplosion), levelModifier.Property) as FieldInfo;
            
            if (memberInfo == null) return;

            for (uint i = 1; i <= MercenaryLevels; i++)
            {
                string key = $"{levelModifier.TargetId}:{i}";

                CMExplosion cmExplosion;

                if (AppliedLevelModifierExplosionMap.ContainsKey(key))
                {
                    cmExplosion = AppliedLevelModifierExplosionMap[key];
                }
                else
                {
                    cmExplosion = GetExplosionById(levelModifier.TargetId)?.Clone();

                    if (cmExplosion == null) return;

                    AppliedLevelModifierExplosionMap[key] = cmExplosion;
                }

                var value = GetLevelModifierValue(levelModifier, i);
                if(value == null)return;
                
                memberInfo.SetValue(cmExplosion, value);
            }
        }
        
        /// <summary>
        /// Follows the same steps as ProcessClassLevelModifier, on CMEffect fields and the effect
        /// table.
        /// </summary>
        private void ProcessEffectLevelModifier(CMLevelModifier levelModifier)
        {
            var memberInfo = ReflectionUtils.GetMemberInfo(typeof(CMEffect), levelModifier.Property) as FieldInfo;
            
            if (memberInfo == null) return;

            for (uint i = 1; i <= MercenaryLevels; i++)
            {
                string key = $"{levelModifier.TargetId}:{i}";

                CMEffect cmEffect;

                if (AppliedLevelModifierEffectMap.ContainsKey(key))
                {
                    cmEffect = AppliedLevelModifierEffectMap[key];
                }
                else
                {
                    cmEffect = GetEffectById(levelModifier.TargetId)?.Clone();

                    if (cmEffect == null) return;

                    AppliedLevelModifierEffectMap[key] = cmEffect;
                }

                var value = GetLevelModifierValue(levelModifier, i);
                if(value == null)return;
                
                memberInfo.SetValue(cmEffect, value);
            }
        }
        
        /// <summary>
        /// Logs a warning and returns null for a blank or unknown id. The other logging id getters
        /// below follow this same pattern.
        /// </summary>
        public CMProgression GetProgressionById(string progressionId)
        {
            if (string.IsNullOrWhiteSpace(progressionId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetProgressionById] null or empty progressionId");
                return null;
            }

            if (!ProgressionMap.ContainsKey(progressionId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetProgressionById] missing model {progressionId}");
                return null;
            }

            return ProgressionMap[progressionId];
        }

        /// <summary>
        /// Keyed by the int level, so there is no blank check. An unknown level logs a warning and
        /// returns null.
        /// </summary>
        public CMUserLevel GetUserLevelByLevel(int userLevel)
        {
            if (!UserLevelMap.ContainsKey(userLevel))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetUserLevelByLevel] missing model {userLevel}");
                return null;
            }

            return UserLevelMap[userLevel];
        }

        public CMClass GetClassById(string classId)
        {
            if (string.IsNullOrWhiteSpace(classId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetClassById] null or empty classId");
                return null;
            }

            if (!ClassMap.ContainsKey(classId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetClassById] missing model {classId}");
                return null;
            }

            return ClassMap[classId];
        }

        /// <summary>
        /// Returns the modified copy for this level when one exists, for example key "X:4" for
        /// level 4. Otherwise it returns the shared base entry, which is also the result for level
        /// 0 and for levels above MercenaryLevels. A null classId builds the key ":4" and falls
        /// through to the base getter, which logs and returns null.
        /// </summary>
        public CMClass GetClassById(string classId, uint mercenaryLevel)
        {
            string key = $"{classId}:{mercenaryLevel}";
            return AppliedLevelModifierClassMap.ContainsKey(key) ? AppliedLevelModifierClassMap[key] : GetClassById(classId);
        }

        public CMClassRarity GetClassRarityById(string classRarityId)
        {
            if (string.IsNullOrWhiteSpace(classRarityId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetClassRarityById] null or empty classRarityId");
                return null;
            }

            if (!ClassRarityMap.ContainsKey(classRarityId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetClassRarityById] missing model {classRarityId}");
                return null;
            }

            return ClassRarityMap[classRarityId];
        }
        
        public CMWeapon GetWeaponById(string weaponId)
        {
            if (string.IsNullOrWhiteSpace(weaponId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetWeaponById] null or empty weaponId");
                return null;
            }

            if (!WeaponMap.ContainsKey(weaponId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetWeaponById] missing model {weaponId}");
                return null;
            }

            return WeaponMap[weaponId];
        }
        
        public CMWeaponRarity GetWeaponRarityById(string weaponRarityId)
        {
            if (string.IsNullOrWhiteSpace(weaponRarityId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetWeaponRarityById] null or empty weaponRarityId");
                return null;
            }

            if (!WeaponRarityMap.ContainsKey(weaponRarityId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetWeaponRarityById] missing model {weaponRarityId}");
                return null;
            }

            return WeaponRarityMap[weaponRarityId];
        }

        /// <summary>
        /// Level-aware lookup, resolved the same way as the class overload, against the weapon
        /// copies.
        /// </summary>
        public CMWeapon GetWeaponById(string weaponId, uint mercenaryLevel)
        {
            string key = $"{weaponId}:{mercenaryLevel}";
            return AppliedLevelModifierWeaponMap.ContainsKey(key) ? AppliedLevelModifierWeaponMap[key] : GetWeaponById(weaponId);
        }

        /// <summary>
        /// Unlike the other getters, this neither checks for a blank id nor logs.
        /// Dictionary.ContainsKey throws ArgumentNullException for a null shrinkId, and an unknown
        /// id returns null silently.
        /// </summary>
        public CMShrink GetShrinkById(string shrinkId)
        {
            if (ShrinkMap.ContainsKey(shrinkId)) return ShrinkMap[shrinkId];
            return null;
        }

        /// <summary>
        /// Returns null for a blank or unknown id without logging a warning.
        /// </summary>
        public CMEvent GetEventById(string eventId)
        {
            if (string.IsNullOrWhiteSpace(eventId))
            {
                return null;
            }

            if (!EventMap.ContainsKey(eventId))
            {
                return null;
            }

            return EventMap[eventId];
        }

        public CMProjectile GetProjectileById(string projectileId)
        {
            if (string.IsNullOrWhiteSpace(projectileId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetProjectileById] null or empty weaponId");
                return null;
            }

            if (!ProjectileMap.ContainsKey(projectileId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetProjectileById] missing model {projectileId}");
                return null;
            }

            return ProjectileMap[projectileId];
        }
        
        /// <summary>
        /// Level-aware lookup, resolved the same way as the class overload, against the projectile
        /// copies.
        /// </summary>
        public CMProjectile GetProjectileById(string projectileId, uint mercenaryLevel)
        {
            string key = $"{projectileId}:{mercenaryLevel}";
            return AppliedLevelModifierProjectileMap.ContainsKey(key) ? AppliedLevelModifierProjectileMap[key] : GetProjectileById(projectileId);
        }

        public CMExplosion GetExplosionById(string explosionId)
        {
            if (string.IsNullOrWhiteSpace(explosionId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetExplosionById] null or empty explosionId");
                return null;
            }

            if (!ExplosionMap.ContainsKey(explosionId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetExplosionById] missing model {explosionId}");
                return null;
            }

            return ExplosionMap[explosionId];
        }
        
        /// <summary>
        /// Level-aware lookup, resolved the same way as the class overload, against the explosion
        /// copies.
        /// </summary>
        public CMExplosion GetExplosionById(string explosionId, uint mercenaryLevel)
        {
            string key = $"{explosionId}:{mercenaryLevel}";
            return AppliedLevelModifierExplosionMap.ContainsKey(key) ? AppliedLevelModifierExplosionMap[key] : GetExplosionById(explosionId);
        }
        
        public CMEffect GetEffectById(string effectId)
        {
            if (string.IsNullOrWhiteSpace(effectId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetEffectById] null or empty effectId");
                return null;
            }

            if (!EffectMap.ContainsKey(effectId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetEffectById] missing model {effectId}");
                return null;
            }

            return EffectMap[effectId];
        }
        
        /// <summary>
        /// Level-aware lookup, resolved the same way as the class overload, against the effect
        /// copies.
        /// </summary>
        public CMEffect GetEffectById(string effectId, uint mercenaryLevel)
        {
            string key = $"{effectId}:{mercenaryLevel}";
            return AppliedLevelModifierEffectMap.ContainsKey(key) ? AppliedLevelModifierEffectMap[key] : GetEffectById(effectId);
        }
        
        public CMVehicle GetVehicleById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetVehicleById] null or empty id");
                return null;
            }

            if (!VehicleMap.ContainsKey(id))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetVehicleById] missing vehicle {id}");
                return null;
            }

            return VehicleMap[id];
        }

        public CMCrate GetCrateById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetCrateById] null or empty id");
                return null;
            }

            if (!CrateMap.ContainsKey(id))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetCrateById] missing crate {id}");
                return null;
            }

            return CrateMap[id];
        }
        
        public CMItemCollection GetItemCollectionById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetItemCollectionById] null or empty id");
                return null;
            }

            if (!ItemCollectionMap.ContainsKey(id))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetItemCollectionById] missing item collection {id}");
                return null;
            }

            return ItemCollectionMap[id];
        }

        /// <summary>
        /// Scans every item for an Ammo item whose Value holds the calibre at index 0 and the
        /// amount at index 1, and keeps the one whose amount is nearest the request. The comparison
        /// is strict, so on a tie the earlier item in Items wins. With amounts 30 and 60, a request
        /// of 40 gives differences of 10 and 20, so 30 is chosen; a request of 45 ties at 15 and
        /// keeps 30.
        /// </summary>
        public CMItem GetAmmoItemByCalibreAndAmmoAmount(int calibre, int ammoAmount)
        {
            CMItem ammoItem = null;
            // Starts at the largest int so that the first matching item's smaller difference
            // replaces it.
            int lastDiffAmmoAmountToAmmoItemAmount = int.MaxValue;
            
            foreach (var item in Items)
            {
                if(item.ItemType != "Ammo") continue;
                // Items with fewer than two values cannot carry both a calibre and an amount, so
                // they are passed over before any parsing.
                if(item.Value.Length < 2)continue;

                // The calibre is compared before the amount is parsed, so items of other calibres
                // need only a numeric first value. int.Parse throws FormatException on text that
                // is not a whole number.
                int itemCalibre = int.Parse(item.Value[0]);

                if(itemCalibre != calibre) continue;

                int ammoItemAmount = int.Parse(item.Value[1]);
                
                int diffAmmoAmountToAmmoItemAmount = System.Math.Abs(ammoItemAmount - ammoAmount);

                if(diffAmmoAmountToAmmoItemAmount >= lastDiffAmmoAmountToAmmoItemAmount) continue;
                
                lastDiffAmmoAmountToAmmoItemAmount = diffAmmoAmountToAmmoItemAmount;
                ammoItem = item;
            }
            
            // A null result here, with a warning, comes from no Ammo item with two values matching
            // the calibre.
            if (ammoItem == null)
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetAmmGetAmmoItemByCalibreAndAmmoAmountoByCalibre] could not found item for calibre {calibre} and ammo amount {ammoAmount}");
            }

            return ammoItem;
        }

        public CMItem GetItemById(string itemId)
        {
            if (string.IsNullOrWhiteSpace(itemId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetItemById] null or empty itemId");
                return null;
            }

            if (!ItemMap.ContainsKey(itemId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetItemById] missing item {itemId}");
                return null;
            }

            return ItemMap[itemId];
        }

        public CMArena GetArenaById(string arenaId)
        {
            if (string.IsNullOrWhiteSpace(arenaId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetArenaById] null or empty arenaId");
                return null;
            }

            if (!ArenaMap.ContainsKey(arenaId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetArenaById] missing model {arenaId}");
                return null;
            }

            return ArenaMap[arenaId];
        }

        /// <summary>
        /// Searches Arenas linearly by Index rather than through a map and returns the first match,
        /// so a duplicate index hides any later arena with it.
        /// </summary>
        public CMArena GetArenaByIndex(uint arenaIndex)
        {
            foreach (var arena in Arenas)
            {
                if (arena.Index == arenaIndex)
                {
                    return arena;
                }
            }

            UnityEngine.Debug.LogWarning($"[ConfigModel.GetArenaByIndex] missing model {arenaIndex}");
            return null;
        }

        /// <summary>
        /// Logs a warning and returns null for a blank id or for an id not in RewardMap.
        /// </summary>
        public CMReward GetRewardById(string rewardId)
        {
            if (string.IsNullOrWhiteSpace(rewardId))
            {
                UnityEngine.Debug.LogWarning("[ConfigModel.GetRewardById] null or empty rewardId");
                return null;
            }

            if (!RewardMap.ContainsKey(rewardId))
            {
                UnityEngine.Debug.LogWarning($"[ConfigModel.GetRewardById] missing model {rewardId}");
                return null;
            }

            return RewardMap[rewardId];
        }
    }
}
