/*
 * Describes one projectile as deserialized data and turns its expire, owner, team and enemy effect
 * ids into CMEffect references through a ConfigModel. Init resolves the base effects.
 * ApplyLevelModifierReferences then, at most once per instance, replaces each resolved effect with
 * the one the model returns for a mercenary level, and also applies level references inside that
 * effect. Clone gives a shallow copy whose effect properties can be swapped without changing the
 * source's properties.
 */
using System;
using Pellabex.Senso.Math;
using System.Runtime.Serialization;
using UnityEngine.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMProjectile
    {
        [DataMember] public string Id;
        [DataMember] public string PrefabId;

        [DataMember] public float Duration;

        [DataMember] public float ColliderRadius;
        [DataMember] public float ColliderHeight;

        [DataMember] public bool Guided;
        [DataMember] public float SpeedXZ;
        [DataMember] public float SpeedY;

        [DataMember] public float AccelerationXZ;
        [DataMember] public float MaxSpeedXZ;
        [DataMember] public float MaxTurnSpeed;

        [DataMember] public float Gravity;

        [DataMember] public float Range;

        [DataMember] public float Homing;

        [DataMember] public bool Piercing;

        [DataMember] public int Bounces;

        [DataMember] public float BounceDragXZ;
        [DataMember] public float BounceDragY;

        [DataMember] public string ExpireEffectId;

        [DataMember] public string OwnerEffectId;
        [DataMember] public string TeamEffectId;
        [DataMember] public string EnemyEffectId;

        [DataMember] public float GuidedZoom;
        [DataMember] public float GuidedAngle;
        [DataMember] public float GuidedFov;

        /// <summary>
        /// Each Has property is true only when Init found an effect for a non-empty id.
        /// </summary>
        public bool HasExpireEffect => this.ExpireEffect != null;
        public CMEffect ExpireEffect { get; private set; }

        public bool HasOwnerEffect => this.OwnerEffect != null;
        public CMEffect OwnerEffect { get; private set; }

        public bool HasTeamEffect => this.TeamEffect != null;
        public CMEffect TeamEffect { get; private set; }

        public bool HasEnemyEffect => this.EnemyEffect != null;
        public CMEffect EnemyEffect { get; private set; }

        /// <summary>
        /// Null or empty ids are skipped, so that effect stays null; each lookup result is stored
        /// as returned.
        /// </summary>
        public void Init(ConfigModel configModel)
        {
            if (!String.IsNullOrEmpty(this.ExpireEffectId))
            {
                this.ExpireEffect = configModel.GetEffectById(this.ExpireEffectId);
            }
            if (!String.IsNullOrEmpty(this.OwnerEffectId))
            {
                this.OwnerEffect = configModel.GetEffectById(this.OwnerEffectId);
            }
            if (!String.IsNullOrEmpty(this.TeamEffectId))
            {
                this.TeamEffect = configModel.GetEffectById(this.TeamEffectId);
            }
            if (!String.IsNullOrEmpty(this.EnemyEffectId))
            {
                this.EnemyEffect = configModel.GetEffectById(this.EnemyEffectId);
            }
        }

        /// <summary>
        /// MemberwiseClone copies every field shallowly. Effects and arrays are shared, and the
        /// applied flag is copied as it stands, so a clone of an already adjusted projectile will
        /// not adjust again.
        /// </summary>
        public CMProjectile Clone()
        {
            return this.MemberwiseClone() as CMProjectile;
        }

        /// <summary>
        /// Becomes true on the first call whatever the level or outcome, so later calls with
        /// another level do nothing.
        /// </summary>
        private bool appliedLevelModifierReferences;
        /// <summary>
        /// Must run after Init, because it only revisits effects whose Has property is true. For
        /// each one, the lookup for mercenaryLevel replaces the effect only when it returns a
        /// non-null instance other than the current one. That new effect then gets the same level
        /// applied to its own references; otherwise the base effect is kept.
        /// </summary>
        public void ApplyLevelModifierReferences(ConfigModel configModel, uint mercenaryLevel)
        {
            if (this.appliedLevelModifierReferences)
            {
                return;
            }
            this.appliedLevelModifierReferences = true;
            // The expire effect goes through the same swap as the three side effects below.
            if (this.HasExpireEffect)
            {
                CMEffect levelExpireEffect = configModel.GetEffectById(this.ExpireEffectId, mercenaryLevel);
                if (levelExpireEffect != null && levelExpireEffect != this.ExpireEffect)
                {
                    this.ExpireEffect = levelExpireEffect;
                    this.ExpireEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
                }
            }
            if (this.HasOwnerEffect)
            {
                CMEffect levelOwnerEffect = configModel.GetEffectById(this.OwnerEffectId, mercenaryLevel);
                if (levelOwnerEffect != null && levelOwnerEffect != this.OwnerEffect)
                {
                    this.OwnerEffect = levelOwnerEffect;
                    this.OwnerEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
                }
            }
            if (this.HasTeamEffect)
            {
                CMEffect levelTeamEffect = configModel.GetEffectById(this.TeamEffectId, mercenaryLevel);
                if (levelTeamEffect != null && levelTeamEffect != this.TeamEffect)
                {
                    this.TeamEffect = levelTeamEffect;
                    this.TeamEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
                }
            }
            if (this.HasEnemyEffect)
            {
                CMEffect levelEnemyEffect = configModel.GetEffectById(this.EnemyEffectId, mercenaryLevel);
                if (levelEnemyEffect != null && levelEnemyEffect != this.EnemyEffect)
                {
                    this.EnemyEffect = levelEnemyEffect;
                    this.EnemyEffect.ApplyLevelModifierReferences(configModel, mercenaryLevel);
                }
            }
        }
    }
}
