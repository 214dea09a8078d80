namespace Pellabex.Senso.Model.Net
{
	/// <summary>
	/// Code of a message sent by the game server (u16 little-endian before each message of a batch).
	/// Every message carries exactly the payload its processor reads; Ping, Pong, Cancel, GameResume,
	/// InitialItemsDeployed, ActivateDeathBet and TCPFallback carry none.
	/// </summary>
	public enum ServerMessageCode : ushort
	{
		/// <summary>
		/// Each value is a u16 on the wire that both ends must agree on. Add new members into the
		/// free numbers of their group rather than renumbering.
		/// </summary>
		None = 0,

		// Connection
		HandshakeToken = 1,
		HandshakeResult = 2,
		AuthResult = 3,
		TCPFallback = 4,
		/// <summary>
		/// Ping and Pong are 5 and 6 here but 1 and 2 in ClientMessageCode. The two enums are
		/// separate code spaces, so never compare across them.
		/// </summary>
		Ping = 5,
		Pong = 6,

		// Matchmaking and game flow
		Cancel = 10,
		LevelInfo = 11,
		GameInfo = 12,
		MatchmakingComplete = 13,
		GameStart = 14,
		GameResume = 15,
		GameResult = 16,
		GameEnd = 17,
		BetResult = 18,
		InitialItemsDeployed = 19,
		SupplyTeamItemCountUpdate = 20,
		SupplyVictoryTimerStart = 21,
		SupplyVictoryTimerStop = 22,
		EventStart = 23,
		EventEnd = 24,
		EventWarning = 25,
		ActivateEvents = 26,
		QuestEvent = 27,

		// Map
		TileDestroyed = 30,
		TileRegenerated = 31,
		ShrinkWarning = 32,
		Shrink = 33,
		ShrinkImpact = 34,

		// Mercenaries
		MercenaryIn = 40,
		MercenaryOut = 41,
		MercenaryUpdate = 42,
		MercenaryDead = 43,
		MercenaryEffect = 44,
		MercenarySetTeam = 45,
		MercenaryRespawn = 46,
		StartGuidingProjectile = 47,
		StopGuidingProjectile = 48,
		MercenaryFlareStatusChange = 49,
		/// <summary>
		/// This is 50 here, while the client's DeploymentPosition is 25.
		/// </summary>
		DeploymentPosition = 50,
		MercenaryResetAutoaim = 51,
		MercenaryGrounded = 52,
		MercenaryEquipWeapon = 53,
		MercenaryItemCountUpdate = 54,
		UserMercenaryInfo = 55,

		// Projectiles
		ProjectileIn = 60,
		ProjectileOut = 61,
		ProjectileUpdate = 62,
		ProjectileImpact = 63,
		ProjectileSetTarget = 64,

		// Items
		ItemIn = 70,
		ItemOut = 71,
		ItemUpdate = 72,

		// Weapons
		WeaponFire = 80,
		WeaponIn = 81,
		WeaponOut = 82,
		WeaponUpdate = 83,
		WeaponSetTarget = 84,
		WeaponStartFiring = 85,
		WeaponStopFiring = 86,

		// Entities
		EntityVisibility = 90,
		EntityInteractionStart = 91,
		EntityInteractionStop = 92,
		ExplosionIn = 93,
		ExplosionImpact = 94,

		// Vehicles
		VehicleIn = 100,
		VehicleOut = 101,
		VehicleUpdate = 102,
		VehicleEnter = 103,
		VehicleExit = 104,

		// Crates and drop alerts
		CrateIn = 110,
		CrateOut = 111,
		CrateUpdate = 112,
		CrateEnergyUpdate = 113,
		DropAlertIn = 114,
		DropAlertOut = 115,

		// Observers
		Chat = 120,
		TeamBet = 121,
		ActivateDeathBet = 122,
		DeathBet = 123,
		DeathBetResult = 124,
		ObserverCount = 125,
		EventVoteStart = 126,
		EventVoteEnd = 127,
		EventVoteCount = 128
	}
}
