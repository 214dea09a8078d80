/*
 * Models one player character as an Entity that is advanced once per update tick, turning stored
 * control input into movement and firing and tracking energy, armor, timed effects, ammo and match
 * statistics. Input is written to public fields or through RequestFire, then InternalUpdate runs
 * the weapons and UpdateInput, ComputeSpeed sets Speed, and StartFiringWeapon turns a stored fire
 * request into an actual shot. The primary slot uses a reserve cycle: when a calibre runs dry the
 * primary is swapped for punch and parked in ReserveWeapon, and picking up matching ammo brings it
 * back. Damage flows from DoDamage into ProcessDead, which scores the kill and scatters loot
 * through RemoveItems. Listeners learn of each of these changes through the events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lidgren.Network;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Represents a mercenary (player character) in the game.
    /// Handles movement, weapons (primary/special/consumable),
    /// energy/armor, kills/deaths, inventory and networked position data.
    /// </summary>
    public class Mercenary : Entity
    {
        // Team index of a mercenary that is in no team
        public const byte NO_TEAM = 255;

        public bool Ready;
        public string Name;
        public float CurrentLinearSpeed;

        /// <summary>
        /// maxEnergy is baseMaxEnergy scaled by the summed battery health bonus; ClearItemStats
        /// resets it to baseMaxEnergy, which SetClass copies from the class energy.
        /// </summary>
        private float baseMaxEnergy;
        private float maxEnergy;

        // Effect counters
        private int stunCounter;
        private int confusionCounter;
        private int anchorCounter;
        private int invulnerableCounter;

        /// <summary>
        /// FiringSpecial and FireTarget are written by RequestFire and read by the next
        /// StartFiringWeapon call, which performs the shot.
        /// </summary>
        private bool FiringSpecial;
        private Point FireTarget;
        /// <summary>
        /// Both counters are counted in update ticks: revealedCounter falls to zero in Update while
        /// alive, and respawnTimer counts down in Update only while the mercenary is dead.
        /// </summary>
        private int revealedCounter;
        private int respawnTimer;
        private float healthBonus;
        /// <summary>
        /// autoaimTime is the autoaim cooldown in ticks, set by SetClass; autoaimCounter is
        /// restarted from it on each autoaim hit and must reach zero before RequestFire searches
        /// for another target.
        /// </summary>
        private int autoaimTime;
        private int autoaimCounter;
        /// <summary>
        /// Set by StartFiringWeapon after a primary shot and consumed by UpdateInput, so a shot
        /// slows walking even if the weapon has already finished firing.
        /// </summary>
        private bool firedWeapon;

        // Controls
        public float JoystickIntensity;
        public float JoystickAngle;
        public float FixedForwardSpeed;
        public bool FallSpeedUpHeld;
        public bool WeaponDropRequest;
        public bool FirePressed;

        public int MaxRespawns;
        public int SpawnCounter;

        // Stats
        public int Kills;
        public readonly Dictionary<string, int> WeaponKills;
        public int Deaths;
        public int Crates;
        public Dictionary<string, int> CratesCollected;
        public int Specials;
        public int Supplies;
        public float DamageBonus;
        public float SpecialDamageBonus;
        public int MatchmakingRank;
        public int GameRank;

        public float FireAngle;
        public float AimAngle;
        public int BatteryNumericalValue;
        public bool HasFlare;
        public bool Grounded;
        public Projectile GuidedProjectile;
        public int InteractionTimer;
        public Point LastMoveDelta;

        public bool TutorialWeaponPicked;
        public bool TutorialAmmoPicked;

        /// <summary>
        /// Remaining calls of UpdateInput during which MaxSpeed is scaled by the primary weapon's
        /// WalkSpeedMultiplier.
        /// </summary>
        private int slowdownAdjust;

        private float maxArmor = 100;

        /// <summary>
        /// Holds collected supply items keyed by item id, plus the loot that RemoveItems builds
        /// before scattering it; RemoveItems empties it again.
        /// </summary>
        private Dictionary<int, Item> Items = new Dictionary<int, Item>();

        public Dictionary<string, int> ItemsCollected = new Dictionary<string, int>();

        // Spawn position in Survival, in case of no-respawn
        public Point SurvivalDeploymentPoint = new Point(-50, 0, -50);

        /// <summary>
        /// Rounds carried per calibre; a calibre with no key counts as zero for GetAmmo.
        /// </summary>
        public Dictionary<int, int> CurrentAmmoAmount = new Dictionary<int, int>();

        /// <summary>
        /// SetClass runs before TeamIndex and the stats are set and relies on the base constructor
        /// having stored game, since it reads game.Mode and spawns the starting weapons;
        /// ClearItemStats then runs a second time after the stats are reset.
        /// </summary>
        public Mercenary(int id, uint level, CMClass cmClass, Game game, string name, byte teamIndex, int gameRank) : base(game, id, EntityType.Mercenary)
        {
            Level = level;
            SetClass(cmClass);
            TeamIndex = teamIndex;

            Kills = 0; // Kills in this match
            WeaponKills = new Dictionary<string, int>();
            Deaths = 0; // Deaths in this match
            Crates = 0;
            CratesCollected = new Dictionary<string, int>();
            Specials = 0;
            Ready = false;
            Controller = null;
            MaxRespawns = 1;
            GameRank = gameRank;
            Name = name;

            Grounded = true;
            FallSpeedUpHeld = false;

            ClearItemStats();
        }

        // Events
        public delegate void TeamChangedEventHandler(Mercenary mercenary, byte oldTeam, byte newTeam);

        /// <summary>
        /// Unlike the other notifications this is a plain delegate field, so code outside the class
        /// can also assign or invoke it directly.
        /// </summary>
        public TeamChangedEventHandler TeamChanged;

        public delegate void EnergyUpdatedEventHandler(Mercenary mercenary, float energy);

        public event EnergyUpdatedEventHandler EnergyUpdated;

        public delegate void DamageEventHandler(Mercenary mercenary, float damage, Weapon weapon);

        public event DamageEventHandler Damage;

        public delegate void DeadEventHandler(Mercenary mercenary, Mercenary Killer, Weapon weapon);

        public event DeadEventHandler Dead;

        public delegate void RespawnedEventHandler(Mercenary mercenary);

        public event RespawnedEventHandler Respawned;

        public delegate void EffectStateChangedEventHandler(Mercenary mercenary, string effect, bool state, float amount);

        public event EffectStateChangedEventHandler EffectStateChanged;

        public delegate void ItemDroppedEventHandler(Mercenary mercenary, Item item);

        public event ItemDroppedEventHandler ItemDropped;

        public delegate void FlareStatusChangedEventHandler(Mercenary mercenary, bool status);

        public event FlareStatusChangedEventHandler FlareStatusChanged;

        public delegate void WeaponChangedEventHandler(Mercenary mercenary, Weapon oldWeapon, Weapon weapon, bool special, bool fromReserve, bool toReserve);

        public event WeaponChangedEventHandler WeaponChanged;

        public delegate void AmmoAddedEventHandler(Mercenary mercenary, int ammoAmount, int calibre);

        public event AmmoAddedEventHandler AmmoAdded;

        public delegate void SpecialAmmoAddedEventHandler(Mercenary mercenary, float ammoAmount);

        public event SpecialAmmoAddedEventHandler SpecialAmmoAdded;

        public delegate void SpecialLaunchedEventHandler(Mercenary mercenary);

        public event SpecialLaunchedEventHandler SpecialLaunched;

        public uint Level { get; }

        public CMClass CmClass { get; set; }

        public byte TeamIndex { get; private set; }

        // Weapons
        public Weapon ReserveWeapon { get; set; } // Weapon for reloading primary, yields the actual primary after picking up ammo

        public Weapon Weapon { get; set; }

        public Weapon SpecialWeapon { get; set; }

        public Weapon ThirdWeapon { get; set; } //Consumable

        // Attributes
        public float Energy { get; private set; }

        public float Armor { get; private set; }

        /// <summary>
        /// True while revealedCounter, set by damage or firing and counted down in Update, is still
        /// above zero.
        /// </summary>
        public bool Revealed
        {
            get { return revealedCounter > 0; }
        }

        public bool Invulnerable
        {
            get { return invulnerableCounter > 0; }
        }

        public float MaxEnergy
        {
            get { return maxEnergy; }
        }

        public float MaxArmor
        {
            get { return maxArmor; }
        }

        public MercenaryController Controller { get; private set; }

        public int ItemCount
        {
            get { return Items.Count; }
        }

        public void SetController(MercenaryController controller, int matchmakingRank)
        {
            Controller = controller;
            MatchmakingRank = matchmakingRank;
        }

        public void SetTeam(byte teamIndex)
        {
            // Save the previous team index and set the new team
            byte oldTeamIndex = TeamIndex;
            // TeamChanged is raised even when the new index equals the old one.
            TeamIndex = teamIndex;

            // Fire
            if (TeamChanged != null) TeamChanged(this, oldTeamIndex, teamIndex);
        }

        public void StartGuidingProjectile(Projectile projectile)
        {
            GuidedProjectile = projectile;
        }

        public void StopGuidingProjectile()
        {
            GuidedProjectile = null;
        }

        /// <summary>
        /// Every pickup is counted in ItemsCollected by config id before the type-specific effect
        /// runs; unknown types only get counted.
        /// </summary>
        public void AddItem(Item item)
        {
            if (!ItemsCollected.ContainsKey(item.CmItem.Id)) ItemsCollected.Add(item.CmItem.Id, 0);
            ItemsCollected[item.CmItem.Id]++;

            switch (item.ItemType)
            {
                case ItemType.Battery:
                    // Battery values are parsed from the item's config strings: slot 0 is whole
                    // energy points, and slots 1 to 3 are percentages, so "20" in slot 1 adds 0.2
                    // to the health bonus.
                    BatteryNumericalValue += int.Parse(item.CmItem.Value[0]);
                    healthBonus += float.Parse(item.CmItem.Value[1], CultureInfo.InvariantCulture) / 100;
                    DamageBonus += float.Parse(item.CmItem.Value[2], CultureInfo.InvariantCulture) / 100;
                    SpecialDamageBonus += float.Parse(item.CmItem.Value[3], CultureInfo.InvariantCulture) / 100;
                    // With base energy 100 and a total health bonus of 0.2, maxEnergy becomes 120;
                    // current Energy is not raised here.
                    maxEnergy = baseMaxEnergy * (1 + healthBonus);
                    break;
                case ItemType.Supply:
                    // A supply whose item id is already held is ignored, so Supplies counts
                    // distinct items.
                    if (!Items.ContainsKey(item.Id))
                    {
                        Items.Add(item.Id, item);
                        Supplies++;
                    }
                    break;
                case ItemType.Flare:
                    SetHasFlare(true);
                    break;
                case ItemType.Weapon:
                    // The new weapon replaces the primary without going to reserve, and
                    // EquipWeapon clears ReserveWeapon, so the AddAmmo call that follows has no
                    // reserve to swap back.
                    var newWeapon = game.ConfigModel.GetWeaponById(item.CmItem.Value[0]);
                    EquipWeapon(newWeapon, false, false, false);
                    AddAmmo(newWeapon.Calibre, (int) item.Value);
                    break;
                case ItemType.Ammo:
                    AddAmmo(int.Parse(item.CmItem.Value[0]), (int) item.Value);
                    break;
                case ItemType.Health:
                    Heal(item.Value);
                    break;
                case ItemType.Armor:
                    AddArmor(item.Value);
                    break;
                case ItemType.SpecialAmmo:
                    // Special ammo goes straight into the special weapon's own energy instead of
                    // CurrentAmmoAmount.
                    SpecialWeapon.RecoverEnergy(item.Value);
                    break;
            }
        }

        /// <summary>
        /// Adds rounds to the calibre total, creating the key at zero when it is missing.
        /// </summary>
        private void AddAmmo(int calibre, int amount)
        {
            if (!CurrentAmmoAmount.ContainsKey(calibre)) CurrentAmmoAmount[calibre] = 0;
            CurrentAmmoAmount[calibre] += amount;

            //Snap to reserve, if we have one and the ammo matches
            if (ReserveWeapon != null && calibre == ReserveWeapon.CmWeapon.Calibre)
            {
                // Restores the weapon that UseAmmo parked when its calibre ran dry, passing
                // fromReserve so the parked Weapon object is reused instead of a new one being
                // built.
                EquipWeapon(ReserveWeapon.CmWeapon, false, true, false);
            }
        }

        /// <summary>
        /// Only notifies listeners; no special weapon state changes here.
        /// </summary>
        public void UpdateSpecialFill(float fillAmount)
        {
            if (SpecialAmmoAdded != null) SpecialAmmoAdded(this, fillAmount);
        }

        /// <summary>
        /// Copies changed per-calibre totals from an external source; calibres missing from
        /// newAmmoAmount keep their current amount.
        /// </summary>
        public void UpdateAmmo(Dictionary<int, int> newAmmoAmount)
        {
            foreach (var calibre in newAmmoAmount.Keys)
            {
                int prevAmount = CurrentAmmoAmount.ContainsKey(calibre) ? CurrentAmmoAmount[calibre] : 0;
                int newAmount = newAmmoAmount[calibre];
                if (newAmount != prevAmount)
                {
                    if (CurrentAmmoAmount.ContainsKey(calibre)) CurrentAmmoAmount[calibre] = newAmount;
                    else CurrentAmmoAmount.Add(calibre, newAmount);
                }

                // Enumeration ends at the first calibre whose amount grew, so a call raises
                // AmmoAdded at most once and never reports a decrease.
                if (newAmount > prevAmount)
                {
                    if (AmmoAdded != null) AmmoAdded(this, newAmount - prevAmount, calibre);
                    break;
                }
            }
        }

        /// <summary>
        /// Swaps the primary or special slot; weaponId 0 asks for a fresh id from GetNewId,
        /// otherwise the given id is used.
        /// </summary>
        public void EquipWeapon(CMWeapon cmWeapon, bool special, bool fromReserve, bool toReserve, int weaponId = 0)
        {
            var oldWeapon = special ? SpecialWeapon : Weapon;

            // Parks the weapon leaving the slot as the reserve and resets it, which UseAmmo uses
            // when switching to punch.
            if (toReserve)
            {
                ReserveWeapon = oldWeapon;
                ReserveWeapon.Reset(true);
            }

            // The reserve is reused only when fromReserve is set and one exists; either way the
            // weapon is spawned at the mercenary's position and facing with zero speed.
            Weapon newWeapon = (fromReserve && ReserveWeapon != null) ? ReserveWeapon : new Weapon(game, weaponId == 0 ? GetNewId() : weaponId, cmWeapon, this, special);
            newWeapon.Spawn(cmWeapon.ColliderRadius, cmWeapon.ColliderHeight, Collider.Position, new Point(), Angle, 0f, 0f);

            if (special)
            {
                // The handler is moved from the outgoing special weapon to the new one, so only
                // the current special weapon can clear FixedForwardSpeed when it stops firing.
                if (SpecialWeapon != null)
                {
                    SpecialWeapon.StoppedFiring -= SpecialWeapon_StoppedFiring;
                }
                newWeapon.StoppedFiring += SpecialWeapon_StoppedFiring;
                SpecialWeapon = newWeapon;
            }
            else
            {
                Weapon = newWeapon;
            }

            // Any equip that does not park a weapon drops the reserve, including the one that just
            // took it back.
            if (!toReserve)
            {
                ReserveWeapon = null;
            }

            if (WeaponChanged != null) WeaponChanged(this, oldWeapon, newWeapon, special, fromReserve, toReserve);
        }

        /// <summary>
        /// Unknown ids are ignored, so removing twice decrements Supplies only once.
        /// </summary>
        public void RemoveItem(Item item)
        {
            if (!Items.ContainsKey(item.Id)) return;
            Items.Remove(item.Id);
            // Decrease counters based on item type
            switch (item.ItemType)
            {
                case ItemType.Supply:
                    Supplies--;
                    break;
            }
        }

        /// <summary>
        /// FlareStatusChanged is raised only on an actual change.
        /// </summary>
        public void SetHasFlare(bool hasFlare)
        {
            if (HasFlare == hasFlare) return;
            HasFlare = hasFlare;
            if (FlareStatusChanged != null) FlareStatusChanged(this, hasFlare);
        }

        /// <summary>
        /// Greedy choice for loot: scans every Battery item in the config and returns the one with
        /// the largest point value not above value, keeping the first on ties. Returns null when
        /// value is zero or negative or no battery fits, which is what ends the loop in
        /// RemoveItems.
        /// </summary>
        private CMItem BestBatteryForValue(int value)
        {
            int bestValue = 0;
            CMItem bestItem = null;

            if (value > 0)
            {
                for (int i = 0; i < game.ConfigModel.Items.Length; i++)
                {
                    CMItem item = game.ConfigModel.Items[i];
                    if (item.ItemType != "Battery") continue;

                    int val = int.Parse(item.Value[0]);

                    //only one value: the number of energy points
                    if (val <= value && val > bestValue)
                    {
                        bestItem = item;
                        bestValue = val;
                    }
                }
            }

            return bestItem;
        }

        private int GetAmmoForCalibre(int calibre)
        {
            if (CurrentAmmoAmount.ContainsKey(calibre)) return CurrentAmmoAmount[calibre];
            else return 0;
        }

        /// <summary>
        /// Encodes three flags in one number: 1 when armor absorbs the whole hit, 2 when energy
        /// plus armor would fall below 25% of MaxEnergy, 4 when the hit exceeds 30% of MaxEnergy.
        /// With MaxEnergy 100, Energy 40, Armor 10 and damage 35, armor does not cover it,
        /// 40+10-35=15 is below 25 and 35 exceeds 30, giving "damage:6".
        /// </summary>
        public string GetDamageCommand(float damage)
        {
            bool recoverAll = damage <= Armor; // If the damage can be recovered
            bool low = Energy + Armor - damage < MaxEnergy * 0.25f; // If the damage causes the player to pass the 25% energy threshold
            bool moderate = damage > MaxEnergy * 0.3f; // If the damage is big enough, in terms of maximum energy
            byte message = 0;
            if (recoverAll)
            {
                message++;
            }
            if (low)
            {
                message += 2;
            }
            if (moderate)
            {
                message += 4;
            }
            return "damage:" + message;
        }

        /// <summary>
        /// Nothing happens, not even the switch to punch, when the config has no item whose id
        /// matches the held weapon's id.
        /// </summary>
        public void DropWeapon(bool dropAmmo, bool setPunch)
        {
            CMItem cmItem = game.ConfigModel.GetItemById(Weapon.CmWeapon.Id);

            if (cmItem != null)
            {
                int itemAmmo = 0;

                // Drop the itemAmmo provided by the weapon
                if (dropAmmo)
                {
                    // The dropped ammo is half the weapon's initial ammo, not the ammo currently
                    // carried: an InitialAmmo of 15 drops an item worth 7.
                    itemAmmo = Weapon.CmWeapon.InitialAmmo / 2;
                }

                // Do not drop useless items
                if (itemAmmo > 0 || Weapon.CmWeapon.Calibre == 0)
                {
                    // The item starts just above the ground and is thrown away from the facing
                    // direction: Point(0.1, Angle) is negated on X and Z and given 0.25 upward
                    // speed.
                    Point lastPosition = new Point { X = this.Collider.Position.X, Y = 0.15f, Z = this.Collider.Position.Z };
                    Point inverseVelocity = new Point(0.1f, Angle);

                    Item item = new Item(game, GetNewId(), cmItem, itemAmmo);
                    // Two seconds' worth of server updates before the item can be interacted with
                    // again.
                    item.InteractionCooldown = game.ServerUpdateFrequency * 2;
                    game.Shared_SpawnEntity(item, 0.4f, 0.5f, lastPosition, new Point(-inverseVelocity.X, 0.25f, -inverseVelocity.Z), 0f, 0f);

                    if (ItemDropped != null) ItemDropped(this, item);
                }

                // Set Punch as the weapon in use
                if (setPunch)
                {
                    // setPunch replaces the primary with a fresh punch weapon and clears the
                    // reserve.
                    EquipWeapon(game.ConfigModel.GetWeaponById("punch"), false, false, false);
                }
            }
        }

        /// <summary>
        /// Death loot: the primary weapon item drops with ammo, then batteries worth half of
        /// BatteryNumericalValue, half of each calibre's ammo and a random chance item are gathered
        /// in Items and scattered in a ring. Supply items already in Items are scattered along with
        /// them.
        /// </summary>
        public void RemoveItems()
        {
            // First drop equipped weapon
            DropWeapon(true, false);
            // Decrease health gained from batteries found first
            int batteryReduction = BatteryNumericalValue / 2;

            // Survival mode guarantees a minimum health item (several actually)
            if (game.Mode == GameMode.Survival && batteryReduction < game.MinMercenaryBatteryLoot) batteryReduction = game.MinMercenaryBatteryLoot;

            CMItem cmItem = null;
            // Repeatedly takes the largest battery that fits the remainder: with a reduction of 15
            // and batteries worth 10 and 5, it adds 10, then 5, then stops when nothing fits 0.
            do
            {
                cmItem = BestBatteryForValue(batteryReduction); //smaller or equal to reduction

                if (cmItem != null)
                {
                    int itemId = GetNewId();
                    int itemValue = int.Parse(cmItem.Value[0]);
                    Items.Add(itemId, new Item(game, itemId, cmItem, itemValue));

                    batteryReduction -= itemValue;
                }
            } while (cmItem != null);

            // Decrease ammo from every calibre
            foreach (var calibre in new List<int>(CurrentAmmoAmount.Keys))
            {
                int currentAmount = CurrentAmmoAmount[calibre];
                if (currentAmount <= 0) continue;
                // The mercenary keeps the rounded-up half and drops the rounded-down half: 7
                // rounds keep 4 and drop 3. The key list is copied first because values change
                // while iterating.
                CurrentAmmoAmount[calibre] = currentAmount - currentAmount / 2;

                int itemId = GetNewId();
                cmItem = game.ConfigModel.GetAmmoItemByCalibreAndAmmoAmount(calibre, currentAmount / 2);
                Items.Add(itemId, new Item(game, itemId, cmItem, currentAmount / 2));
            }

            // Random item drop
            if (RandomUtils.GetRandom(0, 100) < game.itemChanceOnDeath)
            {
                Item item = ItemUtils.CreateItem(game, ItemType.None, true, null);
                Items.Add(item.Id, item);
            }

            // Drop items around the mercenary
            int itemCount = Items.Count;

            // A single item falls in place; several spread wider as they grow in number, five
            // items giving 0.08 + 0.04 = 0.12.
            float radius = itemCount > 1 ? 0.08f + (Items.Count * 0.008f) : 0;
            Item[] items = new Item[Items.Count];
            Items.Values.CopyTo(items, 0);

            for (int i = 0; i < items.Length; i++)
            {
                Item item = items[i];

                // Items are evenly spaced round a circle, the first at a quarter turn, so with
                // four items the angles are 90°, 180°, 270° and 360°.
                double angle = (float)(System.Math.PI * 2 * i) / itemCount + System.Math.PI / 2;

                // Check if the player is inside a canopy
                Tile tile = game.World.GetTile(TileX, TileZ);
                // Under a canopy or in a building items get no height and no upward speed.
                bool isInside = tile.CanopyId != 0 || tile.BuildingId != 0;

                Point lastPosition = new Point { X = this.Collider.Position.X, Y = (!isInside) ? 0.15f : 0, Z = this.Collider.Position.Z };
                Point inverseVelocity = new Point { X = (float)System.Math.Sin(angle) * radius, Y = (!isInside) ? 0.25f : 0, Z = (float)System.Math.Cos(angle) * radius };
                game.Shared_SpawnEntity(item, 0.4f, 0.5f, lastPosition, inverseVelocity, 0f, 0f);

                Items.Remove(item.Id);

                if (ItemDropped != null) ItemDropped(this, item);
            }


            // Resets battery bonuses, supplies, flare and reserve after the loot has been dropped.
            ClearItemStats();
        }

        /// <summary>
        /// Equips the starting weapons (punch in Survival, the class weapon otherwise, plus the
        /// class special) and resets energy, armor and speed from the class.
        /// </summary>
        public void SetClass(CMClass cmClass)
        {
            CmClass = cmClass;

            switch (game.Mode)
            {
                case GameMode.Survival:
                    EquipWeapon(game.ConfigModel.GetWeaponById("punch"), false, false, false); //Punch is the default weapon in Survival.
                    break;
                default:
                    EquipWeapon(CmClass.Weapon, false, false, false);
                    break;
            }
            EquipWeapon(CmClass.SpecialWeapon, true, false, false);

            Energy = CmClass.Energy;
            Armor = 0;
            maxArmor = CmClass.Armor;

            TargetLinearSpeed = 0;
            CurrentLinearSpeed = 0;

            // baseMaxEnergy must be set before ClearItemStats, which copies it into maxEnergy.
            baseMaxEnergy = CmClass.Energy;
            // Seconds are converted to ticks: a 0.5 s charge time at 20 updates per second gives
            // 10 ticks.
            autoaimTime = (int)(CmClass.AutoaimChargeTime * game.ServerUpdateFrequency);
            autoaimCounter = 0;

            ClearItemStats();
        }

        /// <summary>
        /// Ends the fixed-speed movement that some weapons impose while firing.
        /// </summary>
        private void SpecialWeapon_StoppedFiring(Weapon weapon)
        {
            FixedForwardSpeed = 0;
        }

        /// <summary>
        /// Holding a flare always allows a special request, because the special then fires the
        /// flare instead of the special weapon.
        /// </summary>
        public bool CanFireWeapon(bool special)
        {
            if (!Alive) return false;
            if (special) //Special weapons may be fired without special ammo
            {
                if (HasFlare) return true; //Flares can always be fired as something to dodge with. Flares using battery, will certainly be a different story, though.
                else return SpecialWeapon.CanFire();
            }
            else return Weapon.CanFire();
        }

        /// <summary>
        /// Melee weapons use MeleeRange; GetWeaponSpeed gives them a fixed 100 so the autoaim lead
        /// becomes small.
        /// </summary>
        private float GetWeaponRange(bool special)
        {
            Weapon w = special ? SpecialWeapon : Weapon;
            CMWeapon cm = w.CmWeapon;
            return cm.Projectile != null ? cm.Projectile.Range : cm.MeleeRange;
        }

        private float GetWeaponSpeed(bool special)
        {
            Weapon w = special ? SpecialWeapon : Weapon;
            CMWeapon cm = w.CmWeapon;
            return cm.Projectile != null ? cm.Projectile.SpeedXZ : 100;
        }

        /// <summary>
        /// Leads a moving target: distance divided by projectile speed gives seconds, multiplied by
        /// the update frequency gives ticks, and the per-tick entity speed times that is added. At
        /// distance 10, speed 20 and 30 updates per second, the lead is 15 ticks of the target's
        /// movement.
        /// </summary>
        public Point AutoaimTo(Entity entity, bool special)
        {
            float weaponSpeed = GetWeaponSpeed(special);
            float distance = Point.ModuleXZ(entity.Collider.Position - this.Collider.Position);
            float time = distance / weaponSpeed * game.ServerUpdateFrequency;
            return entity.Collider.Position + entity.Speed * time;
        }

        private bool IsWeaponParabolic(bool special)
        {
            Weapon w = special ? SpecialWeapon : Weapon;
            return w.IsParabolic();
        }

        /// <summary>
        /// Only records the request; StartFiringWeapon does the shooting on a later call. Autoaim
        /// specials are refused while a flare is held, and nothing fires while airborne.
        /// </summary>
        public bool RequestFire(bool special, bool autoaim, float x, float z)
        {
            if (special && autoaim && HasFlare) return false;
            if (!Grounded) return false;
            if (!CanFireWeapon(special)) return false;
            if (autoaim) //autoaim means find a target
            {
                // Autoaim only searches while the cooldown is zero and fails when no enemy is in
                // range; a hit restarts the cooldown.
                if (autoaimCounter == 0 && game != null)
                {
                    Entity target = game.GetNearestMercenary(Collider.Position, TeamIndex, GetWeaponRange(special), !IsWeaponParabolic(special));
                    if (target != null)
                    {
                        autoaimCounter = autoaimTime;
                        FireTarget = AutoaimTo(target, special);
                    }
                    else return false;
                }
                else return false;
            }
            else
            {
                FireTarget = new Point(x, 0, z);
                var weapon = special ? SpecialWeapon : Weapon;
                // Even with a chosen point, a weapon with an autoaim radius may retarget to a
                // nearby enemy found around that point.
                if (weapon.CmWeapon.AutoaimRadius > 0)
                {
                    Entity target = game.GetNearestMercenaryAutoAim(weapon, Collider.Position, FireTarget, TeamIndex, GetWeaponRange(special), !IsWeaponParabolic(special));
                    if (target != null) FireTarget = AutoaimTo(target, special);
                }
            }
            FirePressed = true;
            FiringSpecial = special;
            FireAngle = (FireTarget - Collider.Position).Angle();
            if (special)
            {
                if (SpecialWeapon?.CmWeapon != null)
                {
                    // Guided projectiles are launched along the body's facing, so the body is
                    // turned to the fire angle.
                    if (SpecialWeapon.CmWeapon.HasProjectile && SpecialWeapon.CmWeapon.Projectile.Guided)
                        Angle = FireAngle; //Line up the player to be alighned with the shooting direction
                }
                // Flare shots are not counted as specials and do not raise SpecialLaunched.
                if (!HasFlare)
                {
                    Specials++;
                    if (SpecialLaunched != null) SpecialLaunched(this);
                }
            }
            return true;
        }

        public void RequestAim(bool special, float x, float z)
        {
            AimAngle = (new Point(x, 0, z) - Collider.Position).Angle();
        }

        /// <summary>
        /// Stunned or dead mercenaries keep their previous Speed unchanged; anchored ones, or those
        /// steering a guided projectile, stop at once.
        /// </summary>
        public override void ComputeSpeed()
        {
            if (stunCounter > 0) return;
            if (!Alive) return;

            if ((anchorCounter > 0) || (GuidedProjectile != null))
            {
                CurrentLinearSpeed = 0;
                TargetLinearSpeed = 0;
            }
            else
            {
                // Speed eases toward the target each tick by the class interpolation factor
                // instead of jumping.
                CurrentLinearSpeed = FloatUtils.Interpolate(CurrentLinearSpeed, TargetLinearSpeed, CmClass.ForwardInterpolationFactor);


                if (Grounded) //increased linear speed on water.
                {
                    if (IsInWater()) CurrentLinearSpeed *= CmClass.WaterMultiplier;
                }
            }

            Speed = new Point(CurrentLinearSpeed, Angle);
            // Airborne mercenaries fall at one of two parachute speeds on top of their horizontal
            // motion.
            if (!Grounded)
            {
                if (FallSpeedUpHeld) Speed.Y = -game.parachuteFallSpeedFast;
                else Speed.Y = -game.parachuteFallSpeed;
            }
        }

        /// <summary>
        /// Water is a tile that is not walkable and has zero height.
        /// </summary>
        public bool IsInWater()
        {
            var tile = game.World.GetTile(TileX, TileZ);
            return !tile.Walkable && tile.Height == 0;
        }

        /// <summary>
        /// Per-tick sequence: weapons advance first, then input sets the target speed for
        /// ComputeSpeed.
        /// </summary>
        public void InternalUpdate()
        {
            Weapon.Update(null);
            SpecialWeapon.Update(null);

            if (ThirdWeapon != null)
            {
                // The consumable slot lives only while its shot is firing and is dropped once it
                // stops.
                if (ThirdWeapon.IsFiring()) ThirdWeapon.Update(null);//If still firing, update projectile state in-between server updates
                else ThirdWeapon = null; //If stopped firing, call it a day
            }

            UpdateInput();
            RecoverEnergy();
        }

        /// <summary>
        /// Turns joystick state into TargetLinearSpeed and facing; a fixed forward speed overrides
        /// the joystick.
        /// </summary>
        public void UpdateInput()
        {
            if (Grounded)
            {
                if (firedWeapon || Weapon.IsFiring() || Weapon.IsCoolingdown())
                {
                    slowdownAdjust = 3;
                    firedWeapon = false;
                }
            }
            // ForwardSpeed is per second, so it is divided into a per-tick speed: 6 at 30 updates
            // per second gives 0.2.
            MaxSpeed = CmClass.ForwardSpeed / game.ServerUpdateFrequency;

            if (slowdownAdjust > 0)
            {
                MaxSpeed *= Weapon.CmWeapon.WalkSpeedMultiplier;
                slowdownAdjust--;
            }

            if (FixedForwardSpeed > 0)
            {
                TargetLinearSpeed = FixedForwardSpeed / game.ServerUpdateFrequency; // instead of max speed, some weapons make you move at a fixed speed instead of using the joystick
            }
            else
            {
                TargetLinearSpeed = MaxSpeed * JoystickIntensity;
            }

            // Facing only follows the joystick while moving, so releasing the stick keeps the last
            // direction.
            if (JoystickIntensity > 0 || FixedForwardSpeed > 0)
            {
                Angle = JoystickAngle;
            }
        }

        /// <summary>
        /// While alive, each timed effect counts down one tick and raises EffectStateChanged with
        /// false on the tick it expires; while dead, only the respawn countdown runs.
        /// </summary>
        public override void Update(CollisionResult collisions)
        {
            if (Alive)
            {
                if (revealedCounter > 0)
                {
                    revealedCounter--;
                }

                if (stunCounter > 0)
                {
                    stunCounter--;
                    if (stunCounter == 0)
                    {
                        if (EffectStateChanged != null) EffectStateChanged(this, "stun", false, 0);
                    }
                }

                if (confusionCounter > 0)
                {
                    confusionCounter--;
                    if (confusionCounter == 0)
                    {
                        if (EffectStateChanged != null) EffectStateChanged(this, "confusion", false, 0);
                    }
                }

                if (anchorCounter > 0)
                {
                    anchorCounter--;
                    if (anchorCounter == 0)
                    {
                        if (EffectStateChanged != null) EffectStateChanged(this, "anchor", false, 0);
                    }
                }

                if (invulnerableCounter > 0)
                {
                    invulnerableCounter--;
                    if (invulnerableCounter == 0)
                    {
                        if (EffectStateChanged != null) EffectStateChanged(this, "invulnerability", false, 0);
                    }
                }

                if (autoaimCounter > 0) autoaimCounter--;

                if (WeaponDropRequest)
                {
                    WeaponDropRequest = false;
                    DropWeapon(false, true);
                }
            }
            else
            {
                // The countdown only runs while positive, so Respawn must be given a positive time
                // for this to revive the mercenary.
                if (respawnTimer > 0)
                {
                    respawnTimer--;
                    if (respawnTimer == 0)
                    {
                        Alive = true;
                        if (Respawned != null) Respawned(this);
                        DispatchUpdatedEvent();
                    }
                }
            }

            // The base update runs last, after effects and respawn state for this tick are
            // settled.
            base.Update(collisions);
        }

        /// <summary>
        /// Effects stack by adding ticks to any remaining time, and each positive call raises the
        /// event even if the effect was already active; zero or negative amounts are ignored.
        /// </summary>
        public void SetInvulnerability(int amount)
        {
            if (amount > 0)
            {
                invulnerableCounter += amount;
                if (EffectStateChanged != null) EffectStateChanged(this, "invulnerability", true, amount);
            }
        }

        public void Stun(int amount)
        {
            if (amount > 0)
            {
                stunCounter += amount;
                if (EffectStateChanged != null) EffectStateChanged(this, "stun", true, amount);
            }
        }

        public void Confusion(int amount)
        {
            if (amount > 0)
            {
                confusionCounter += amount;
                if (EffectStateChanged != null) EffectStateChanged(this, "confusion", true, amount);
            }
        }

        public bool Confused()
        {
            return confusionCounter > 0;
        }

        public void Anchor(int amount)
        {
            if (amount > 0)
            {
                anchorCounter += amount;
                if (EffectStateChanged != null) EffectStateChanged(this, "anchor", true, amount);
            }
        }

        /// <summary>
        /// Energy is capped at maxEnergy, so battery bonuses raise how far healing can go.
        /// </summary>
        public void Heal(float amount)
        {
            if (!Alive) return;
            // Increase energy by the amount received (can't exceed the maximum mercenary energy)
            Energy += amount;
            if (Energy > maxEnergy) Energy = maxEnergy;
        }

        public void AddArmor(float amount)
        {
            if (!Alive) return;
            Armor += amount;
            if (Armor > maxArmor) Armor = maxArmor;
        }

        /// <summary>
        /// Armor soaks damage first and any overflow comes off energy: with Armor 10, Energy 50 and
        /// damage 25, armor goes to -15, energy drops to 35 and armor is set back to 0.
        /// </summary>
        public void DoDamage(float damage, Weapon weapon)
        {
            if (!Alive) return;
            // Take damage
            revealedCounter = (int)(CmClass.DamageRevealTime * game.ServerUpdateFrequency);

            // Reduce Armor first
            Armor -= damage;

            if (Armor < 0)
            {
                Energy += Armor;
                Armor = 0;
                // Player is dead if energy hits 0
                if (Energy <= 0)
                {
                    Energy = 0;
                    // Without a weapon the death is credited to the mercenary itself, which
                    // ProcessDead does not count as a kill.
                    ProcessDead((weapon != null)? weapon.Mercenary : this, weapon);
                }
            }

            // Damage is raised after ProcessDead, so Dead listeners hear of a killing hit before
            // Damage listeners do.
            if (Damage != null) Damage(this, damage, weapon);
        }

        /// <summary>
        /// Records the death, credits another killer with a kill and a per-weapon kill, scatters
        /// loot and resets both weapons before raising Dead.
        /// </summary>
        public void ProcessDead(Mercenary killer, Weapon weapon)
        {
            respawnTimer = 0;
            Energy = 0;
            Deaths++;

            // The link to the current interaction is cut on both sides.
            if (Interaction != null) Interaction.Interaction = null;
            Interaction = null;

            // Don't score kills unless it's killed by someone else!
            if (killer != null && killer != this)
            {
                killer.Kills++;
                if (weapon != null)
                {
                    if (!killer.WeaponKills.ContainsKey(weapon.CmWeapon.Id)) killer.WeaponKills.Add(weapon.CmWeapon.Id, 0);
                    killer.WeaponKills[weapon.CmWeapon.Id]++;
                }
            }

            // Alive is cleared before loot is dropped.
            Alive = false;
            RemoveItems();
            Weapon.Reset(true);
            SpecialWeapon.Reset(false);

            if (Dead != null) Dead(this, killer, weapon);
        }

        public void ProcessCrateCollection(Crate crate)
        {
            if (!CratesCollected.ContainsKey(crate.CmCrate.Id)) CratesCollected.Add(crate.CmCrate.Id, 0);
            CratesCollected[crate.CmCrate.Id]++;
        }

        /// <summary>
        /// Damage and firing reveal for different class durations, converted from seconds to ticks.
        /// </summary>
        public void Reveal(bool damage)
        {
            if (damage)
            {
                revealedCounter = (int)(CmClass.DamageRevealTime * game.ServerUpdateFrequency);
            }
            else
            {
                revealedCounter = (int)(CmClass.FireRevealTime * game.ServerUpdateFrequency);
            }
        }

        /// <summary>
        /// Applies energy and armor values supplied from outside: a drop in energy reveals the
        /// mercenary, and zero or less only clears Alive, without ProcessDead scoring or loot.
        /// </summary>
        public void UpdateEnergy(float energy, float maxEnergy, float armor, float maxArmor)
        {
            if (energy < Energy) //taking damage
            {
                Reveal(true);
            }
            Energy = energy;
            this.maxEnergy = maxEnergy;
            Armor = armor;
            this.maxArmor = maxArmor;

            // Dead?
            if (Energy <= 0)
            {
                Alive = false;
            }

            DispatchUpdatedEvent();

            if (EnergyUpdated != null) EnergyUpdated(this, energy);
        }

        public void UpdateArmor(float armor, float maxArmor)
        {
            
        }

        public void RecoverEnergy()
        {
        }

        // check if the already firing weapon is not supposed to last forever
        private bool FiringWieldedWeapon()
        {
            // A wielded weapon with projectiles that is already firing blocks a new shot from
            // either slot.
            bool parentWeaponFiring = Weapon.IsFiring() && Weapon.CmWeapon.Wielded && Weapon.CmWeapon.Projectiles > 0;
            bool childWeaponFiring = SpecialWeapon.IsFiring() && SpecialWeapon.CmWeapon.Wielded && SpecialWeapon.CmWeapon.Projectiles > 0;
            return parentWeaponFiring || childWeaponFiring;
        }

        /// <summary>
        /// Consumes the request left by RequestFire and returns the weapon that started firing, or
        /// null.
        /// </summary>
        public Weapon StartFiringWeapon()
        {
            // Start firing weapon
            if (FirePressed)
            {
                // FirePressed stays set here, so a blocked request is retried on the next call.
                if (FiringWieldedWeapon())
                {
                    return null;
                }

                // Cleared before the ammo and CanFire checks, so a request that fails them is
                // dropped rather than retried.
                FirePressed = false;

                Point direction = new Point(FireTarget.X, 0, FireTarget.Z) - Collider.Position;
                float range = Point.ModuleXZ(direction);
                // The distance to the target becomes the firing range, with a floor of 0.2.
                if (range < 0.2f) range = 0.2f;


                if (HasFlare && FiringSpecial) // Fire flares
                {
                    // Each flare shot uses a new flare launcher weapon in the consumable slot, and
                    // the flare is spent.
                    SetHasFlare(false);

                    // Generate a flare weapon for each flare fired, so bug state won't break
                    var flareWeapon = game.ConfigModel.GetWeaponById("flare_launcher");
                    ThirdWeapon = new Weapon(game, GetNewId(), flareWeapon, this, false);
                    ThirdWeapon.Spawn(flareWeapon.ColliderRadius, flareWeapon.ColliderHeight, Collider.Position, new Point(), Angle, 0f, 0f);
                    ThirdWeapon.StartFiring(direction.Angle(), range);
                    revealedCounter = (int)(CmClass.FireRevealTime * game.ServerUpdateFrequency);
                }
                else
                {
                    // Fire the corresponding weapon
                    Weapon weapon = FiringSpecial ? SpecialWeapon : Weapon;

                    //weapon that fires from nothing or that still have some ammo left
                    bool hasAmmo = weapon.CmWeapon.Calibre == 0 || GetAmmo(weapon.CmWeapon.Calibre) > 0;

                    if (hasAmmo && weapon.CanFire() && range > 0.1f)
                    {
                        // Each special shot drains a fraction set by the weapon's energy: an
                        // Energy of 4 drains 0.25, allowing four shots from full.
                        if (FiringSpecial) weapon.DrainEnergy(1.0f / weapon.CmWeapon.Energy);
                        weapon.StartFiring(direction.Angle(), range);
                        revealedCounter = (int)(CmClass.FireRevealTime * game.ServerUpdateFrequency);
                        // Primary shots trigger the walk slowdown in the next UpdateInput.
                        if (!FiringSpecial) firedWeapon = true;
                        return weapon;
                    }
                }
            }

            return null;
        }

        public int GetAmmo(int calibre)
        {
            return CurrentAmmoAmount.ContainsKey(calibre) ? CurrentAmmoAmount[calibre] : 0;
        }

        /// <summary>
        /// Spends one round; when the primary's calibre hits zero, punch is equipped and the empty
        /// weapon is parked in the reserve for AddAmmo to restore.
        /// </summary>
        public void UseAmmo(int calibre)
        {
            if (CurrentAmmoAmount.ContainsKey(calibre) && CurrentAmmoAmount[calibre] > 0)
            {
                CurrentAmmoAmount[calibre]--;
                if (CurrentAmmoAmount[calibre] == 0 && Weapon.CmWeapon.Calibre == calibre)
                {
                    EquipWeapon(game.ConfigModel.GetWeaponById("punch"), false, false, true);
                }
            }
        }

        /// <summary>
        /// Places the mercenary, clears battery stats first so maxEnergy is back at its base value
        /// before energy is refilled, and resets speed and controls; Update revives it when the
        /// timer runs out.
        /// </summary>
        public void Respawn(int time, Point position, float angle)
        {
            ClearItemStats();
            respawnTimer = time;
            LastPosition = position;
            Collider.Position = position;
            Angle = angle;
            Speed = new Point();
            CurrentLinearSpeed = 0;
            TargetLinearSpeed = 0;
            SpawnCounter++;
            // Full energy
            Energy = maxEnergy;
            Armor = 0;
            // Reset controls
            JoystickAngle = 0;
            JoystickIntensity = 0;
            FirePressed = false;
            // The primary weapon's energy is refilled to 1.
            Weapon.Energy = 1;

            FixedForwardSpeed = 0;

            autoaimCounter = 0;
        }

        /// <summary>
        /// Raises Respawned without changing any state.
        /// </summary>
        public void ExternalDispatchRespawnedEvent()
        {
            if (Respawned != null) Respawned(this);
        }

        /// <summary>
        /// A stunned mercenary does not move but is still clamped to the world grid; LastMoveDelta
        /// is old minus new position, so it points back along the move.
        /// </summary>
        public override void Move(Point position)
        {
            var oldPosition = Collider.Position;
            if (stunCounter == 0) base.Move(position);
            ClampPosition(0, 0, game.World.Width - 1, game.World.Height - 1);
            LastMoveDelta = oldPosition - Collider.Position;
        }

        /// <summary>
        /// Clears everything gained from items, including the flare (through SetHasFlare, which
        /// raises its event) and the reserve weapon.
        /// </summary>
        private void ClearItemStats()
        {
            Supplies = 0;
            healthBonus = 0;
            DamageBonus = 0;
            SpecialDamageBonus = 0;
            BatteryNumericalValue = 0;
            if (HasFlare) SetHasFlare(false);
            ReserveWeapon = null;

            maxEnergy = baseMaxEnergy;
        }

        /// <summary>
        /// Formats as team index and class id joined by a colon.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}", TeamIndex, CmClass.Id);
        }
    }
}
