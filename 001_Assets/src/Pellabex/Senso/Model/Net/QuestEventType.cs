namespace Pellabex.Senso.Model.Net
{
	/// <summary>
	/// In-game event that may advance a quest (sent as a byte in the QuestEvent message).
	/// </summary>
	public enum QuestEventType : byte
	{
		/// <summary>
		/// Values are byte positions from zero, so inserting a member shifts every later value.
		/// </summary>
		Kill,
		ItemCollection,
		CrateCollection,
		SpecialLaunched,
		DeathBetPlaced,
		DeathBetWin
	}
}
