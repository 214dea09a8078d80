/*
 * Runs a last-team-standing match on top of Game. On init it scatters crates and items over the
 * tile map. Then, on each server tick while Playing, it moves a shrinking safe circle, deals
 * periodic damage outside it, fires timed configured events and runs votes between two random
 * mercenaries. Times given in seconds are turned into ticks with ServerUpdateFrequency, and
 * shrinks and events wait in queues ordered by start tick, each announced by a warning update
 * before it begins. Deaths set killUpdates, which ServerUpdate_UpdateGame clears and
 * CheckGameEndCondition reads to recount surviving teams; AssignTeams must run before vote updates
 * because it fills the mercenary bag they draw from.
 */
using System;
using System.Collections.Generic;

using Pellabex.Senso.Utils;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
  public class SurvivalGame : Game
  {
    /// <summary>
    /// Index of the last team found with alive members, or -1 when no team survives or the time
    /// limit ran out; GetWinner casts it to byte, so -1 is reported as 255.
    /// </summary>
    private int survivalWinner;
    /// <summary>
    /// gameEndTime is the delay in ticks between at most one team remaining and the match
    /// finishing; gameEndCounter counts that delay down and stays 0 until it starts.
    /// </summary>
    private int gameEndTime;
    private int gameEndCounter;
    private bool killUpdates;

    /// <summary>
    /// Links each event weapon to its config so Weapon_StoppedFiring can report which event ended.
    /// </summary>
    private Dictionary<Weapon, CMEvent> weaponEvents = new Dictionary<Weapon, CMEvent>();

    private bool shrinkWarned;
    private bool shrinking;
    private int shrinkTimer;
    private float shrinkRate;
    private float shrinkXDelta;
    private float shrinkZDelta;
    /// <summary>
    /// Safe radius as a fraction of safeMaxRadius; starts at 1 and moves by shrinkRate on every
    /// shrinking tick.
    /// </summary>
    private float shrinkValue;
    private float shrinkDamage;
    private int shrinkDamageInterval;
    private int shrinkDamageCounter;
    private string shrinkWeapon;
    private bool firstShrink;

    private bool eventWarned;
    private bool eventRunning;
    private int eventTimer;
    /// <summary>
    /// safeX, safeZ and safeRadius describe the current damaging circle; the safeEnd fields hold
    /// the circle the warned or running shrink ends at.
    /// </summary>
    private float safeX;
    private float safeZ;
    private float safeRadius;
    private float safeMaxRadius;
    private float safeEndX;
    private float safeEndZ;
    private float safeEndRadius;

    private int shrinkWarningTime;
    private int eventWarningTime;

    private int crateCount;
    private bool itemsSpawned;

    private Queue<SurvivalGameShrink> shrinks;
    private Queue<SurvivaGameEvent> events;

    public CMEvent CurrentEvent;

    /// <summary>
    /// shrinkWarningTime, shrinkDamageInterval and eventWarningTime arrive in seconds, while
    /// gameEndTime is already used as a tick count.
    /// </summary>
    public SurvivalGame (GameConfig gameConfig, int gameEndTime, CMArena cmArena, float shrinkDamage, float shrinkWarningTime, float shrinkDamageInterval, float eventWarningTime) :
    base(gameConfig, cmArena)
    {
      this.gameEndTime = gameEndTime;
      this.gameEndCounter = 0;

      this.crateCount = cmArena.SurvivalCrateCount;

      InitializeShrinks(cmArena, shrinkDamage, shrinkWarningTime, shrinkDamageInterval, eventWarningTime);
      InitializeEvents();
    }

    public delegate void EventStartedHandler(CMEvent cmEvent);
    public event EventStartedHandler EventStarted;

    private void InitializeShrinks(CMArena cmArena, float shrinkDamage, float shrinkWarningTime, float shrinkDamageInterval, float eventWarningTime)
    {
      this.shrinkDamage         = shrinkDamage;
      // For example, 5 seconds at 20 updates per second gives 100 ticks; the cast drops any
      // fraction.
      this.shrinkWarningTime    = (int)(shrinkWarningTime * ServerUpdateFrequency);
      this.shrinkDamageInterval = (int)(shrinkDamageInterval * ServerUpdateFrequency);
      this.eventWarningTime     = (int)(eventWarningTime * ServerUpdateFrequency);

      // The counter starts full, so the first damage check lands one whole interval after play
      // begins.
      shrinkDamageCounter = this.shrinkDamageInterval;

      shrinkValue = 1f;
      shrinking = false;

      this.shrinks = new Queue<SurvivalGameShrink>();
      for (int i = 0; i < cmArena.SurvivalShrinks.Length; i ++)
      {
        // The queue keeps arena order and UpdateShrink only looks at its head, so shrinks are
        // expected in start order.
        this.shrinks.Enqueue(new SurvivalGameShrink(cmArena.SurvivalShrinks[i], ServerUpdateFrequency));
      }

      shrinkWarned = false;
      firstShrink = true;
    }

    private static Comparison<SurvivaGameEvent> EventCompare = delegate(SurvivaGameEvent x, SurvivaGameEvent y)
    {
      return x.Time.CompareTo(y.Time);
    };

    private void InitializeEvents()
    {
      this.events = new Queue<SurvivaGameEvent>();
      List<SurvivaGameEvent> temp = new List<SurvivaGameEvent>();
      foreach (CMEvent cmEvent in ConfigModel.Events)
      {
        // Each event gets a random start between TimeMin and TimeMax seconds, converted to ticks;
        // the sort below is needed because random times can put events out of config order and
        // UpdateEvents only checks the head.
        int eventTime = (int)(RandomUtils.GetRandom(cmEvent.TimeMin, cmEvent.TimeMax) * ServerUpdateFrequency);
        int eventDuration = (int)(cmEvent.Duration * ServerUpdateFrequency);

        temp.Add(new SurvivaGameEvent(eventTime, eventDuration, cmEvent));
      }
      temp.Sort(EventCompare);
      for (int i = 0; i < temp.Count; i ++)
      {
        events.Enqueue(temp[i]);
      }
    }

    public override bool IsDamageEnabled()
    {
      // Damage stops as soon as the end countdown has started.
      return (this.State == GameState.Playing && gameEndCounter == 0);
    }

    /// <summary>
    /// Walks every tile: Potential tiles spawn with a 70% chance and Forced tiles always spawn,
    /// special charge tiles never spawn in Noob games, crate kind comes from the low four bits of
    /// Subtype, and other tile types are ignored.
    /// </summary>
    private void SpawnRandomCrates()
    {
      for (int x = 0; x < World.Width; x ++)
      {
        for (int z = 0; z < World.Height; z ++)
        {
          Tile tile = World.GetTile(x, z);
          Point point = new Point((float)x, 0, (float)z);

          switch ((TileType)tile.Type)
          {
            case TileType.PotentialCrate:
              if (RandomUtils.GetRandom(0f, 1f) < 0.7f)
              {
                Server_CreateCrate(tile.Subtype & 15, point);
              }
              break;

            case TileType.ForcedCrate:
                Server_CreateCrate(tile.Subtype & 15, point);
              break;

            case TileType.PotentialWeapon:
              if (RandomUtils.GetRandom(0f, 1f) < 0.7f)
              {
                Server_SpawnNewItem(ItemType.Weapon, point);
              }
              break;

            case TileType.ForcedWeapon:
              Server_SpawnNewItem(ItemType.Weapon, point);
              break;

            case TileType.PotentialAmmo:
              if (RandomUtils.GetRandom(0f, 1f) < 0.7f)
              {
                Server_SpawnNewItem(ItemType.Ammo, point);
              }
              break;

            case TileType.ForcedAmmo:
              Server_SpawnNewItem(ItemType.Ammo, point);
              break;

            case TileType.PotentialHealth:
              if (RandomUtils.GetRandom(0f, 1f) < 0.7f)
              {
                Server_SpawnNewItem(ItemType.Health, point);
              }
              break;

            case TileType.ForcedHealth:
              Server_SpawnNewItem(ItemType.Health, point);
              break;

            case TileType.PotentialArmor:
              if (RandomUtils.GetRandom(0f, 1f) < 0.7f)
              {
                Server_SpawnNewItem(ItemType.Armor, point);
              }
              break;

            case TileType.ForcedArmor:
              Server_SpawnNewItem(ItemType.Armor, point);
              break;

            case TileType.PotentialSpecialCharge:
              if (RandomUtils.GetRandom(0f, 1f) < 0.7f && !Noob)
              {
                Server_SpawnNewItem(ItemType.SpecialAmmo, point);
              }
              break;

            case TileType.ForcedSpecialCharge:
              if (!Noob)
              {
                Server_SpawnNewItem(ItemType.SpecialAmmo, point);
              }
              break;
          }
        }
      }

      itemsSpawned = true;
    }
    public override byte GetWinner()
    {
      return (byte)(survivalWinner);
    }

    public override void StartGame()
    {
      base.StartGame();

      // The safe circle starts centred on the map; its maximum radius comes from the half-size
      // vector plus one tile.
      safeX = (World.Width / 2) - 0.5f;
      safeZ = (World.Height / 2) - 0.5f;
      safeMaxRadius = Senso.Math.Point.ModuleXZ(new Point(World.Width / 2, 0, World.Height / 2)) + 1;
      safeRadius = safeMaxRadius;
    }

    private Mercenary[] mercenaryBag;

    /// <summary>
    /// A single mercenary gets team 0. Otherwise mercenaries are sorted by MatchmakingRank
    /// ascending and paired highest with lowest; for example, ranks 1,4,7,9,12 give team 0 =
    /// {12,1}, team 1 = {9,4} and team 2 = {7}.
    /// </summary>
    public override void AssignTeams(int maxMercsPerTeam)
    {
      byte curTeamId = 0;
      switch (mercenaryCount)
      {
        case 1:
          foreach (Mercenary mercenary in mercenaries.Values)
          {
            mercenary.SetTeam(curTeamId++);
          }
          break;

        default:
          List<Mercenary> pickingOptions = new List<Mercenary>();
          pickingOptions.AddRange(mercenaries.Values);

          Comparison<Mercenary> MercComparison = (a, b) => { return a.MatchmakingRank - b.MatchmakingRank; };
          pickingOptions.Sort(MercComparison);

          while (pickingOptions.Count > 1)
          {
            Mercenary a = pickingOptions[pickingOptions.Count-1];
            pickingOptions.RemoveAt(pickingOptions.Count-1);
            Mercenary b = pickingOptions[0];
            pickingOptions.RemoveAt(0);

            a.SetTeam(curTeamId);
            b.SetTeam(curTeamId);

            curTeamId++;
          }

          if (pickingOptions.Count == 1)
          {
            pickingOptions[0].SetTeam(curTeamId);
          }

          break;
      }

      // Snapshot of all mercenaries that GetRandomMercenary draws from.
      mercenaryBag = new Mercenary[mercenaries.Count];
      mercenaries.Values.CopyTo(mercenaryBag, 0);
    }


    public override GameEndState CheckGameEndCondition()
    {
      // The hard time limit overrides everything else and ends the match with no winner.
      if (this.PlayingTicks > survivalMaxGameTime)
      {
        survivalWinner = -1;
        this.State = GameState.Finished;
        return GameEndState.GameEnded;
      }
      GameEndState result = GameEndState.None;
      if (this.State == GameState.Playing)
      {
        // Once started, the countdown runs to Finished no matter what happens to the surviving
        // teams.
        if (this.gameEndCounter > 0)
        {
          this.gameEndCounter --;
          if (this.gameEndCounter <= 0)
          {
            this.State = GameState.Finished;
            result = GameEndState.GameEnded;
          }
        } else
        {
          // Survivors are recounted only on ticks flagged by a death.
          if (this.killUpdates)
          {
            int winners = 0;
            this.survivalWinner = -1;

            for (int i = 0; i < this.teams.Length; i ++)
            {
              if (this.teams[i].AliveMembers > 0)
              {
                winners ++;
                this.survivalWinner = i;
              }
            }

            // Zero winners means every remaining team died on the same check, so survivalWinner
            // stays -1.
            if (winners < 2)
            {
              this.gameEndCounter = this.gameEndTime;
            }
          }
        }
      }
      return result;
    }    
    
    internal override void ServerUpdate_UpdateGame()
    {
      base.ServerUpdate_UpdateGame();

      // Cleared after the base update, so only deaths processed after this point flag the current
      // tick.
      killUpdates = false;

      switch (this.State)
      {
        case GameState.Playing:
          this.UpdateShrink();
          this.CheckShrinkDamage();

          this.UpdateEvents();
          this.UpdateEventVotes();

          if (this.WillSpawnNoobKit)
          {
            SpawnNoobKit();
          }

          break;
      }
    }

    protected override void InitGame()
    {
      base.InitGame();

      // The itemsSpawned guard keeps a repeated InitGame from spawning the map a second time.
      if (itemsSpawned == false)
      {
        this.SpawnRandomCrates();
      }

      // Enviar los items que ya se han spawneado a los clientes.
      this.gameUpdates.Add(new GameUpdate_InitialItemsDeployed());
    }

    private Mercenary GetRandomMercenary()
    {
      return mercenaryBag[RandomUtils.GetRandom(0, mercenaryBag.Length)];
    }

    /////////////////////////
    /// EVENTOS DE VOTACIÓN
    /////////////////////////
    private void UpdateEventVotes()
    {
      // A vote needs two different mercenaries, so matches with fewer than two entries skip voting
      // entirely.
      if (mercenaryBag.Length < 2)
      {
        return;
      }

      // The wave counter runs down on its own; a new vote starts only when both the vote and wave
      // counters are zero and waves remain.
      if (eventWaveCounter > 0)
      {
        eventWaveCounter --;
      }

      if (eventVoteCounter > 0)
      {
        eventVoteCounter --;

        // Pending votes are folded into the totals once per tick, and a count update is sent only
        // when new votes arrived.
        if (eventVoteMercenary0PendingVotes > 0 || eventVoteMercenary1PendingVotes > 0)
        {
          eventVoteMercenary0Votes += eventVoteMercenary0PendingVotes;
          eventVoteMercenary1Votes += eventVoteMercenary1PendingVotes;

          eventVoteMercenary0PendingVotes = 0;
          eventVoteMercenary1PendingVotes = 0;

          gameUpdates.Add(new GameUpdate_EventVoteCount(eventVoteMercenary0Votes, eventVoteMercenary1Votes));
        }

        if (eventVoteCounter == 0)
        {
          // More votes wins; a tie is settled by a coin flip, so 3 to 3 gives each candidate a 50%
          // chance.
          Mercenary winner = (eventVoteMercenary0Votes > eventVoteMercenary1Votes) ? eventVoteMercenary0 : ((eventVoteMercenary0Votes < eventVoteMercenary1Votes) ? eventVoteMercenary1 : ((RandomUtils.GetRandom(0f, 1f) < 0.5f) ? eventVoteMercenary0 : eventVoteMercenary1));
          GoatTarget = winner;
          gameUpdates.Add(new GameUpdate_EventVoteEnd(winner));
        }
      } else
      {
        // Votes arriving outside a voting window are discarded.
        eventVoteMercenary0PendingVotes = 0;
        eventVoteMercenary1PendingVotes = 0;

        if (eventWaveCounter == 0 && eventWave > 0)
        {
          eventWave --;
          Console.WriteLine("Current waves " + eventWave);
          eventWaveCounter = eventVoteWaveTime;
          eventVoteCounter = eventVoteVoteTime;

          eventVoteMercenary0 = GetRandomMercenary();
          eventVoteMercenary1 = GetRandomMercenary();

          // Keeps drawing until the second candidate differs from the first.
          while (eventVoteMercenary0 == eventVoteMercenary1)
          {
            eventVoteMercenary1 = GetRandomMercenary();
          }
          eventVoteMercenary0Votes = 0;
          eventVoteMercenary1Votes = 0;
          gameUpdates.Add(new GameUpdate_EventVoteStart(eventVoteMercenary0, eventVoteMercenary1));
        }
      }

    }

    /////////////////////////
    /// EVENTOS PROGRAMADOS
    /////////////////////////
    private void UpdateEvents()
    {
      // Noob games never fire events or event warnings.
      if (this.State == GameState.Playing && !Noob)
      {
        SurvivaGameEvent nextEvent = (events.Count > 0) ? events.Peek() : null;
        if (nextEvent != null)
        {
          // The event is dequeued even if its weapon cannot be created, and in that case no event
          // starts.
          if (nextEvent.Time <= this.runningFrame)
          {
            events.Dequeue();

            float[] position = nextEvent.CmEvent.WeaponPosition;
            Weapon weapon = Server_CreateStandaloneWeapon(nextEvent.CmEvent.WeaponId, new Point(position[0], position[1], position[2]), 0f);
            if (weapon != null)
            {
              CurrentEvent = nextEvent.CmEvent;
              weapon.StoppedFiring += Weapon_StoppedFiring;
              this.gameUpdates.Add(new GameUpdate_EventStart(CurrentEvent.Id, weapon.Id));
              weaponEvents.Add(weapon, CurrentEvent);
              eventRunning = true;
              eventWarned = false;
              if (EventStarted != null)
              {
                // Listeners are told only after the start update is queued and the weapon is
                // registered.
                EventStarted(CurrentEvent);
              }
            }
          }
          else if (!eventWarned && nextEvent.Time <= this.runningFrame + eventWarningTime)
          {
            // The warning fires once, when the start is within eventWarningTime ticks; its time is
            // sent back in seconds.
            eventWarned = true;
            eventTimer  = nextEvent.Duration;
            this.gameUpdates.Add(new GameUpdate_EventWarning(nextEvent.CmEvent.Id, ((float)eventWarningTime)/((float)ServerUpdateFrequency)));
          }
        }
      }
    }

    /// <summary>
    /// Unsubscribes, reports the end using the config stored for this weapon and forgets it, which
    /// leaves no event current.
    /// </summary>
    void Weapon_StoppedFiring (Weapon weapon)
    {
      weapon.StoppedFiring -= Weapon_StoppedFiring;
      this.gameUpdates.Add(new GameUpdate_EventEnd(weaponEvents[weapon].Id, weapon.Id));
      weaponEvents.Remove(weapon);
      CurrentEvent = null;
    }
    
    ///////////////////////
    /// GESTIÓN DE SHRINK
    ///////////////////////
    
    private void UpdateShrink()
    {
      if (this.State == GameState.Playing)
      {
        // Check si toca lanzar los shrinks y lanzarlo.
        SurvivalGameShrink nextShrink = (shrinks.Count > 0) ? shrinks.Peek() : null;
        if (nextShrink != null)
        {
          // Reaching the start tick only turns shrinking on; rate, target and movement were set up
          // when the warning fired.
          if (nextShrink.Time <= this.runningFrame)
          {
            shrinks.Dequeue();

            shrinking = true;
            shrinkWarned = false;
          }
          else if (!shrinkWarned && nextShrink.Time <= this.runningFrame + shrinkWarningTime)
          {
            shrinkWarned = true;
            shrinkTimer  = nextShrink.Duration;
            // Per-tick change toward the target fraction; from 1.0 to Size 60 over 200 ticks gives
            // (0.6 - 1) / 200 = -0.002 per tick.
            shrinkRate   = ((nextShrink.Size/100f) - shrinkValue)/shrinkTimer;
            shrinkWeapon = nextShrink.SpawnWeapon;

            safeEndRadius = safeMaxRadius * (nextShrink.Size / 100f); 

            // The first shrink keeps the centre in place. Later shrinks move the end centre by an
            // offset built from the radius difference and a random value between 0 and 360, and
            // spread that move evenly over the duration.
            if (firstShrink)
            {
              firstShrink = false;
              safeEndX = safeX;
              safeEndZ = safeZ;
              shrinkXDelta = 0;
              shrinkZDelta = 0;
            } else
            {
              Point delta = new Point(safeRadius - safeEndRadius, RandomUtils.GetRandom(0f, 360f));
              safeEndX = safeX + delta.X;
              safeEndZ = safeZ + delta.Z;

              shrinkXDelta = (safeEndX - safeX)/shrinkTimer;
              shrinkZDelta = (safeEndZ - safeZ)/shrinkTimer;
            }

            gameUpdates.Add(new GameUpdate_ShrinkWarning(((float)shrinkWarningTime)/((float)ServerUpdateFrequency), safeX, safeZ, safeEndX, safeEndZ, safeRadius, safeEndRadius, ((float)nextShrink.Duration)/((float)ServerUpdateFrequency)));
          }
        }

        // Each shrinking tick updates the fraction, timer, radius and centre together; when the
        // timer runs out, any configured weapon is dropped at the end centre.
        if (shrinking)
        {
          shrinkValue += shrinkRate; 
          shrinkTimer --;
          if (shrinkTimer <= 0)
          {
            shrinking = false;

            if (shrinkWeapon != null && shrinkWeapon != string.Empty)
            {
              Point wPoint = new Point(safeEndX, 0f, safeEndZ);
              Server_CreateStandaloneWeapon(shrinkWeapon, wPoint, 0);
            }
          }

          safeRadius = safeMaxRadius * shrinkValue;
          safeX = safeX + shrinkXDelta;
          safeZ = safeZ + shrinkZDelta;
        }
      }
    }

    /// <summary>
    /// Tests against the end circle of the warned or last shrink; before the first warning
    /// safeEndRadius is 0 and nothing counts as in danger.
    /// </summary>
    public bool InShrinkDangerArea(Point p)
    {
      if (safeEndRadius == 0f)
      {
        return false;
      } else
      {
        return Point.DistanceXZ(p,new Point(safeEndX, 0f, safeEndZ)) > safeEndRadius;
      }
    }

    /// <summary>
    /// Tests against the current damaging circle, which StartGame sets up.
    /// </summary>
    public bool InShrinkDamageArea(Point p)
    {
      if (safeRadius == 0f)
      {
        return false;
      } else
      {
        return Point.DistanceXZ(p, new Point(safeX, 0f, safeZ)) > safeRadius;
      }
    }

    private bool WillSpawnNoobKit = false;
    private string NoobKitWeaponId;
    private Point NoobKitPosition;
    /// <summary>
    /// Only records the request, snapped to the nearest walkable tile inside the map; the items are
    /// spawned on the next Playing tick.
    /// </summary>
    public void SpawnNoobKitAt(string weaponId, int x, int z)
    {
      WillSpawnNoobKit = true;
      NoobKitWeaponId = weaponId;
      NoobKitPosition = World.GetNearestWalkable(new Point(x, 0, z), true, true, 0, World.Width - 1, 0, World.Height - 1);
    }

    /// <summary>
    /// Drops weapon and matching-calibre ammo a quarter tile apart on each side of the chosen
    /// point, both marked NoBots, then clears the request.
    /// </summary>
    protected void SpawnNoobKit()
    {
      CMWeapon cmWeapon = ConfigModel.GetWeaponById(NoobKitWeaponId);
      CMItem cmAmmoItem = ConfigModel.GetAmmoItemByCalibreAndAmmoAmount(cmWeapon.Calibre, 0);
      CMItem cmWeaponItem = ConfigModel.GetItemById(NoobKitWeaponId);

      Item ammoItem = ItemUtils.CreateItem(this, ItemType.Ammo, false, cmAmmoItem);
      Item weaponItem = ItemUtils.CreateItem(this, ItemType.Weapon, false, cmWeaponItem);

      ammoItem.NoBots = true;
      weaponItem.NoBots = true;

      Server_SpawnItem(ammoItem, NoobKitPosition + new Point(0.25f, 0, 0.25f));
      Server_SpawnItem(weaponItem, NoobKitPosition + new Point(-0.25f, 0, -0.25f));

      WillSpawnNoobKit = false;
    }

    public Point SafeCenter()
    {
      // An end centre of exactly (0, 0) is treated as not yet set, and the map centre is returned
      // instead.
      if (safeEndX == 0 && safeEndZ == 0)
      {
        return new Point(World.Width / 2, 0, World.Height / 2);
      } else
      {
        return new Point(safeEndX, 0, safeEndZ);
      }
    }
    public float SafeRadius() { return safeEndRadius; }

    /// <summary>
    /// Runs every shrinkDamageInterval ticks. Every alive mercenary outside the circle gets an
    /// impact update, but only vulnerable ones take damage while damage is enabled. Weapons outside
    /// are damaged too.
    /// </summary>
    private void CheckShrinkDamage()
    {
      if (this.State == GameState.Playing)
      {
        // An interval of 0 makes the counter reset to 0 on each pass, so damage is dealt every
        // tick.
        this.shrinkDamageCounter --;
        if (this.shrinkDamageCounter <= 0)
        {
          this.shrinkDamageCounter = this.shrinkDamageInterval;

          foreach (Mercenary mercenary in this.mercenaries.Values)
          {
            if (mercenary.Alive)
            {
              Point mPoint = mercenary.Collider.Position;
              if (Point.DistanceXZ(mPoint,new Point(safeX, 0, safeZ)) > this.safeRadius)
              {
                this.gameUpdates.Add(new GameUpdate_ShrinkImpact(mercenary,this.shrinkDamage)); 
                if (!mercenary.Invulnerable && IsDamageEnabled())
                {
                  this.gameUpdates.Add(new GameUpdate_MercenaryEffect(mercenary, mercenary.GetDamageCommand(shrinkDamage), (int)shrinkDamage));
                  mercenary.DoDamage(this.shrinkDamage, null);
                }
              }
            }
          }

          // Iterating a copy keeps the loop steady if damaging a weapon changes the weapons
          // collection.
          Weapon[] weapons = new Weapon[this.weapons.Count];
          this.weapons.Values.CopyTo(weapons, 0);
          foreach (Weapon weapon in weapons)
          {
            Point wPoint = weapon.Collider.Position;
            if (Point.DistanceXZ(wPoint,new Point(safeX, 0, safeZ)) > this.safeRadius)
            {
              weapon.DoDamage(this.shrinkDamage);
            }
          }
        }
      }
    }

    internal override void ProcessMercenaryDead(Mercenary mercenary, Mercenary killer)
    {
      base.ProcessMercenaryDead(mercenary, killer);

      Point mPoint = mercenary.Collider.Position;
      this.gameUpdates.Add(new GameUpdate_MercenaryDead(mercenary, killer, 0, mPoint.X, mPoint.Y, mPoint.Z));
      // Flags this tick so CheckGameEndCondition recounts the surviving teams.
      this.killUpdates = true;
    }
  }
}
