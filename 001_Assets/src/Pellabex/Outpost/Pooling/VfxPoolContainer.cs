/*
 * Keeps a single scene object that owns pre-warmed pools of effects, weapons and item models, each
 * registered with PoolingManager under a string id. Weapon configs are walked through their
 * projectiles, effects, explosions and deployed weapons. Each prefab id reached this way gets a
 * pool manager, and its instances are built by a factory and returned to the pool at once. The ids
 * are remembered so OnDestroy can dispose those pools. PoolAll is a coroutine that spreads the
 * work over several frames, first fixed item sets and then each class weapon, and ends with a
 * forced garbage collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Pellabex.Outpost.Pooling
{
    public class VfxPoolContainer : MonoBehaviour
    {
        /// <summary>
        /// Set by the first container to wake; the factories and VfxPoolManager parent their
        /// objects under it.
        /// </summary>
        public static VfxPoolContainer Instance { get; private set; }

        private static ShaderVariantCollection vfxShaderVariantCollection;
        private static ShaderVariantCollection initialShaderVariantCollection;
        private static ShaderVariantCollection outpostShaderVariantCollection;

        /// <summary>
        /// Pool ids this container created or tried to create, disposed in OnDestroy.
        /// </summary>
        readonly List<string> poolManagers = new List<string>();
        /// <summary>
        /// How many times each CMWeapon object has been passed to PoolVFXForWeapon, used there to
        /// cap effect pooling.
        /// </summary>
        readonly Dictionary<CMWeapon, int> weaponVfxCounts = new Dictionary<CMWeapon, int>();
        
        // Trigger shader variants filling by loading a certain prefab (such as vfx)
        public static void WarmUpShaders()
        {
            // The collection is loaded from the initial bundle on the first call and kept in a
            // static field, so later calls only warm it up again.
            if (vfxShaderVariantCollection == null)
            {
                vfxShaderVariantCollection = AssetManager.LoadFromBundleAndPath<ShaderVariantCollection>("initial", "Assets/Outpost/VfxVariants.shadervariants");
            }
                        
            vfxShaderVariantCollection.WarmUp();
        }

        void Awake()
        {
            // A second container destroys its own object; its OnDestroy then finds Instance
            // pointing elsewhere and an empty id list, so the live container and its pools are
            // left alone.
            if (Instance != null)
            {
                Object.Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }

        void OnDestroy()
        {
            // Cleared only when this is the live instance, so a destroyed duplicate does not unset
            // it.
            if (Instance == this)
            {
                Instance = null;
            }

            // Disposes every id registered here, whether it came from PoolVFX, PoolWeapon or
            // PoolModel.
            foreach (string key in poolManagers)
            {
                PoolingManager.DisposePool(key);
            }
        }

        /// <summary>
        /// Pools one more copy of the weapon's prefab on every call, and on the first 19 calls for
        /// a given weapon object also its projectile, effect, shield and muzzle flash visuals.
        /// Effects that deploy a weapon call back into this method.
        /// </summary>
        public void PoolVFXForWeapon(CMWeapon cmClassWeapon)
        {
            // Runs on every call; only the first call loads the shader variant collection.
            WarmUpShaders();

            // The first call stores 1, so counts 1 to 19 pass the check below; from the twentieth
            // call on, only the weapon itself is pooled.
            if (!weaponVfxCounts.ContainsKey(cmClassWeapon))
            {
                weaponVfxCounts.Add(cmClassWeapon, 1);
            }

            int count = weaponVfxCounts[cmClassWeapon];

            if (count < 20) // dirty economy hack
            {
                // Example: Range 30 and SpeedXZ 15 give a 2 s flight; a last FireDelay entry of
                // 0.5 gives C = ceil(2 / 0.5) = 4; FiringDuration 1 with 3 Projectiles gives D =
                // ceil(2 / 1 * 3) = 6; the maximum of 3, 4 and 6 means 6 instances, which
                // PoolVFXForProjectile then caps at 10.
                if (cmClassWeapon.Projectile != null && cmClassWeapon.Projectiles > 0)
                {
                    //if the classweapon has a projectile with and spawns at least 1 projectile
					//recalculate the projectile count based on weapon firing time, the projectile range and its speed
					
					
					float projectileMaxFlightTime = cmClassWeapon.Projectile.Range / cmClassWeapon.Projectile.SpeedXZ;

					//C|A - count based on projectile range and slowest firerate
					int C = Mathf.CeilToInt(projectileMaxFlightTime / cmClassWeapon.FireDelay[cmClassWeapon.FireDelay.Length - 1]);
					//d|a - count based on projectile range and projectilesperburst
					int D = Mathf.CeilToInt(projectileMaxFlightTime / cmClassWeapon.FiringDuration * cmClassWeapon.Projectiles);

					//take the max value between the 3 ways to calculate the number
					int projectileCount = Mathf.Max(cmClassWeapon.Projectiles, C, D);

                    PoolVFXForProjectile(cmClassWeapon.Projectile, projectileCount);
                }

                // Weapon-level effects get one instance each, while projectile effects follow the
                // projectile count.
                if (cmClassWeapon.ExpireEffect != null)
                {
                    PoolVFXForEffect(cmClassWeapon.ExpireEffect, 1);
                }

                if (cmClassWeapon.OwnerEffect != null)
                {
                    PoolVFXForEffect(cmClassWeapon.OwnerEffect, 1);
                }

                if (cmClassWeapon.TeamEffect != null)
                {
                    PoolVFXForEffect(cmClassWeapon.TeamEffect, 1);
                }

                if (cmClassWeapon.EnemyEffect != null)
                {
                    PoolVFXForEffect(cmClassWeapon.EnemyEffect, 1);
                }

                if (cmClassWeapon.Shield)
                {
                    // Shields have an associated VFX of the same id so we should pool that too.
                    PoolVFX(cmClassWeapon.PrefabId, 1);
                }

                if (!string.IsNullOrEmpty(cmClassWeapon.MuzzleFlashPrefabId))
                {
                    PoolMuzzleFlash(cmClassWeapon.MuzzleFlashPrefabId, 1);
                }
            }

            // Runs even past the cap, so each call adds one weapon instance; the counter is
            // incremented only after all nested pooling for this call has finished.
            PoolWeapon(cmClassWeapon.PrefabId, 1);
            weaponVfxCounts[cmClassWeapon]++;
        }
        
        private void PoolMuzzleFlash(string muzzleFlashPrefabId, int count)
        {
            PoolVFX(muzzleFlashPrefabId, count);
        } 
        
        /// <summary>
        /// Pools the effect's own prefab, its explosion with the same count, and any weapon it
        /// deploys through PoolVFXForWeapon, which ignores count and does one pass for that weapon.
        /// </summary>
        private void PoolVFXForEffect(CMEffect effect, int count)
        {
            PoolVFX(effect.PrefabId, count);

            if (effect.Explosion != null)
            {
                PoolVFXForExplosion(effect.Explosion, count);
            }

            if (effect.DeployWeapon != null)
            {
                PoolVFXForWeapon(effect.DeployWeapon);
            }
        }

        /// <summary>
        /// Gets or creates the pool for vfxId, then fills it with count fresh instances by building
        /// each through the pool's factory and returning it straight away. Empty ids return
        /// silently, and counts below 1 only log a warning.
        /// </summary>
        private void PoolVFX(string vfxId, int count)
        {
            if (string.IsNullOrEmpty(vfxId))
            {
                return;
            }

            if (count < 1)
            {
                Debug.LogWarningFormat("Trying to pool zero instances for {0}", vfxId);
                return;
            }

            // Pools start empty and hold at most 99 items.
            const uint maxVfx = 99;
            PoolManager poolManager = PoolingManager.GetPoolManager(vfxId);
            if (poolManager == null)
            {
                VfxPoolFactory factory = new VfxPoolFactory(vfxId);
                if (factory.Valid)
                {
                    poolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(vfxId, factory,PoolableResetType.ResetOnGet, 0, maxVfx);
                }
                else
                {
                    Debug.LogErrorFormat("Cannot find VFX: {0}", vfxId);
                }

                // Recorded whether or not a pool was created, so an id whose prefab is missing is
                // looked up again, and logged again, on each later call.
                poolManagers.Add(vfxId);
            }

            if (poolManager == null)
            {
                return;
            }

            for (; count > 0; --count)
            {
                // Items are built directly by the factory and returned rather than taken with Get,
                // which pre-fills the pool; when the pool is a VfxPoolManager, Return also
                // reparents and deactivates them.
                IPoolable poolable = poolManager.Factory.Create();

                if (poolable != null)
                {
                    poolManager.Return(poolable);
                }
            }
        }

        /// <summary>
        /// Fills pools the same way as PoolVFX, but the id is first loaded as a weapon model and,
        /// failing that, as a VFX prefab under the same id; a miss here is only a warning.
        /// </summary>
        private void PoolWeapon(string weaponId, int count)
        {
            if (string.IsNullOrEmpty(weaponId))
            {
                return;
            }

            if (count < 1)
            {
                Debug.LogWarningFormat("Trying to pool zero instances for {0}", weaponId);
                return;
            }

            const uint maxVfx = 99;
            PoolManager poolManager = PoolingManager.GetPoolManager(weaponId);
            if (poolManager == null)
            {
                WeaponPoolFactory factory = new WeaponPoolFactory(weaponId);
                if (factory.Valid)
                {
                    poolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(weaponId, factory,PoolableResetType.ResetOnGet, 0, maxVfx);
                }
                else
                {
                    VfxPoolFactory vfxFactory = new VfxPoolFactory(weaponId);
                    if (vfxFactory.Valid)
                    {
                        poolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(weaponId, vfxFactory,PoolableResetType.ResetOnGet, 0, maxVfx);
                    }
                    else
                    {
                        Debug.LogWarningFormat("Cannot find weapon or VFX: {0}", weaponId);
                    }
                }
                poolManagers.Add(weaponId);
            }

            if (poolManager != null)
            {
                for (; count > 0; --count)
                {
                    IPoolable poolable = poolManager.Factory.Create();

                    if (poolable != null)
                    {
                        poolManager.Return(poolable);
                    }
                }
            }
        }

        private void PoolVFXForExplosion(CMExplosion explosion, int count)
        {
            PoolVFX(explosion.PrefabId, count);
        }

        /// <summary>
        /// Example: a computed count of 14 is cut to 10, and the reduced count is also passed on to
        /// each of the projectile's effects.
        /// </summary>
        private void PoolVFXForProjectile(CMProjectile projectile, int count)
        {
            //clamp the max number of projectiles that can spawn. This prevents crazy projectile spawning as 1 example
            count = Mathf.Min(count, 10);
            PoolVFX(projectile.PrefabId, count);
			
            if (projectile.ExpireEffect != null)
            {
                PoolVFXForEffect(projectile.ExpireEffect, count);
            }

            if (projectile.OwnerEffect != null)
            {
                PoolVFXForEffect(projectile.OwnerEffect, count);
            }

            if (projectile.TeamEffect != null)
            {
                PoolVFXForEffect(projectile.TeamEffect, count);
            }

            // Skipped when the enemy effect is the same object as the expire effect, which was
            // already pooled above.
            if (projectile.EnemyEffect != null && projectile.EnemyEffect != projectile.ExpireEffect)
            {
                PoolVFXForEffect(projectile.EnemyEffect, count);
            }
        }

        /// <summary>
        /// Fills pools like PoolVFX but builds them with a ModelFactory, and the pool's maximum is
        /// the larger of count and 99, so the 100 weapon_item_common copies get a 100-item pool.
        /// </summary>
        private void PoolModel(string prefabName, int count)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return;
            }

            if (count < 1)
            {
                Debug.LogWarningFormat("Trying to pool zero instances for {0}", prefabName);
                return;
            }

            PoolManager poolManager = PoolingManager.GetPoolManager(prefabName);
            if (poolManager == null)
            {
                poolManager = PoolingManager.CreatePoolManager<VfxPoolManager>(
                    prefabName, new ModelFactory(prefabName),
                    PoolableResetType.ResetOnGet, 0, (uint)Mathf.Max(count, 99));

                // Recorded so OnDestroy disposes this pool.
                poolManagers.Add(prefabName);
            }

            for (; count > 0; --count)
            {
                IPoolable poolable = poolManager.Factory.Create();

                if (poolable != null)
                {
                    poolManager.Return(poolable);
                }
            }
        }
        
        /// <summary>
        /// Pools minigun and machine_gun first, then each configured class's weapon, waiting for
        /// the end of a frame after each one to spread the cost.
        /// </summary>
        private IEnumerator PoolAllWeapons()
        {
            PoolVFXForWeapon(ConfigManager.ConfigModel.GetWeaponById("minigun"));
            PoolVFXForWeapon(ConfigManager.ConfigModel.GetWeaponById("machine_gun"));

            yield return new WaitForEndOfFrame();

            foreach (var configModelClass in ConfigManager.ConfigModel.Classes)
            {
                PoolVFXForWeapon(configModelClass.Weapon);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Pools pickups, crates and one-off effects in four batches separated by end-of-frame
        /// waits.
        /// </summary>
        public IEnumerator PoolGameItems()
        {
            PoolCrates();
            PoolAmmo();

            yield return new WaitForEndOfFrame();

            PoolFlares();
            PoolWeaponItems();

            yield return new WaitForEndOfFrame();

            PoolPuffs();
            PoolHealth();
            PoolArmor();
            PoolSpecialCharge();
            PoolItemDisappear();
            
            yield return new WaitForEndOfFrame();
            
            PoolMercenaryDeath();
            PoolVFX("meteor", 10);
            PoolVFX("meteor_explosion", 10);
            PoolVFX("meteor_drop_zone", 5);
            PoolVFX("goats", 1);
            PoolVFX("goat_portal", 2);
            PoolModel("ftue_target", 3);
        }

        private void PoolMercenaryDeath()
        {
            PoolVFX("mercenary_death", 10);
        }

        private void PoolItemDisappear()
        {
             PoolVFX("item_disappear", 10);
        }

        private void PoolSpecialCharge()
        {
            PoolModel("special_charge", 10);
        }

        private void PoolCrates()
        {
            PoolModel("small_loot", 10);
            PoolModel("large_loot", 5);
            PoolModel("ammo_crate", 10);
        }

        private void PoolPuffs()
        {
            PoolVFX("puff", 30);
            PoolVFX("puff_big", 30);          
        }

        private void PoolFlares()
        {
             PoolModel("flare_gun", 5);
             //keep in mind we cannot pool a 0-client effect like this (would need to be spawned locally when flash is detunated) (5 flares for now)
             for(int i=0;i< 5;i++)
             {
                 // On a fresh container, five calls give five flare_launcher weapon instances, and
                 // because the count stays under 20, its effects are pooled on each of the five
                 // calls too.
                 PoolVFXForWeapon(ConfigManager.ConfigModel.GetWeaponById("flare_launcher"));
             }
        }

        private void PoolWeaponItems()
        {
            // 100 is above the usual 99 cap, so PoolModel raises this pool's maximum to 100.
            PoolModel("weapon_item_common", 100); 
            PoolModel("weapon_item_rare", 50);
            PoolModel("weapon_item_epic", 30);
            PoolModel("weapon_item_legendary", 20); 
        }

        private void PoolAmmo()
        {
            PoolModel("ammo_light", 50);
            PoolModel("ammo_medium", 50);
            PoolModel("ammo_heavy", 50);
        }

        private void PoolHealth()
        {
            PoolModel("health_small", 30); // 20 for running around clients, 10 at the spawnpoint
            PoolModel("health_large", 10); // 5 for running around clients, 5 at the spawnpoint
        }

        private void PoolArmor()
        {
            PoolModel("armor_small", 20);
            PoolModel("armor_large", 10);
        }

        /// <summary>
        /// Meant to run as a coroutine: yielding the nested enumerators runs them to completion in
        /// order, so game items finish before weapons start, and GC.Collect runs only after all
        /// instantiation is done.
        /// </summary>
        public IEnumerator PoolAll()
        {
            yield return new WaitForEndOfFrame();

            yield return Instance.PoolGameItems(); // need a bit of pooling for these specific items..

            yield return new WaitForEndOfFrame();

            yield return Instance.PoolAllWeapons(); // pool every class and their weapon on game start

            GC.Collect();
        }
    }
}
