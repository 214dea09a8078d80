using System.Collections.Generic;
using System.Linq;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;
using Xunit;

namespace Outpost.Tests.Senso
{
	// Loot rolls over the game model the backend serves: weighted item picks (ItemUtils, CMItemCollection) and crate
	// contents (CMCrate's collections and their probabilities).
	public class LootTests
	{
		private static Dictionary<string, double> Shares(int draws, System.Func<CMItem> roll)
		{
			// Ids never rolled are absent, so rolled[id] throws for them.
			return Enumerable.Range(0, draws).Select(_ => roll().Id).GroupBy(id => id)
				.ToDictionary(g => g.Key, g => (double)g.Count() / draws);
		}

		[Fact]
		public void WeightedRollsPickEachItemInProportionToItsWeight()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			ConfigModel configModel = SensoModel.ConfigModel;

			// ItemUtils: only items of the asked type, each by its spawn chance (the weapons weigh 10, 10, 10, 3, 3)
			CMItem[] weapons = configModel.Items.Where(i => i.ItemType == "Weapon" && i.SpawnChance > 0).ToArray();
			double total = weapons.Sum(i => i.SpawnChance);
			// Weights 10,10,10,3,3 give shares of 10/36 ≈ 0.278 and 3/36 ≈ 0.083. Over 36000 draws
			// the standard error is about 0.0024, so 0.012 is about 5 of them.
			Dictionary<string, double> rolled = Shares(36000, () => ItemUtils.GenerateWeightedItem(ItemType.Weapon, false));
			// Only weapons with a nonzero spawn chance are rolled, and every one of them is
			// rolled.
			Assert.Equal(weapons.Select(i => i.Id).OrderBy(id => id), rolled.Keys.OrderBy(id => id));
			foreach (CMItem item in weapons)
			{
				Assert.True(System.Math.Abs(rolled[item.Id] - item.SpawnChance / total) < 0.012, $"{item.Id}: {rolled[item.Id]:F3} for weight {item.SpawnChance}/{total}");
			}

			// CMItemCollection: each of its items by its spawn chance, the first and the last included
			CMItemCollection collection = configModel.GetItemCollectionById("ic_weapons");
			// The collection lists ids; they are resolved to items for their spawn chance.
			CMItem[] members = collection.Items.Select(configModel.GetItemById).ToArray();
			total = members.Sum(i => i.SpawnChance);
			rolled = Shares(36000, collection.GetItem);
			foreach (CMItem item in members)
			{
				Assert.True(System.Math.Abs(rolled[item.Id] - item.SpawnChance / total) < 0.012, $"{item.Id}: {rolled[item.Id]:F3} for weight {item.SpawnChance}/{total}");
			}
		}

		[Fact]
		public void CratesHoldWhatTheirCollectionsRoll()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			ConfigModel configModel = SensoModel.ConfigModel;
			Game game = SensoModel.Tutorial(model.TrainingMap());

			// The common crate: its ammo collection always (probability 1), its care collection about half the time
			CMCrate common = configModel.Crates.Single(c => c.Type == 0);
			string[] ammo = configModel.GetItemCollectionById(common.ItemCollections[0]).Items;
			string[] care = configModel.GetItemCollectionById(common.ItemCollections[1]).Items;
			int withCare = 0;
			// At about half of 400, withCare is near 200 with a deviation near 10; 140..260 is six
			// of those either way.
			for (int i = 0; i < 400; i++)
			{
				Crate crate = ItemUtils.CreateCrate(game, 0);
				// A crate's energy starts at its model's health.
				Assert.Equal((common.Id, (float)common.Health), (crate.CmCrate.Id, crate.Energy));
				Assert.Equal(1, crate.items.Count(item => ammo.Contains(item.CmItem.Id)));
				withCare += crate.items.Count(item => care.Contains(item.CmItem.Id));
				// Nothing outside the two collections appears in a crate.
				Assert.Equal(crate.items.Count, crate.items.Count(item => ammo.Contains(item.CmItem.Id) || care.Contains(item.CmItem.Id)));

				// Each item carries its amount: ammo its rounds, health and armour their points
				foreach (Item item in crate.items)
				{
					// Slot 0 of an ammo item names its ammo kind (GetAmmo's index in TickTests),
					// so its rounds are in slot 1.
					int slot = item.ItemType == ItemType.Ammo ? 1 : 0;
					Assert.Equal(float.Parse(item.CmItem.Value[slot]), item.Value);
				}
			}
			Assert.InRange(withCare, 140, 260);

			// A weapon crate's weapon item carries the weapon's initial ammo
			Item weaponItem = ItemUtils.CreateCrate(game, 1).items.First(item => item.ItemType == ItemType.Weapon);
			// A weapon item's slot 0 holds the weapon's id.
			Assert.Equal(configModel.GetWeaponById(weaponItem.CmItem.Value[0]).InitialAmmo, (int)weaponItem.Value);

			// Skipped items are left out; a crate type the model lacks makes no crate
			Assert.DoesNotContain(ItemUtils.CreateCrate(game, 0, ammo).items, item => ammo.Contains(item.CmItem.Id));
			Assert.Null(ItemUtils.CreateCrate(game, 9));
		}
	}
}
