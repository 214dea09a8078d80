// Stand-in for the Outpost backend (game server not rebuilt): one match for one client, against bots, played on the
// project's own shared model (Pellabex.Senso.Model: SurvivalGame or SupplyDropGame, its Server_* calls, ServerUpdate each
// tick at the config's ServerUpdateFrequency, CheckGameEndCondition). Each GameUpdate the model returns is sent as the
// message the client's processor reads (MatchMessages). The stand-in's own parts are only: matchmaking (the arena's team
// count and size filled with bots), the bots' choices, the observer's room (a chat line and a team bet from the crowd
// before the start; death bets settled at the next death; the model's vote started by its own trigger_goat_vote action;
// the event trigger dropping the event's weapon), and the result written to the stored user. Flow (one message a batch):
//   MatchmakingRequest(u8 GameMode, u8 GameUserMode, str classId) -> LevelInfo(str arenaId, str mapFile); the client
//   loads the map from /static/maps and sends Ready -> GameInfo(u8 teams, u8 mercenaries per team, i32 user mercenary id
//   or -1), MercenaryIn x N, UserMercenaryInfo, MatchmakingComplete(bool false, u8 countdown); during the countdown a
//   Survival player may send DeploymentPosition (echoed; the model drops the user there) -> when the model starts the
//   game, GameStart(u8 0, N x (i32 id, Point, f32 angle)), then the model's updates (GameResume, MercenaryUpdate, items,
//   crates, shrink, events...) each tick; UserMercenaryInfo twice a second -> when CheckGameEndCondition ends the game
//   (the time limit, or in Survival the user's death), the results are applied to the user and sent as GameResult
//   (Survival player) and GameEnd (with an observer's bet results).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;

namespace OutpostServer
{
    internal sealed class Match
    {
        private enum Phase
        {
            WaitingMap,
            Running,
            Ended
        }

        private readonly object gate = new object();
        private readonly GameServer server;
        private readonly Backend backend;
        private readonly GameData data;
        private readonly MatchRules rules;
        private readonly Connection player;
        private readonly GameModeCode mode;
        private readonly bool observer;
        private readonly string requestedClassId;
        private readonly ModelArena arena;
        private readonly string mapFile;
        private readonly GameMap map;
        private readonly int frequency;
        private readonly Random random = new Random();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly Dictionary<int, int> botTurns = new Dictionary<int, int>();

        private Phase phase = Phase.WaitingMap;
        private Game game;
        private Mercenary user;
        private int ticks;
        private int deathBetId = -1;
        private uint deathBets, deathBetsWon;
        private Action<Game> onModel;

        public Match(GameServer server, Connection player, GameModeCode mode, GameUserModeCode userMode, string classId)
        {
            this.server = server;
            this.player = player;
            this.mode = mode;
            backend = server.Backend;
            data = backend.Data;
            rules = data.Rules.Match;
            observer = userMode == GameUserModeCode.Observer;
            requestedClassId = classId;
            frequency = Math.Max(1, data.Config.ServerUpdateFrequency);

            lock (backend.Users.Lock)
            {
                arena = data.Model.ArenaByIndex(player.User.ArenaIndex);
            }

            mapFile = mode == GameModeCode.Supply ? arena.SupplyMapPath : arena.SurvivalMapPath;
            if (!data.Maps.TryGetValue(mapFile, out map))
            {
                mapFile = data.Maps.Keys.First(k => k != "training.map");
                map = data.Maps[mapFile];
            }

            server.Log($"match {mode} {userMode} in {arena.Id} on {mapFile}");
            player.Send(new Message(ServerCode.LevelInfo).Str(arena.Id).Str(mapFile));
            Task.Run(LoopAsync);
        }

        // Runs an action on the match's model in the next tick, after its update (as a hit in that update would)
        internal void OnModel(Action<Game> action)
        {
            lock (gate)
            {
                onModel += action;
            }
        }

        public void Stop()
        {
            stop.Cancel();
        }

        public void PlayerLeft(Connection connection)
        {
            lock (gate)
            {
                if (phase != Phase.Ended)
                {
                    server.Log("player left: match abandoned");
                    phase = Phase.Ended;
                }
            }

            stop.Cancel();
        }

        private async Task LoopAsync()
        {
            using (var timer = new PeriodicTimer(TimeSpan.FromSeconds(1.0 / frequency)))
            {
                try
                {
                    while (await timer.WaitForNextTickAsync(stop.Token).ConfigureAwait(false))
                    {
                        lock (gate)
                        {
                            Tick();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[game] match failed: " + e);
                    player.Close();
                }
            }
        }

        // Client messages /////////////////////////////////////////////////////////////////////////////////////////////

        public void OnMessage(Connection connection, ClientCode code, BinaryReader reader)
        {
            lock (gate)
            {
                switch (code)
                {
                    case ClientCode.Ready:
                        if (phase == Phase.WaitingMap)
                        {
                            SetUp();
                        }

                        return;
                    case ClientCode.UserJoystickControlUpdate:
                    {
                        byte control = reader.ReadByte(), state = reader.ReadByte(), angle = reader.ReadByte(), value = reader.ReadByte();
                        if (user != null && control == 4)
                        {
                            // as the client turns its joystick byte into a movement angle (degrees; x = cos, z = sin)
                            user.JoystickIntensity = value > 0 && state != 2 ? 1f : 0f;
                            user.JoystickAngle = Normalise((64 - angle) * 360f / 255f);
                        }

                        return;
                    }
                    case ClientCode.UserControlUpdate:
                    {
                        byte control = reader.ReadByte(), state = reader.ReadByte();
                        if (user != null && control == 7)
                        {
                            user.FallSpeedUpHeld = state == 1;
                        }

                        return;
                    }
                    case ClientCode.UserInputFire:
                    {
                        bool special = reader.ReadBoolean(), autoaim = reader.ReadBoolean();
                        Point target = ReadPoint(reader);
                        if (user != null && user.Alive && game.State == GameState.Playing)
                        {
                            user.RequestFire(special, autoaim, target.X, target.Z);
                        }

                        return;
                    }
                    case ClientCode.UserInputFireUpdate:
                    {
                        bool special = reader.ReadBoolean();
                        Point target = ReadPoint(reader);
                        user?.RequestAim(special, target.X, target.Z);
                        return;
                    }
                    case ClientCode.DeploymentPosition:
                    {
                        Point target = ReadPoint(reader);
                        if (game != null && game.State == GameState.Countdown && mode == GameModeCode.Survival && user != null)
                        {
                            user.SurvivalDeploymentPoint = game.World.GetNearestWalkable(target, false, false, 0, game.World.Width - 1, 0, game.World.Height - 1);
                            Send(new Message(ServerCode.DeploymentPosition).Int(user.Id).Point(user.SurvivalDeploymentPoint));
                        }

                        return;
                    }
                    case ClientCode.DeathBet:
                    {
                        // the observer bets that this mercenary is the next to die: the bet is announced, then settled
                        int id = reader.ReadInt32();
                        Mercenary mercenary = game?.GetMercenary(id);
                        if (observer && deathBetId == -1 && mercenary != null && mercenary.Alive)
                        {
                            deathBetId = id;
                            deathBets++;
                            Send(new Message(ServerCode.DeathBet).Str(UserName).Int(id).Byte(mercenary.TeamIndex));
                        }

                        return;
                    }
                    case ClientCode.EventVote:
                    {
                        // a vote for one of the two mercenaries of the model's running vote
                        int id = reader.ReadInt32();
                        if (game != null && game.eventVoteCounter > 0)
                        {
                            if (game.eventVoteMercenary0?.Id == id)
                            {
                                game.eventVoteMercenary0PendingVotes++;
                            }
                            else if (game.eventVoteMercenary1?.Id == id)
                            {
                                game.eventVoteMercenary1PendingVotes++;
                            }
                        }

                        return;
                    }
                    case ClientCode.EventTrigger:
                    {
                        // the observer's event: its weapon (the meteor) falls where the observer pointed
                        Point target = ReadPoint(reader);
                        CMEvent cmEvent = data.ConfigModel.Events.FirstOrDefault();
                        if (observer && cmEvent != null && game != null && game.State == GameState.Playing)
                        {
                            game.AddExternalSpawnedWeapon(game.Server_CreateStandaloneWeapon(cmEvent.ObserverEventWeaponId, target, 0f));
                        }

                        return;
                    }
                    default:
                        // the camera and the observed mercenary change nothing in this match
                        GameServer.SkipPayload(code, reader);
                        return;
                }
            }
        }

        // Set-up //////////////////////////////////////////////////////////////////////////////////////////////////////

        private string UserName
        {
            get
            {
                lock (backend.Users.Lock)
                {
                    return player.User.Name ?? string.Empty;
                }
            }
        }

        private void SetUp()
        {
            ConfigModel model = data.ConfigModel;
            CMArena cmArena = model.GetArenaById(arena.Id);
            Map senso = MapReader.Deserialize(map.Bytes);
            World.InitializeSearch(Math.Max(senso.Width, senso.Height));

            bool supply = mode == GameModeCode.Supply;
            int teamCount = supply ? cmArena.SupplyTeamCount : cmArena.SurvivalTeamCount;
            int teamSize = supply ? cmArena.SupplyTeamSize : cmArena.SurvivalTeamSize;
            var config = new GameConfig
            {
                TeamCount = teamCount,
                MercenaryCount = teamSize,
                World = new World(mapFile, senso, teamCount, false, rules.TileRegeneration),
                ConfigModel = model,
                GameMode = supply ? GameMode.Supply : GameMode.Survival,
                MaxItemsPerEntity = -1,
                BeginCountdown = rules.BeginCountdown * frequency,
                ServerUpdateFrequency = frequency,
                SpawnInvulnerabilityTicks = (int)(rules.SpawnInvulnerability * frequency),
                CrateEnergy = rules.CrateEnergy,
                SpecialCrateEnergy = rules.CrateEnergy,
                MinMercenaryBatteryLoot = 1,
                ParachuteDeploymentHeight = rules.DropHeight,
                ParachuteGroundHeight = 0.5f,
                ParachuteFallSpeed = rules.FallSpeed,
                ParachuteFallSpeedFast = rules.FallSpeed * 2f,
                ParachuteHorizontalSpeed = rules.FallSpeed,
                SpawnTime = cmArena.SpawnTime,
                SurvivalMaxGameTime = rules.Duration,
                SupplyMaxGameTime = rules.Duration,
                ItemChanceOnDeath = 100
            };
            game = supply
                ? new SupplyDropGame(config, rules.SupplyDropInterval * frequency, rules.RespawnTime * frequency, cmArena)
                : new SurvivalGame(config, 2 * frequency, cmArena, rules.ShrinkDamage, rules.ShrinkWarningTime, rules.ShrinkDamageInterval, rules.EventWarningTime);

            // The user's mercenary (a player), then bots of the classes open in the arena, at about the user's level
            uint userLevel = 1;
            if (!observer)
            {
                lock (backend.Users.Lock)
                {
                    UserMercenary chosen = player.User.MercenaryByClass(requestedClassId) ?? player.User.Mercenaries.First();
                    userLevel = chosen.Level;
                    user = AddMercenary(chosen.ClassId, chosen.Level, UserName);
                }
            }

            List<ModelClass> botClasses = data.Model.Classes.Where(c => c.MinArenaIndex <= arena.Index && !c.IsMystery).ToList();
            string[] names = rules.BotNames.OrderBy(_ => random.Next()).ToArray();
            for (int i = game.Mercenaries.Count; i < teamCount * teamSize; i++)
            {
                ModelClass botClass = botClasses[random.Next(botClasses.Count)];
                AddMercenary(botClass.Id, (uint)Math.Max(1, (int)userLevel + random.Next(-1, 2)), names.Length > 0 ? names[i % names.Length] : "Bot " + i);
            }

            // Teams: the model's own balancing where it applies (Survival, Supply of three a side), else taken in turn
            if (supply && game.Mercenaries.Count != 6)
            {
                int index = 0;
                foreach (Mercenary mercenary in game.Mercenaries.Values)
                {
                    mercenary.SetTeam((byte)(index++ % teamCount));
                }
            }
            else
            {
                game.AssignTeams(teamSize);
            }

            foreach (Mercenary mercenary in game.Mercenaries.Values)
            {
                mercenary.SurvivalDeploymentPoint = RandomWalkable();
            }

            Send(new Message(ServerCode.GameInfo).Byte((byte)teamCount).Byte((byte)teamSize).Int(user?.Id ?? -1));
            foreach (Mercenary mercenary in game.Mercenaries.Values)
            {
                Send(MatchMessages.MercenaryIn(mercenary));
            }

            if (user != null)
            {
                SendUserInfo();
            }

            Send(new Message(ServerCode.MatchmakingComplete).Bool(false).Byte((byte)rules.Countdown));
            game.ProcessMatchmakingComplete(mapFile, false, rules.Countdown);
            if (observer)
            {
                // the observers' room before the start: the crowd greets and bets on a team
                string crowd = rules.BotNames.Length > 0 ? rules.BotNames[random.Next(rules.BotNames.Length)] : "Observer";
                Mercenary favourite = game.Mercenaries.Values.ElementAt(random.Next(game.Mercenaries.Count));
                Send(new Message(ServerCode.ObserverCount).Int(2));
                Send(new Message(ServerCode.Chat).Str(crowd).Str("glhf"));
                Send(new Message(ServerCode.TeamBet).UInt(favourite.TeamIndex).Str(crowd).Byte((byte)Math.Max(0, data.ConfigModel.Classes.ToList().IndexOf(favourite.CmClass))).Byte(1));

                // one vote for the observers, run by the model's own action (EventVoteStart, counts, EventVoteEnd)
                game.Server_ProcessSpecialAction(null, $"trigger_goat_vote:1:{rules.EventVoteTime}:{rules.EventVoteTime}");
            }

            phase = Phase.Running;
            ticks = 0;
        }

        private Mercenary AddMercenary(string classId, uint level, string name)
        {
            CMClass cmClass = data.ConfigModel.GetClassById(classId, level);
            var mercenary = new Mercenary(Entity.GetNewId(), level, cmClass, game, name, (byte)game.Mercenaries.Count, -1);
            game.Server_SpawnMercenary(mercenary, RandomWalkable(), new Point(), 0f, 0f);
            if (mode == GameModeCode.Supply)
            {
                // Supply: the class weapon comes with its start ammo, and the mercenary lands when the game starts (the
                // model's grounded update, on which the client enables the user's fire)
                mercenary.UpdateAmmo(new Dictionary<int, int> { { mercenary.Weapon.CmWeapon.Calibre, mercenary.Weapon.CmWeapon.InitialAmmo } });
                mercenary.Grounded = false;
            }

            return mercenary;
        }

        private Point RandomWalkable()
        {
            List<(float X, float Z)> open = map.WalkableCentres();
            (float x, float z) = open[random.Next(open.Count)];
            return new Point(x, 0f, z);
        }

        // Simulation //////////////////////////////////////////////////////////////////////////////////////////////////

        private void Tick()
        {
            ticks++;
            switch (phase)
            {
                case Phase.WaitingMap:
                    if (ticks > 60 * frequency)
                    {
                        Send(new Message(ServerCode.Cancel));
                        Finish();
                    }

                    return;
                case Phase.Ended:
                    return;
            }

            ChooseForBots();
            GameState before = game.State;
            List<GameUpdate> updates = game.ServerUpdate();
            onModel?.Invoke(game);
            onModel = null;
            if (before == GameState.Countdown && game.State != GameState.Countdown)
            {
                SendGameStart();
            }

            foreach (GameUpdate update in updates)
            {
                Send(update);
            }

            if (game.State == GameState.Playing)
            {
                GameEndState end = game.CheckGameEndCondition();
                if (end == GameEndState.CountdownStarted)
                {
                    Send(new Message(ServerCode.SupplyVictoryTimerStart).Byte(game.GetWinner()).Float(10f));
                }
                else if (end == GameEndState.CountdownStopped)
                {
                    Send(new Message(ServerCode.SupplyVictoryTimerStop));
                }
                else if (end == GameEndState.GameEnded || (user != null && !user.Alive && mode == GameModeCode.Survival))
                {
                    End();
                    return;
                }
            }

            if (user != null && ticks % Math.Max(1, frequency / 2) == 0)
            {
                SendUserInfo();
            }
        }

        private void SendGameStart()
        {
            Message start = new Message(ServerCode.GameStart).Byte(0);
            foreach (Mercenary mercenary in game.Mercenaries.Values)
            {
                start.Int(mercenary.Id).Point(mercenary.Collider.Position).Float(mercenary.Angle);
            }

            Send(start);
            server.Log($"match started with {game.Mercenaries.Count} mercenaries");
            if (observer)
            {
                // the match is on: the death bet and the event trigger open
                Send(new Message(ServerCode.ActivateDeathBet));
                if (data.ConfigModel.Events.Length > 0)
                {
                    Send(new Message(ServerCode.ActivateEvents).Str(data.ConfigModel.Events[0].Id));
                }
            }
        }

        private void Send(GameUpdate update)
        {
            // A quest event goes to the user whose mercenary made it; a death settles the observer's death bet
            if (update is GameUpdate_QuestEvent quest && (quest.Mercenary != user || user == null))
            {
                return;
            }

            if (update is GameUpdate_MercenaryDead dead && dead.Mercenary != null && deathBetId != -1)
            {
                Send(MatchMessages.Write(update));
                Send(new Message(ServerCode.DeathBetResult).Str(UserName).Int(deathBetId).Bool(dead.Mercenary.Id == deathBetId));
                deathBetsWon += dead.Mercenary.Id == deathBetId ? 1u : 0u;
                deathBetId = -1;
                return;
            }

            Message message = MatchMessages.Write(update);
            if (message == null)
            {
                return;
            }

            if (update is GameUpdate_MercenaryUpdate || update is GameUpdate_ItemUpdate || update is GameUpdate_ProjectileUpdate ||
                update is GameUpdate_WeaponUpdate || update is GameUpdate_CrateUpdate)
            {
                player.SendUnreliable(message);
            }
            else
            {
                player.Send(message);
            }
        }

        private void Send(Message message) => player.Send(message);

        // The bots' choices: fire at an enemy the weapon reaches (the model's own autoaim), the special when charged,
        // else walk towards the nearest supply (in Supply) or enemy, turning aside a while after running into something
        private void ChooseForBots()
        {
            if (game.State != GameState.Playing)
            {
                return;
            }

            foreach (Mercenary bot in game.Mercenaries.Values)
            {
                if (bot == user || !bot.Alive || !bot.Grounded)
                {
                    continue;
                }

                bool special = bot.SpecialWeapon.Energy >= 1f && bot.CanFireWeapon(true);
                Weapon weapon = special ? bot.SpecialWeapon : bot.Weapon;
                float range = weapon.CmWeapon.Projectile != null ? weapon.CmWeapon.Projectile.Range : weapon.CmWeapon.MeleeRange;
                Entity target = game.GetNearestMercenary(bot.Collider.Position, bot.TeamIndex, range, !weapon.IsParabolic());
                if (target != null)
                {
                    bot.JoystickIntensity = 0f;
                    bot.RequestAim(special, target.Collider.Position.X, target.Collider.Position.Z);
                    if (bot.CanFireWeapon(special))
                    {
                        Point aim = bot.AutoaimTo(target, special);
                        bot.RequestFire(special, false, aim.X, aim.Z);
                    }

                    continue;
                }

                botTurns.TryGetValue(bot.Id, out int turn);
                if (turn > 0)
                {
                    botTurns[bot.Id] = turn - 1;
                }
                else if (bot.LastCollisionResult?.Any == true)
                {
                    bot.JoystickAngle = Normalise(bot.JoystickAngle + 90f + random.Next(180));
                    botTurns[bot.Id] = frequency;
                }
                else
                {
                    Entity goal = game.GetItems().Where(i => i.ItemType == ItemType.Supply)
                        .OrderBy(i => Point.DistanceXZ(i.Collider.Position, bot.Collider.Position)).FirstOrDefault();
                    goal ??= game.Mercenaries.Values.Where(m => m.Alive && m.TeamIndex != bot.TeamIndex)
                        .OrderBy(m => Point.DistanceXZ(m.Collider.Position, bot.Collider.Position)).FirstOrDefault();
                    Point towards = goal != null ? goal.Collider.Position : new Point(game.World.Width / 2f, 0f, game.World.Height / 2f);
                    bot.JoystickAngle = (towards - bot.Collider.Position).Angle();
                }

                bot.JoystickIntensity = 1f;
            }
        }

        // Results /////////////////////////////////////////////////////////////////////////////////////////////////////

        private void End()
        {
            phase = Phase.Ended;
            float duration = game.GetDuration();
            List<Mercenary> mercenaries = game.Mercenaries.Values.ToList();
            byte winner = game.GetWinner();
            if (mode == GameModeCode.Survival && winner == 255)
            {
                // the time ran out, or all fell together: the one alive with the most kills and energy wins, else the last to fall
                winner = mercenaries.Where(m => m.Alive).OrderByDescending(m => m.Kills).ThenByDescending(m => m.Energy)
                    .Concat(mercenaries.Where(m => !m.Alive).OrderBy(m => m.GameRank)).Select(m => m.TeamIndex).DefaultIfEmpty((byte)255).First();
            }

            // The model ranks the fallen in Survival (the last to fall best); the ones alive come first
            List<Mercenary> ranking = mercenaries.OrderBy(m => m.TeamIndex == winner ? 0 : 1).ThenBy(m => m.Alive ? 0 : 1)
                .ThenBy(m => m.Alive ? -m.Kills : m.GameRank).ToList();
            var results = new List<UserGameResultResponseData>();
            foreach (Mercenary m in mercenaries)
            {
                // ranks count from 0 (the model's GameRank, the result panel's Rank + 1, the TOP quest's rank 0)
                int rank = ranking.IndexOf(m);
                int teamRank = mode == GameModeCode.Supply ? (winner == 255 || m.TeamIndex == winner ? 0 : 1) : rank;
                int outcome = winner == 255 ? 0 : m.TeamIndex == winner ? 1 : -1;
                UserGameResultResponseData result = m == user
                    ? ApplyResult(m, rank, teamRank, outcome)
                    : new UserGameResultResponseData { UserName = m.Name, UserLevel = m.Level, MercenaryLevel = m.Level };
                result.ClassId = m.CmClass.Id;
                result.GameResult = outcome;
                result.Score = (uint)(mode == GameModeCode.Supply ? m.Supplies : m.Kills);
                result.MVP = rank == 0;
                result.TeamIndex = m.TeamIndex;
                result.MercenaryIndex = (byte)mercenaries.IndexOf(m);
                result.TeamRank = teamRank;
                result.MercenaryRank = rank;
                results.Add(result);
            }

            string json = Json.Write(new GameResultResponse { Results = results.ToArray() });
            if (deathBetId != -1)
            {
                // a bet on a mercenary still standing at the end is lost
                Send(new Message(ServerCode.DeathBetResult).Str(UserName).Int(deathBetId).Bool(false));
                deathBetId = -1;
            }

            string bets = observer ? Json.Write(ApplyBets()) : string.Empty;
            if (mode == GameModeCode.Survival && user != null)
            {
                Send(new Message(ServerCode.GameResult).Bool(true).Str(json).Bool(false).Float(duration));
                Send(new Message(ServerCode.GameEnd).Bool(true).Str(string.Empty).Str(string.Empty).Byte(winner).Float(duration));
            }
            else
            {
                Send(new Message(ServerCode.GameEnd).Bool(true).Str(json).Str(bets).Byte(winner).Float(duration));
            }

            server.Log($"match over after {duration:0.0}s, winner team {winner}");
        }

        // The user's gains: xp by rank and kills (the formula the result panel shows), gold, medals (and arena),
        // victory points and a crate for a win, quest progress
        private UserGameResultResponseData ApplyResult(Mercenary m, int rank, int teamRank, int outcome)
        {
            lock (backend.Users.Lock)
            {
                User account = player.User;
                Economy economy = backend.Economy;
                ConfigValues config = data.Config;
                DateTime now = DateTime.UtcNow;
                var before = new UserSnapshot(account);
                uint oldLevel = account.Level;
                bool won = outcome == 1;
                int position = (mode == GameModeCode.Supply ? teamRank : rank) + 1;

                int positionXp = config.PositionXp.Length == 0 ? 0 : config.PositionXp[Math.Min(position - 1, config.PositionXp.Length - 1)];
                uint xp = (uint)Math.Max(0, positionXp + config.CompleteGameXp + m.Kills * config.KillXp);
                uint soft = rules.SoftCurrencyPerKill * (uint)m.Kills +
                            (rules.SoftCurrencyByRank.Length == 0 ? 0 : rules.SoftCurrencyByRank[Math.Min(position - 1, rules.SoftCurrencyByRank.Length - 1)]);
                int medals = won ? rules.MedalsWin : outcome == 0 ? 0 : rules.MedalsLoss;

                account.Games++;
                economy.AddUserXp(account, xp);
                account.SoftCurrency += soft;
                uint oldMedals = account.Medals;
                economy.AddMedals(account, medals);
                int medalChange = (int)account.Medals - (int)oldMedals;
                UserMercenary mercenary = account.MercenaryByClass(m.CmClass.Id);
                if (mercenary != null)
                {
                    mercenary.Medals = (uint)Math.Max(0, (int)mercenary.Medals + medals);
                }

                var rewards = new List<UserReward>();
                uint victoryPoints = 0;
                if (won)
                {
                    bool victoryPending = account.Rewards.Any(r => r.Type == "victory");
                    bool cooling = account.VictoryRewardDate != DateTime.MinValue && account.VictoryRewardDate.AddMilliseconds(config.VictoryRewardTimeout) > now;
                    if (!victoryPending && !cooling)
                    {
                        victoryPoints = 1;
                        account.VictoryRewardPoints++;
                        if (account.VictoryRewardPoints >= config.VictoryRewardPoints)
                        {
                            rewards.Add(economy.AddReward(account, data.Rules.VictoryRewardId, now));
                        }
                    }

                    if (account.Rewards.Count(r => r.Type == "default") < data.Rules.MaxDefaultRewards && data.Rules.WinRewardIds.Length > 0)
                    {
                        rewards.Add(economy.AddReward(account, data.Rules.WinRewardIds[random.Next(data.Rules.WinRewardIds.Length)], now));
                    }
                }

                int finished = economy.ProgressQuests(account, "PLAY", 1)
                               + economy.ProgressQuests(account, "WIN", won ? 1u : 0u)
                               + economy.ProgressQuests(account, "TOP", rank == 0 ? 1u : 0u)
                               + economy.ProgressQuests(account, "KILL", (uint)m.Kills, q => q.Template.RequiredClassIds.Length == 0 || q.Template.RequiredClassIds.Contains(m.CmClass.Id))
                               + economy.ProgressQuests(account, "SPECIAL", (uint)m.Specials)
                               + economy.ProgressQuests(account, "MEDAL", (uint)Math.Max(0, medalChange));
                foreach (UserQuest quest in account.Quests.Where(q => q.Template.Type == "WEAPON_KILL").ToList())
                {
                    uint weaponKills = (uint)m.WeaponKills.Where(k => quest.Template.RequiredWeaponIds.Contains(k.Key)).Sum(k => k.Value);
                    finished += economy.ProgressQuests(account, "WEAPON_KILL", weaponKills, q => q == quest);
                }

                backend.Users.Save();
                return new UserGameResultResponseData
                {
                    UserId = account.Id,
                    UserName = account.Name,
                    UserXp = account.Xp,
                    UserLevel = account.Level,
                    UserMedals = account.Medals,
                    MercenaryLevel = m.Level,
                    UserXpIncrement = xp,
                    UserLevelIncrement = account.Level - oldLevel,
                    MedalIncrement = medalChange,
                    VictoryRewardPointIncrement = victoryPoints,
                    SoftCurrencyIncrement = soft,
                    QuestCompleteCount = finished,
                    Mercenaries = mercenary == null ? Array.Empty<MercenaryMedalData>()
                        : new[] { new MercenaryMedalData { ClassId = mercenary.ClassId, Medals = mercenary.Medals, MedalChange = medals } },
                    Rewards = rewards.Where(r => r != null).Select(RewardData.From).ToArray(),
                    UserUpdateData = before.Diff(account)
                };
            }
        }

        // The observer's gains: soft currency for each death bet won
        private object ApplyBets()
        {
            lock (backend.Users.Lock)
            {
                User account = player.User;
                var before = new UserSnapshot(account);
                uint soft = rules.DeathBetSoftCurrency * deathBetsWon;
                account.SoftCurrency += soft;
                backend.Users.Save();
                return new
                {
                    UserId = account.Id,
                    UserName = account.Name,
                    TeamBet = false,
                    TotalTeamBets = 0u,
                    DeathBets = deathBets,
                    DeathBetsWin = deathBetsWon,
                    SoftCurrencyIncrement = soft,
                    QuestCompleteCount = 0,
                    UserUpdateData = before.Diff(account)
                };
            }
        }

        private void Finish()
        {
            phase = Phase.Ended;
            stop.Cancel();
            player.Match = null;
            player.Close();
        }

        // Messages ////////////////////////////////////////////////////////////////////////////////////////////////////

        private void SendUserInfo()
        {
            Message info = new Message(ServerCode.UserMercenaryInfo).Float(user.Energy).Float(user.MaxEnergy).Float(user.Armor).Float(user.MaxArmor)
                .Float(user.Weapon.Energy).Float(user.SpecialWeapon.Energy).Int(user.CurrentAmmoAmount.Count);
            foreach (KeyValuePair<int, int> ammo in user.CurrentAmmoAmount)
            {
                info.Int(ammo.Key).Int(ammo.Value);
            }

            player.SendUnreliable(info);
        }

        private static Point ReadPoint(BinaryReader reader) => new Point(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        private static float Normalise(float angle) => ((angle % 360f) + 360f) % 360f;
    }
}
