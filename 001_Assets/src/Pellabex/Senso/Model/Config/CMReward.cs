/*
 * Describes one reward as deserialized data and resolves its currency, mercenary XP and per-rarity
 * progression ids into CMProgression references through a ConfigModel. Init must run before the
 * progression properties or GetTotalMinRarityMercenaryXp are used. GetTotalMinRarityMercenaryXp
 * evaluates each per-rarity minimum XP progression at an arena index and sums the results.
 */
using System;
using Pellabex.Senso.Math;
using Pellabex.Senso.Utils;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMReward
    {
        [DataMember] public string Id;

        [DataMember] public string Type;

        [DataMember] public int UnlockTime;

        [DataMember] public float ForceHardCurrencyFactor;

        [DataMember] public string MinSoftCurrencyId;
        [DataMember] public string MaxSoftCurrencyId;

        [DataMember] public string MinHardCurrencyId;
        [DataMember] public string MaxHardCurrencyId;

        [DataMember] public int[] HardCurrencyPrice;

        [DataMember] public string LocaleId;

        [DataMember] public string AssetId;
        [DataMember] public string PrefabId;


        [DataMember] public string MaxMercenaryXpId;

        [DataMember] public string[] ClassRarityIds;
        [DataMember] public float[] ClassRarityRandomBiases;
        

        [DataMember] public string[] MinRarityClassesIds;
        [DataMember] public string[] MaxRarityClassesIds;

        [DataMember] public string[] MinRarityMercenaryXpIds;
        [DataMember] public string[] MaxRarityMercenaryXpIds;

        [DataMember] public string[] ForcedClassIds;
        [DataMember] public int[] ForcedClassXps;

        [DataMember] public bool ShowReward;

        /// <summary>
        /// Each holds whatever GetProgressionById returns for its id; Init does not check that
        /// result.
        /// </summary>
        public CMProgression MinSoftCurrency { get; private set; }
        public CMProgression MaxSoftCurrency { get; private set; }

        public CMProgression MinHardCurrency { get; private set; }
        public CMProgression MaxHardCurrency { get; private set; }


        public CMProgression MaxMercenaryXp { get; private set; }


        public CMProgression[] MinRarityClasses { get; private set; }
        public CMProgression[] MaxRarityClasses { get; private set; }

        public CMProgression[] MinRarityMercenaryXp { get; private set; }
        public CMProgression[] MaxRarityMercenaryXp { get; private set; }
        

        /// <summary>
        /// Single ids are passed straight to GetProgressionById, even when empty. The four id
        /// arrays are read for their Length, so each must be present, though it may be empty. Each
        /// resulting array keeps the order and length of its ids.
        /// </summary>
        public void Init(ConfigModel configModel)
        {
            this.MinSoftCurrency = configModel.GetProgressionById(this.MinSoftCurrencyId);
            this.MaxSoftCurrency = configModel.GetProgressionById(this.MaxSoftCurrencyId);
            this.MinHardCurrency = configModel.GetProgressionById(this.MinHardCurrencyId);
            this.MaxHardCurrency = configModel.GetProgressionById(this.MaxHardCurrencyId);

            this.MaxMercenaryXp = configModel.GetProgressionById(this.MaxMercenaryXpId);
            
            // Index i of MinRarityClasses matches index i of MinRarityClassesIds; the three loops
            // below keep the same pairing.
            this.MinRarityClasses = new CMProgression[this.MinRarityClassesIds.Length];
            for (int i = 0; i < this.MinRarityClassesIds.Length; i++)
            {
                this.MinRarityClasses[i] = configModel.GetProgressionById(this.MinRarityClassesIds[i]);
            }

            this.MaxRarityClasses = new CMProgression[this.MaxRarityClassesIds.Length];
            for (int i = 0; i < this.MaxRarityClassesIds.Length; i++)
            {
                this.MaxRarityClasses[i] = configModel.GetProgressionById(this.MaxRarityClassesIds[i]);
            }
            
            this.MinRarityMercenaryXp = new CMProgression[this.MinRarityMercenaryXpIds.Length];
            for (int i = 0; i < this.MinRarityMercenaryXpIds.Length; i++)
            {
                this.MinRarityMercenaryXp[i] = configModel.GetProgressionById(this.MinRarityMercenaryXpIds[i]);
            }

            this.MaxRarityMercenaryXp = new CMProgression[this.MaxRarityMercenaryXpIds.Length];
            for (int i = 0; i < this.MaxRarityMercenaryXpIds.Length; i++)
            {
                this.MaxRarityMercenaryXp[i] = configModel.GetProgressionById(this.MaxRarityMercenaryXpIds[i]);
            }
        }

        /// <summary>
        /// Loops over as many entries as ClassRarityIds has, so MinRarityMercenaryXp needs at least
        /// that many progressions. Each value is truncated to uint before it is added: 2.7 and 3.9
        /// at one arena index add up to 5, not 6.
        /// </summary>
        public uint GetTotalMinRarityMercenaryXp(uint arenaIndex)
        {
            uint minRarityMercenaryXp= 0;
            for (int i = 0; i < this.ClassRarityIds.Length; i++)
            {
                // The arena index is passed to Apply as a float, so whole-number hard exceptions
                // in the progression can match it.
                minRarityMercenaryXp += (uint)this.MinRarityMercenaryXp[i].Apply(arenaIndex);
            }
            return minRarityMercenaryXp;
        }

    }
}
