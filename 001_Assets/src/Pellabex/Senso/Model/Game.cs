/*
 * Runs the server-side simulation of one match. A Game keeps every mercenary, projectile, weapon,
 * item, crate and explosion in dictionaries keyed by entity id, one per type, and moves through
 * the Matchmaking, Countdown, BeginCountdown and Playing states. Each ServerUpdate call advances
 * one tick: it clears a shared gameUpdates list, lets event handlers, impact checks and effect
 * processing append to it, and returns it. A Playing tick runs game logic, movement with tile
 * collision, mercenary firing and interactions, projectile impacts, explosion detonation,
 * standalone weapons and tile regeneration, in that order. Per-second config values become
 * per-tick values by scaling with ServerUpdateFrequency.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pellabex.Senso.Math;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Model.Config;
using Random = Pellabex.Senso.Utils.RandomUtils;

namespace Pellabex.Senso.Model
{
	public class Game
	{
		public readonly GameMode Mode;
		/// <summary>
		/// When set, crates are created with a fixed two-entry list, and the tutorial target
		/// spawning in ProcessTutorialTargetSpawn can run.
		/// </summary>
		public readonly bool Noob;

		/// <summary>
		/// Updates per second of game time; every per-second config value is scaled by it, e.g. a 3
		/// second countdown at 20 updates per second becomes 60 ticks.
		/// </summary>
		public int ServerUpdateFrequency;
		/// <summary>
		/// Ticks of invulnerability granted when a mercenary lands in
		/// ServerUpdate_UpdateMercenaries and when it respawns in Supply mode.
		/// </summary>
		public int SpawnInvulnerabilityTicks;

		public GameState State;
		public readonly World World;

		/// <summary>
		/// List of weapons spawned externally between updates (eg. through a console command)
		/// </summary>
		private List<Weapon> externalSpawnedWeapons = new List<Weapon>();

		protected int teamCount;
		protected int mercenaryCount;
		/// <summary>
		/// One Team per index from 0 to teamCount - 1, created in the constructor; teamCount *
		/// mercenaryCount is the seat capacity of the match.
		/// </summary>
		protected Team[] teams;

		/// <summary>
		/// Mercenaries leave this dictionary only through Server_RemoveMercenary;
		/// Shared_DestroyEntity does not touch it.
		/// </summary>
		protected Dictionary<int, Mercenary> mercenaries;
		protected Dictionary<int, Projectile> projectiles;
		protected Dictionary<int, Weapon> weapons;
		/// <summary>
		/// Explosions last one ServerUpdate: effect processing adds them, and
		/// ServerUpdate_UpdateExplosions detonates them and clears the dictionary.
		/// </summary>
		protected Dictionary<int, Explosion> explosions;
		protected Dictionary<int, Item> items;
		protected Dictionary<int, Crate> crates;
		protected Dictionary<int, Weapon> crateWeapons; // Maps Crate to Weapons to be deployed on death
		protected Dictionary<Weapon, DropAlert> dropAlerts; // Maps Weapon to DropAlert

		public string gameMapName;
		/// <summary>
		/// The same list instance is returned by every ServerUpdate and cleared at the start of the
		/// next one, so a caller must consume it before calling again.
		/// </summary>
		protected List<GameUpdate> gameUpdates;
		/// <summary>
		/// A value of -1 removes the limit on items a mercenary may hold when picking up.
		/// </summary>
		protected int maxItemsPerEntity;

		/// <summary>
		/// Ticks left in the Countdown state; ServerUpdate counts it down and calls StartGame when
		/// it reaches zero.
		/// </summary>
		protected int startTimer;
		protected bool beamed;
		
		/// <summary>
		/// Ticks left in BeginCountdown before Playing; StartGame sets it to beginCountdown in
		/// Supply and to 2 in Survival.
		/// </summary>
		protected int beginCountdownCounter;
		protected int beginCountdown;

		// Singleplayer specific
		protected int runningFrame;

		// Rank assignment variables
		protected int currentMercenaryRank;
		/// <summary>
		/// Together with currentMercenaryRank, holds the next rank to hand out in Survival; both
		/// start at the worst place and count down as mercenaries die and teams are wiped out.
		/// </summary>
		protected int currentTeamRank;

		// Supply specific
		protected int crateEnergy;
		protected int specialCrateEnergy;
		protected int crateFlareChance;
		protected int crateGoldChance;
		protected int specialCrateDoubleLootChance;
		protected int minMercenaryBatteryLoot;

		// Survival specific
		protected float parachuteDeploymentHeight;
		/// <summary>
		/// Living mercenaries above this height are treated as airborne; at or below it they land.
		/// </summary>
		protected float parachuteGroundHeight;
		/// <summary>
		/// Per-tick fall speed, already divided by ServerUpdateFrequency in the constructor.
		/// </summary>
		public float parachuteFallSpeed;
		public float parachuteFallSpeedFast;
		/// <summary>
		/// Per-tick horizontal drift given to airborne mercenaries that touched something during
		/// their movement step, see ServerUpdate_UpdateEntities.
		/// </summary>
		protected float parachuteHorizontalSpeed;
		public int itemChanceOnDeath;

		/// <summary>
		/// Stored in ticks; the constructor multiplies the configured seconds by
		/// ServerUpdateFrequency.
		/// </summary>
		protected int survivalMaxGameTime;
		protected int supplyMaxGameTime;

		public float spawnTime;

        public int TotalKills;

		/// <summary>
		/// When outside code sets this, the next Playing tick spawns a goats weapon at this
		/// mercenary and moves the reference over to GoatHerdTarget.
		/// </summary>
		public Mercenary GoatTarget;
		/// <summary>
		/// Kept after GoatTarget is cleared, so a deployed goat_herd weapon can face and target
		/// this mercenary in ProcessExpirationEffect.
		/// </summary>
		public Mercenary GoatHerdTarget;

		/// <summary>
		/// Set in ticks by the trigger_goat_vote special action, as seconds times
		/// ServerUpdateFrequency.
		/// </summary>
		public int eventVoteVoteTime;
		public int eventVoteWaveTime;

		public int eventVoteCounter;
		public int eventWaveCounter;
		public int eventWave;
		public Mercenary eventVoteMercenary0;
		public Mercenary eventVoteMercenary1;
		public int eventVoteMercenary0Votes;
		public int eventVoteMercenary1Votes;
		public int eventVoteMercenary0PendingVotes;
		public int eventVoteMercenary1PendingVotes;

		/// <summary>
		/// Makes the tutorial target crates spawn at most once per game.
		/// </summary>
		bool tutorialTargetsSpawned;
		protected CMArena CmArena;

		public delegate void EntityAddedEventHandler(Game game, Entity entity);
		public delegate void EntityRemovedEventHandler(Game game, Entity entity);
		public delegate void ExplosionEventHandler(Game game, Explosion explosion);
		public delegate void GameStartedEventHandler(Game game);
		public delegate void GameFinishedForMercenaryEventHandler(Game game, Mercenary mercenary);
		public event EntityAddedEventHandler EntityAdded;
		public event EntityRemovedEventHandler EntityRemoved;
		public event ExplosionEventHandler Explosion;
		public event GameStartedEventHandler GameStarted;
		public event GameFinishedForMercenaryEventHandler GameFinishedForMercenary;

		/// <summary>
		/// Current Tick
		/// </summary>
		public int Tick { get; private set; }

		/// <summary>
		/// Ticks of the Survival deployment period, set from spawnTime in
		/// ProcessMatchmakingComplete.
		/// </summary>
		int deployTimer;

		/// <summary>
		/// Degrees, advanced by one each Playing tick and wrapped past 360; airborne mercenaries
		/// that collide take it as their heading.
		/// </summary>
		float windAngle;

		public int TeamCount
		{
			get { return teamCount; }
		}

		public int MercenaryCount
		{
			get { return mercenaryCount; }
		}

		/// <summary>
		/// Seat capacity of the match, e.g. 4 teams of 2 gives 8.
		/// </summary>
		public int TotalMercenaryCount
		{
			get { return teamCount * mercenaryCount; }
		}

		public ConfigModel ConfigModel
		{
			get;
			private set;
		}

		public int MinMercenaryBatteryLoot
		{
			get
			{
				return minMercenaryBatteryLoot;
			}
		}

		public Dictionary<int, Mercenary> Mercenaries
		{
			get
			{
				return mercenaries;
			}
		}

		public Dictionary<int, Crate> Crates
		{
			get
			{
				return crates;
			}
		}

		/// <summary>
		/// Ticks spent in Playing; reset when BeginCountdown ends and incremented at the start of
		/// each Playing tick.
		/// </summary>
		public int PlayingTicks;

		/// <summary>
		/// Makes InitGame run once per Countdown; ProcessMatchmakingComplete resets it to false.
		/// </summary>
		bool Initialized = false;

		/// <summary>
		/// Copies the config and derives per-tick values, creates every team up front with the
		/// configured seat count, and starts the game in Matchmaking.
		/// </summary>
		public Game(GameConfig gameConfig, CMArena cmArena)
		{
			CmArena = cmArena;
			Mode = gameConfig.GameMode;
			Noob = gameConfig.Noob;
			teamCount = gameConfig.TeamCount;
			mercenaryCount = gameConfig.MercenaryCount;
			World = gameConfig.World;
			ConfigModel = gameConfig.ConfigModel;
			maxItemsPerEntity = gameConfig.MaxItemsPerEntity;
			beginCountdown = gameConfig.BeginCountdown;
			ServerUpdateFrequency = gameConfig.ServerUpdateFrequency;
			SpawnInvulnerabilityTicks = gameConfig.SpawnInvulnerabilityTicks;

			mercenaries = new Dictionary<int, Mercenary>();
			projectiles = new Dictionary<int, Projectile>();
			weapons = new Dictionary<int, Weapon>();
			explosions = new Dictionary<int, Explosion>();
			items = new Dictionary<int, Item>();
			crates = new Dictionary<int, Crate>();
			crateWeapons = new Dictionary<int, Weapon>();
			dropAlerts = new Dictionary<Weapon, DropAlert>();

			// Create game teams
			teams = new Team[teamCount];
			for(int i = 0; i < teamCount; i++)
			{
				teams[i] = new Team(this, null, mercenaryCount);
			}

			gameUpdates = new List<GameUpdate>();
			State = GameState.Matchmaking;
			runningFrame = 0;
			TotalKills = 0;

			tutorialTargetsSpawned = false;

			// Ranks are zero-based and handed out from the worst: with 2 teams of 3, the first
			// Survival death gets rank 5 and the first wiped-out team gets rank 1.
			currentMercenaryRank = (mercenaryCount * teamCount) - 1;
			currentTeamRank = teamCount - 1;
			crateEnergy = gameConfig.CrateEnergy;
			specialCrateEnergy = gameConfig.SpecialCrateEnergy;
			crateFlareChance = gameConfig.CrateFlareChance;
			crateGoldChance = gameConfig.CrateGoldChance;
			specialCrateDoubleLootChance = gameConfig.SpecialCrateDoubleLootChance;
			minMercenaryBatteryLoot = gameConfig.MinMercenaryBatteryLoot;
			
			parachuteDeploymentHeight = gameConfig.ParachuteDeploymentHeight;
			parachuteGroundHeight = gameConfig.ParachuteGroundHeight;
			// Per-second speeds become per-tick: a fall speed of 4 at 20 updates per second moves
			// 0.2 per tick.
			parachuteFallSpeed = gameConfig.ParachuteFallSpeed / ServerUpdateFrequency;
			parachuteFallSpeedFast = gameConfig.ParachuteFallSpeedFast / ServerUpdateFrequency;
			parachuteHorizontalSpeed = gameConfig.ParachuteHorizontalSpeed / ServerUpdateFrequency;
			spawnTime = gameConfig.SpawnTime;
			// Seconds become ticks: 300 seconds at 20 updates per second gives 6000.
			survivalMaxGameTime = (int)(gameConfig.SurvivalMaxGameTime * ServerUpdateFrequency);
			supplyMaxGameTime = (int)(gameConfig.SupplyMaxGameTime * ServerUpdateFrequency);
			itemChanceOnDeath = gameConfig.ItemChanceOnDeath;
		}

		/// <summary>
		/// Check if the game is ready to start
		/// </summary>
		public bool ReadyToStart()
		{
			// True only once every seat is taken while still in Matchmaking, because CanJoin turns
			// false on a full game.
			return State == GameState.Matchmaking && !CanJoin();
		}

		/// <summary>
		/// Check if a Mercenary can join this game
		/// </summary>
		public bool CanJoin()
		{
			// Counts every registered mercenary, alive or not, against the capacity.
			return State == GameState.Matchmaking && mercenaries.Count < teamCount * mercenaryCount;
		}

		/// <summary>
		/// Check if a Mercenary can observe this game
		/// </summary>
		public bool CanObserve()
		{
			return State == GameState.Matchmaking;
		}

		/// <summary>
		/// Assigns each of the mercenaries on the team to a team
		/// </summary>
		public virtual void AssignTeams(int maxMercsPerTeam)
		{
		}

		/// <summary>
		/// Base games always deal damage; when an override returns false, ProcessEffectOnMercenary
		/// still reports each hit, with zero damage.
		/// </summary>
		public virtual bool IsDamageEnabled()
		{
			return true;
		}

		/// <summary>
		/// Registers the mercenary through Shared_SpawnEntity, with collider size taken from its
		/// class config. It then subscribes the game's handlers, so deaths, respawns, drops, weapon
		/// swaps, flare changes, firing and special launches turn into game updates. Each call adds
		/// one more set of subscriptions, and Server_RemoveMercenary takes one set away.
		/// </summary>
		public void Server_SpawnMercenary(Mercenary mercenary, Math.Point position, Math.Point speed, float angle, float targetLinearSpeed, bool setAlive = true)
		{
			CMClass cmClass = mercenary.CmClass;

			Shared_SpawnEntity(mercenary, cmClass.ColliderRadius, cmClass.ColliderHeight, position, speed, angle , targetLinearSpeed, setAlive);

			mercenary.Dead += MercenaryOnDead;
			mercenary.Respawned += Mercenary_Respawned;
			mercenary.ItemDropped += Mercenary_ItemDropped;
			mercenary.WeaponChanged += Mercenary_WeaponChanged;
			mercenary.FlareStatusChanged += Mercenary_FlareStatusChanged;
			// Only the weapons held now are hooked here; later swaps are rewired by
			// Mercenary_WeaponChanged.
			mercenary.Weapon.StartedFiring += Weapon_StartedFiring;
			mercenary.SpecialWeapon.StartedFiring += Weapon_StartedFiring;
			mercenary.Weapon.StoppedFiring += Weapon_StoppedFiring;
			mercenary.SpecialWeapon.StoppedFiring += Weapon_StoppedFiring;
			mercenary.SpecialLaunched += Mercenary_SpecialLaunched;
		}

		void Mercenary_SpecialLaunched (Mercenary mercenary)
		{
			gameUpdates.Add(new GameUpdate_QuestEvent(mercenary, Net.QuestEventType.SpecialLaunched));
		}

		/// <summary>
		/// Unknown ids are ignored. The weapon handlers are removed from whichever Weapon and
		/// SpecialWeapon the mercenary holds at this moment.
		/// </summary>
		public void Server_RemoveMercenary(Mercenary mercenary)
		{
			if (mercenaries.ContainsKey(mercenary.Id))
			{
				mercenaries.Remove(mercenary.Id);

				mercenary.Dead -= MercenaryOnDead;
				mercenary.Respawned -= Mercenary_Respawned;
				mercenary.ItemDropped -= Mercenary_ItemDropped;
				mercenary.WeaponChanged -= Mercenary_WeaponChanged;
				mercenary.FlareStatusChanged -= Mercenary_FlareStatusChanged;
				mercenary.Weapon.StartedFiring -= Weapon_StartedFiring;
				mercenary.SpecialWeapon.StartedFiring -= Weapon_StartedFiring;
				mercenary.Weapon.StoppedFiring -= Weapon_StoppedFiring;
				mercenary.SpecialWeapon.StoppedFiring -= Weapon_StoppedFiring;
				mercenary.SpecialLaunched -= Mercenary_SpecialLaunched;
			}
		}

		/// <summary>
		/// Moves the firing subscriptions from the old weapon to the new one, so that only held
		/// weapons report firing, then reports the equip. Either weapon may be null.
		/// </summary>
		void Mercenary_WeaponChanged(Mercenary mercenary, Weapon oldWeapon, Weapon weapon, bool special, bool fromReserve, bool toReserve)
		{
			if (oldWeapon != null)
			{
				oldWeapon.StartedFiring -= Weapon_StartedFiring;
				oldWeapon.StoppedFiring -= Weapon_StoppedFiring;
			}

			if (weapon != null)
			{
				weapon.StartedFiring += Weapon_StartedFiring;
				weapon.StoppedFiring += Weapon_StoppedFiring;
			}

			gameUpdates.Add(new GameUpdate_MercenaryEquipWeapon(mercenary, weapon, fromReserve, toReserve));
		}

		void Weapon_StoppedFiring(Weapon weapon)
		{
			gameUpdates.Add(new GameUpdate_WeaponStopFiring(weapon));
		}

		/// <summary>
		/// The angle argument is not forwarded; the update carries only the weapon.
		/// </summary>
		void Weapon_StartedFiring(Weapon weapon, float angle)
		{
			gameUpdates.Add(new GameUpdate_WeaponStartFiring(weapon));
		}

		void Mercenary_FlareStatusChanged(Mercenary mercenary, bool status)
		{
			gameUpdates.Add(new GameUpdate_MercenaryFlareStatusChange(mercenary, status));
		}

		void Mercenary_ItemDropped(Mercenary mercenary, Item item)
		{
			gameUpdates.Add(new GameUpdate_ItemIn(item));
		}

		/// <summary>
		/// In Supply mode a respawn also grants SpawnInvulnerabilityTicks of invulnerability and
		/// announces it with an effect update; landing from the air grants it separately in
		/// ServerUpdate_UpdateMercenaries.
		/// </summary>
		void Mercenary_Respawned(Mercenary mercenary)
		{
			gameUpdates.Add(new GameUpdate_MercenaryRespawn(mercenary));

			if (Mode == GameMode.Supply)
			{
				mercenary.SetInvulnerability(SpawnInvulnerabilityTicks);
				gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "invulnerability", SpawnInvulnerabilityTicks));
			}
		}

		public void DestroyTile(int x, int z)
		{
			World.DestroyTile(x, z, ServerUpdateFrequency);
		}

		/// <summary>
		/// Returns null for an index outside the team array instead of throwing.
		/// </summary>
		public Team GetTeam(int teamIndex)
		{
			if (teamIndex >= teams.Length || teamIndex < 0)
			{
				return null;
			}

			return teams[teamIndex];
		}

		/// <summary>
		/// Unknown ids are ignored.
		/// </summary>
		public void MercenarySetReady(int id)
		{
			if (mercenaries.ContainsKey(id))
			{
				mercenaries[id].Ready = true;
			}
		}

		public Mercenary GetMercenary(int id)
		{
			if (mercenaries.ContainsKey(id))
			{
				return mercenaries[id];
			}

			return null;
		}

		/// <summary>
		/// Starts the game preparation phase : creates players, joins teams and starts countdown before starting to play all resources will be downloaded here
		/// </summary>
		public void ProcessMatchmakingComplete(string gameMapName, bool beamed, int countdown)
		{
			// Enters Countdown. The countdown is given in seconds and stored as ticks, e.g. 5 at
			// 20 updates per second gives startTimer 100. Clearing Initialized makes the next
			// ServerUpdate run InitGame before it starts counting.
			this.gameMapName = gameMapName;
			this.beamed = beamed;

			startTimer = countdown * ServerUpdateFrequency;

			Initialized = false;
			State = GameState.Countdown;

			switch(Mode)
			{
			case GameMode.Supply:
				break;
			case GameMode.Survival:
				// Survival keeps a deployment period in ticks; Supply needs no extra setup here.
				deployTimer = (int) (spawnTime * ServerUpdateFrequency);
				break;
			}
		}

		/// <summary>
		/// ServerUpdate calls this when startTimer reaches zero. Supply places each mercenary at an
		/// isolated spawn point just above the ground, with respawn time 1. Survival drops each
		/// mercenary at its chosen deployment point at parachute height. In both modes the game
		/// then waits beginCountdownCounter ticks in BeginCountdown before Playing, and GameStarted
		/// fires.
		/// </summary>
		public virtual void StartGame()
		{
			switch(Mode)
			{
			case GameMode.Supply:

				foreach(Mercenary m in mercenaries.Values)
				{
					RespawnMercenary(1, m, 0.01f);
				}

				beginCountdownCounter = beginCountdown;
				break;
			case GameMode.Survival:

				foreach(Mercenary m in mercenaries.Values)
				{
					RespawnMercenary(0, m, parachuteDeploymentHeight);
				}

				beginCountdownCounter = 2;
				break;
			}

			State = GameState.BeginCountdown;
			
			if (GameStarted != null)
			{
				GameStarted(this);
			}
		}

		/// <summary>
		/// Empties every entity dictionary except mercenaries, so registered players stay while
		/// leftover entities are discarded.
		/// </summary>
		protected virtual void InitGame()
		{
			projectiles.Clear();
			items.Clear();
			weapons.Clear();
			explosions.Clear();
			crates.Clear();
			crateWeapons.Clear();
		}

		/// <summary>
		/// Used externally to start a game with custom mercenary placements (used by training)
		public void StartGameInPositions(int[] ids, Math.Point[] positions, float[] angles, int beginCountdown)
		{
			// ids, positions and angles are parallel arrays, so positions and angles need at least
			// as many entries as ids. Ids not in the game are skipped, and each respawn uses time
			// 0.
			for (int i=0;i<ids.Length;i++)
			{
				if (mercenaries.ContainsKey(ids[i]))
				{
					mercenaries[ids[i]].Respawn(0, positions[i], angles[i]);
				}
			}

			// Starts a two-tick BeginCountdown, the same wait Survival uses.
			State = GameState.BeginCountdown;
			beginCountdownCounter = 2;
		}

		/// <summary>
		/// Returns a list of mercenaries belonging to the specified team
		/// </summary>
		/// <returns>The mercenaries.</returns>
		/// <param name="teamIndex">Team.</param>
		public List<Mercenary> TeamMercenaries(int teamIndex)
		{
			// Builds a new list on each call by scanning every mercenary, dead or alive.
			List<Mercenary> mercs = new List<Mercenary>();

			foreach(Mercenary merc in mercenaries.Values)
			{
				if(merc.TeamIndex == teamIndex)
					mercs.Add(merc);
			}

			return mercs;
		}

		/// <summary>
		/// Returns the amounf of mercenaries alive
		/// </summary>
		/// <returns>The mercenaries alive.</returns>
		public int AliveMercenaryCount()
		{
			int count = 0;
			foreach (Mercenary merc in mercenaries.Values)
			{
				if (merc.Alive)
					count++;
			}

			return count;
		}

		/// <summary>
		/// Gets the amount of enemies (by team index) on the map.
		/// </summary>
		/// <returns>The enemy count.</returns>
		/// <param name="teamIndex">Team index.</param>
		public int EnemyCount(int teamIndex)
		{
			// Counts mercenaries of other teams, dead or alive, and leaves out those with NO_TEAM.
			int count = 0;
			foreach (Mercenary merc in mercenaries.Values)
			{
				if (merc.TeamIndex != teamIndex && merc.TeamIndex != Mercenary.NO_TEAM)
					count++;
			}

			return count;
		}

		/// <summary>
		/// Runs one movement step with tile collision for any entity, outside the per-type update
		/// loops.
		/// </summary>
		public void SimulateEntity(Entity entity, bool bounceInFloor, bool collideWithRoofs)
		{
			UpdateEntity(entity, bounceInFloor, collideWithRoofs, true);
		}

		/// <summary>
		/// Gets the amount of enemy mercenaries (by team index) on the map.
		/// </summary>
		/// <returns>The enemy count.</returns>
		/// <param name="teamIndex">Team index.</param>
		public int AliveEnemyCount(int teamIndex)
		{
			int count = 0;
			foreach (Mercenary merc in mercenaries.Values)
			{
				if (merc.TeamIndex != teamIndex && merc.TeamIndex != Mercenary.NO_TEAM && merc.Alive)
					count++;
			}

			return count;
		}


		/// <summary>
		/// Gets the amount of live enemy teams (from the given team index) on the map.
		/// </summary>
		/// <returns>The enemy team count.</returns>
		/// <param name="teamIndex">Team index.</param>
		public int AliveEnemyTeamCount(int teamIndex)
		{
			// The dictionary works as a set of team indices, so three living enemies on one team
			// count once. This local hides the teams field.
			Dictionary<int, bool> teams = new Dictionary<int, bool>();
			foreach (Mercenary merc in mercenaries.Values)
			{
				if (merc.TeamIndex != teamIndex && merc.TeamIndex != Mercenary.NO_TEAM && merc.Alive)
					teams[merc.TeamIndex] = true;
			}

			return teams.Count;
		}

		/// <summary>
		/// Gets the kill count of a team (by index)
		/// </summary>
		/// <returns>The kill count.</returns>
		/// <param name="teamIndex">Team index.</param>
		public int TeamKillCount(int teamIndex)
		{
			// Sums the Kills of each member; a team with no members gives 0.
			int count = 0;
			foreach (Mercenary merc in mercenaries.Values)
			{
				if (merc.TeamIndex == teamIndex)
					count += merc.Kills;
			}

			return count;
		}

		/// <summary>
		/// Clamps the chosen point to the map, e.g. X -3 becomes 0 and X 45 on a 40-wide map
		/// becomes 39. The point is stored for RespawnMercenary to use when Survival starts.
		/// </summary>
		public void DeployMercenary(Mercenary mercenary, Math.Point position)
		{
			if (position.X < 0) position.X = 0;
			if (position.X > World.Width - 1) position.X = World.Width - 1;
			if (position.Z < 0) position.Z = 0;
			if (position.Z > World.Height - 1) position.Z = World.Height - 1;

			mercenary.SurvivalDeploymentPoint = position;
		}

		/// <summary>
		/// Creates a weapon that no mercenary owns from its config id; an unknown id returns null.
		/// A throwaway Entity of type None supplies the position and angle. It is spawned directly
		/// rather than through Shared_SpawnEntity, so it is never registered.
		/// </summary>
		public Weapon Server_CreateStandaloneWeapon(string weaponId, Math.Point position, float angle)
		{
			CMWeapon cmWeapon = ConfigModel.GetWeaponById(weaponId);
			if (cmWeapon != null)
			{
				Entity entity = new Entity(null, 0, EntityType.None);
				entity.Spawn(0.0f, 0.0f, position, new Math.Point(), angle, 0.0f, 0.0f, true);
				Weapon weapon = Server_CreateWeapon(cmWeapon, entity, null);

				// MOD: Some crate weapons may want to trigger things as soon as they are deployed... there's no cross dependency between entities in this game, so just process the action here
				if (cmWeapon.HasTriggerEffect && cmWeapon.TriggerEffect.HasSpecialAction)
				{
					Server_ProcessSpecialAction(weapon, cmWeapon.TriggerEffect.SpecialAction);
				}

				return weapon;
			}

			return null;
		}

		// MOD: Simple method to position mercenaries appropriately on game start, with correct angle towards the middle
		public void RespawnMercenary(int time, Mercenary mercenary, float y)
		{
			// Tiles sit on integer coordinates, so the centre of a 40 by 30 map is (19.5, 0,
			// 14.5). Survival uses the mercenary's chosen deployment point; other modes look for a
			// spawn point at least 1.5 from other mercenaries. The given y replaces the height,
			// and the mercenary is turned to face the centre.
			Math.Point mapCenter = new Math.Point(World.Width / 2f - 0.5f, 0f, World.Height / 2f - 0.5f);
			Math.Point respawnPoint = (Mode == GameMode.Survival) ? mercenary.SurvivalDeploymentPoint : FindIsolatedSpawnPoint(mercenary.TeamIndex, 1.5f);
			respawnPoint.Y = y;

			Math.Point delta = mapCenter - respawnPoint;
			mercenary.Respawn(time, respawnPoint, delta.Angle());
		}

		/// <summary>
		/// Steps movement for every entity type without creating game updates or running game
		/// logic. In BeginCountdown it only counts down, switching to Playing when the counter
		/// reaches zero.
		/// </summary>
		public void UpdateEntities()
		{
			switch(State)
			{
			case GameState.BeginCountdown:
				if(beginCountdownCounter > 0)
				{
					beginCountdownCounter--;
					if(beginCountdownCounter <= 0)
						State = GameState.Playing;
				}
				
				break;
			case GameState.Matchmaking:
			case GameState.Countdown:
			case GameState.Playing:

				// Mercenaries collide with roofs only while airborne.
				foreach(Mercenary m in mercenaries.Values)
					UpdateEntity(m, false, !m.Grounded, true);

				foreach(Item i in items.Values)
					UpdateEntity(i, true, false, true);

				foreach(Weapon w in weapons.Values)
					UpdateEntity(w, true, false, w.CmWeapon.CollideWithTiles);

				foreach(Projectile p in projectiles.Values)
					UpdateEntity(p, true, false, true);

				foreach(Crate c in crates.Values)
					UpdateEntity(c, true, false, true);

				break;
			}
		}

		/// <summary>
		/// Steps only projectiles, in the same states as UpdateEntities apart from BeginCountdown.
		/// </summary>
		public void UpdateProjectiles()
		{
			switch (State)
			{
				case GameState.Countdown:
				case GameState.Matchmaking:
				case GameState.Playing:

					foreach (Projectile p in projectiles.Values)
						UpdateEntity(p, true, false, true);

					break;
			}
		}

		public void ApplyGameUpdate(GameUpdate gameUpdate)
		{
		}

		/// <summary>
		/// Server addition to // MOD: ServerUpdate.
		/// Used to add a standalone weapon that does not belong to a mercenary right before the next ServerUpdate, allowing for other 
		/// game update objects to be generated within the same update frame.
		/// This is used to implement the console command "deployweapon", since a weapon will be created and deployed without triggering any
		/// Weapon_StartedFiring events, and thus will normally spawn a standalone weapon that will not be associated with any mercenary, appear as a GameUpdate_WeaponIn, 
		/// and then on the next update will be out of bounds and immediately deleted as a GameUpdate_WeaponOut.
		/// Using this method will cause the standalone weapon to be created on the next ServerUpdate right after the WorldState update, avoiding all of these problems
		/// </summary>
		/// <param name="weapon">Weapon.</param>
		public void AddExternalSpawnedWeapon(Weapon weapon)
		{
			externalSpawnedWeapons.Add(weapon);
		}

		/// <summary>
		/// Advances one tick and returns the updates it produced. Weapons queued by
		/// AddExternalSpawnedWeapon are announced first, so their WeaponIn comes before anything
		/// else this tick.
		/// </summary>
		public List<GameUpdate> ServerUpdate()
		{
			Tick++;

			gameUpdates.Clear();
			for (int i=0; i<externalSpawnedWeapons.Count; i++)
			{
				gameUpdates.Add(new GameUpdate_WeaponIn(externalSpawnedWeapons[i]));
			}
			externalSpawnedWeapons.Clear();

			switch(State)
			{
			case GameState.BeginCountdown:
				// Unlike UpdateEntities, this decrements even a counter that is already zero, so a
				// configured beginCountdown of 0 still resumes on the first tick.
				beginCountdownCounter--;
				if(beginCountdownCounter <= 0)
				{
					State = GameState.Playing;
					gameUpdates.Add(new GameUpdate_GameResume());
					PlayingTicks = 0;
				}
				
				break;

			case GameState.Countdown:
				// InitGame runs on the first Countdown tick after ProcessMatchmakingComplete,
				// before startTimer is decremented.
				if (!Initialized)
				{
					InitGame();
					Initialized = true;
				}

				startTimer--;

				// With startTimer 100, StartGame runs on the hundredth Countdown tick.
				if(startTimer <= 0)
					StartGame();
				break;

			case GameState.Playing:

				PlayingTicks++;

				// The order matters. Movement runs first, then mercenaries fire and interact, so
				// projectiles created this tick are checked for impacts in the same tick.
				// Explosions those projectiles leave behind detonate before the tick ends, because
				// explosions are processed after projectiles.
				ServerUpdate_UpdateGame();

				ServerUpdate_UpdateEntities();
				ServerUpdate_UpdateMercenaries();
				ServerUpdate_UpdateProjectiles();
				ServerUpdate_UpdateExplosions();
				ServerUpdate_UpdateWeapons();
				ServerUpdate_UpdateTiles();

				// GoatTarget is used once: a goats weapon is dropped at its position, and the
				// mercenary moves over to GoatHerdTarget.
				if (GoatTarget != null)
				{
					Weapon weapon = Server_CreateStandaloneWeapon("goats", GoatTarget.Collider.Position, 0);
					GoatHerdTarget = GoatTarget;
					GoatTarget = null;
				}

				break;
			}

			return gameUpdates;
		}

		/// <summary>
		/// Base games never end on their own; subclasses decide.
		/// </summary>
		public virtual GameEndState CheckGameEndCondition()
		{
			return GameEndState.None;
		}

		/// <summary>
		/// Revealed mercenaries are visible to every viewer, including a negative viewer index such
		/// as the -1 used for unowned weapons. Otherwise the mercenary's tile must pass both the
		/// team's building visibility and its tile visibility, which are rebuilt each tick in
		/// ServerUpdate_UpdateMercenaries. An unknown id, or a viewer index past the team count, is
		/// treated as invisible.
		/// </summary>
		public bool IsMercenaryVisible(int id, int viewerTeamIndex)
		{
			if (!mercenaries.ContainsKey(id) || teams.Length <= viewerTeamIndex)
				return false;

			Mercenary merc = mercenaries[id];
	
			if (merc.Revealed)
				return true;

			if (viewerTeamIndex < 0)
				return false;

			Team team = teams[viewerTeamIndex];
			if (!team.IsBuildingVisible (merc.TileX, merc.TileZ))
				return false;

			return teams[viewerTeamIndex].IsTileVisible(merc.TileX, merc.TileZ);
		}

		/// <summary>
		/// A null entity counts as visible. Only building visibility is checked here, not tile
		/// visibility.
		/// </summary>
		public bool IsEntityVisible(Entity entity, int viewerTeamIndex)
		{
			if (entity == null)
				return true;

			if (teams.Length <= viewerTeamIndex)
				return false;

			Team team = teams[viewerTeamIndex];
			return team.IsBuildingVisible (entity.TileX, entity.TileZ);
		}

		void ServerUpdate_UpdateEntities()
		{

			// The wind heading turns one degree per tick, and 361 wraps to 1, so a full turn takes
			// 360 ticks.
			windAngle++;
			if (windAngle > 360f)
			{
				windAngle -= 360f;
			}

			foreach(Mercenary m in mercenaries.Values)
			{
				UpdateEntity(m, false, !m.Grounded, true);

				if (m.Alive)
				{
					m.InternalUpdate();
					// An airborne mercenary that hit anything during this step is pushed along the
					// wind at parachute drift speed.
					if (!m.Grounded && m.LastCollisionResult.Any)
					{
						m.TargetLinearSpeed = parachuteHorizontalSpeed;
						m.Angle = windAngle;
					}
					// Dead mercenaries are still stepped but send no update.
					gameUpdates.Add(new GameUpdate_MercenaryUpdate(m));
				}
			}

			foreach(Item i in items.Values)
			{
				UpdateEntity(i, true, false, true);
				gameUpdates.Add(new GameUpdate_ItemUpdate(i));
			}

			foreach(Projectile p in projectiles.Values)
			{
				UpdateEntity(p, true, false, true);

				if (p.Alive)
				{
					// Only homing or guided projectiles send position updates; other projectiles
					// send nothing after their ProjectileIn.
					if (p.CmProjectile.Homing > 0 || p.CmProjectile.Guided)
					{
						gameUpdates.Add(new GameUpdate_ProjectileUpdate(p));
					}
				}
			}

			foreach(Weapon w in weapons.Values)
			{
				// Standalone weapons pass false for non-walkable tiles here, and their config
				// decides whether they collide with tiles at all.
				UpdateEntity(w, false, false, w.CmWeapon.CollideWithTiles);

				if (w.Alive)
				{
					gameUpdates.Add(new GameUpdate_WeaponUpdate(w));
				}
			}

			foreach(Crate c in crates.Values)
			{
				UpdateEntity(c, true, false, true);

				if (c.Alive)
				{
					gameUpdates.Add(new GameUpdate_CrateUpdate(c));
				}
			}
		}

		/// <summary>
		/// Check if the game is over
		/// </summary>
		/// <returns>The winner.</returns>
		public virtual byte GetWinner()
		{
			return Mercenary.NO_TEAM;
		}

		/// <summary>
		/// runningFrame only advances when this base implementation runs.
		/// </summary>
		internal virtual void ServerUpdate_UpdateGame()
		{
			runningFrame++;
		}

		public float GetDuration()
		{
			// Example: 1200 frames at 20 updates per second is 60 seconds. Only Playing ticks
			// advance runningFrame.
			return (float)runningFrame / (float)ServerUpdateFrequency;
		}

		/// <summary>
		/// Team visibility is rebuilt from scratch each tick: it is cleared here, then each
		/// grounded living mercenary on a valid team adds its own view.
		/// </summary>
		void ServerUpdate_UpdateMercenaries()
		{
			for (int i=0; i<teamCount; i++)
			{
				teams[i].ResetVisibility();
			}
			
			foreach(Mercenary m in mercenaries.Values)
			{
				if(m.Alive)
				{
					// Rising above parachuteGroundHeight makes a mercenary airborne. Coming back
					// down snaps it to Y 0.01, marks it grounded and grants landing
					// invulnerability. Each transition is reported once.
					if (m.Collider.Position.Y > parachuteGroundHeight)
					{
						if (m.Grounded)
						{
							m.Grounded = false;
							gameUpdates.Add(new GameUpdate_MercenaryGrounded(m, false));
						}
					}
					else if (!m.Grounded)
					{
						m.Collider.Position.Y = 0.01f;
						m.Grounded = true;
						gameUpdates.Add(new GameUpdate_MercenaryGrounded(m, true));
						
						m.SetInvulnerability(SpawnInvulnerabilityTicks);
						gameUpdates.Add(new GameUpdate_MercenaryEffect(m, "invulnerability", SpawnInvulnerabilityTicks));
					}
					
					// Only grounded mercenaries fire, update weapons, interact or add visibility,
					// so airborne mercenaries cannot act.
					if (m.Grounded)
					{
						// A weapon that starts firing with a trigger effect applies that effect to
						// its own mercenary at once.
						var weapon = m.StartFiringWeapon();
						if (weapon != null && weapon.CmWeapon.HasTriggerEffect)
						{
							ProcessEffectOnMercenary(m, weapon.CmWeapon.TriggerEffect, weapon);
						}
						
						ServerUpdate_UpdateWeapon(m.Weapon);
						ServerUpdate_UpdateWeapon(m.SpecialWeapon);
						ServerUpdate_UpdateWeapon(m.ThirdWeapon);

						// An ongoing interaction is advanced first; only a free mercenary looks
						// for a new item and, if it finds none, a crate.
						if(m.Interaction != null)
						{
							Server_MercenarySolveCurrentInteraction(m);
						}
						else
						{
							Server_MercenaryItemInteraction(m);
							
							if(m.Interaction == null)
							{
								Server_MercenaryCrateInteraction(m);
							}
						}

						if (m.TeamIndex != Mercenary.NO_TEAM && m.TeamIndex < teams.Length)
						{
							teams[m.TeamIndex].ApplyMercenaryVisibility(m);
						}
					}
				}
			}
		}

		/// <summary>
		/// Crates and items are tested against their interaction area, other entities against their
		/// collider. Leaving that area cancels the interaction. Otherwise InteractionTimer counts
		/// down one per call, and at zero the interaction ends and completes. Example: a timer of
		/// 20 completes on the 21st call while the mercenary stays in range.
		/// </summary>
		void Server_MercenarySolveCurrentInteraction(Mercenary mercenary)
		{
			Entity interactionEntity = mercenary.Interaction;

			Math.Cylinder collider;
			if (interactionEntity is Crate)
				collider = (interactionEntity as Crate).GetInteractionArea();
			else if (interactionEntity is Item)
				collider = (interactionEntity as Item).GetInteractionArea();
			else
				collider = interactionEntity.Collider;

			if (!Physics.Collisions.CylinderVsCylinder(collider, mercenary.Collider))
			{
				mercenary.Interaction = null;
				interactionEntity.Interaction = null;
				gameUpdates.Add(new GameUpdate_EntityInteractionStop(interactionEntity, mercenary));
				return;
			}

			if (mercenary.InteractionTimer > 0)
			{
				mercenary.InteractionTimer--;
				return;
			}

			mercenary.Interaction = null;
			interactionEntity.Interaction = null;
			gameUpdates.Add(new GameUpdate_EntityInteractionStop(interactionEntity, mercenary));

			if (interactionEntity is Item)
			{
				Item item = interactionEntity as Item;
                // Taking a weapon item first drops the held weapon. In the tutorial, picking up a
                // NoBots weapon counts toward spawning the target crates.
                if (item.ItemType == ItemType.Weapon)
                {
                    mercenary.DropWeapon(false, false);
                    if (Noob && !mercenary.TutorialWeaponPicked && item.NoBots)
                    {
                        mercenary.TutorialWeaponPicked = true;
                        ProcessTutorialTargetSpawn(mercenary);
                    }
                }
				Server_MercenaryPickItem(mercenary, interactionEntity as Item);
			}
			else if (interactionEntity is Crate)
			{
				// Completing a crate interaction runs its death processing with the mercenary as
				// killer and reports a quest event carrying the crate id.
				Crate crate = interactionEntity as Crate;
				crate.ProcessDead(mercenary);
				gameUpdates.Add(new GameUpdate_QuestEvent(mercenary, Net.QuestEventType.CrateCollection, crate.CmCrate.Id));
			}
		}

		/// <summary>
		/// Scans a copy of the crates, because processing a crate can remove it from the
		/// dictionary. A crate qualifies when it has a positive interaction time and radius, is
		/// resting and free, overlaps the mercenary and is in line of sight at height 0.5. A crate
		/// with zero interaction time opens at once, and several can open in one call; a timed
		/// interaction starts only for the first qualifying crate.
		/// </summary>
		void Server_MercenaryCrateInteraction(Mercenary mercenary)
		{
			bool interaction = false;

			Crate[] cratesCopy = new Crate[crates.Count];
			crates.Values.CopyTo(cratesCopy, 0);

			foreach(Crate c in cratesCopy)
			{
				if(c.CmCrate.InteractionTime > 0 
				   && c.CmCrate.InteractionRadius > 0 
				   && c.Interaction == null 
				   && c.Resting 
				   && Physics.Collisions.CylinderVsCylinder(c.GetInteractionArea(), mercenary.Collider)
				   && LineOfSight(mercenary.Collider.Position, c.Collider.Position, 0.1f, 0.5f))
				{
					int interactionTime = c.GetInteractionTime();

					if(interactionTime == 0)
					{
						c.ProcessDead(mercenary);
					}
					else if(!interaction)
					{
						interaction = true;
						mercenary.Interaction = c;
						c.Interaction = mercenary;
						mercenary.InteractionTimer = interactionTime;
						
						// The interaction length is sent in seconds: 30 ticks at 20 updates per
						// second is 1.5.
						gameUpdates.Add(new GameUpdate_EntityInteractionStart(c, (float)mercenary.InteractionTimer / ServerUpdateFrequency, mercenary));
					}
				}
			}
		}

		/// <summary>
		/// Health and armor can be taken only below their maximum. Special ammo can be taken only
		/// when a special weapon exists with energy under 1. Every other item type is always
		/// allowed.
		/// </summary>
		public bool CanInteractWith(Mercenary mercenary, Item item)
		{
			// Limit the mercenary energy + armor
			bool result = true;
			
			switch(item.ItemType)
			{
			case ItemType.Health:
				result = mercenary.Energy < mercenary.MaxEnergy;
				break;
			case ItemType.Armor:
				result = mercenary.Armor < mercenary.MaxArmor;
				break;
			case ItemType.SpecialAmmo:
				result = mercenary.SpecialWeapon != null && mercenary.SpecialWeapon.Energy < 1;
				break;
			}

			return result;
		}

		/// <summary>
		/// An item qualifies when it is free, off cooldown and lying below height 0.1, and the
		/// mercenary is under maxItemsPerEntity unless that is -1. Items with zero interaction time
		/// are picked up at once, several per call if they overlap; only the first timed item
		/// starts an interaction. Looping over a copy lets picked items leave the dictionary during
		/// the loop.
		/// </summary>
		void Server_MercenaryItemInteraction(Mercenary mercenary)
		{
			bool interaction = false;

			Item[] itemsCopy = new Item[items.Count];
			items.Values.CopyTo(itemsCopy, 0);

			foreach(Item item in itemsCopy)
			{
				if(item.Interaction == null && item.InteractionCooldown <= 0 && item.Collider.Position.Y < 0.1f)
				{
					if(maxItemsPerEntity == -1 || mercenary.ItemCount < maxItemsPerEntity)
					{
						if(CanInteractWith(mercenary, item) 
						   && Physics.Collisions.CylinderVsCylinder(item.GetInteractionArea(), mercenary.Collider))
						{
							int interactionTime = item.GetInteractionTime();

							if(interactionTime == 0)
							{
								Server_MercenaryPickItem(mercenary, item);
							}
							else if(!interaction)
							{
								interaction = true;
								mercenary.Interaction = item;
								item.Interaction = mercenary;
								mercenary.InteractionTimer = interactionTime;
								
								gameUpdates.Add(new GameUpdate_EntityInteractionStart(item, (float)mercenary.InteractionTimer / ServerUpdateFrequency, mercenary));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives the item to the mercenary, reports its count change, removes it from the world and
		/// reports it gone. In the tutorial, a NoBots ammo pickup counts toward spawning the target
		/// crates.
		/// </summary>
		void Server_MercenaryPickItem(Mercenary mercenary, Item item)
		{
			mercenary.AddItem(item);
			item.ProcessColletion(mercenary);
			ProcessItemChange(item.ItemType, mercenary);
			Shared_DestroyEntity(item);
			gameUpdates.Add(new GameUpdate_ItemOut(item));

			gameUpdates.Add(new GameUpdate_QuestEvent(mercenary, Net.QuestEventType.ItemCollection, item.CmItem.Id));

			if(Noob && !mercenary.TutorialAmmoPicked && item.ItemType == ItemType.Ammo && item.NoBots)
			{
				mercenary.TutorialAmmoPicked = true;
				ProcessTutorialTargetSpawn(mercenary);
			}
		}

		/// <summary>
		/// Runs once per game, only in Noob games, and only after the mercenary has picked up both
		/// the tutorial weapon and the ammo; whichever comes second triggers it.
		/// </summary>
		void ProcessTutorialTargetSpawn(Mercenary mercenary)
		{
			if(!Noob)
				return;
			
			if(tutorialTargetsSpawned)
				return;

			if(!mercenary.TutorialWeaponPicked || !mercenary.TutorialAmmoPicked)
				return;

			tutorialTargetsSpawned = true;

			// TargetPositions is read as triples of x, z and crate type, with x and z parsed in
			// the invariant culture. Its length must be a multiple of three, or the last read goes
			// past the end.
			for(int i = 0; i < CmArena.TargetPositions.Length; i += 3)
			{
				float x = float.Parse(CmArena.TargetPositions[i], CultureInfo.InvariantCulture);
				float z = float.Parse(CmArena.TargetPositions[i + 1], CultureInfo.InvariantCulture);
				int id = int.Parse(CmArena.TargetPositions[i + 2]);

				Server_CreateCrate(id, new Math.Point(x, 0, z));
			}
		}

		/// <summary>
		/// Creates a new item of the given type and spawns it at rest with a fixed collider of
		/// radius 0.4 and height 0.5.
		/// </summary>
		protected void Server_SpawnNewItem(ItemType type, Math.Point position)
		{
			Item item = Utils.ItemUtils.CreateItem(this, type, false);
			Shared_SpawnEntity(item, 0.4f, 0.5f, position, new Math.Point(), 0, 0, true);
			gameUpdates.Add(new GameUpdate_ItemIn(item));
		}

		protected void Server_SpawnItem(Item item, Math.Point position)
		{
			Shared_SpawnEntity(item, 0.4f, 0.5f, position, new Math.Point(), 0, 0, true);
			gameUpdates.Add(new GameUpdate_ItemIn(item));
		}

		/// <summary>
		/// Returns the new crate id, or -1 when ItemUtils cannot create that type. The position
		/// moves to the nearest walkable point inside the map, and the crate's death and drop
		/// events are wired to Crate_Dead and Crate_ItemDropped.
		/// </summary>
		protected int Server_CreateCrate(int type, Math.Point position)
		{
			Crate crate = Utils.ItemUtils.CreateCrate(this, type, Noob ? new string[] { "flare", "special_charge" } : null);
			if(crate != null)
			{
				Math.Point point = World.GetNearestWalkable(position, false, true, 0, World.Width - 1, 0, World.Height - 1);
				Shared_SpawnEntity(crate, 0.4f, 1.0f, point, new Math.Point(0, 0), 0, 0, true);
				crate.Dead += Crate_Dead;
				crate.ItemDropped += Crate_ItemDropped;

				gameUpdates.Add(new GameUpdate_CrateIn(crate));
				return crate.Id;
			}
			
			return -1;
		}

		void Crate_ItemDropped(Crate crate, Item item)
		{
			gameUpdates.Add(new GameUpdate_ItemIn(item));
		}

		/// <summary>
		/// Unhooks the crate, attaches to the CrateOut update any weapon that spawn_special_crate
		/// recorded for it, and removes the crate from the world.
		/// </summary>
		void Crate_Dead(Crate crate, Mercenary Killer)
		{
			crate.Dead -= Crate_Dead;
			crate.ItemDropped -= Crate_ItemDropped;

			Weapon weapon = crateWeapons.ContainsKey(crate.Id) ? crateWeapons[crate.Id] : null;
			gameUpdates.Add(new GameUpdate_CrateOut(crate, weapon));
			Shared_DestroyEntity(crate);
		}

		/// <summary>
		/// Actions are colon-separated: a name followed by arguments. trigger_drop_alarm puts a
		/// DropAlert on the weapon. spawn_special_crate runs only if that weapon has an alert; it
		/// replaces the alert with a crate of type cmd[1] and records the weapon for Crate_Dead.
		/// Unknown names do nothing.
		/// </summary>
		public void Server_ProcessSpecialAction(Weapon weapon, string action)
		{
			string[] cmd = action.Split(':');

			switch (cmd[0])
			{
				case "trigger_drop_alarm":
					DropAlert dropAlert = new DropAlert(this, Entity.GetNewId(), weapon);
					dropAlert.Spawn(0, 0, weapon.Collider.Position, new Math.Point(), 0, 0, 0, true);
					// Dictionary.Add throws if the same weapon already has an alert.
					dropAlerts.Add(weapon, dropAlert);
					gameUpdates.Add(new GameUpdate_DropAlertIn(dropAlert));
					break;
				case "spawn_special_crate":
					if (dropAlerts.ContainsKey(weapon))
					{
						gameUpdates.Add(new GameUpdate_DropAlertOut(dropAlerts[weapon]));
						dropAlerts.Remove(weapon);
						Math.Point colliderPos = weapon.Collider.Position;
						// The crate request starts from the weapon position with its height
						// replaced by 4.
						colliderPos.Y = 4.0f;
						int crateId = Server_CreateCrate(int.Parse(cmd[1]), colliderPos);
						if (crateId != -1)
						{
							crateWeapons.Add(crateId, weapon);
						}
					}
					break;
				case "trigger_goat_vote":
					// Example: trigger_goat_vote:3:10:5 at 20 updates per second sets wave 3, a
					// wave time of 200 ticks and a vote time of 100 ticks.
					eventWave = int.Parse(cmd[1]);
					eventVoteWaveTime = ServerUpdateFrequency * int.Parse(cmd[2]);
					eventVoteVoteTime = ServerUpdateFrequency * int.Parse(cmd[3]);
					break;
			}
		}

		/// <summary>
		/// Loops over a copy, because impacts and expiry remove projectiles. When CheckImpacts
		/// returns true, the impact check has already removed the projectile, so only its expiry
		/// effect and ProjectileOut remain. A projectile that died on its own is removed here
		/// first.
		/// </summary>
		void ServerUpdate_UpdateProjectiles()
		{
			Projectile[] projectilesCopy = new Projectile[projectiles.Count];
			projectiles.Values.CopyTo(projectilesCopy, 0);

			foreach(Projectile projectile in projectilesCopy)
			{
				if(CheckImpacts(projectile))
				{
					ProcessProjectileExpiration(projectile);
					gameUpdates.Add(new GameUpdate_ProjectileOut(projectile));
				}
				else if(!projectile.Alive)
				{
					Shared_DestroyEntity(projectile);
					ProcessProjectileExpiration(projectile);
					gameUpdates.Add(new GameUpdate_ProjectileOut(projectile));
				}

				// A guided projectile that leaves the map stops being guided, even while it is
				// still alive.
				if (projectile.CmProjectile.Guided && projectile.Weapon.Mercenary != null && projectile.Weapon.Mercenary.GuidedProjectile == projectile)
				{
					if (OutOfBounds(projectile))
					{
						projectile.Weapon.Mercenary.StopGuidingProjectile();
						gameUpdates.Add(new GameUpdate_MercenaryStopGuidingProjectile(projectile.Weapon.Mercenary));
					}
				}
			}
		}

		/// <summary>
		/// The allowed area spans -1 to Width on X and -1 to Height on Z; e.g. X -1.5 is out and X
		/// -0.5 is in.
		/// </summary>
		bool OutOfBounds(Entity entity)
		{
			Math.Point pos = entity.Collider.Position;
			return pos.X < -1f || pos.X > World.Width || pos.Z < -1f || pos.Z > World.Height;
		}

		/// <summary>
		/// Each explosion exists for one tick: every explosion queued since the last call
		/// detonates, then the dictionary is cleared.
		/// </summary>
		void ServerUpdate_UpdateExplosions()
		{
			Explosion[] explosionsCopy = new Explosion[explosions.Count];
			explosions.Values.CopyTo(explosionsCopy, 0);

			foreach(Explosion explosion in explosionsCopy)
			{
				DetonateExplosion(explosion);
			}
			
			explosions.Clear();
		}

		/// <summary>
		/// Standalone weapons are updated from a copy, because ServerUpdate_UpdateWeapon removes
		/// dead ones.
		/// </summary>
		void ServerUpdate_UpdateWeapons()
		{
			Weapon[] weaponsCopy = new Weapon[weapons.Count];
			weapons.Values.CopyTo(weaponsCopy, 0);

			foreach(Weapon weapon in weaponsCopy)
			{
				ServerUpdate_UpdateWeapon(weapon);
			}
		}

		/// <summary>
		/// A null slot is skipped. A living weapon fires whatever UpdateFire produced and checks
		/// its effects. A dead weapon applies its expire effect, reports WeaponOut, loses its
		/// firing handlers and is removed.
		/// </summary>
		void ServerUpdate_UpdateWeapon(Weapon weapon)
		{
			if (weapon == null)
			{
				return;
			}

			if(weapon.Alive)
			{
				FireWeapon(weapon, weapon.UpdateFire());
				CheckWeaponEffects(weapon);
			}
			else
			{
				if (weapon.CmWeapon.HasExpireEffect)
				{
					ProcessExpirationEffect(weapon.CmWeapon.ExpireEffect, weapon);
				}

				gameUpdates.Add(new GameUpdate_WeaponOut(weapon));
				weapon.StartedFiring -= Weapon_StartedFiring;
				weapon.StoppedFiring -= Weapon_StoppedFiring;
				Shared_DestroyEntity(weapon);
			}
		}

		/// <summary>
		/// World.Update returns the tiles due to grow back this tick; each one is restored and
		/// reported.
		/// </summary>
		void ServerUpdate_UpdateTiles()
		{
			RegeneratingTile[] repairedTiles = World.Update();
			for(int i = 0; i < repairedTiles.Length; i++)
			{
				RegenerateTile(repairedTiles[i]);
				gameUpdates.Add(new GameUpdate_TileRegenerated(repairedTiles[i]));
			}
		}

		/// <summary>
		/// Asks the world up to 20 times for a spawn point of the team, and stops at the first
		/// candidate with no mercenary closer than minDistance on the XZ plane; tooNear holds true
		/// when the candidate is clear. If all 20 candidates are crowded, the last one is returned.
		/// </summary>
		public Math.Point FindIsolatedSpawnPoint(int teamIndex, float minDistance)
		{
			Math.Point position = new Math.Point();

			int attempts = 20;
			bool tooNear = true;
			do
			{
				tooNear = true;
				position = World.GetSpawnPointForTeam(teamIndex);
				attempts--;

				foreach(Mercenary merc in mercenaries.Values)
				{
					if(Math.Point.DistanceXZ(merc.Collider.Position, position) < minDistance)
					{
						tooNear = false;
					}
				}
			} while(attempts > 0 && !tooNear);

			return position;
		}

		/// <summary>
		/// Damage is scaled by the weapon's GetFinalDamage. An invulnerable target, or a game with
		/// damage disabled, still gets the effect update with value 0. Timed effects are seconds
		/// scaled to ticks, e.g. Stun 1.5 at 20 updates per second stuns for 30 ticks. A null
		/// effect does nothing.
		/// </summary>
		void ProcessEffectOnMercenary(Mercenary mercenary, CMEffect cmEffect, Weapon weapon)
		{
			if(cmEffect != null)
			{
				float damage = weapon.GetFinalDamage(cmEffect.Damage);
				if(damage > 0)
				{
					if (!mercenary.Invulnerable && IsDamageEnabled())
					{
						gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, mercenary.GetDamageCommand(damage), (int)damage));
						mercenary.DoDamage(damage, weapon);
					}
					else
					{
						gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, mercenary.GetDamageCommand(damage), 0));
					}
				}

				if(cmEffect.Stun > 0)
				{
					int stunTicks = (int)(cmEffect.Stun * ServerUpdateFrequency);
					mercenary.Stun(stunTicks);					
					gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "stun", stunTicks));
				}

				if(cmEffect.Confusion > 0)
				{
					int confusionTicks = (int)(cmEffect.Confusion * ServerUpdateFrequency);
					mercenary.Confusion(confusionTicks);
					gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "confusion", confusionTicks));
				}

				if(cmEffect.Anchor > 0)
				{
					int anchorTicks = (int)(cmEffect.Anchor * ServerUpdateFrequency);
					mercenary.Anchor(anchorTicks);
					gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "anchor", anchorTicks));
				}

				if(cmEffect.Heal > 0)
				{
					mercenary.Heal(cmEffect.Heal);
					gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, "heal", (int)cmEffect.Heal));
				}

				if (cmEffect.FixedForwardSpeed > 0)
				{
					mercenary.FixedForwardSpeed = cmEffect.FixedForwardSpeed;
				}

				// The explosion is centred on the weapon, not on the mercenary, and detonates in
				// ServerUpdate_UpdateExplosions.
				if(cmEffect.HasExplosion)
				{
					CMExplosion cmExplosion = cmEffect.Explosion;
					Explosion explosion = new Explosion(this, Entity.GetNewId(), cmExplosion, weapon);
					explosion.Spawn(cmExplosion.EffectRadius, cmExplosion.EffectRadius, weapon.Collider.Position, new Math.Point(), 0, 0, 0, true);
					explosions.Add(explosion.Id, explosion);

					if(Explosion != null)
						Explosion(this, explosion);
				}
			}
		}

		public void RegenerateTile(RegeneratingTile tile)
		{
			World.RegenerateTile(tile);
		}

		/// <summary>
		/// Applies the projectile's expire effect, and releases the owner's guidance if this is the
		/// projectile being guided.
		/// </summary>
		public void ProcessProjectileExpiration(Projectile projectile)
		{
			if(projectile.CmProjectile.HasExpireEffect)
			{
				ProcessExpirationEffect(projectile.CmProjectile.ExpireEffect, projectile);
			}

			if (projectile.CmProjectile.Guided && projectile.Weapon.Mercenary != null && projectile.Weapon.Mercenary.GuidedProjectile == projectile)
			{
				projectile.Weapon.Mercenary.StopGuidingProjectile();
				gameUpdates.Add(new GameUpdate_MercenaryStopGuidingProjectile(projectile.Weapon.Mercenary));
			}
		}

		/// <summary>
		/// Handles weapons and projectiles: the weapon is either the entity itself or the
		/// projectile's weapon, and any other entity is ignored. Explosions and deployed weapons
		/// appear at the entity's position. A deployed weapon inherits the weapon's owner and
		/// special flag through Server_CreateWeapon.
		/// </summary>
		void ProcessExpirationEffect(CMEffect effect, Entity entity)
		{
			Weapon weapon = entity is Weapon ? (entity as Weapon) : ((entity as Projectile) != null ? (entity as Projectile).Weapon : null);
			if(weapon == null)
			{
				return;
			}

			if(effect.HasExplosion)
			{
				CMExplosion cmExplosion = effect.Explosion;
				Explosion explosion = new Explosion(this, Entity.GetNewId(), cmExplosion, weapon);
				explosion.Spawn(cmExplosion.EffectRadius, cmExplosion.EffectRadius, entity.Collider.Position, new Math.Point(), 0, 0, 0, true);
				explosions.Add(explosion.Id, explosion);
				
				if(Explosion != null)
					Explosion(this, explosion);
			}

			if(effect.HasDeployWeapon)
			{
				CMWeapon cmWeapon = effect.DeployWeapon;
				Weapon newWeapon = Server_CreateWeapon(cmWeapon, entity, weapon);

				// MOD: Apply the GoatHerdTarget to the newly created goat herd weapon, and set the new weapon's angle to face the current target
				if (cmWeapon.Id == "goat_herd" && GoatHerdTarget != null)
				{
					Math.Point delta = GoatHerdTarget.Collider.Position - newWeapon.Collider.Position;
					newWeapon.Angle = delta.Angle();
					newWeapon.Target = GoatHerdTarget;
				}

				// The deployed weapon's own trigger action runs on the new weapon, while the
				// expiring effect's action below runs on the old one.
				if (cmWeapon.HasTriggerEffect && cmWeapon.TriggerEffect.HasSpecialAction)
				{
					Server_ProcessSpecialAction(newWeapon, cmWeapon.TriggerEffect.SpecialAction);
				}
			}

			if(effect.HasSpecialAction)
			{
				Server_ProcessSpecialAction(weapon, effect.SpecialAction);
			}
		}

		/// <summary>
		/// Creates and registers a weapon at the walkable point nearest to entity, or nearest to
		/// the map centre when entity is null, facing entity's angle. Owner and special flag come
		/// from weapon when one is given. Water is allowed only when the config permits it.
		/// </summary>
		protected Weapon Server_CreateWeapon(CMWeapon cmWeapon, Entity entity, Weapon weapon)
		{
			float entityAngle = entity != null ? entity.Angle : 0;
			Math.Point entityPos = entity != null ? entity.Collider.Position : new Math.Point(World.Width / 2, 0, World.Height / 2);
			Mercenary owner = weapon != null ? weapon.Mercenary : null;

			Math.Point position = World.GetNearestWalkable(entityPos, cmWeapon.CanDeployOnWater, true, 0, World.Width - 1, 0, World.Height - 1);
			if(position.Y < 0.1f)
			{
				// Snap near-ground positions to the ground
				position.Y = 0;
			}
			// Firing handlers are attached so a deployed weapon reports firing like a held one;
			// ServerUpdate_UpdateWeapon removes them when the weapon dies.
			Weapon newWeapon = new Weapon(this, Entity.GetNewId(), cmWeapon, owner, weapon != null ? weapon.IsSpecial : false);
			newWeapon.StartedFiring += Weapon_StartedFiring;
			newWeapon.StoppedFiring += Weapon_StoppedFiring;
			Shared_SpawnEntity(newWeapon, cmWeapon.ColliderRadius, cmWeapon.ColliderHeight, position, new Math.Point(), entityAngle, 0, true);
			gameUpdates.Add(new GameUpdate_WeaponIn(newWeapon));
			
			// This force fires the weapon so it's refire timer is initialized to the correct start value.
			newWeapon.StartFiring(entityAngle, 100.0f);
			
			return newWeapon;
		}

		public Projectile[] GetProjectiles()
		{
			Projectile[] projectilesCopy = new Projectile[projectiles.Count];
			projectiles.Values.CopyTo(projectilesCopy, 0);
			return projectilesCopy;
		}

		public Item[] GetItems()
		{
			Item[] itemsCopy = new Item[items.Count];
			items.Values.CopyTo(itemsCopy, 0);
			return itemsCopy;
		}

		public Projectile Server_CreateProjectile(Weapon weapon, CMProjectile cmProjectile, float angle, float targetLinearSpeed, float range)
		{
			// ProjectileOffset has three components, rotated by the firing angle around Y so the
			// muzzle point turns with the shot.
			float[] offset = weapon.CmWeapon.ProjectileOffset;
			Math.Point position = weapon.Collider.Position + new Math.Point(offset[0], offset[1], offset[2]).RotateY(angle);

			//For shotguns and the like
			if (weapon.CmWeapon.MinRadius > 0 || weapon.CmWeapon.MaxRadius > 0)
			{
				// A random radius between MinRadius and MaxRadius, in a random direction, scatters
				// the spawn point.
				float radiusOffset  = (float)Random.GetRandom( weapon.CmWeapon.MinRadius, weapon.CmWeapon.MaxRadius );
				float angleOffset = (float)Random.GetRandom( 0, 360 );
				position += new Math.Point( radiusOffset, angleOffset );
			}

			Math.Point speed;
			// Gravity projectiles get their launch speed from Ballistics for the shorter of the
			// requested range and the projectile's own range. Both branches divide by
			// ServerUpdateFrequency to give distance per tick.
			if(cmProjectile.Gravity != 0)
			{
				Math.Point horizDirection = Physics.Ballistics.GetSpeedForRange(
					Math.FloatUtils.Min(range, cmProjectile.Range),
					cmProjectile.Gravity, 
					weapon.CmWeapon.ProjectileOffset[1], 
					new Math.Point(cmProjectile.SpeedXZ, cmProjectile.SpeedY, 0));
				speed = new Math.Point(horizDirection.X / ServerUpdateFrequency, angle) + new Math.Point(0, horizDirection.Y / ServerUpdateFrequency, 0);
			}
			else
			{
				speed = new Math.Point(cmProjectile.SpeedXZ / ServerUpdateFrequency, angle) + new Math.Point(0, cmProjectile.SpeedY / ServerUpdateFrequency, 0);
			}
			
			Projectile projectile = new Projectile(this, Entity.GetNewId(), cmProjectile, weapon);
			Shared_SpawnEntity(projectile, cmProjectile.ColliderRadius, cmProjectile.ColliderHeight, position, speed, angle, targetLinearSpeed, true);
			gameUpdates.Add(new GameUpdate_ProjectileIn(projectile, range));

			// A homing target is chosen once, when the projectile is created.
			if (projectile.CmProjectile.Homing > 0)
			{
				FindTargetForProjectile(projectile);
			}

			if (cmProjectile.Guided)
			{
				// A mercenary guides at most one projectile; later guided shots fly unguided.
				if (weapon.Mercenary != null && weapon.Mercenary.GuidedProjectile == null)
				{
					weapon.Mercenary.StartGuidingProjectile(projectile);
					gameUpdates.Add(new GameUpdate_MercenaryStartGuidingProjectile(weapon.Mercenary, projectile));
				}
			}

			return projectile;
		}

		/// <summary>
		/// Registers the entity in the dictionary for its type, replacing any entry with the same
		/// id, then spawns it and raises EntityAdded. Types without a case, such as None, are
		/// spawned and announced but not stored. A null entity does nothing.
		/// </summary>
		public void Shared_SpawnEntity(Entity entity, float radius, float height, Math.Point position, Math.Point speed, float angle,float targetLinearSpeed, bool setAlive = true)
		{
			if(entity == null)
			{
				return;
			}

			switch(entity.Type)
			{
			case EntityType.Projectile:
				projectiles[entity.Id] = entity as Projectile;
				break;
			case EntityType.Item:
				items[entity.Id] = entity as Item;
				break;
			case EntityType.Weapon:
				weapons[entity.Id] = entity as Weapon;
				break;
			case EntityType.Crate:
				crates[entity.Id] = entity as Crate;
				break;
			case EntityType.Mercenary:
				mercenaries[entity.Id] = entity as Mercenary;
				position.Y += 0.001f; // Evita o "False validation of mercenary outside building" trace
				break;
			}

			// targetLinearSpeed is passed for both of Spawn's speed arguments.
			entity.Spawn(radius, height, position, speed, angle, targetLinearSpeed, targetLinearSpeed, setAlive);

			if(EntityAdded != null)
				EntityAdded(this, entity);
		}

		/// <summary>
		/// Respawns the entity with its current position, speed, angle and target speed.
		/// </summary>
		public void Shared_SpawnEntity(Entity entity, float radius, float height, bool setAlive = true)
		{
			Shared_SpawnEntity(entity, radius, height, entity.Collider.Position, entity.Speed, entity.Angle, entity.TargetLinearSpeed, setAlive);
		}

		/// <summary>
		/// Unregisters the entity by type, destroys it and raises EntityRemoved. Mercenaries are
		/// not removed from their dictionary here.
		/// </summary>
		public void Shared_DestroyEntity(Entity entity)
		{
			if(entity == null)
			{
				return;
			}

			switch(entity.Type)
			{
			case EntityType.Projectile:
				projectiles.Remove(entity.Id);
				break;
			case EntityType.Item:
				items.Remove(entity.Id);
				break;
			case EntityType.Weapon:
				weapons.Remove(entity.Id);
				break;
			case EntityType.Crate:
				crates.Remove(entity.Id);
				break;
			}

			entity.Destroy();

			if(EntityRemoved != null)
				EntityRemoved(this, entity);
		}

		public void Shared_DestroyEntity(int id)
		{
			Entity entity = GetEntity(id);
			if(entity != null)
			{
				Shared_DestroyEntity(entity);
			}
		}

		public void RegenerateTile(int x, int z)
		{
			World.RegenerateTile(x, z);
		}

		/// <summary>
		/// Indexed by range from 0 to 3. Each row is a flat list of x, z offsets that DestroyArea
		/// reads in pairs around a centre tile.
		/// </summary>
		public static int[][] TileArea = new int[][] 
		{
			new int[] {0, 0},
			new int[] 
			{
				-1, -1, -1,  0, -1,  1,
				0, -1,  0,  0,  0,  1,
				1, -1,  1,  0,  1,  1
			},
			new int[] 
			{
				-1, -2,  0, -2,  1, -2,
				-2, -1, -1, -1,  0, -1,  1, -1,  2, -1,
				-2,  0, -1,  0,  0,  0,  1,  0,  2,  0,
				-2,  1, -1,  1,  0,  1,  1,  1,  2,  1,
				-1,  2,  0,  2,  1,  2
			},
			new int[]
			{
				-1, -3,  0, -3,  1, -3,
				-2, -2, -1, -2,  0, -2,  1, -2,  2, -2,
				-3, -1, -2, -1, -1, -1,  0, -1,  1, -1,  2, -1,  3, -1,
				-3,  0, -2,  0, -1,  0,  0,  0,  1,  0,  2,  0,  3,  0,
				-3,  1, -2,  1, -1,  1,  0,  1,  1,  1,  2,  1,  3,  1,
				-2,  2, -1,  2,  0,  2,  1,  2,  2,  2,
				-1,  3,  0,  3,  1,  3
			}
		};

		public Projectile GetProjectile(int id)
		{
			return projectiles.ContainsKey(id) ? projectiles[id] : null;
		}

		public Item GetItem(int id)
		{
			return items.ContainsKey(id) ? items[id] : null;
		}

		/// <summary>
		/// If the id is not in the dictionary, searches each mercenary's Weapon and SpecialWeapon.
		/// </summary>
		public Weapon GetWeapon(int id)
		{
			if(weapons.ContainsKey(id))
			{
				return weapons[id];
			}
			else
			{
				foreach(Mercenary m in mercenaries.Values)
				{
					if(m.Weapon.Id == id)
					{
						return m.Weapon;
					}
				
					if(m.SpecialWeapon.Id == id)
					{
						return m.SpecialWeapon;
					}
				}
			}
			return null;
		}

		public Crate GetCrate(int id)
		{
			return crates.ContainsKey(id) ? crates[id] : null;
		}

		/// <summary>
		/// Searches mercenaries, projectiles, items, weapons and crates, in that order; explosions
		/// are never returned.
		/// </summary>
		public Entity GetEntity(int id)
		{
			if(mercenaries.ContainsKey(id))
			{
				return mercenaries[id];
			}
			else if(projectiles.ContainsKey(id))
			{
				return projectiles[id];
			}
			else if(items.ContainsKey(id))
			{
				return items[id];
			}
			else if(weapons.ContainsKey(id))
			{
				return weapons[id];
			}
			else if(crates.ContainsKey(id))
			{
				return crates[id];
			}
			return null;
		}

		/// <summary>
		/// Uses horizontal distance only; height is ignored.
		/// </summary>
		bool WithinImpactRange(Math.Point a, Math.Point b, float range)
		{
			return Math.Point.ModuleXZ (a - b) < range;
		}

		/// <summary>
		/// Returns true when the projectile has stopped and been removed. For each living grounded
		/// enemy, it first tests the enemy's firing shield special weapon, which absorbs the hit. A
		/// cheap prefilter then keeps targets within the projectile's horizontal speed plus 2 of
		/// its last position, e.g. 2.5 for speed 0.5 per tick. The effect applied depends on
		/// whether the target is the owner, a teammate or an enemy.
		/// </summary>
		bool CheckImpacts(Projectile projectile)
		{
			bool collided = false;

			CMProjectile cmProjectile = projectile.CmProjectile;
			foreach(Mercenary m in mercenaries.Values)
			{
				if(m.Alive && m.Grounded && cmProjectile.HasEnemyEffect)
				{
					if(projectile.Weapon.Mercenary == null || m.TeamIndex != projectile.Weapon.Mercenary.TeamIndex)
					{
						// Check shield collider
						if(m.SpecialWeapon.CmWeapon.Shield && m.SpecialWeapon.IsFiring() && 
								WithinImpactRange(projectile.LastPosition, m.SpecialWeapon.Collider.Position, m.SpecialWeapon.CmWeapon.MeleeRange + projectile.Collider.Radius) && 
								CheckMeleeWeaponEntityImpact(m.SpecialWeapon, projectile))
						{
							float damage = projectile.Weapon.GetFinalDamage(cmProjectile.EnemyEffect.Damage);
							gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, m.SpecialWeapon, cmProjectile.EnemyEffect.Id, damage));
							m.SpecialWeapon.DoDamage(damage);
							gameUpdates.Add(new GameUpdate_WeaponUpdate(m.SpecialWeapon));
							Shared_DestroyEntity(projectile);
							projectile.StopAt(m.Collider.Position);
							return true;
						}
					}
				}

				// lastEntityHit stops a piercing projectile from hitting the same entity on
				// consecutive checks.
				if(m.Alive && m.Grounded && m != projectile.lastEntityHit && WithinImpactRange(projectile.LastPosition, m.Collider.Position, Math.Point.ModuleXZ(projectile.Speed) + 2.0f))
				{
					if(projectile.Weapon.Mercenary != null && m == projectile.Weapon.Mercenary)
					{
						// Check owner collider
						if(cmProjectile.HasOwnerEffect)
						{
							collided = CheckProjectileMercenaryImpact(projectile, m, cmProjectile.OwnerEffect);
						}
					}
					else if(projectile.Weapon.Mercenary != null && m.TeamIndex == projectile.Weapon.Mercenary.TeamIndex)
					{
						// Check team collider
						if(cmProjectile.HasTeamEffect)
						{
							collided = CheckProjectileMercenaryImpact(projectile, m, cmProjectile.TeamEffect);
						}
					}
					else
					{
						// Check enemy collider
						if (cmProjectile.HasEnemyEffect)
						{
							collided = CheckProjectileMercenaryImpact(projectile, m, cmProjectile.EnemyEffect);
						}
					}
				}

				// collided is true only for a non-piercing hit, so a piercing shot goes on to the
				// next target.
				if(collided)
				{
					projectile.StopAt(m.Collider.Position);
					return true;
				}
			}

			// Crates and weapons are hit only by projectiles that carry an enemy effect.
			if(cmProjectile.HasEnemyEffect)
			{
				Crate[] cratesCopy = new Crate[crates.Count];
				crates.Values.CopyTo(cratesCopy, 0);

				foreach(Crate c in cratesCopy)
				{
					if (WithinImpactRange(c.Collider.Position, projectile.LastPosition, Math.Point.ModuleXZ(projectile.Speed) + 2.0f) && c.Alive && c != projectile.lastEntityHit)
					{
						if(CheckProjectileCrateImpact(projectile, c, cmProjectile.EnemyEffect))
						{
							projectile.StopAt(c.Collider.Position);
							return true;
						}
					}
				}

				Weapon[] weaponsCopy = new Weapon[weapons.Count];
				weapons.Values.CopyTo(weaponsCopy, 0);

				foreach(Weapon w in weaponsCopy)
				{
					if (WithinImpactRange(w.Collider.Position, projectile.LastPosition, Math.Point.ModuleXZ(projectile.Speed) + 2.0f))
					{
						// Unowned projectiles and unowned weapons take part in every match-up;
						// otherwise a shot skips weapons of its own team.
						if(projectile.Weapon.Mercenary == null || w.Mercenary == null || w.Mercenary.TeamIndex != projectile.Weapon.Mercenary.TeamIndex)
						{
							if(w.Alive && w != projectile.lastEntityHit && CheckProjectileWeaponImpact(projectile, w, cmProjectile.EnemyEffect))
							{
								projectile.StopAt(w.Collider.Position);
								return true;
							}
						}
					}
				}
			}

			return collided;
		}

		/// <summary>
		/// Weapons that ignore tile collision sit at CANOPY_HEIGHT on building tiles and deal no
		/// melee there; elsewhere they sit at ground level. A melee hit is processed when the
		/// weapon is firing and ReadyForMelee, and ResetMelee closes the swing after all targets
		/// are checked.
		/// </summary>
		void CheckWeaponEffects(Weapon weapon)
		{
			if (!weapon.CmWeapon.CollideWithTiles)
			{
				if (World.GetTile(weapon.TileX, weapon.TileZ).BuildingId != 0)
				{
					weapon.Collider.Position.Y = CANOPY_HEIGHT;
					return;
				}
				else
				{
					weapon.Collider.Position.Y = 0f;
				}
			}

			if (weapon.IsFiring() && weapon.IsMelee() && weapon.ReadyForMelee)
			{
				foreach (Mercenary m in mercenaries.Values)
				{
					if (m.Alive && m.Grounded && WithinImpactRange(m.Collider.Position, weapon.Collider.Position, weapon.CmWeapon.MeleeRange + m.Collider.Radius))
					{
						if (weapon.Mercenary != null && m == weapon.Mercenary)
						{
							if (weapon.CmWeapon.HasOwnerEffect)
							{
								if (CheckMeleeWeaponEntityImpact(weapon, m))
								{
									ProcessEffectOnMercenary(m, weapon.CmWeapon.OwnerEffect, weapon);
								}
							}
						}
						else if (weapon.Mercenary != null && m.TeamIndex == weapon.Mercenary.TeamIndex)
						{
							if (weapon.CmWeapon.HasTeamEffect)
							{
								if (CheckMeleeWeaponEntityImpact(weapon, m))
								{
									ProcessEffectOnMercenary(m, weapon.CmWeapon.TeamEffect, weapon);
								}
							}
						}
						else if (weapon.CmWeapon.HasEnemyEffect)
						{
							// A firing shield absorbs the hit into the shield weapon's health.
							if (m.SpecialWeapon.IsFiring() && m.SpecialWeapon.CmWeapon.Shield)
							{
								if (CheckMeleeWeaponEntityImpact(weapon, m.SpecialWeapon))
								{
									float damage = weapon.GetFinalDamage(weapon.CmWeapon.EnemyEffect.Damage);
									m.SpecialWeapon.DoDamage(damage);
								}
							}
							else if (CheckMeleeWeaponEntityImpact(weapon, m))
							{
								CMEffect effect = weapon.CmWeapon.EnemyEffect;
								// An enemy effect that deploys a weapon spawns it and kills this
								// weapon, instead of applying the effect to the mercenary.
								if (effect.HasDeployWeapon)
								{
									ProcessExpirationEffect(effect, weapon);
									weapon.Alive = false;
								}
								else
								{
									ProcessEffectOnMercenary(m, effect, weapon);
								}
							}
						}
					}
				}

				if (weapon.CmWeapon.HasEnemyEffect)
				{
					Crate[] cratesCopy = new Crate[crates.Count];
					crates.Values.CopyTo(cratesCopy, 0);

					foreach (Crate c in cratesCopy)
					{
						if (c.Alive && WithinImpactRange(c.Collider.Position, weapon.Collider.Position, weapon.CmWeapon.MeleeRange + c.Collider.Radius))
						{
							if (CheckMeleeWeaponEntityImpact(weapon, c))
							{
								// Crates and weapons take raw EnemyEffect damage here, unlike
								// mercenaries and shields, whose damage goes through
								// GetFinalDamage.
								c.DoDamage(weapon.CmWeapon.EnemyEffect.Damage, weapon);
								gameUpdates.Add(new GameUpdate_CrateEnergyUpdate(c));
							}
						}
					}

					Weapon[] weaponsCopy = new Weapon[weapons.Count];
					weapons.Values.CopyTo(weaponsCopy, 0);

					foreach (Weapon w in weaponsCopy)
					{
						if (weapon.Mercenary == null || w.Mercenary == null || weapon.Mercenary.TeamIndex != w.Mercenary.TeamIndex)
						{
							if (w.Alive && WithinImpactRange(w.Collider.Position, weapon.Collider.Position, weapon.CmWeapon.MeleeRange + w.Collider.Radius))
							{
								if (CheckMeleeWeaponEntityImpact(weapon, w))
								{
									w.DoDamage(weapon.CmWeapon.EnemyEffect.Damage);
								}
							}
						}
					}

					if (weapon.CmWeapon.EnemyEffect.DestroyTiles)
					{
						// The melee range is truncated to whole tiles and capped at 3, the last
						// row of TileArea; e.g. 2.7 gives 2.
						int range = (int)weapon.CmWeapon.MeleeRange;
						if (range > 3)
						{
							range = 3;
						}
						DestroyArea(range, weapon.TileX, weapon.TileZ);
					}
				}

				weapon.ResetMelee();
			}
		}

		bool CheckItemMercenaryCollision(Item item, Mercenary mercenary)
		{
            return Physics.Collisions.CylinderVsCylinder(item.Collider, mercenary.Collider);
		}

		/// <summary>
		/// BulletCylinderVsCylinder tests the path from the last position to the current collider.
		/// A hit records lastEntityHit, reports the impact and applies the effect; the method
		/// returns true only after destroying a non-piercing projectile.
		/// </summary>
		bool CheckProjectileMercenaryImpact (Projectile projectile, Mercenary mercenary, CMEffect cmEffect)
		{
			if(Physics.Collisions.BulletCylinderVsCylinder(projectile.LastPosition, projectile.Collider, mercenary.Collider))
			{
				projectile.lastEntityHit = mercenary;
				float damage = projectile.Weapon.GetFinalDamage(cmEffect.Damage);
				gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, mercenary, cmEffect.Id, damage));
				ProcessEffectOnMercenary(mercenary, cmEffect, projectile.Weapon);

				if(!projectile.CmProjectile.Piercing)
				{
					Shared_DestroyEntity(projectile);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Works like the mercenary check, but damages the crate and reports its new energy.
		/// </summary>
		bool CheckProjectileCrateImpact(Projectile projectile, Crate crate, CMEffect cmEffect)
		{
			if(Physics.Collisions.BulletCylinderVsCylinder(projectile.LastPosition, projectile.Collider, crate.Collider))
			{
				float damage = projectile.Weapon.GetFinalDamage(cmEffect.Damage);
				gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, crate, cmEffect.Id, damage));
				projectile.lastEntityHit = crate;
				crate.DoDamage(damage, projectile.Weapon);
				gameUpdates.Add(new GameUpdate_CrateEnergyUpdate(crate));
				
				if(!projectile.CmProjectile.Piercing)
				{
					Shared_DestroyEntity(projectile);
					return true;
				}
			}
			return false;
		}

		bool CheckProjectileWeaponImpact(Projectile projectile, Weapon weapon, CMEffect cmEffect)
		{
			if(Physics.Collisions.BulletCylinderVsCylinder(projectile.LastPosition, projectile.Collider, weapon.Collider))
			{
				float damage = projectile.Weapon.GetFinalDamage(cmEffect.Damage);
				gameUpdates.Add(new GameUpdate_ProjectileImpact(projectile, weapon, cmEffect.Id, damage));
				projectile.lastEntityHit = weapon;
				weapon.DoDamage(damage);

				if(!projectile.CmProjectile.Piercing)
				{
					Shared_DestroyEntity(projectile);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Requires line of sight from the weapon, with wall thickness 0.2, at height 0.5. If
		/// MeleeStartAngle or MeleeEndAngle is non-zero, the target's direction relative to the
		/// owner's aim must fall in that range after normalising to -180..180. With aim 80 and the
		/// target at 100 the relative angle is 20, inside -45..45. Without an owner the absolute
		/// angle is used. Last, the target must overlap a cylinder of MeleeRange radius and
		/// MeleeVerticalRange height at the weapon.
		/// </summary>
		bool CheckMeleeWeaponEntityImpact(Weapon weapon, Entity entity)
		{
			CMWeapon cmWeapon = weapon.CmWeapon;
			Math.Point weaponPos = weapon.Collider.Position;

			if (!LineOfSight(weaponPos, entity.Collider.Position, BUILDING_WALL_THICKNESS, 0.5f))
			{
				return false;
			}

			bool angleCheck = cmWeapon.MeleeStartAngle != 0 || cmWeapon.MeleeEndAngle != 0;
			bool insideAngle = false;
			if (angleCheck)
			{
				Math.Point entPoint = entity.Collider.Position - weaponPos;
				float entAngle = entPoint.Angle();
				if (weapon.Mercenary != null)
				{
					entAngle = Math.FloatUtils.SumAngles(entAngle, -weapon.Mercenary.AimAngle);
				}

				if (entAngle > 180) // keep the angle within -180..180
					entAngle -= 360;

				if (entAngle >= cmWeapon.MeleeStartAngle && entAngle <= cmWeapon.MeleeEndAngle)
				{
					insideAngle = true;
				}
			}

			if (!angleCheck || insideAngle)
			{
				if (Physics.Collisions.CylinderVsCylinder(entity.Collider, new Math.Cylinder(weaponPos, cmWeapon.MeleeRange, cmWeapon.MeleeVerticalRange)))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Explosions hit by plain cylinder overlap, with no line-of-sight test.
		/// </summary>
		bool CheckExplosionMercenaryImpact(Explosion explosion, Mercenary mercenary, CMEffect cmEffect)
		{
			if(Physics.Collisions.CylinderVsCylinder(mercenary.Collider, explosion.Collider))
			{
				float damage = explosion.Weapon.GetFinalDamage(cmEffect.Damage);
				gameUpdates.Add(new GameUpdate_ExplosionImpact(explosion, mercenary, cmEffect.Id, damage));
				ProcessEffectOnMercenary(mercenary, cmEffect, explosion.Weapon);
				return true;
			}
			return false;
		}

		bool CheckExplosionCrateImpact(Explosion explosion, Crate crate, CMEffect cmEffect)
		{
			if(Physics.Collisions.CylinderVsCylinder(crate.Collider, explosion.Collider))
			{
				float damage = explosion.Weapon.GetFinalDamage(cmEffect.Damage);
				gameUpdates.Add(new GameUpdate_ExplosionImpact(explosion, crate, cmEffect.Id, damage));
				crate.DoDamage(damage, explosion.Weapon);
				gameUpdates.Add(new GameUpdate_CrateEnergyUpdate(crate));
				return true;
			}
			return false;
		}

		bool CheckExplosionWeaponImpact(Explosion explosion, Weapon weapon, CMEffect cmEffect)
		{
			if(Physics.Collisions.CylinderVsCylinder(weapon.Collider, explosion.Collider))
			{
				float damage = explosion.Weapon.GetFinalDamage(cmEffect.Damage);
				gameUpdates.Add(new GameUpdate_ExplosionImpact(explosion, weapon, cmEffect.Id, damage));
				weapon.DoDamage(damage);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies the owner, team or enemy effect of the explosion to each living grounded
		/// mercenary it overlaps. With an enemy effect it also damages every overlapping crate and
		/// each weapon not on the owner's team. AffectMap breaks tiles around it, and a visual
		/// update is sent only when PrefabId is non-empty.
		/// </summary>
		bool DetonateExplosion(Explosion explosion)
		{
			bool collided = false;
			foreach(Mercenary m in mercenaries.Values)
			{
				if(m.Alive && m.Grounded)
				{
					if(explosion.Weapon.Mercenary != null && m == explosion.Weapon.Mercenary)
					{
						// Check owner collider
						if(explosion.CmExplosion.HasOwnerEffect)
						{
							collided = CheckExplosionMercenaryImpact(explosion, m, explosion.CmExplosion.OwnerEffect);
						}
					}
					else if(explosion.Weapon.Mercenary != null && m.TeamIndex == explosion.Weapon.Mercenary.TeamIndex)
					{
						// Check team collider
						if(explosion.CmExplosion.HasTeamEffect)
						{
							collided = CheckExplosionMercenaryImpact(explosion, m, explosion.CmExplosion.TeamEffect);
						}
					}
					else
					{
						// Check enemy collider
						if (explosion.CmExplosion.HasEnemyEffect)
						{
							collided = CheckExplosionMercenaryImpact(explosion, m, explosion.CmExplosion.EnemyEffect);
						}
					}
				}
			}

			if(explosion.CmExplosion.HasEnemyEffect)
			{
				Crate[] cratesCopy = new Crate[crates.Count];
				crates.Values.CopyTo(cratesCopy, 0);

				foreach(Crate c in cratesCopy)
				{
					if(c.Alive)
					{
						collided = CheckExplosionCrateImpact(explosion, c, explosion.CmExplosion.EnemyEffect);
					}
				}

				Weapon[] weaponsCopy = new Weapon[weapons.Count];
				weapons.Values.CopyTo(weaponsCopy, 0);
				
				foreach(Weapon w in weaponsCopy)
				{
					if(explosion.Weapon.Mercenary == null || w.Mercenary == null || explosion.Weapon.Mercenary.TeamIndex != w.Mercenary.TeamIndex)
					{
						if(w.Alive)
						{
							collided = CheckExplosionWeaponImpact(explosion, w, explosion.CmExplosion.EnemyEffect);
						}
					}
				}
			}

			if (explosion.CmExplosion.AffectMap)
			{
				DestroyArea(explosion.CmExplosion.DestructionRange, explosion.TileX, explosion.TileZ);
			}

			if(explosion.CmExplosion.PrefabId != null && explosion.CmExplosion.PrefabId != string.Empty)
				gameUpdates.Add(new GameUpdate_ExplosionIn(explosion));

			return collided;
		}

		/// <summary>
		/// Picks the TileArea row for the range, capped at the last row, and adds each offset pair
		/// to the centre. Tiles off the map, or not Breakable, are skipped.
		/// </summary>
		void DestroyArea (int range, int centerX, int centerZ)
		{
			int[] offsets = TileArea[System.Math.Min(range, TileArea.Length - 1)];
			for (int i=0; i<offsets.Length; i+=2)
			{
				int x = offsets[i] + centerX;
				int z = offsets[i + 1] + centerZ;

				if (x >= 0 && x < World.Width && z >= 0 && z < World.Height)
				{
					Tile tile = World.GetTile(x, z);
					if (tile.Breakable)
					{
						DestroyTile(x, z);
						gameUpdates.Add(new GameUpdate_TileDestroyed(new DestroyingTile(tile, x, z)));
					}
				}
			}
		}

		/// <summary>
		/// Height at which entities rest on roofs and canopies.
		/// </summary>
		const float CANOPY_HEIGHT = 3.0f;
		/// <summary>
		/// Depth of a building wall inward from the tile edge; also used as the clearance in sight
		/// tests.
		/// </summary>
		const float BUILDING_WALL_THICKNESS = 0.2f;

		/// <summary>
		/// Only living entities that are not resting change position; resting and dead ones still
		/// receive Update(null). With collision checks off, the entity jumps straight to its target
		/// collider.
		/// </summary>
		void UpdateEntity(Entity entity, bool collideWithNonWalkableTiles, bool collideWithRoofs, bool checkCollisions)
		{
			if(entity.Alive)
			{
				if(!entity.Resting)
				{
					entity.ComputeSpeed();

					if(checkCollisions)
					{
						// Projectiles moving upward skip tile checks entirely, so a rising shot
						// passes over tiles and is only stopped on its way down.
						CollisionResult result = CollideWithTiles(entity, collideWithNonWalkableTiles, !(entity is Projectile) || entity.Speed.Y <= 0, collideWithRoofs);
						entity.Update(result);
					}
					else
					{
						entity.Collider = entity.GetTargetCollider();
						entity.Update(null);
					}
				}
				else
				{
					entity.Update(null);
				}
			}
			else
			{
				entity.Update(null);
			}
		}

		/// <summary>
		/// Resolves up to six collisions in turn. Each pass finds the first tile hit on the way
		/// from the current collider to the target and pushes the target just outside that face,
		/// until a pass finds nothing. Example: a box whose left edge is at 4.5, with radius 0.4,
		/// puts X at 4.09. Front lands the entity on top of the tile or roof, Back sets Y to
		/// -0.001, and Inside cancels the move. The result object is reused between ticks.
		/// </summary>
		CollisionResult CollideWithTiles(Entity entity, bool checkNonWalkables, bool checkWalls, bool checkRoofs)
		{
			CollisionResult result = entity.LastCollisionResult ?? new CollisionResult();
			result.Reset();

			Cylinder target = entity.GetTargetCollider();
			bool checkMore = checkWalls;
			bool anyCollision = false;
			
			for(int maxTries = 6; checkMore && maxTries > 0; maxTries--)
			{
				CollisionPoint firstCollisionPoint = CollideWithTiles(entity.Collider, target, checkNonWalkables, checkRoofs);
				
				switch(firstCollisionPoint.Side)
				{
				case CollisionSide.Left:
					target.Position.X = firstCollisionPoint.Box.Left - target.Radius - .01f;
					result.Left = true;
					break;
				case CollisionSide.Right:
					target.Position.X = firstCollisionPoint.Box.Right + target.Radius + .01f;
					result.Right = true;
					break;
				case CollisionSide.Bottom:
					target.Position.Z = firstCollisionPoint.Box.Bottom - target.Radius - .01f;
					result.Bottom = true;
					break;
				case CollisionSide.Top:
					target.Position.Z = firstCollisionPoint.Box.Top + target.Radius + .01f;
					result.Top = true;
					break;
				case CollisionSide.Back:
					target.Position.Y = -0.001f;
					result.Back = true;
					break;
				case CollisionSide.Front:
					Tile tile = World.GetTile(firstCollisionPoint.TileX, firstCollisionPoint.TileZ);
					if(checkRoofs && tile.Extra != 0)
					{
						target.Position.Y = CANOPY_HEIGHT + 0.001f;
					}
					else
					{
						target.Position.Y = (tile.Height / 16.0f) + 0.001f;
					}
					result.Front = true;
					break;
				case CollisionSide.Inside:
					target.Position = entity.Collider.Position;
					result.Inside = true;
					break;
				}
				
				checkMore = (firstCollisionPoint.Side != CollisionSide.None);
				anyCollision |= checkMore;
			}
			
			entity.Move(target.Position);

			return result;
		}

		/// <summary>
		/// Keeps whichever collision comes earlier along the movement, recording the tile and box
		/// of the winner.
		/// </summary>
		CollisionPoint CompareCollision(CollisionPoint bestCollision, Math.Point initial, Cylinder target, Box box, int i, int j)
		{
			CollisionPoint currentCollision = Collisions.CylinderVsBox(initial, target, box);
			if(currentCollision.Side != CollisionSide.None && currentCollision.SegmentPosition < bestCollision.SegmentPosition)
			{
				currentCollision.TileX = i;
				currentCollision.TileZ = j;
				currentCollision.Box = box;
				return currentCollision;
			}
			return bestCollision;
		}

		//Returns the first tile collision from a segment
		public CollisionPoint CollideWithTiles(Cylinder initial, Cylinder target, bool checkNonWalkables, bool checkRoofs)
		{
			// Tiles are centred on integer coordinates and reach half a unit each way, hence the
			// +0.5 before flooring. The swept box of the movement, grown by the radius, selects
			// the tiles: X from 3.2 to 3.9 with radius 0.4 covers 2.8 to 4.3, which is tiles 3 and
			// 4.
			float minX = System.Math.Min(initial.Position.X, target.Position.X);
			float maxX = System.Math.Max(initial.Position.X, target.Position.X);
			float minZ = System.Math.Min(initial.Position.Z, target.Position.Z);
			float maxZ = System.Math.Max(initial.Position.Z, target.Position.Z);
			
			float initialXmT = minX - target.Radius;
			float finalXmT = maxX + target.Radius;
			float initialZmT = minZ - target.Radius;
			float finalZmT = maxZ + target.Radius;
			
			int startI = (int)System.Math.Floor(initialXmT + 0.5f);
			int endI = (int)System.Math.Floor(finalXmT + 0.5f);
			int startJ = (int)System.Math.Floor(initialZmT + 0.5f);
			int endJ = (int)System.Math.Floor(finalZmT + 0.5f);
			
			// SegmentPosition starts at 2.0, so any hit reported with a smaller value replaces it.
			CollisionPoint res = new CollisionPoint { Side = CollisionSide.None, SegmentPosition = 2.0f };
			for(int i = startI; i <= endI; i++)
			{
				for(int j = startJ; j <= endJ; j++)
				{
					Tile tile = World.GetTile(i, j);
					bool hasBuilding = tile.BuildingId != 0;
					bool hasCanopy = tile.CanopyId != 0;
					float tileHeight = tile.Height / 16.0f;

					if(hasBuilding)
					{
						// In roof mode a building is one solid box up to its height; otherwise
						// only its wall bits count.
						if(checkRoofs)
						{
							// Consider roof only landscape
							res = CompareCollision(res, initial.Position, target, 
							                             new Box(i - 0.5f, j + 0.5f, 
							        						     i + 0.5f, j - 0.5f, 
							                                     tileHeight, 0), i, j);
						}
						else
						{
							// Consider walls only landscape
							
							if ((tile.Extra & 1) > 0)
							{
								// Bit 1 adds a wall along the tile's z + 0.5 edge, bit 2 along x -
								// 0.5, bit 4 along z - 0.5 and bit 8 along x + 0.5, each
								// BUILDING_WALL_THICKNESS deep.
								res = CompareCollision(res, initial.Position, target,
								                       new Box(i - .5f,                         j + .5f, 
								        	                   i + .5f,                         j + .5f - BUILDING_WALL_THICKNESS, 
								                               tileHeight, 0), i, j);
							}
							
							if ((tile.Extra & 2) > 0)
							{
								res = CompareCollision(res, initial.Position, target,
								                       new Box(i - .5f,                         j + .5f, 
								        	                   i - .5f + BUILDING_WALL_THICKNESS,     j - .5f, 
								                               tileHeight, 0), i, j);
							}
							
							if ((tile.Extra & 4) > 0)
							{
								res = CompareCollision(res, initial.Position, target, 
								                       new Box(i - .5f,                         j - .5f + BUILDING_WALL_THICKNESS,
								        	                   i + .5f,                         j - .5f, 
								                               tileHeight, 0), i, j);
							}
							
							if ((tile.Extra & 8) > 0)
							{
								res = CompareCollision(res, initial.Position, target,
								                       new Box(i + .5f - BUILDING_WALL_THICKNESS, j + .5f,
								        	                   i + .5f,                         j - .5f, 
								                               tileHeight, 0), i, j);
							}
						}
					}
					else if ((checkRoofs && hasCanopy) || (!tile.Walkable || checkNonWalkables))
					{
						// Outside roof mode, a blocking canopy tile is tested with zero height.
						if (hasCanopy && !checkRoofs)
						{
							tileHeight = 0;
						}
						
						res = CompareCollision(res, initial.Position, target, 
													new Box (-.5f + i, +.5f + j, 
														        .5f + i, -.5f + j, 
														        tileHeight, 0), i, j);
					}
				}
			}
			
			return res;
		}

		/// <summary>
		/// Returns false when the segment from A to B crosses any building wall taller than yPos,
		/// or any non-building, non-canopy tile taller than yPos, with the boxes widened by radius.
		/// Only tiles in the segment's bounding box plus one tile around it, clamped to the map,
		/// are tested.
		/// </summary>
		public bool LineOfSight(Math.Point A, Math.Point B, float radius, float yPos)
		{
			int startI = (int)System.Math.Floor(A.X + .5f);
			int startJ = (int)System.Math.Floor(A.Z + .5f);
			int endI = (int)System.Math.Floor(B.X + .5f);
			int endJ = (int)System.Math.Floor(B.Z + .5f);
			
			int minI = (startI < endI) ? startI : endI;
			int maxI = (startI > endI) ? startI : endI;
			int minJ = (startJ < endJ) ? startJ : endJ;
			int maxJ = (startJ > endJ) ? startJ : endJ;
			
			minI--;
			maxI++;
			minJ--;
			maxJ++;
			
			if(minI < 0)
			{
				minI = 0;
			}
			if(maxI > World.Width - 1)
			{
				maxI = World.Width - 1;
			}
			if(minJ < 0)
			{
				minJ = 0;
			}
			if(maxJ > World.Height - 1)
			{
				maxJ = World.Height - 1;
			}
			for (int i=minI; i<=maxI; i++)
			{
				for (int j=minJ; j<=maxJ; j++)
				{
					Tile tile = World.GetTile(i, j);
					if (tile.BuildingId != 0)
					{
						if (tile.Height / 16.0f > yPos)
						{
							if ((tile.Extra & 1) > 0)
							{
								Box nBox = new Box (i - 0.5f - radius, j + 0.5f + radius, i + 0.5f + radius, j + 0.5f - BUILDING_WALL_THICKNESS - radius, tile.Height, 0);
								nBox.Grow(new Math.Point(radius, 0, radius));
								if (Collisions.SegmentBoxCollision(A, B, nBox).Side != CollisionSide.None)
								{
									return false;
								}
							}
							
							if ((tile.Extra & 2) > 0)
							{
								Box nBox = new Box (i - 0.5f - radius, j + 0.5f + radius, i - 0.5f + BUILDING_WALL_THICKNESS + radius, j - 0.5f - radius, tile.Height, 0);
								nBox.Grow(new Math.Point(radius, 0, radius));
								if (Collisions.SegmentBoxCollision(A, B, nBox).Side != CollisionSide.None)
								{
									return false;
								}
							}
							
							if ((tile.Extra & 4) > 0)
							{
								Box nBox = new Box (i - 0.5f - radius, j - 0.5f + BUILDING_WALL_THICKNESS + radius, i + 0.5f + radius, j - 0.5f - radius, tile.Height, 0);
								nBox.Grow(new Math.Point(radius, 0, radius));
								if (Collisions.SegmentBoxCollision(A, B, nBox).Side != CollisionSide.None)
								{
									return false;
								}
							}
							
							if ((tile.Extra & 8) > 0)
							{
								Box nBox = new Box (i + 0.5f - BUILDING_WALL_THICKNESS - radius, j + 0.5f + radius, i + 0.5f + radius, j - 0.5f - radius, tile.Height, 0);
								nBox.Grow(new Math.Point(radius, 0, radius));
								if (Collisions.SegmentBoxCollision(A, B, nBox).Side != CollisionSide.None)
								{
									return false;
								}
							}
						}
					}
					else if (tile.CanopyId == 0 && tile.Height / 16.0f > yPos)
					{
						if (Collisions.SegmentBoxCollision(A, B, new Box(new Math.Point(i, 0, j), new Math.Point(1 + radius, 1, 1 + radius))).Side != CollisionSide.None)
						{
							return false;
						}
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// anglesAndRanges holds one angle and range pair per projectile, so [10, 5, 20, 5] fires
		/// two. Shields never fire projectiles. A weapon whose firing has finished is stopped even
		/// when it produced no shots this tick.
		/// </summary>
		void FireWeapon(Weapon weapon, float[] anglesAndRanges)
		{
			if (!weapon.CmWeapon.Shield && anglesAndRanges.Length > 0)
			{
				int count = anglesAndRanges.Length / 2;
				Mercenary m = weapon.Mercenary;

				gameUpdates.Add(new GameUpdate_WeaponFire(m, weapon, weapon.IsSpecial, weapon.FireAngle, weapon.CmWeapon.Wielded));

				CMWeapon cmWeapon = weapon.CmWeapon;
				Projectile[] projectiles = new Projectile[count];
				for (int i = 0; i < count; i++)
				{
					// Set the distance of the projectile bases on the range info on the weapon
					projectiles[i] = Server_CreateProjectile(weapon, cmWeapon.Projectile, anglesAndRanges[i * 2], 0, anglesAndRanges[i * 2 + 1]);
				}
			}
			
			if(weapon.FinishedFiring)
			{
				weapon.StopFiring();
			}
		}

		/// <summary>
		/// Works like GetNearestMercenary, but the target must also lie within AutoaimRadius of the
		/// point at the same distance along the aim from position toward targetPosition; a target 5
		/// away and 1 to the side passes with radius 1.5. A weapon can replace a mercenary as the
		/// result when it is closer.
		/// </summary>
		public Entity GetNearestMercenaryAutoAim(Weapon weapon, Math.Point position, Math.Point targetPosition, int teamFilter, float range, bool checkLineOfSight)
		{
			Math.Point diff = targetPosition - position;
			float angle = diff.Angle();
			float autoaimRadius = weapon.CmWeapon.AutoaimRadius;
			Entity nearestEntity = null;
			float shortestDistance = float.MaxValue;

			foreach(Mercenary merc in mercenaries.Values)
			{
				if(merc.Alive && merc.Grounded && merc.TeamIndex != teamFilter && merc.TeamIndex != Mercenary.NO_TEAM && IsMercenaryVisible(merc.Id, teamFilter))
				{
					float mercDistance = Math.Point.ModuleXZ(merc.Collider.Position - position);
					if (mercDistance < range)
					{
						if (mercDistance < shortestDistance)
						{
							Math.Point targetPoint = new Math.Point(mercDistance, angle) + position;
							if (Math.Point.DistanceXZ(merc.Collider.Position, targetPoint) < autoaimRadius)
							{
								if (!checkLineOfSight || LineOfSight (position, merc.Collider.Position, BUILDING_WALL_THICKNESS, 0.5f))
								{
									shortestDistance = mercDistance;
									nearestEntity = merc;
								}
							}
						}
					}
				}
			}

			foreach(Weapon w in weapons.Values)
			{
				if(w.Alive && (w.Mercenary == null || w.Mercenary.TeamIndex != teamFilter) && !w.CmWeapon.Wielded && w.CmWeapon.Health != 0)
				{
					float weaponDistance = Math.Point.ModuleXZ(w.Collider.Position - position);
					if (weaponDistance < range)
					{
						if (weaponDistance < shortestDistance)
						{
							Math.Point targetPoint = new Math.Point(weaponDistance, angle) + position;
							if (Math.Point.DistanceXZ(w.Collider.Position, targetPoint) < autoaimRadius)
							{
								if (!checkLineOfSight || LineOfSight(position, w.Collider.Position, BUILDING_WALL_THICKNESS, 0.5f))
								{
									shortestDistance = weaponDistance;
									nearestEntity = w;
								}
							}
						}
					}
				}
			}

			return nearestEntity;
		}

		/// <summary>
		/// Returns the nearest candidate within range, and in line of sight when asked. Candidates
		/// are living grounded mercenaries of another real team that the filter team can see, and
		/// living unwielded weapons with non-zero health not on that team. With teamFilter -1 only
		/// revealed mercenaries qualify, because IsMercenaryVisible turns down negative viewers
		/// otherwise.
		/// </summary>
		public Entity GetNearestMercenary(Math.Point position, int teamFilter, float range, bool checkLineOfSight)
		{
			Entity nearestEntity = null;
			float shortestDistance = float.MaxValue;
			
			foreach(Mercenary merc in mercenaries.Values)
			{
				if(merc.Alive && merc.Grounded && merc.TeamIndex != teamFilter && merc.TeamIndex != Mercenary.NO_TEAM && IsMercenaryVisible(merc.Id, teamFilter))
				{
					float mercDistance = Math.Point.ModuleXZ(merc.Collider.Position - position);
					if (mercDistance < range)
					{
						if (mercDistance < shortestDistance)
						{
							if (!checkLineOfSight || LineOfSight (position, merc.Collider.Position, BUILDING_WALL_THICKNESS, 0.5f))
							{
								shortestDistance = mercDistance;
								nearestEntity = merc;
							}
						}
					}
				}
			}
			
			foreach(Weapon w in weapons.Values)
			{
				if(w.Alive && (w.Mercenary == null || w.Mercenary.TeamIndex != teamFilter) && !w.CmWeapon.Wielded && w.CmWeapon.Health != 0)
				{
					float weaponDistance = Math.Point.ModuleXZ(w.Collider.Position - position);
					if (weaponDistance < range)
					{
						if (weaponDistance < shortestDistance)
						{
							if (!checkLineOfSight || LineOfSight(position, w.Collider.Position, BUILDING_WALL_THICKNESS, 0.5f))
							{
								shortestDistance = weaponDistance;
								nearestEntity = w;
							}
						}
					}
				}
			}
			
			return nearestEntity;
		}

		/// <summary>
		/// Weapons without a projectile never target. Parabolic weapons skip the line-of-sight
		/// test. An update is sent only when the target changes.
		/// </summary>
		public void FindTargetForWeapon(Weapon weapon)
		{
			if (weapon.CmWeapon.Projectile == null)
			{
				return;
			}

			int teamFilter = (weapon.Mercenary != null) ? weapon.Mercenary.TeamIndex : -1;
			Entity target = GetNearestMercenary(weapon.Collider.Position, teamFilter, weapon.CmWeapon.Projectile.Range, !weapon.IsParabolic());
			if(weapon.Target != target)
			{
				weapon.SetTarget(target);
				gameUpdates.Add(new GameUpdate_WeaponSetTarget(weapon, target));
			}
		}

		/// <summary>
		/// Chooses the enemy whose direction is closest to the projectile's heading, not the
		/// nearest one, among living grounded enemies within the projectile's range.
		/// </summary>
		void FindTargetForProjectile(Projectile projectile)
		{
			int teamFilter = projectile.Weapon.Mercenary != null ? projectile.Weapon.Mercenary.TeamIndex : -1;
			Mercenary nearestMercenary = null;
			float leastAngleDifference = float.MaxValue;
			
			foreach(Mercenary mercenary in mercenaries.Values)
			{
				if(mercenary.Alive && mercenary.Grounded && mercenary.TeamIndex != teamFilter && mercenary.TeamIndex != Mercenary.NO_TEAM)
				{
					Math.Point deltaPosition = mercenary.Collider.Position - projectile.Collider.Position;
					if(Math.Point.ModuleXZ(deltaPosition) < projectile.CmProjectile.Range)
					{
						float difference = System.Math.Abs(Math.FloatUtils.AngleDifference(projectile.Angle, deltaPosition.Angle()));
						if(difference < leastAngleDifference)
						{
							leastAngleDifference = difference;
							nearestMercenary = mercenary;
						}
					}
				}
			}
			
			if(nearestMercenary != null)
			{
				projectile.SetTarget(nearestMercenary);
				gameUpdates.Add(new GameUpdate_ProjectileSetTarget(projectile, nearestMercenary));
			}
		}

		/// <summary>
		/// Counts every death, with or without a killer, and reports the battery and supply counts.
		/// Quest kill events go to the killer, with the weapon id when the weapon is known.
		/// </summary>
		void MercenaryOnDead(Mercenary mercenary, Mercenary killer, Weapon weapon)
		{
            TotalKills++;
			ProcessItemChange(ItemType.Battery, mercenary);
			ProcessItemChange(ItemType.Supply, mercenary);
			ProcessMercenaryDead(mercenary, killer);
			
			gameUpdates.Add(new GameUpdate_MercenaryItemCountUpdate(mercenary, ItemType.Battery));
			gameUpdates.Add(new GameUpdate_MercenaryItemCountUpdate(mercenary, ItemType.Supply));

			if(killer != null)
			{
				if(weapon != null)
				{
					gameUpdates.Add(new GameUpdate_QuestEvent(killer, Net.QuestEventType.Kill, weapon.CmWeapon.Id, weapon.IsSpecial));
				}
				else
				{
					gameUpdates.Add(new GameUpdate_QuestEvent(killer, Net.QuestEventType.Kill));
				}
			}
		}

		/// <summary>
		/// Weapon and ammo changes send no count update; every other item type does.
		/// </summary>
		internal virtual void ProcessItemChange(ItemType type, Mercenary mercenary)
		{
			switch(type)
			{
			case ItemType.Weapon:
			case ItemType.Ammo:
				// Ignore
				break;
			default:
				gameUpdates.Add(new GameUpdate_MercenaryItemCountUpdate(mercenary, type));
				break;
			}
		}

		/// <summary>
		/// In Survival, deaths hand out ranks from the worst down; with 6 mercenaries the first to
		/// die gets rank 5. A team whose AliveMembers reaches 0 takes the next team rank, and
		/// GameFinishedForMercenary fires. In every mode, a dying mercenary stops guiding its
		/// projectile.
		/// </summary>
		internal virtual void ProcessMercenaryDead(Mercenary mercenary, Mercenary killer)
		{
			switch(Mode)
			{
			case GameMode.Survival:
			{
				mercenary.GameRank = currentMercenaryRank;
				currentMercenaryRank--;
				
				var team = teams[mercenary.TeamIndex];
				team.AliveMembers--;
				if(team.AliveMembers <= 0)
				{
					team.GameRank = currentTeamRank;
					currentTeamRank--;
				}

				if(GameFinishedForMercenary != null)
					GameFinishedForMercenary(this, mercenary);

				break;
			}
			}

			if (mercenary.GuidedProjectile != null)
			{
				mercenary.StopGuidingProjectile();
				gameUpdates.Add(new GameUpdate_MercenaryStopGuidingProjectile(mercenary));
			}
		}
	}
}
