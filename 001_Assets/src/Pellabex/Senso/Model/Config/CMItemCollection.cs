/*
 * Resolves a list of item ids into CMItem references and picks one item at random. Each item's
 * SpawnChance is passed as its weight to RandomUtils.BiasedRandom, together with the sum of all
 * weights.
 */
using System;
using Pellabex.Senso.Utils;
using System.Runtime.Serialization;

namespace Pellabex.Senso.Model.Config
{
    [Serializable]
    [DataContract]
    public class CMItemCollection
    {
        [DataMember] public string Id;

        [DataMember] public string[] Items;

        CMItem[] cMItems;
        int[] cMItemBiases;

        /// <summary>
        /// Init adds to this total without resetting it; items with SpawnChance 10 and 30 give 40.
        /// </summary>
        int cMItemTotalBias = 0;

        /// <summary>
        /// Throws on a null or empty list or on any id the model cannot find. A repeated id is
        /// resolved again, so its chance counts twice.
        /// </summary>
        public void Init(ConfigModel configModel)
        {
            if (this.Items == null || this.Items.Length == 0)
            {
                throw new Exception("[CMItemCollection.Init] null or 0 length Items");
            }
            this.cMItems = new CMItem[this.Items.Length];
            this.cMItemBiases = new int[this.Items.Length];
            for (int i = 0; i < this.Items.Length; i++)
            {
                CMItem cMItem = configModel.GetItemById(this.Items[i]);
                if (cMItem == null)
                {
                    throw new Exception(string.Format("[CMItemCollection.Init] null cMItem {0}", this.Items[i]));
                }

                this.cMItems[i] = cMItem;
                this.cMItemBiases[i] = cMItem.SpawnChance;
                this.cMItemTotalBias += cMItem.SpawnChance;
            }
        }

        /// <summary>
        /// Requires Init first, because the item and weight arrays are filled there.
        /// </summary>
        public CMItem GetItem()
        {
            return RandomUtils.BiasedRandom(this.cMItems, this.cMItemBiases, this.cMItemTotalBias) as CMItem;
        }
    }
}
