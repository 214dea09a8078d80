namespace Pellabex.Outpost.Model
{
	/// <summary>
	/// What a quest (contract) asks for, as the backend names it in QuestData.Type. NONE stands for a type this
	/// client does not know. The in-match ones are counted by QuestManager from the server's quest events
	/// (kills, pick-ups, crates, specials, death bets); PLAY, WIN, TOP and MEDAL count on game results.
	/// </summary>
	public enum QuestType
	{
		/// <summary>
		/// Must stay first (0), so a default QuestType is NONE; the other names match the backend
		/// strings, case ignored.
		/// </summary>
		NONE,
		KILL,
		WEAPON_KILL,
		ITEM,
		ITEM_TYPE,
		CRATE,
		CRATE_TYPE,
		SPECIAL,
		PLACE_DEATH,
		WIN_DEATH,
		PLAY,
		WIN,
		TOP,
		MEDAL
	}
}
