/*
 * Holds one game's settings as public fields with no logic of their own. They cover team and
 * mercenary counts, the world, config model and mode, countdown and tick timing, crate energy and
 * loot chances, parachute motion, and time limits for the survival and supply modes.
 */
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
    public class GameConfig
    {
        public int TeamCount;
        public int MercenaryCount;
        public World World;
        public ConfigModel ConfigModel;
        public GameMode GameMode;
        public bool Noob;

        public int MaxItemsPerEntity;

        public int BeginCountdown;
        public int ServerUpdateFrequency;
        public int SpawnInvulnerabilityTicks;

        public int CrateEnergy;
        public int SpecialCrateEnergy;
        public int CrateFlareChance;
        public int CrateGoldChance;
        public int SpecialCrateDoubleLootChance;
        public int MinMercenaryBatteryLoot;

        public float ParachuteDeploymentHeight;
        public float ParachuteGroundHeight;
        public float ParachuteFallSpeed;
        public float ParachuteFallSpeedFast;
        public float ParachuteHorizontalSpeed;
        public float SpawnTime;
        public float SurvivalMaxGameTime;
        public float SupplyMaxGameTime;

        public int ItemChanceOnDeath;
    }
}
