/*
 * Describes one explosion as deserialized data and turns its owner, team and enemy effect ids into
 * CMEffect references through a ConfigModel. Init resolves the base effects by id.
 * ApplyLevelModifierReferences then, at most once per instance, swaps each resolved effect for the
 * one the model returns for a mercenary level. Clone makes a shallow copy, so the copy shares
 * effects and arrays with its source until its own effect properties are replaced.
 */
using System;
using Pellabex.Senso.Utils;
using System.Runtime.Serialization;
using UnityEngine;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMExplosion
    {
        [DataMember] public string Id;

        [DataMember] public string PrefabId;

        [DataMember] public bool AffectMap;

        [DataMember] public float Delay;
        [DataMember] public int DestructionRange;
        [DataMember] public float EffectRadius;
        [DataMember] public float Duration;

        [DataMember] public string OwnerEffectId;
        [DataMember] public string TeamEffectId;
        [DataMember] public string EnemyEffectId;

        [DataMember] public float ShakeAmount;

        [DataMember] public string[] TriggerAudioIds;

        public bool HasOwnerEffect => this.OwnerEffect != null;
        public CMEffect OwnerEffect { get; private set; }

        public bool HasTeamEffect => this.TeamEffect != null;
        public CMEffect TeamEffect { get; private set; }

        public bool HasEnemyEffect => this.EnemyEffect != null;
        public CMEffect EnemyEffect { get; private set; }

        /// <summary>
        /// Null or empty ids are skipped, so the matching Has property stays false; a lookup that
        /// returns null also leaves it false.
        /// </summary>
        public void Init(ConfigModel configModel)
        {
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
        /// MemberwiseClone copies fields shallowly, including the private applied flag, so a clone
        /// of an already level-adjusted explosion returns at once from
        /// ApplyLevelModifierReferences.
        /// </summary>
        public CMExplosion Clone()
        {
            return this.MemberwiseClone() as CMExplosion;
        }

        /// <summary>
        /// Set on the first ApplyLevelModifierReferences call even when no effect changes, so later
        /// calls with any level do nothing.
        /// </summary>
        private bool appliedLevelModifierReferences;
        /// <summary>
        /// Only effects that Init already resolved are looked up again, so calling this before Init
        /// changes nothing yet still sets the flag. If the level lookup returns null or the same
        /// instance, the current effect is kept; a different instance replaces it and has its own
        /// level references applied.
        /// </summary>
        public void ApplyLevelModifierReferences(ConfigModel configModel, uint mercenaryLevel)
        {
            if (this.appliedLevelModifierReferences)
            {
                return;
            }
            this.appliedLevelModifierReferences = true;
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
