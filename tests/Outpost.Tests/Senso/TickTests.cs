using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost.Tutorial;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Utils;
using Xunit;

namespace Outpost.Tests.Senso
{
	// The server tick, Game.ServerUpdate, driven as the offline tutorial drives it: the tutorial's game on the training map,
	// the user's mercenary and scripted mercenaries spawned and steered as TutorialController does.
	public class TickTests
	{
		private static Game TrainingGame(SensoModel model)
		{
			return SensoModel.Tutorial(model.TrainingMap());
		}

		// Ticks until the condition holds (at most the given ticks); every tick's records are kept
		private static List<GameUpdate> TickUntil(Game game, Func<bool> condition, int ticks = 300)
		{
			List<GameUpdate> updates = new List<GameUpdate>();
			// The condition is checked before each tick; if it already holds, no tick runs.
			// Hitting the limit does not fail, so callers assert afterwards.
			for (int i = 0; i < ticks && !condition(); i++)
			{
				updates.AddRange(game.ServerUpdate());
			}
			return updates;
		}

		// As TutorialController.SetMercenaryTargetPosition steers a scripted mercenary
		private static void Steer(Mercenary mercenary, Point target)
		{
			Point position = mercenary.Collider.Position;
			// The angle is atan2(dz, dx) in degrees: 0 is +x, 90 is +z. From (6, 3) to (11, 17)
			// that is atan2(14, 5) ≈ 70.3.
			mercenary.JoystickAngle = (float)(Math.Atan2(target.Z - position.Z, target.X - position.X) * 180.0 / Math.PI);
			mercenary.JoystickIntensity = 1.0f;
		}

		// As GameController turns a tap into a melee or shot at a point
		private static void Fire(Mercenary mercenary, Point target)
		{
			mercenary.RequestAim(false, target.X, target.Z);
			// Fails the test if the weapon refuses to fire.
			Assert.True(mercenary.RequestFire(false, false, target.X, target.Z));
		}

		[Fact]
		public void ServerUpdateMovesCollidesAndDamagesAsTheTutorialDrivesIt()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			Game game = TrainingGame(model);
			Mercenary user = SensoModel.User(game, new Point(5f, 0f, 3f));
			Mercenary friend = SensoModel.Bot(game, 20, TeamType.User, "class_1", 500f, new Point(6f, 0f, 3f));

			// The friend walks its first leg to the tutorial's target; the user, steered north beside it, stops at the rocks at
			// z = 20 (the tutorial's own path goes through their gap at x = 11..14)
			Point target = new Point(11f, 0f, 17f);
			Steer(friend, target);
			user.JoystickAngle = 90f;
			user.JoystickIntensity = 1f;
			List<GameUpdate> updates = TickUntil(game, () => Point.DistanceXZ(friend.Collider.Position, target) < 0.5f, 600);
			Assert.True(Point.DistanceXZ(friend.Collider.Position, target) < 0.5f, $"friend at {friend.Collider.Position}");
			Assert.Contains(updates, u => u is GameUpdate_MercenaryUpdate m && m.Mercenary == friend);
			// Stops the friend; the 100 extra ticks let the user reach the rocks.
			friend.JoystickIntensity = 0f;
			TickUntil(game, () => false, 100);
			// The rock face is at z = 19.5. The centre stops a radius (0.4) plus a 0.01 gap before
			// it: 19.09.
			Assert.Equal(19.5f - 0.4f - 0.01f, user.Collider.Position.Z, 3);
			// Moving +z, the user meets the rock tile's Bottom face.
			Assert.True(user.LastCollisionResult.Bottom);

			// An enemy beside the friend takes its punch
			Mercenary enemy = SensoModel.Bot(game, 1, TeamType.Bots, "class_5", 500f, friend.Collider.Position + new Point(1f, 0f, 0f));
			Fire(friend, enemy.Collider.Position);
			// One tick: the punch lands on the tick it is fired.
			updates = game.ServerUpdate();
			Assert.Contains(updates, u => u.MessageCode == ServerMessageCode.WeaponFire);
			GameUpdate_MercenaryEffect hit = updates.OfType<GameUpdate_MercenaryEffect>().Single();
			Assert.Equal((enemy, 40), (hit.Mercenary, hit.Duration));
			// 500 - 460 = 40 damage.
			Assert.Equal(460f, enemy.Energy);
		}

		[Fact]
		public void PistolShotsAndGrenadesReachTheirTargetsAtRangeAsTheTutorialFiresThem()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();

			// Weapon0: by the second marker the user picks up the pistol and shoots the sniper 8 units north; the bullet flies
			// the distance and hits it once
			Game game = TrainingGame(model);
			Mercenary user = SensoModel.User(game, new Point(12f, 0f, 28f));
			Mercenary sniper = SensoModel.Bot(game, 1, TeamType.Bots, "class_5", 500f, new Point(12f, 0f, 36f));
			Item pistol = ItemUtils.CreateItem(game, ItemType.Weapon, false, SensoModel.ConfigModel.GetItemById("pistol"));
			game.Shared_SpawnEntity(pistol, 0.4f, 0.5f, user.Collider.Position, new Point(), 0, 0, true);
			// The pistol lies at the user's feet and is picked up within 10 ticks.
			TickUntil(game, () => user.Weapon.CmWeapon.Id == "pistol", 10);
			Assert.Equal("pistol", user.Weapon.CmWeapon.Id);
			Fire(user, sniper.Collider.Position);
			// Ten ticks cover the 8-unit flight; exactly one impact is recorded.
			List<GameUpdate> updates = TickUntil(game, () => false, 10);
			GameUpdate_ProjectileImpact shot = updates.OfType<GameUpdate_ProjectileImpact>().Single();
			Assert.Equal((sniper, "bullet_damage"), (shot.Entity, shot.EffectId));
			Assert.Equal(500f - shot.Damage, sniper.Energy);
			// The bullet is gone after its hit.
			Assert.Empty(game.GetProjectiles());

			// SpecialWeapon1: charged, the user throws the grenade at the three scouts 5 units north; the shell arcs down
			// where it was thrown and its one blast takes all three
			game = TrainingGame(model);
			user = SensoModel.User(game, new Point(9.5f, 0f, 61f));
			Mercenary[] scouts =
			{
				SensoModel.Bot(game, 4, TeamType.Bots, "class_2", 200f, new Point(9f, 0f, 66.5f)),
				SensoModel.Bot(game, 5, TeamType.Bots, "class_2", 200f, new Point(10f, 0f, 66.5f)),
				SensoModel.Bot(game, 6, TeamType.Bots, "class_2", 200f, new Point(9.5f, 0f, 65.5f))
			};
			game.ServerUpdate();
			// Full special-weapon energy: charged.
			user.SpecialWeapon.UpdateEnergy(1f);
			Point aim = new Point(9.5f, 0f, 66.2f);
			// true fires the special weapon; Fire passes false for the main one.
			Assert.True(user.RequestFire(true, false, aim.X, aim.Z));
			updates = TickUntil(game, () => scouts.All(s => !s.Alive), 30);
			List<GameUpdate_ExplosionImpact> blasts = updates.OfType<GameUpdate_ExplosionImpact>().ToList();
			// One impact per scout, in spawn order.
			Assert.Equal(scouts, blasts.Select(b => b.Entity));
			// All three come from the same explosion.
			Assert.Single(blasts.Select(b => b.Explosion).Distinct());
			Assert.True(Point.DistanceXZ(blasts[0].Explosion.Collider.Position, aim) < 1f, $"landed at {blasts[0].Explosion.Collider.Position}");
			Assert.All(scouts, s => Assert.False(s.Alive));
		}

		[Fact]
		public void DamageSpendsArmourFirstThenKillsTheMercenary()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			Game game = TrainingGame(model);
			Mercenary user = SensoModel.User(game, new Point(11f, 0f, 3f));
			Mercenary enemy = SensoModel.Bot(game, 1, TeamType.Bots, "class_5", 500f, new Point(12f, 0f, 3f));
			// 30 of 500 energy, 20 of 100 armour.
			user.UpdateEnergy(30f, 500f, 20f, 100f);

			// 40 damage: the 20 of armour go first, then 20 of energy; the effect tells the client it left the user low
			Fire(enemy, user.Collider.Position);
			GameUpdate_MercenaryEffect first = game.ServerUpdate().OfType<GameUpdate_MercenaryEffect>().Single();
			Assert.Equal(("damage:2", 40), (first.Effect, first.Duration));
			// Armour 20 → 0, energy 30 - 20 = 10.
			Assert.Equal((0f, 10f, true), (user.Armor, user.Energy, user.Alive));

			// The next punch kills: the user is out with the last rank, the enemy scores the kill with its punch
			TickUntil(game, () => enemy.Weapon.CanFire(), 20);
			Fire(enemy, user.Collider.Position);
			List<GameUpdate> updates = game.ServerUpdate();
			Assert.False(user.Alive);
			Assert.Equal((0f, 1, 1, 1), (user.Energy, user.Deaths, user.GameRank, enemy.Kills));
			GameUpdate_QuestEvent kill = updates.OfType<GameUpdate_QuestEvent>().Single(q => q.Type == QuestEventType.Kill);
			Assert.Equal((enemy, "punch"), (kill.Mercenary, kill.CmId));
			Assert.Equal(new[] { ItemType.Battery, ItemType.Supply }, updates.OfType<GameUpdate_MercenaryItemCountUpdate>().Where(u => u.Mercenary == user).Select(u => u.Type).Distinct());
			Assert.Equal(0, game.GetTeam((int)TeamType.User).AliveMembers);
			// A dead mercenary gets no further updates.
			Assert.DoesNotContain(game.ServerUpdate(), u => u is GameUpdate_MercenaryUpdate m && m.Mercenary == user);
		}

		[Fact]
		public void AFallenMercenaryDropsHalfItsAmmoAndKeepsTheOtherHalf()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			Game game = TrainingGame(model);
			Mercenary user = SensoModel.User(game, new Point(11f, 0f, 3f));
			Mercenary enemy = SensoModel.Bot(game, 1, TeamType.Bots, "class_5", 500f, new Point(12f, 0f, 3f));
			// 1 energy and no armour: one punch kills.
			user.UpdateEnergy(1f, 500f, 0f, 100f);
			user.CurrentAmmoAmount[2] = 9;

			Fire(enemy, user.Collider.Position);
			game.ServerUpdate();
			Assert.False(user.Alive);
			// 9 rounds split into 4 dropped and 5 kept; the odd round stays.
			Assert.Equal(5, user.CurrentAmmoAmount[2]);
			Assert.Equal(4f, game.GetItems().Single(i => i.ItemType == ItemType.Ammo).Value);
		}

		[Fact]
		public void MercenariesStopAtWallsAndBuildingsAndWadeThroughWater()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			Game game = SensoModel.Tutorial(MapReader.Deserialize(model.Download("maps/sandy_beach.map")));

			// West into the border wall; east into the west wall of the building at x = 6..8; south into the sea
			Mercenary west = SensoModel.Bot(game, 1, TeamType.Bots, "class_0", 500f, new Point(3f, 0f, 10f));
			Mercenary east = SensoModel.Bot(game, 2, TeamType.Bots, "class_0", 500f, new Point(3f, 0f, 8f));
			Mercenary wader = SensoModel.Bot(game, 3, TeamType.Bots, "class_0", 500f, new Point(3f, 0f, 24f));
			Steer(west, new Point(-10f, 0f, 10f));
			Steer(east, new Point(20f, 0f, 8f));
			Steer(wader, new Point(3f, 0f, 40f));

			float landStep = 0f;
			float waterStep = 0f;
			for (int i = 0; i < 320; i++)
			{
				// Steps are recorded only in the last stretch of land (25.5..26) and inside the
				// water (28..29); later values overwrite earlier ones.
				float z = wader.Collider.Position.Z;
				game.ServerUpdate();
				float step = wader.Collider.Position.Z - z;
				if (z > 25.5f && z < 26f) landStep = step;
				if (z > 28f && z < 29f) waterStep = step;
			}

			// The wall face is at x = 0.5, so the centre stops at 0.5 + 0.4 + 0.01 = 0.91. Moving
			// -x hits the Right face.
			Assert.Equal((0.5f + 0.4f + 0.01f, true), (west.Collider.Position.X, west.LastCollisionResult.Right));
			Assert.Equal(10f, west.Collider.Position.Z, 3);
			// The building's west face is at 5.5: 5.5 - 0.4 - 0.01 = 5.09.
			Assert.Equal((5.5f - 0.4f - 0.01f, true), (east.Collider.Position.X, east.LastCollisionResult.Left));

			// The wader walks into the water, slowed at least by its class's water multiplier, on to the wall at the far shore
			Assert.Equal(30.5f - 0.4f - 0.01f, wader.Collider.Position.Z, 3);
			float multiplier = SensoModel.ConfigModel.GetClassById("class_0").WaterMultiplier;
			Assert.True(waterStep > 0f && waterStep <= landStep * multiplier + 0.0001f, $"{waterStep} in water, {landStep} on land");
		}

		[Fact]
		public void SuppliedCrateFallsOpensAndItsLootIsPickedUp()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			Game game = TrainingGame(model);
			Mercenary user = SensoModel.User(game, new Point(11f, 0f, 3f));
			game.ServerUpdate();

			// A supply drop at the user's feet: a crate rolled from the model falls from the sky and lands on the ground
			game.Server_ProcessSpecialAction(user.Weapon, "trigger_drop_alarm");
			// Type 0 is the common crate, as the next assert checks.
			game.Server_ProcessSpecialAction(user.Weapon, "spawn_special_crate:0");
			Crate crate = game.Crates.Values.Single();
			Assert.Equal("crate_common", crate.CmCrate.Id);
			List<Item> loot = crate.items.ToList();
			Assert.Contains(loot, item => item.ItemType == ItemType.Ammo);

			// Standing by it the user opens it, its loot spills, lands and the ammo is picked up
			List<GameUpdate> updates = TickUntil(game, () => !crate.Alive, 200);
			// The crate lands at y = 0.01, as the items do.
			Assert.Equal(0.01f, crate.Collider.Position.Y);
			Assert.Contains(updates, u => u is GameUpdate_EntityInteractionStart s && s.Entity == crate && s.InteractingEntity == user);
			updates.AddRange(TickUntil(game, () => game.GetItems().All(item => item.Resting), 100));
			Assert.Contains(updates, u => u is GameUpdate_CrateOut o && o.Crate == crate);
			// One ItemIn per item rolled into the crate.
			Assert.Equal(loot.Count, updates.OfType<GameUpdate_ItemIn>().Count());
			updates.AddRange(TickUntil(game, () => game.GetItems().All(item => item.ItemType != ItemType.Ammo), 50));

			Item ammo = loot.Single(item => item.ItemType == ItemType.Ammo);
			Assert.Contains(updates, u => u is GameUpdate_ItemOut o && o.Item == ammo);
			Assert.Contains(updates, u => u is GameUpdate_QuestEvent q && q.Type == QuestEventType.ItemCollection && q.CmId == ammo.CmItem.Id);
			Assert.Equal((int)ammo.Value, user.GetAmmo(int.Parse(ammo.CmItem.Value[0])));
			Assert.All(game.GetItems(), item => Assert.Equal(0.01f, item.Collider.Position.Y));
		}

		[Fact]
		public void HealthIsTakenOnlyByTheWoundedAndHealsUpToTheMaximum()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			Game game = TrainingGame(model);
			Mercenary user = SensoModel.User(game, new Point(11f, 0f, 3f));

			// A health pack at the feet of a mercenary at full energy stays on the ground
			Item health = ItemUtils.CreateItem(game, ItemType.Health, false);
			game.Shared_SpawnEntity(health, 0.4f, 0.5f, new Point(11f, 0f, 3f), new Point(), 0, 0, true);
			TickUntil(game, () => false, 10);
			// At full energy the pack is left on the ground.
			Assert.Same(health, game.GetItem(health.Id));

			// Wounded, the mercenary takes it and heals by its points; a second one heals up to the maximum only
			user.DoDamage(150f, null);
			TickUntil(game, () => game.GetItem(health.Id) == null, 10);
			Assert.Null(game.GetItem(health.Id));
			// 500 - 150 = 350, plus the pack's points.
			Assert.Equal(500f - 150f + health.Value, user.Energy);
			Item more = ItemUtils.CreateItem(game, ItemType.Health, false);
			game.Shared_SpawnEntity(more, 0.4f, 0.5f, new Point(11f, 0f, 3f), new Point(), 0, 0, true);
			TickUntil(game, () => game.GetItem(more.Id) == null, 10);
			// The second pack tops up to MaxEnergy and no further.
			Assert.Equal(user.MaxEnergy, user.Energy);
		}

		[Fact]
		public void LineOfSightStopsAtTallTilesAndBuildingWallsOnly()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();

			// An open field with, along z = 2, a low sandbag (0.25 high) and water; along z = 5, a rock (1 high) and a
			// canopy; along z = 8, a building tile walled on its east side and an unwalled building tile
			Map map = new Map { Width = 10, Height = 10, Tiles = new Tile[10, 10], SpawnAreas = new SpawnArea[0], DropTargets = new Shape[0] };
			for (int x = 0; x < 10; x++)
			{
				for (int z = 0; z < 10; z++)
				{
					// Every tile is walkable except those set below; a default Tile (the water) is
					// not.
					map.Tiles[x, z] = new Tile { Walkable = true };
				}
			}
			// Heights are in sixteenths: 4 is 0.25, 16 is 1, 48 is 3.
			map.Tiles[2, 2] = new Tile { Cover = true, Height = 4 };
			map.Tiles[5, 2] = new Tile();
			map.Tiles[2, 5] = new Tile { Cover = true, Breakable = true, Height = 16 };
			map.Tiles[5, 5] = new Tile { Walkable = true, Height = 48, Type = (byte)TileType.Canopy, Subtype = 1 };
			map.Tiles[2, 8] = new Tile { Cover = true, Height = 48, Type = (byte)TileType.Building, Subtype = 1, Extra = 8 };
			map.Tiles[5, 8] = new Tile { Walkable = true, Height = 48, Type = (byte)TileType.Building, Subtype = 2 };
			// Round-tripped through the writer, as a map file would be.
			Game game = SensoModel.Tutorial(MapReader.Deserialize(MapWriter.Serialize(map)));

			bool Sight(float x0, float z0, float x1, float z1) => game.LineOfSight(new Point(x0, 0f, z0), new Point(x1, 0f, z1), 0.2f, 0.5f);

			// The 0.25 sandbag does not block sight.
			Assert.True(Sight(1f, 2f, 3f, 2f));
			Assert.True(Sight(4f, 2f, 6f, 2f));
			Assert.False(Sight(1f, 5f, 3f, 5f));
			// The canopy, though 48 high, does not block sight.
			Assert.True(Sight(4f, 5f, 6f, 5f));
			Assert.False(Sight(1f, 8f, 3f, 8f));
			// Passing north through the walled tile crosses no wall, since its wall is on the east
			// side.
			Assert.True(Sight(1.9f, 6.8f, 1.9f, 9.2f));
			Assert.True(Sight(4f, 8f, 6f, 8f));

			// Points off the map are looked at across the map's own tiles
			Assert.True(Sight(-3f, 0f, 12f, 0f));
			// Row z = 0 is open, but row z = 5 crosses the rock.
			Assert.False(Sight(-3f, 5f, 12f, 5f));
		}
	}
}
