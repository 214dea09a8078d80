namespace Pellabex.Senso.Model.Net
{
	/// <summary>
	/// Code of a message sent by the game client (u16 little-endian after the [1][1] reliable single-message header that
	/// NetworkMessage.CreateMessage writes). The payload of each is written by TatamiMessage.
	/// </summary>
	public enum ClientMessageCode : ushort
	{
		/// <summary>
		/// These numbers go on the wire as u16, so renumbering a member breaks older clients. Zero
		/// stays unused.
		/// </summary>
		None = 0,

		// Connection
		Ping = 1,
		Pong = 2,
		AuthRequest = 3,

		// Matchmaking
		MatchmakingRequest = 10,
		Ready = 11,

		// Player input
		UserControlUpdate = 20,
		UserJoystickControlUpdate = 21,
		UserInputFire = 22,
		UserInputFireUpdate = 23,
		CameraTargetPosition = 24,
		DeploymentPosition = 25,

		// Observers
		ObserverStart = 30,
		ObserverEnd = 31,
		DeathBet = 32,
		EventTrigger = 33,
		EventVote = 34
	}
}
