/*
 * Carries one deserialized item definition; CMItemCollection reads its SpawnChance as the weight
 * when picking items.
 */
using System;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMItem
    {
        [DataMember] public string Id;

        [DataMember] public string PrefabId;

        [DataMember] public string ItemType;

        [DataMember] public int SpawnChance;

        [DataMember] public int MercenaryChance;

        [DataMember] public string[] Value;

        [DataMember] public float InteractionRadius;

        [DataMember] public float InteractionTime;

        [DataMember] public string TutorialPopupLocaleId;

        /// <summary>
        /// Has no references to resolve and does nothing, but matches the Init(ConfigModel) shape
        /// of the other config types.
        /// </summary>
        public void Init(ConfigModel configModel)
        {
        }
    }
}
