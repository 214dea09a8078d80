/*
 * Describes one vehicle as deserialized data: size, handling and damage settings, plus explosion
 * ids that Init resolves into CMExplosion references through a ConfigModel. The damage methods
 * turn a speed into damage from these settings. Two of them interpolate linearly between a minimum
 * and a maximum inside a speed band, and exit damage is a flat value above a threshold.
 */
using System;
using Pellabex.Senso.Math;
using Pellabex.Senso.Utils;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMVehicle
    {
        [DataMember] public string Id;
        [DataMember] public string PrefabId;
        
        [DataMember] public float SmokeFXThreshold;
        [DataMember] public float FireFXThreshold;
        [DataMember] public string SmokeFXPrefabId;
        [DataMember] public string FireFXPrefabId;
        [DataMember] public string TrailFXPrefabId;

        [DataMember] public string NameLocaleId;

        [DataMember] public float SizeX;
        [DataMember] public float SizeY;
        [DataMember] public float SizeZ;
        [DataMember] public float AxisOffset;

        [DataMember] public float InteractionRadius;
        [DataMember] public float InteractionTime;

        [DataMember] public float ExitTime;

        [DataMember] public float Health;

        [DataMember] public string ExplosionId;
        [DataMember] public string DriverExplosionId;

        [DataMember] public float Inertia;

        [DataMember] public float Restitution;

        [DataMember] public float Acceleration;

        [DataMember] public float MaxSpeed;
        [DataMember] public float ForwardRotationSpeed;
        [DataMember] public float BackwardRotationSpeed;

        [DataMember] public float ReverseSpeedFactor;

        [DataMember] public float MinSelfDamageSpeed;
        [DataMember] public float MaxSelfDamageSpeed;

        [DataMember] public float MinSelfDamage;
        [DataMember] public float MaxSelfDamage;

        [DataMember] public float MinDamageSpeed;
        [DataMember] public float MaxDamageSpeed;

        [DataMember] public float MinDamage;
        [DataMember] public float MaxDamage;

        [DataMember] public float DamageMultiplier;

        [DataMember] public float MinExitDamageSpeed;
        [DataMember] public float ExitDamage;

        /// <summary>
        /// Builds a new Point from the three size fields on every read.
        /// </summary>
        public Point Size
        {
            get
            {
                return new Point(this.SizeX, this.SizeY, this.SizeZ);
            }
        }

        public bool HasExplosion => this.Explosion != null;
        public CMExplosion Explosion { get; private set; }

        public bool HasDriverExplosion => this.DriverExplosion != null;
        public CMExplosion DriverExplosion { get; private set; }

        /// <summary>
        /// Null or empty ids are skipped, so the matching Has property stays false; each lookup
        /// result is stored without cloning.
        /// </summary>
        public void Init(ConfigModel configModel)
        {
            if (!String.IsNullOrEmpty(this.ExplosionId))
            {
                this.Explosion = configModel.GetExplosionById(this.ExplosionId);
            }
            if (!String.IsNullOrEmpty(this.DriverExplosionId))
            {
                this.DriverExplosion = configModel.GetExplosionById(this.DriverExplosionId);
            }
        }

        /// <summary>
        /// Returns 0 outside the inclusive speed band, both below the minimum and above the maximum
        /// speed, so damage is not clamped to MaxSelfDamage. With speeds 5 to 15 and damage 10 to
        /// 30, speed 10 gives 10 + 20 * 5 / 10 = 20.
        /// </summary>
        public float GetSelfDamage(float speed)
        {
            if (speed >= this.MinSelfDamageSpeed && speed <= this.MaxSelfDamageSpeed)
            {
                return (this.MinSelfDamage + ((this.MaxSelfDamage - this.MinSelfDamage) * (speed - this.MinSelfDamageSpeed) / (this.MaxSelfDamageSpeed - this.MinSelfDamageSpeed)));
            }
            return (0);
        }

        /// <summary>
        /// Uses the same interpolation as GetSelfDamage with the non-self fields; DamageMultiplier
        /// is not applied here.
        /// </summary>
        public float GetDamage(float speed)
        {
            if (speed >= this.MinDamageSpeed && speed <= this.MaxDamageSpeed)
            {
                return (this.MinDamage + ((this.MaxDamage - this.MinDamage) * (speed - this.MinDamageSpeed) / (this.MaxDamageSpeed - this.MinDamageSpeed)));
            }
            return (0);
        }

        /// <summary>
        /// Any speed at or above MinExitDamageSpeed gives the full ExitDamage; lower speeds give 0.
        /// </summary>
        public float GetExitDamage(float speed)
        {
            return ((speed >= this.MinExitDamageSpeed) ? (this.ExitDamage) : (0));
        }

    }
}
