/*
 * Immutable bundle of user and mercenary medal and level figures together with a chosen class and
 * bot profile. All values are fixed in the constructor and only read afterwards.
 */
namespace Pellabex.Senso.Model.Config
{
	public class BotConfig
	{
		#region Properties
		
		public uint UserMedals { get; }
		public uint UserLevel { get; }
		public uint MercenaryMedals { get; }
		public uint MercenaryLevel { get; }
		
		public CMClass Class { get; }
		public CMBotProfile BotProfile { get; }
		
		#endregion
		#region Constructors

		public BotConfig(uint userMedals, uint userLevel, uint mercenaryMedals, uint mercenaryLevel, CMClass c,
			CMBotProfile botProfile)
		{
			this.UserMedals = userMedals;
			this.UserLevel = userLevel;
			this.MercenaryMedals = mercenaryMedals;
			this.MercenaryLevel = mercenaryLevel;
			this.Class = c;
			this.BotProfile = botProfile;
		}
		
		#endregion
	}
}
