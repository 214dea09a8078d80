/*
 * Describes a breakable crate type and rolls its loot. Init resolves each id in ItemCollections
 * into a cached CMItemCollection through the ConfigModel. It throws if the list is null or empty,
 * or if any id fails to resolve, so the cache is complete afterwards. Each GetContentCMItems call
 * rolls one random number per collection against the matching Probabilities entry and draws at
 * most one item from each collection that passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model.Config
{
	[Serializable]
	[DataContract]
	public class CMCrate
	{
		#region Member variables
		
		// Inspector properties
		[DataMember]
		public string Id;
		[DataMember]
		public int Type;
		[DataMember]
		public string PrefabId;
		[DataMember]
		public int SpawnChance;
		[DataMember]
		public int Health;
		[DataMember]
		public string[] ItemCollections; // Collections from which to randomly get item
		/// <summary>
		/// Indexed in step with ItemCollections; it needs at least as many entries, or
		/// GetContentCMItems throws IndexOutOfRangeException.
		/// </summary>
		[DataMember]
		public float[] Probabilities; // Probability for the corresponding item collection
		[DataMember]
		public float InteractionRadius; // explanatory
		[DataMember]
		public float InteractionTime; // explanatory
		
		/// <summary>
		/// Null until Init succeeds; GetContentCMItems reads it directly.
		/// </summary>
		private CMItemCollection[] cMItemCollections; // Item Cache
		
		#endregion

		#region Initialization

		public void Init(ConfigModel configModel)
		{
			if (this.ItemCollections == null || this.ItemCollections.Length == 0)
			{
				throw new Exception("[CMCrate.Init] null or 0 length ItemCollections");
			}
			
			// Resolve cMItemCollections
			int totalItemCollections = this.ItemCollections.Length;
			this.cMItemCollections = new CMItemCollection[totalItemCollections];
			
			for (int i = 0; i < totalItemCollections; i++)
			{
				CMItemCollection cMItemCollection = configModel.GetItemCollectionById(this.ItemCollections[i]);
				
				if (cMItemCollection == null)
				{
					throw new Exception(string.Format("[CMCrate.Init] null cMItemCollection {0}", this.ItemCollections[i]));
				}
				
				this.cMItemCollections[i] = cMItemCollection;
			}
		}
		
		#endregion
		#region Public

		public List<CMItem> GetContentCMItems(string[] skipCMItemId = null)
		{
			List<CMItem> getContentCMItem = new List<CMItem>();
			
			for (int i = 0; i < this.cMItemCollections.Length; i++)
			{
				CMItemCollection cMItemCollection = this.cMItemCollections[i];
				// A new roll for each collection. The test is strict: a roll of 0.3 skips an entry
				// of 0.25 but passes an entry of 0.5.
				float random = RandomUtils.GetRandom();
				
				if (random < this.Probabilities[i])
				{
					// A null item is treated as an empty draw and nothing is added.
					CMItem cMItem = cMItemCollection.GetItem();
					
					if (cMItem != null)
					{
						// A skipped id drops the drawn item without redrawing, so that collection
						// yields nothing on this call.
						if (skipCMItemId != null && skipCMItemId.Contains(cMItem.Id) == true)
						{
							continue;
						}
						
						getContentCMItem.Add(cMItem);
					}
				}
			}
			
			return getContentCMItem;
		}
		#endregion
	}
}
