/*
 * Builds game items and crates from the configuration set by Init, which must run before any other
 * call because every method reads the static ConfigModel. Items and crates are chosen by a
 * weighted random draw over config entries with a positive chance. CreateCrate fills a crate by
 * turning each configured content entry into an Item through CreateItem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Utils
{

	public class ItemUtils
	{
		private static ConfigModel ConfigModel;

		public ItemUtils()
		{
		}

		public static void Init(ConfigModel configModel)
		{
			ConfigModel = configModel;
		}

		private static bool CheckTags(string[] filter, string[] tags)
		{
			if (filter == null || filter.Length == 0)
				return true;

			if (tags == null || tags.Length == 0)
				return false;

			for (int i = 0; i < filter.Length; i++)
			{
				for (int j = 0; j < tags.Length; j++)
				{
					if (filter[i] == tags[j])
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Sums the chosen chance over items matching type, where ItemType.None accepts every type.
		/// It then draws r in 0..total-1 and returns the first item whose running total exceeds r;
		/// for example, weights 5, 3, 2 with r = 6 pick the second. Returns null when nothing
		/// matches.
		/// </summary>
		public static CMItem GenerateWeightedItem(ItemType type, bool fromMercenary)
		{
			int totalWeight = 0;
			List<CMItem> acceptedItems = new List<CMItem>();
			foreach (var item in ConfigModel.Items)
			{
				int spawnChance = fromMercenary ? item.MercenaryChance : item.SpawnChance;
				if (spawnChance > 0)
				{
					// Check item type
					ItemType itemType = ItemType.None;
					Enum.TryParse<ItemType>(item.ItemType, out itemType);
					if (type == ItemType.None || itemType == type)
					{
						acceptedItems.Add(item);
						totalWeight += spawnChance;
					}
				}
			}

			int randomNumber = RandomUtils.GetRandom(0, totalWeight);
			totalWeight = 0;

			CMItem lastOption = null;
			for (int i = 0; i < acceptedItems.Count; i++)
			{
				CMItem item = acceptedItems[i];
				lastOption = item;

				int weight = fromMercenary ? item.MercenaryChance : item.SpawnChance;
				totalWeight += weight;
				if (randomNumber < totalWeight)
					return item;
			}
			return lastOption;
		}

		/// <summary>
		/// Runs the same weighted draw over crates of the given type, and returns null when no such
		/// crate has a positive chance.
		/// </summary>
		private static CMCrate GetWeightedCrate(int type)
		{
			List<CMCrate> acceptedCrates = new List<CMCrate>();
			int totalWeight = 0;
			foreach (var crate in ConfigModel.Crates)
			{
				if (crate.SpawnChance > 0 && crate.Type == type)
				{
					acceptedCrates.Add(crate);
					totalWeight += crate.SpawnChance;
				}
			}

			int randomNumber = RandomUtils.GetRandom(0, totalWeight);
			totalWeight = 0;

			CMCrate lastOption = null;
			for (int i = 0; i < acceptedCrates.Count; i++)
			{
				CMCrate crate = acceptedCrates[i];
				lastOption = crate;
				totalWeight += crate.SpawnChance;
				if (randomNumber < totalWeight)
					return crate;
			}
			return lastOption;
		}

		/// <summary>
		/// type and fromMercenary only matter when cmItem is null. The numeric value is the
		/// weapon's InitialAmmo for weapons, Value[1] for ammo, and Value[0] for health, armor and
		/// special ammo, parsed with the invariant culture so a dot is always the decimal
		/// separator. Other kinds keep 0.
		/// </summary>
		public static Item CreateItem(Game game, ItemType type, bool fromMercenary, CMItem cmItem = null)
		{

			if (cmItem == null)
			{
				cmItem = GenerateWeightedItem(type, fromMercenary);
			}

			float value = 0;
			switch (cmItem.ItemType)
			{
				case "Weapon":
					CMWeapon cmWeapon = ConfigModel.GetWeaponById(cmItem.Value[0]);
					value = cmWeapon.InitialAmmo;
					break;

				case "Ammo":
					value = float.Parse(cmItem.Value[1], CultureInfo.InvariantCulture);
					break;

				case "Health":
					value = float.Parse(cmItem.Value[0], CultureInfo.InvariantCulture);
					break;

				case "Armor":
					value = float.Parse(cmItem.Value[0], CultureInfo.InvariantCulture);
					break;

				case "SpecialAmmo":
					value = float.Parse(cmItem.Value[0], CultureInfo.InvariantCulture);
					break;

				case "Flare":				
					break;

				case "Supply":
					break;

				case "Battery":
					break;

				default:
					break;
			}

			return new Item(game, Entity.GetNewId(), cmItem, value);
		}

		/// <summary>
		/// Logs and returns null when no crate of the type can be drawn. skipCMItemId is passed on
		/// to GetContentCMItems. Each content entry's ItemType string goes through Enum.Parse,
		/// which throws for a name that is not an ItemType member.
		/// </summary>
		public static Crate CreateCrate(Game game, int type, string[] skipCMItemId = null)
		{
			// Create crate
			CMCrate cmCrate = GetWeightedCrate(type);

			if (cmCrate == null)
			{
				Console.WriteLine(string.Format("[ItemUtils.CreateCrate] no crate found for type {0}", type));
				return null;
			}

			// Create crate content
			List<CMItem> contentCMitems = cmCrate.GetContentCMItems(skipCMItemId);
			Crate crate = new Crate(Entity.GetNewId(), game, cmCrate, cmCrate.Health, cmCrate.InteractionRadius);

			List<Item> items = new List<Item>();
			foreach (var cmItem in contentCMitems)
			{
				Item item = CreateItem(game, (ItemType)Enum.Parse(typeof(ItemType), cmItem.ItemType), false, cmItem);
				items.Add(item);
			}
			crate.Populate(items);

			return crate;
		}
	}
}
