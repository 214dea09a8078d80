using System;
using OutpostServer;
using Pellabex.Outpost.Model.Admin;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Tutorial;
using Pellabex.Parzival.Reflection;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using UnityEngine;
using Xunit;

namespace Outpost.Tests.Senso
{
	// The shared game model as the program gets it: ConfigManager's own load of the config and the model from the backend
	// stand-in (started in-process, AdminModel pointed at it), the engine stepped until they arrived; the tutorial's map
	// downloaded the way GameController downloads it; and a Game, World and mercenaries built as the tutorial builds them.
	internal sealed class SensoModel : IDisposable
	{
		private SensoModel(Backend backend)
		{
			Backend = backend;
		}

		public Backend Backend { get; }

		public static ConfigModel ConfigModel => ConfigManager.ConfigModel;

		public static SensoModel Load()
		{
			Backend backend = Backend.Start();
			AdminModel adminModel = Resources.Load<AdminModel>("Data/Admin/AdminModel");
			// currentEnvironmentIndex is not in the JSON, so the asset's own value is kept.
			JsonUtility.FromJsonOverwrite("{\"environments\":[{\"uri\":\"" + backend.HttpBaseUri + "\"}]}", adminModel);

			Host.Call(ConfigManager.Initialize);
			// The config arrives over frames; the test fails after 15 s of real time.
			Assert.True(Host.RunUntil(() => ConfigManager.ConfigModel != null, 15f), "the config model did not arrive");
			ConfigManager.Config.Prediction = false;   // the model as the server ticks it: no client's prediction
			return new SensoModel(backend);
		}

		// A file of the backend's static folder, fetched as GameController fetches the tutorial map
		public byte[] Download(string path)
		{
			byte[] bytes = null;
			bool done = false;
			Host.Call(() => UnityObjectUtils.LoadWithBestHTTP($"{ConfigManager.Config.StaticBaseUri}/{path}", (success, data) =>
			{
				Assert.True(success, $"{path}: {data}");
				// Data that is not a byte array leaves bytes null.
				bytes = data as byte[];
				done = true;
			}));
			Assert.True(Host.RunUntil(() => done, 10f), $"{path} did not arrive");
			return bytes;
		}

		// The tutorial's map, read as GameController reads it (SerializationUtils' format)
		public Map TrainingMap() => SerializationUtils.DeserializeObject<Map>(new System.IO.MemoryStream(Download("maps/training.map")));

		// The tutorial's game on a map, as GameController.TutorialOnGameMapLoaded builds it after reading the map
		public static Game Tutorial(Map map)
		{
			// Sized by the larger side before any World is built; for 24 x 72 that is 72.
			World.InitializeSearch(System.Math.Max(map.Width, map.Height));
			GameConfig config = new GameConfig
			{
				TeamCount = 2,
				MercenaryCount = 1,
				World = new World("tutorial", map, 2, false, 0),
				ConfigModel = ConfigManager.ConfigModel,
				GameMode = GameMode.Survival,
				MaxItemsPerEntity = -1,
				BeginCountdown = 0,
				ServerUpdateFrequency = ConfigManager.Config.ServerUpdateFrequency,
				MinMercenaryBatteryLoot = 0,
				ParachuteDeploymentHeight = 6,
				ParachuteFallSpeed = 1f,
				ParachuteFallSpeedFast = 2f,
				ParachuteHorizontalSpeed = 4,
				ParachuteGroundHeight = 0.5f
			};

			Game game = new Game(config, ConfigManager.ConfigModel.GetArenaById("sand_beach"));
			game.ProcessMatchmakingComplete(string.Empty, false, 0);
			// Set to Playing directly, so ServerUpdate ticks the match at once.
			game.State = GameState.Playing;
			return game;
		}

		// The user's mercenary, as GameController creates and spawns it
		public static Mercenary User(Game game, Point position)
		{
			CMClass cmClass = ConfigManager.ConfigModel.GetClassById("class_0", 1u);
			Mercenary mercenary = new Mercenary(0, 1u, cmClass, game, cmClass.NameLocaleId, (int)TeamType.User, -1);
			mercenary.SetTeam(mercenary.TeamIndex);
			mercenary.Collider.Position = position;
			mercenary.Grounded = true;
			// Spawned at its own position, speed and angle.
			game.Server_SpawnMercenary(mercenary, mercenary.Collider.Position, mercenary.Speed, mercenary.Angle, mercenary.TargetLinearSpeed);
			return mercenary;
		}

		// A scripted mercenary, as TutorialController.AddFriend/AddEnemy create and spawn them
		public static Mercenary Bot(Game game, int id, TeamType team, string classId, float energy, Point position)
		{
			CMClass classModel = ConfigManager.ConfigModel.GetClassById(classId, 1);
			Mercenary mercenary = new Mercenary(id, 1, classModel, game, classModel.NameLocaleId, (byte)team, -1);
			mercenary.SetTeam(mercenary.TeamIndex);
			mercenary.Collider.Position = position;
			// Spawned with its class's collider size, unlike the user.
			game.Shared_SpawnEntity(mercenary, classModel.ColliderRadius, classModel.ColliderHeight);
			// Arguments: energy, max energy, armour, max armour. Here both energies are set to the
			// same value and armour is 0.
			mercenary.UpdateEnergy(energy, energy, 0.0f, 0.0f);
			return mercenary;
		}

		public void Dispose()
		{
			Backend.Stop();
		}
	}
}
