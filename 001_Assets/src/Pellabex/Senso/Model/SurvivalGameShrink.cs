/*
 * Converts a config shrink step into tick counts and copies its size and weapon id.
 */
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
	public class SurvivalGameShrink
	{
		public int Time;
		public int Duration;
		public float Size;
		public string SpawnWeapon;

		public SurvivalGameShrink(CMShrink cmShrink, int serverUpdateFrequency)
		{
			// Multiplies by the update frequency and truncates through the int cast: a Time of 1.5
			// at frequency 20 becomes 30.
			Time = (int) (cmShrink.Time*serverUpdateFrequency);
			Duration = (int) (cmShrink.Duration*serverUpdateFrequency);
			Size = cmShrink.Size;
			SpawnWeapon = cmShrink.SpawnWeapon;
		}
	}
}
