using System.Linq;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Utils;
using Xunit;

namespace Outpost.Tests.Senso
{
	// Map files read (MapReader) and written (MapWriter), and the World the game builds on a map.
	public class MapFileTests
	{
		private static string Describe(Shape shape)
		{
			// Spawn areas also compare their initial flag and team index.
			string area = shape is SpawnArea spawnArea ? $"{spawnArea.Initial}/{spawnArea.TeamIndex}/" : "";
			return $"{area}{shape.Type} {shape.Position} {shape.Size}";
		}

		[Fact]
		public void MapWrittenByMapWriterReadsBackIntoTheSameWorld()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();

			foreach (string file in new[] { "training.map", "sandy_beach.map" })
			{
				// The training map is read in SerializationUtils' format and the other in
				// MapReader's, so the round trip starts from both.
				Map map = file == "training.map" ? model.TrainingMap() : MapReader.Deserialize(model.Download("maps/" + file));
				Map reread = MapReader.Deserialize(MapWriter.Serialize(map));
				// Both maps are built into Worlds so tiles are compared as the game sees them,
				// border included.
				World world = new World(file, map, 2, false, 0);
				World again = new World(file, reread, 2, false, 0);

				Assert.Equal((world.Width, world.Height), (again.Width, again.Height));
				for (int x = 0; x < world.Width; x++)
				{
					for (int z = 0; z < world.Height; z++)
					{
						Assert.Equal(world.GetTile(x, z), again.GetTile(x, z));
					}
				}
				Assert.Equal(map.SpawnAreas.Select(Describe), reread.SpawnAreas.Select(Describe));
				Assert.Equal(map.DropTargets.Select(Describe), reread.DropTargets.Select(Describe));
				Assert.Equal(map.BorderTile, reread.BorderTile);
			}

			// The tiles stand where the map draws them: the training map is 24 wide and 72 deep, its rocks run along z = 20
			Map training = MapReader.Deserialize(MapWriter.Serialize(model.TrainingMap()));
			Assert.Equal((24, 72), (training.Width, training.Height));
			// Tiles are indexed [x, z]: [4, 20] lies on the rock row.
			Assert.True(training.Tiles[4, 20].Breakable);
			Assert.True(training.Tiles[20, 4].Walkable);
			Assert.Equal(2, training.SpawnAreas.Length);
		}

		[Fact]
		public void WorldAnswersForTilesOffTheMapAndFindsWalkableGround()
		{
			if (Isolated.Run(this)) return;
			using SensoModel model = SensoModel.Load();
			Game game = SensoModel.Tutorial(MapReader.Deserialize(model.Download("maps/sandy_beach.map")));
			World world = game.World;

			// Off the map: the border tile, never walkable
			foreach ((int x, int z) in new[] { (-1, 5), (5, -1), (world.Width, 5), (5, world.Height) })
			{
				Assert.False(world.IsLegalPosition(x, z));
				Assert.False(world.GetTile(x, z).Walkable);
			}
			// The last legal index is one less than each dimension.
			Assert.True(world.IsLegalPosition(world.Width - 1, world.Height - 1));

			// The nearest walkable tile: next to a rock; a building's walled tiles and water only when allowed
			Point nearRock = world.GetNearestWalkable(new Point(7f, 0f, 3f), false, false, 0, world.Width - 1, 0, world.Height - 1);
			Assert.Equal(1, System.Math.Abs(nearRock.X - 7f) + System.Math.Abs(nearRock.Z - 3f));
			Assert.True(world.GetTile((int)nearRock.X, (int)nearRock.Z).Walkable);
			// The second flag admits building tiles: a point inside a building comes back
			// unchanged.
			Assert.Equal(new Point(7f, 0f, 8f), world.GetNearestWalkable(new Point(7f, 0f, 8f), false, true, 0, world.Width - 1, 0, world.Height - 1));
			Point outOfBuilding = world.GetNearestWalkable(new Point(7f, 0f, 8f), false, false, 0, world.Width - 1, 0, world.Height - 1);
			// With neither flag, the result lies outside any building (BuildingId 0).
			Assert.Equal((0, true), (world.GetTile((int)outOfBuilding.X, (int)outOfBuilding.Z).BuildingId, world.GetTile((int)outOfBuilding.X, (int)outOfBuilding.Z).Walkable));
			// The first flag admits water: a point in water comes back unchanged.
			Assert.Equal(new Point(5f, 0f, 29f), world.GetNearestWalkable(new Point(5f, 0f, 29f), true, false, 0, world.Width - 1, 0, world.Height - 1));
			Assert.Equal(28f, world.GetNearestWalkable(new Point(15f, 0f, 30f), false, false, 0, world.Width - 1, 0, world.Height - 1).Z);

			// Spawn points fall inside their team's area
			for (int i = 0; i < 50; i++)
			{
				Point spawn = world.GetSpawnPointForTeam(1);
				Assert.InRange(spawn.X, 26f, 30f);
				Assert.InRange(spawn.Z, 2f, 4f);
			}

			// A deployment point off the map is brought back onto its edge
			Mercenary user = SensoModel.User(game, new Point(3f, 0f, 3f));
			game.DeployMercenary(user, new Point(-5f, 0f, 500f));
			// x is clamped to 0 and z to Height - 1; y is kept.
			Assert.Equal(new Point(0f, 0f, world.Height - 1), user.SurvivalDeploymentPoint);
			game.DeployMercenary(user, new Point(40f, 2f, -3f));
			Assert.Equal(new Point(world.Width - 1, 2f, 0f), user.SurvivalDeploymentPoint);
		}
	}
}
