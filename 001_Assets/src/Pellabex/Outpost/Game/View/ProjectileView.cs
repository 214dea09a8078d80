/*
 * Entity view for a projectile that tints its materials by team or weapon rarity and hides its
 * renderers until it has left its spawn point. It can also schedule its own destruction in the
 * game simulation. Init picks the tint from the game mode, Show turns the sub-renderers off and
 * records the start position, and Update turns them back on once the projectile has moved far
 * enough. When returned, it waits for its destroyable effects through a CoroutineManager coroutine
 * before going back to the pool.
 */
using System;
using System.Collections;
using Pellabex.Outpost.Graphics;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using Entity = Pellabex.Senso.Model.Entity;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(VfxDestroyableRoot))]
    public class ProjectileView : EntityView
    {
        /// <summary>
        /// Static and shared by all ProjectileViews: only the first Awake starts a destroy routine
        /// and then stops it at once.
        /// </summary>
        private static bool destroyRoutineInitialised;

        [SerializeField]
        private TeamMaterialRemap[] teamMaterialRemaps;

        [SerializeField]
        private RarityMaterialRemap[] rarityMaterialRemaps;

        private VfxDestroyableRoot vfxDestroyableRoot;

        private Coroutine waitForDestroyablesRoutine;

        /// <summary>
        /// long.MaxValue serves as the value for no schedule; InitReset restores both fields
        /// between uses.
        /// </summary>
        private bool deferredDestruction;
        private long deferredDestructionTime = long.MaxValue;

        private Vector3 startPosition;
        private bool delayHide;
        private Renderer[] subRenderers;
        /// <summary>
        /// Compared with a squared distance, so 1 means one world unit of travel and 0 means any
        /// movement at all.
        /// </summary>
        private float delayHideThreshold;

        public override void Init(Entity entity, Parzival.Pooling.PoolManager poolManager)
        {
            base.Init(entity, poolManager);

            if (entity is Projectile)
            {
                var projectile = (Projectile)entity;

                // A weapon with no mercenary gets no tint; GameMode.None leaves the materials as
                // they are, and any mode not listed throws.
                if (projectile.Weapon?.Mercenary != null)
                {
                    switch (GameController.Instance.GameMode)
                    {
                        case GameMode.None:
                            break;
                        case GameMode.Supply:
                            SetUpTeamColors(projectile.Weapon.Mercenary.TeamIndex);
                            break;
                        case GameMode.Survival:
                        case GameMode.Tutorial:
                            SetUpRarities(projectile.Weapon.CmWeapon.WeaponRarity);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Projectiles with a positive SpeedY are shown after any movement; all others only
                // after moving more than one unit.
                delayHideThreshold = projectile.CmProjectile.SpeedY > 0 ? 0 : 1f;
            }
        }

        protected virtual void SetUpRarities(CMWeaponRarity weaponRarity)
        {
            for (var i = 0; i < rarityMaterialRemaps.Length; i++)
            {
                var rarityMaterialRemap = rarityMaterialRemaps[i];
                rarityMaterialRemap.Remap(weaponRarity);
            }
        }

        protected virtual void SetUpTeamColors(int teamIndex)
        {
            // Players and ghosts see team0Material on the user's own team, while observers see it
            // on team index 0. Any other user mode leaves the materials unchanged.
            switch (GameController.Instance.GameUserMode)
            {
                case GameUserMode.Player:
                case GameUserMode.Ghost:
                    var teamColorDefinitions = teamMaterialRemaps;
                    foreach (var teamColorDefinition in teamColorDefinitions)
                    {
                        teamColorDefinition.Remap(GameController.Instance.IsUserMercenaryTeam(teamIndex));
                    }

                    break;
                case GameUserMode.Observer:
                    var teamColorDefinitionsForObserver = teamMaterialRemaps;
                    foreach (var teamColorDefinition in teamColorDefinitionsForObserver)
                    {
                        teamColorDefinition.Remap(teamIndex == 0);
                    }

                    break;
            }
        }

        /// <summary>
        /// base.Show runs first, then the start position is captured so that travel is measured
        /// from where the projectile appears.
        /// </summary>
        public override void Show()
        {
            base.Show();
            delayHide = true;
            startPosition = transform.position;

            // The renderers stay off until Update sees the projectile move past
            // delayHideThreshold.
            for (int i = 0; i < subRenderers.Length; i++)
            {
                subRenderers[i].enabled = false;
            }
        }

        private void Awake()
        {
            vfxDestroyableRoot = GetComponent<VfxDestroyableRoot>();
            // Gathered once, this array includes the renderers on this object itself and on its
            // active children.
            subRenderers = GetComponentsInChildren<Renderer>();

            if (!destroyRoutineInitialised)
            {
                destroyRoutineInitialised = true;
                CreateDestroyRoutine();
                ClearRoutine();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ClearRoutine();
        }

        protected override void InitReset()
        {
            base.InitReset();

            deferredDestruction = false;
            deferredDestructionTime = long.MaxValue;
        }

        /// <summary>
        /// The view does not go back to the pool at once; the coroutine returns it after the
        /// destroyable effects finish, and a pending coroutine is restarted.
        /// </summary>
        public override void Return()
        {
            ClearRoutine();
            CreateDestroyRoutine();
        }

        private void CreateDestroyRoutine()
        {
            waitForDestroyablesRoutine = CoroutineManager.Instance.StartExternalCoroutine(WaitForDestroyables());
        }

        private IEnumerator WaitForDestroyables()
        {
            // Unlike ParticleView, there is no frame wait before the destroyables are awaited.
            yield return vfxDestroyableRoot.Destroy();
            pool.Return(this);
        }

        /// <summary>
        /// The base reset runs first, then any pending pool return is cancelled and the destroyable
        /// effects are rewound.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            ClearRoutine();

            vfxDestroyableRoot?.ResetAll();
        }

        private void ClearRoutine()
        {
            if(waitForDestroyablesRoutine != null)
            {
                var coroutine = CoroutineManager.Instance;
                // Tolerates a missing CoroutineManager instance and still clears the handle.
                coroutine?.StopExternalCoroutine(waitForDestroyablesRoutine);
                waitForDestroyablesRoutine = null;
            }
        }

        protected override void Update()
        {
            base.Update();

            if(Entity == null)
            {
                return;
            }

            // A dead entity is hidden only once, because Hidden keeps this from repeating every
            // frame.
            if (Entity.Alive == false && Hidden == false)
            {
                Hide();
            }

            if (delayHide)
            {
                if ((transform.position - startPosition).sqrMagnitude > delayHideThreshold)
                {
                    delayHide = false;
                    for (int i = 0; i < subRenderers.Length; i++)
                    {
                        subRenderers[i].enabled = true;
                    }
                }
            }

            if (deferredDestruction == false)
            {
                return;
            }

            // Example: after DeferredDestruction(30), the first Update in which LifeTime is 30 or
            // more destroys the entity in the game once and clears the schedule.
            if (Entity.LifeTime >= deferredDestructionTime)
            {
                deferredDestruction = false;
                deferredDestructionTime = long.MaxValue;
                GameController.Instance.Game.Shared_DestroyEntity(Entity.Id);
            }
        }

        /// <summary>
        /// Replaces any earlier schedule; the destruction itself happens in Update.
        /// </summary>
        public void DeferredDestruction(long deferredDestructionTime)
        {
            deferredDestruction = true;
            this.deferredDestructionTime = deferredDestructionTime;
        }

        /// <summary>
        /// Swaps a renderer's shared material by weapon rarity rank, optionally using a private
        /// copy of each material.
        /// </summary>
        [Serializable]
        public class RarityMaterialRemap
        {
            [SerializeField]
            private bool createInstances;

            [SerializeField]
            private Material commonMaterial;

            [SerializeField]
            private Material rareMaterial;

            [SerializeField]
            private Material epicMaterial;

            [SerializeField]
            private Material legendaryMaterial;

            [SerializeField]
            private Renderer targetRenderer;

            /// <summary>
            /// Starts at 0, so a first Remap with rank 0 returns early and leaves the renderer's
            /// current material in place.
            /// </summary>
            private int currentRarity;

            private Material commonMaterialInstance;
            private Material rareMaterialInstance;
            private Material epicMaterialInstance;
            private Material legendaryMaterialInstance;

            /// <summary>
            /// The last applied rank is kept across pooled reuse, so repeating the same rank does
            /// nothing.
            /// </summary>
            public void Remap(CMWeaponRarity weaponRarity)
            {
                if (currentRarity == weaponRarity.Rank)
                {
                    return;
                }

                currentRarity = weaponRarity.Rank;
                Material newMaterial;

                // Rank 1 is rare, 2 is epic, 3 is legendary, and any other rank is common.
                switch (currentRarity)
                {
                    case 1:
                        // Each copy is made once and then reused, so later remaps to the same
                        // rarity do not allocate.
                        if (createInstances)
                        {
                            if (rareMaterialInstance == null)
                            {
                                rareMaterialInstance = new Material(rareMaterial);
                            }

                            newMaterial = rareMaterialInstance;
                        }
                        else
                        {
                            // Without instances the asset itself is assigned, so any change to it
                            // affects every renderer that shares it.
                            newMaterial = rareMaterial;
                        }

                        break;
                    case 2:
                        if (createInstances)
                        {
                            if (epicMaterialInstance == null)
                            {
                                epicMaterialInstance = new Material(epicMaterial);
                            }

                            newMaterial = epicMaterialInstance;
                        }
                        else
                        {
                            newMaterial = epicMaterial;
                        }

                        break;
                    case 3:
                        if (createInstances)
                        {
                            if (legendaryMaterialInstance == null)
                            {
                                legendaryMaterialInstance = new Material(legendaryMaterial);
                            }

                            newMaterial = legendaryMaterialInstance;
                        }
                        else
                        {
                            newMaterial = legendaryMaterial;
                        }

                        break;
                    default:
                        if (createInstances)
                        {
                            if (commonMaterialInstance == null)
                            {
                                commonMaterialInstance = new Material(commonMaterial);
                            }

                            newMaterial = commonMaterialInstance;
                        }
                        else
                        {
                            newMaterial = commonMaterial;
                        }

                        break;
                }

                targetRenderer.sharedMaterial = newMaterial;
            }
        }

        /// <summary>
        /// Picks one of two materials for a renderer, using team0Material when the flag is true.
        /// </summary>
        [Serializable]
        public class TeamMaterialRemap
        {
            [SerializeField]
            private Material team0Material;

            [SerializeField]
            private Material team1Material;

            [SerializeField]
            private Renderer targetRenderer;

            public void Remap(bool isTeam0)
            {
                targetRenderer.sharedMaterial = isTeam0 ? team0Material : team1Material;
            }
        }
    }
}
