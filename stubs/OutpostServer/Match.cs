// Stand-in for the Outpost backend (game server not rebuilt): one plain match for one client, against bots, at the
// config's ServerUpdateFrequency. Flow (one message per batch):
//   MatchmakingRequest(u8 GameMode, u8 GameUserMode, str classId) -> LevelInfo(str arenaId, str mapFile); the client
//   loads the map from /static/maps and sends Ready -> GameInfo(u8 teams, u8 mercenaries, i32 user mercenary id or -1),
//   MercenaryIn x N, UserMercenaryInfo, MatchmakingComplete(bool false, u8 countdown); during the countdown a Survival
//   player may send DeploymentPosition (echoed) -> GameStart(u8 0, N x (i32 id, Point, f32 angle)), in Survival
//   MercenaryGrounded(false) for all (they drop by parachute), GameResume -> each tick MercenaryUpdate per mercenary
//   (unreliable), UserMercenaryInfo twice a second; joystick updates move the user's mercenary, fire commands hit the
//   enemy at the target (MercenaryEffect "damage", WeaponFire, MercenaryDead, QuestEvent); bots wander and shoot the
//   nearest enemy in range -> the match ends when one mercenary (Survival) or one team (Supply) is left, when the user's
//   mercenary dies, or at the time limit: the results are applied to the user (xp, gold, medals, arena, victory points,
//   a crate for a win, quest progress) and sent as GameResult (Survival player) and GameEnd, then the socket is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OutpostServer
{
    internal sealed class Match
    {
        private enum Phase
        {
            WaitingMap,
            Countdown,
            Playing,
            Ended
        }

        private sealed class Merc
        {
            public int Id, DeathOrder, Kills, Specials;
            public string ClassId, Name;
            public uint Level;
            public byte Team;
            public bool IsUser, Alive = true, Grounded = true, Moving, FastFall;
            public float X, Y, Z, Angle, MoveAngle, Speed, Energy, MaxEnergy;
            public float FireCooldown, SpecialCharge, BotTurnTimer;
            public int Ammo, MaxAmmo;
            public ModelClass Class;
            public ModelWeapon Weapon, SpecialWeapon;
            public readonly Dictionary<string, int> WeaponKills = new Dictionary<string, int>();
            public int WeaponEntityId => 1000 + Id * 2;
            public int SpecialWeaponEntityId => 1001 + Id * 2;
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
        private readonly GameMap map;
        private readonly int frequency;
        private readonly Random random = new Random();
        private readonly List<Merc> mercs = new List<Merc>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        private Phase phase = Phase.WaitingMap;
        private Merc user;
        private int teamCount, ticks, deaths;
        private (float X, float Z)? deployPoint;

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

            string mapFile = mode == GameModeCode.Supply ? arena.SupplyMapPath : arena.SurvivalMapPath;
            if (!data.Maps.TryGetValue(mapFile, out map))
            {
                mapFile = data.Maps.Keys.First(k => k != "training.map");
                map = data.Maps[mapFile];
            }

            server.Log($"match {mode} {userMode} in {arena.Id} on {mapFile}");
            player.Send(new Message(ServerCode.LevelInfo).Str(arena.Id).Str(mapFile));
            Task.Run(LoopAsync);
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
                            user.Moving = value > 0 && state != 2;
                            user.MoveAngle = Normalise((64 - angle) * 360f / 255f);
                        }

                        return;
                    }
                    case ClientCode.UserControlUpdate:
                    {
                        byte control = reader.ReadByte(), state = reader.ReadByte();
                        if (user != null && control == 7)
                        {
                            user.FastFall = state == 1;
                        }

                        return;
                    }
                    case ClientCode.UserInputFire:
                    {
                        bool special = reader.ReadBoolean(), autoaim = reader.ReadBoolean();
                        float x = reader.ReadSingle(), y = reader.ReadSingle(), z = reader.ReadSingle();
                        if (phase == Phase.Playing && user != null && user.Alive && user.Grounded)
                        {
                            Fire(user, special, autoaim, x, z);
                        }

                        return;
                    }
                    case ClientCode.UserInputFireUpdate:
                    {
                        reader.ReadBoolean();
                        float x = reader.ReadSingle();
                        reader.ReadSingle();
                        float z = reader.ReadSingle();
                        if (phase == Phase.Playing && user != null && user.Alive && !user.Moving)
                        {
                            user.Angle = AngleTo(user, x, z);
                        }

                        return;
                    }
                    case ClientCode.DeploymentPosition:
                    {
                        float x = reader.ReadSingle(), y = reader.ReadSingle(), z = reader.ReadSingle();
                        if (phase == Phase.Countdown && mode == GameModeCode.Survival && user != null)
                        {
                            deployPoint = map.NearestWalkable(x, z);
                            Broadcast(new Message(ServerCode.DeploymentPosition).Int(user.Id).Point(deployPoint.Value.X, 0, deployPoint.Value.Z));
                        }

                        return;
                    }
                    default:
                        // camera, observer bets, votes and event triggers change nothing in this match
                        GameServer.SkipPayload(code, reader);
                        return;
                }
            }
        }

        // Set-up //////////////////////////////////////////////////////////////////////////////////////////////////////

        private void SetUp()
        {
            User account = player.User;
            List<ModelClass> botClasses = data.Model.Classes.Where(c => c.MinArenaIndex <= arena.Index && !c.IsMystery).ToList();
            string[] names = rules.BotNames.OrderBy(_ => random.Next()).ToArray();
            uint userLevel = 1;

            if (!observer)
            {
                lock (backend.Users.Lock)
                {
                    UserMercenary chosen = account.MercenaryByClass(requestedClassId) ?? account.Mercenaries.First();
                    userLevel = chosen.Level;
                    user = NewMerc(chosen.ClassId, chosen.Level, string.IsNullOrEmpty(account.Name) ? "Player" : account.Name);
                    user.IsUser = true;
                }
            }

            int bots;
            if (mode == GameModeCode.Supply)
            {
                teamCount = 2;
                int size = Math.Max(1, rules.SupplyTeamSize);
                bots = 2 * size - (user != null ? 1 : 0);
            }
            else
            {
                bots = rules.SurvivalBots + (user != null ? 0 : 1);
                teamCount = bots + (user != null ? 1 : 0);
            }

            for (int i = 0; i < bots; i++)
            {
                ModelClass cmClass = botClasses[random.Next(botClasses.Count)];
                NewMerc(cmClass.Id, (uint)Math.Max(1, (int)userLevel + random.Next(-1, 2)), names.Length > 0 ? names[i % names.Length] : "Bot " + (i + 1));
            }

            for (int i = 0; i < mercs.Count; i++)
            {
                Merc m = mercs[i];
                m.Team = mode == GameModeCode.Supply ? (byte)(i % 2) : (byte)i;
                (m.X, m.Z) = SpawnPoint(m.Team);
                m.Angle = random.Next(360);
            }

            player.Send(new Message(ServerCode.GameInfo).Byte((byte)teamCount).Byte((byte)mercs.Count).Int(user?.Id ?? -1));
            foreach (Merc m in mercs)
            {
                player.Send(MercenaryIn(m));
            }

            if (user != null)
            {
                SendUserInfo();
            }

            player.Send(new Message(ServerCode.MatchmakingComplete).Bool(false).Byte((byte)rules.Countdown));
            phase = Phase.Countdown;
            ticks = 0;
        }

        private Merc NewMerc(string classId, uint level, string name)
        {
            ModelClass cmClass = data.Model.Class(classId);
            var m = new Merc
            {
                Id = mercs.Count + 1,
                ClassId = classId,
                Level = level,
                Name = name,
                Class = cmClass,
                Weapon = data.Model.Weapon(cmClass.WeaponId) ?? data.Model.Weapon("punch"),
                SpecialWeapon = data.Model.Weapon(cmClass.SpecialWeaponId)
            };
            m.MaxEnergy = m.Energy = data.Model.LevelValue("Classes", classId, "Energy", level, cmClass.Energy);
            m.MaxAmmo = m.Ammo = Math.Max(0, m.Weapon.InitialAmmo);
            mercs.Add(m);
            return m;
        }

        private (float, float) SpawnPoint(byte team)
        {
            MapArea area = map.SpawnAreas.FirstOrDefault(a => a.TeamIndex == team);
            if (mode == GameModeCode.Supply && area != null)
            {
                for (int attempt = 0; attempt < 50; attempt++)
                {
                    float x = area.Position[0] + (float)random.NextDouble() * area.Size[0];
                    float z = area.Position[2] + (float)random.NextDouble() * area.Size[2];
                    if (map.IsWalkable(x, z))
                    {
                        return (x, z);
                    }
                }
            }

            List<(float X, float Z)> open = map.WalkableCentres();
            return open[random.Next(open.Count)];
        }

        private void Start()
        {
            if (user != null && deployPoint != null)
            {
                (user.X, user.Z) = deployPoint.Value;
            }

            Message start = new Message(ServerCode.GameStart).Byte(0);
            foreach (Merc m in mercs)
            {
                if (mode == GameModeCode.Survival)
                {
                    m.Y = rules.DropHeight;
                    m.Grounded = false;
                }

                start.Int(m.Id).Point(m.X, m.Y, m.Z).Float(m.Angle);
            }

            player.Send(start);
            if (mode == GameModeCode.Survival)
            {
                foreach (Merc m in mercs)
                {
                    player.Send(new Message(ServerCode.MercenaryGrounded).Int(m.Id).Bool(false));
                }
            }

            player.Send(new Message(ServerCode.GameResume));
            phase = Phase.Playing;
            ticks = 0;
            server.Log($"match started with {mercs.Count} mercenaries");
        }

        // Simulation //////////////////////////////////////////////////////////////////////////////////////////////////

        private void Tick()
        {
            ticks++;
            float dt = 1f / frequency;
            switch (phase)
            {
                case Phase.WaitingMap:
                    if (ticks > 60 * frequency)
                    {
                        player.Send(new Message(ServerCode.Cancel));
                        Finish();
                    }

                    return;
                case Phase.Countdown:
                    if (ticks >= rules.Countdown * frequency)
                    {
                        Start();
                    }

                    return;
                case Phase.Ended:
                    if (ticks > 3 * frequency)
                    {
                        Finish();
                    }

                    return;
            }

            foreach (Merc m in mercs.Where(m => m.Alive))
            {
                if (!m.Grounded)
                {
                    m.Y -= (m.FastFall ? 2f : 1f) * rules.FallSpeed * dt;
                    if (m.Y <= 0)
                    {
                        m.Y = 0;
                        m.Grounded = true;
                        Broadcast(new Message(ServerCode.MercenaryGrounded).Int(m.Id).Bool(true));
                    }
                }

                if (!m.IsUser)
                {
                    Think(m, dt);
                }

                float fromX = m.X, fromZ = m.Z;
                if (m.Moving)
                {
                    m.Angle = m.MoveAngle;
                    Step(m, m.Class.ForwardSpeed * dt);
                }

                m.Speed = (float)Math.Sqrt((m.X - fromX) * (m.X - fromX) + (m.Z - fromZ) * (m.Z - fromZ));
                m.FireCooldown = Math.Max(0, m.FireCooldown - dt);
                if (m.FireCooldown <= 0 && m.MaxAmmo > 0 && m.Ammo == 0)
                {
                    m.Ammo = m.MaxAmmo;   // reloaded
                }

                m.SpecialCharge = Math.Min(1f, m.SpecialCharge + dt / Math.Max(1f, rules.SpecialChargeTime));
                Message update = new Message(ServerCode.MercenaryUpdate).Int(m.Id);
                EntityInfo(update, m, m.X - fromX, m.Z - fromZ).Float(0f);
                player.SendUnreliable(update);
            }

            if (user != null && ticks % Math.Max(1, frequency / 2) == 0)
            {
                SendUserInfo();
            }

            CheckEnd();
        }

        // A bot walks about, heads for the nearest enemy it sees and shoots it when in range
        private void Think(Merc bot, float dt)
        {
            Merc target = mercs.Where(o => o.Alive && o.Team != bot.Team && o.Grounded)
                .OrderBy(o => Distance(bot, o.X, o.Z)).FirstOrDefault();
            float distance = target == null ? float.MaxValue : Distance(bot, target.X, target.Z);
            bot.BotTurnTimer -= dt;

            if (target != null && distance <= rules.BotFireRange && bot.Grounded)
            {
                bot.Moving = false;
                bot.Angle = AngleTo(bot, target.X, target.Z);
                if (bot.FireCooldown <= 0)
                {
                    Fire(bot, false, true, target.X, target.Z);
                    bot.FireCooldown += bot.Weapon.FiringDuration * 3f;   // bots shoot slower than players
                }

                return;
            }

            bot.Moving = true;
            if (target != null && distance < 12f)
            {
                bot.MoveAngle = AngleTo(bot, target.X, target.Z);
            }
            else if (bot.BotTurnTimer <= 0)
            {
                bot.MoveAngle = random.Next(360);
                bot.BotTurnTimer = 2f + (float)random.NextDouble() * 2f;
            }
        }

        // Moves along the angle; against a wall it slides along one axis, or stops (and a bot turns)
        private void Step(Merc m, float distance)
        {
            double radians = m.Angle * Math.PI / 180.0;
            float dx = (float)(Math.Cos(radians) * distance), dz = (float)(Math.Sin(radians) * distance);
            if (map.IsWalkable(m.X + dx, m.Z + dz))
            {
                m.X += dx;
                m.Z += dz;
            }
            else if (map.IsWalkable(m.X + dx, m.Z))
            {
                m.X += dx;
            }
            else if (map.IsWalkable(m.X, m.Z + dz))
            {
                m.Z += dz;
            }
            else if (!m.IsUser)
            {
                m.BotTurnTimer = 0;
            }
        }

        private void Fire(Merc shooter, bool special, bool autoaim, float x, float z)
        {
            ModelWeapon weapon = special ? shooter.SpecialWeapon : shooter.Weapon;
            if (weapon == null)
            {
                return;
            }

            if (special)
            {
                if (shooter.SpecialCharge < 1f)
                {
                    return;
                }

                shooter.SpecialCharge = 0;
                shooter.Specials++;
            }
            else
            {
                if (shooter.FireCooldown > 0 || (shooter.MaxAmmo > 0 && shooter.Ammo <= 0))
                {
                    return;
                }

                shooter.FireCooldown = Math.Max(0.1f, weapon.FiringDuration);
                if (shooter.MaxAmmo > 0 && --shooter.Ammo == 0)
                {
                    shooter.FireCooldown += weapon.ReloadDuration;
                }
            }

            shooter.Angle = AngleTo(shooter, x, z);
            Broadcast(new Message(ServerCode.WeaponFire).Int(shooter.Id).Int(special ? shooter.SpecialWeaponEntityId : shooter.WeaponEntityId)
                .Bool(false).Float(0f).Bool(true));
            float damage = data.Model.WeaponDamage(weapon.Id, shooter.Level) * (shooter.IsUser ? 1f : rules.BotDamageFactor);

            if (special)
            {
                if (shooter.IsUser)
                {
                    player.Send(new Message(ServerCode.QuestEvent).Byte(3).Str(weapon.Id));
                }

                float blast = damage > 0 ? damage : rules.SpecialDamage;
                foreach (Merc hit in mercs.Where(o => o.Alive && o.Team != shooter.Team && Distance(o, x, z) <= rules.SpecialRadius).ToList())
                {
                    Hit(hit, blast, shooter, weapon.Id, true);
                }

                return;
            }

            // a shot reaches its projectile's range (a melee weapon its reach)
            ModelProjectile projectile = string.IsNullOrEmpty(weapon.ProjectileId) ? null : data.Model.Projectile(weapon.ProjectileId);
            float range = projectile != null && projectile.Range > 0 ? projectile.Range : weapon.MaxRadius > 0 ? weapon.MaxRadius : 8f;
            float aimRadius = autoaim ? Math.Max(rules.HitRadius, weapon.AutoaimRadius) : rules.HitRadius;
            Merc target = mercs.Where(o => o.Alive && o.Team != shooter.Team && Distance(o, x, z) <= aimRadius && Distance(shooter, o.X, o.Z) <= range)
                .OrderBy(o => Distance(o, x, z)).FirstOrDefault();
            if (target != null)
            {
                Hit(target, damage, shooter, weapon.Id, false);
            }
        }

        private void Hit(Merc target, float damage, Merc shooter, string weaponId, bool special)
        {
            if (damage <= 0 || !target.Alive)
            {
                return;
            }

            target.Energy = Math.Max(0, target.Energy - damage);
            shooter.SpecialCharge = Math.Min(1f, shooter.SpecialCharge + 0.1f);
            Broadcast(new Message(ServerCode.MercenaryEffect).Int(target.Id).Str("damage").Int((int)Math.Round(damage)));
            if (target.Energy > 0)
            {
                return;
            }

            target.Alive = false;
            target.Moving = false;
            target.DeathOrder = ++deaths;
            shooter.Kills++;
            shooter.WeaponKills[weaponId] = shooter.WeaponKills.TryGetValue(weaponId, out int kills) ? kills + 1 : 1;
            Broadcast(new Message(ServerCode.MercenaryDead).Int(target.Id).Int(shooter.Id).Float(0f).Point(target.X, target.Y, target.Z));
            if (shooter.IsUser)
            {
                player.Send(new Message(ServerCode.QuestEvent).Byte(0).Str(weaponId).Bool(special));
            }

            if (target.IsUser)
            {
                SendUserInfo();
            }

            server.Log($"{target.Name} killed by {shooter.Name}");
        }

        private void CheckEnd()
        {
            List<Merc> alive = mercs.Where(m => m.Alive).ToList();
            bool timeUp = ticks >= rules.Duration * frequency;
            bool over = mode == GameModeCode.Supply ? alive.Select(m => m.Team).Distinct().Count() <= 1 : alive.Count <= 1;
            if (over || timeUp || (user != null && !user.Alive))
            {
                End();
            }
        }

        // Results /////////////////////////////////////////////////////////////////////////////////////////////////////

        private void End()
        {
            phase = Phase.Ended;
            float duration = ticks / (float)frequency;
            ticks = 0;

            // Survival: the ones alive first (most kills, most energy), then the dead, last to fall first
            List<Merc> ranking = mercs.OrderByDescending(m => m.Alive).ThenByDescending(m => m.Alive ? m.Kills : m.DeathOrder)
                .ThenByDescending(m => m.Energy).ToList();
            byte winner;
            if (mode == GameModeCode.Supply)
            {
                var teams = Enumerable.Range(0, teamCount).Select(t => (Team: (byte)t,
                    Alive: mercs.Count(m => m.Team == t && m.Alive), Kills: mercs.Where(m => m.Team == t).Sum(m => m.Kills))).ToList();
                var best = teams.OrderByDescending(t => t.Alive).ThenByDescending(t => t.Kills).ToList();
                winner = best[0].Alive == best[1].Alive && best[0].Kills == best[1].Kills ? (byte)255 : best[0].Team;
            }
            else
            {
                winner = ranking[0].Team;
            }

            var results = new List<UserGameResultResponseData>();
            foreach (Merc m in mercs)
            {
                int rank = ranking.IndexOf(m) + 1;
                int teamRank = mode == GameModeCode.Supply ? (winner == 255 || m.Team == winner ? 1 : 2) : rank;
                int outcome = winner == 255 ? 0 : m.Team == winner ? 1 : -1;
                UserGameResultResponseData result = m.IsUser
                    ? ApplyResult(m, rank, teamRank, outcome)
                    : new UserGameResultResponseData { UserName = m.Name, UserLevel = m.Level, MercenaryLevel = m.Level };
                result.ClassId = m.ClassId;
                result.GameResult = outcome;
                result.Score = (uint)m.Kills;
                result.MVP = rank == 1;
                result.TeamIndex = m.Team;
                result.MercenaryIndex = (byte)(m.Id - 1);
                result.TeamRank = teamRank;
                result.MercenaryRank = rank;
                results.Add(result);
            }

            string json = Json.Write(new GameResultResponse { Results = results.ToArray() });
            if (mode == GameModeCode.Survival && user != null)
            {
                player.Send(new Message(ServerCode.GameResult).Bool(true).Str(json).Bool(false).Float(duration));
                player.Send(new Message(ServerCode.GameEnd).Bool(true).Str(string.Empty).Str(string.Empty).Byte(winner).Float(duration));
            }
            else
            {
                player.Send(new Message(ServerCode.GameEnd).Bool(true).Str(json).Str(string.Empty).Byte(winner).Float(duration));
            }

            server.Log($"match over after {duration:0.0}s, winner team {winner}");
        }

        // The user's gains: xp by rank and kills (the formula the result panel shows), gold, medals (and arena),
        // victory points and a crate for a win, quest progress
        private UserGameResultResponseData ApplyResult(Merc m, int rank, int teamRank, int outcome)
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
                int position = mode == GameModeCode.Supply ? teamRank : rank;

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
                UserMercenary mercenary = account.MercenaryByClass(m.ClassId);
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
                               + economy.ProgressQuests(account, "TOP", position <= 3 ? 1u : 0u)
                               + economy.ProgressQuests(account, "KILL", (uint)m.Kills, q => q.Template.RequiredClassIds.Length == 0 || q.Template.RequiredClassIds.Contains(m.ClassId))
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

        private void Finish()
        {
            phase = Phase.Ended;
            stop.Cancel();
            player.Match = null;
            player.Close();
        }

        // Messages ////////////////////////////////////////////////////////////////////////////////////////////////////

        private Message MercenaryIn(Merc m)
        {
            Message message = new Message(ServerCode.MercenaryIn).Int(m.Id).UInt(m.Level).Byte(m.Team).Str(m.ClassId).Str(m.Name);
            return EntityInfo(message, m, 0, 0).Int(m.WeaponEntityId).Int(m.SpecialWeaponEntityId).Bool(true);
        }

        // Angle, position, target position (where it will be next tick), maximum speed, current linear speed; speeds per
        // tick, as the client's model keeps them (the class's ForwardSpeed is per second)
        private Message EntityInfo(Message message, Merc m, float dx, float dz) =>
            message.Float(m.Angle).Point(m.X, m.Y, m.Z).Point(m.X + dx, m.Y, m.Z + dz).Float(m.Class.ForwardSpeed / frequency).Float(m.Speed);

        private void SendUserInfo()
        {
            float weaponCharge = user.FireCooldown <= 0 ? 1f : 1f - Math.Min(1f, user.FireCooldown / Math.Max(0.1f, user.Weapon.FiringDuration + user.Weapon.ReloadDuration));
            Message info = new Message(ServerCode.UserMercenaryInfo)
                .Float(user.Energy).Float(user.MaxEnergy).Float(0f).Float(100f).Float(weaponCharge).Float(user.SpecialCharge);
            if (user.MaxAmmo > 0)
            {
                info.Int(1).Int(user.Weapon.Calibre).Int(user.Ammo);
            }
            else
            {
                info.Int(0);
            }

            player.SendUnreliable(info);
        }

        private void Broadcast(Message message) => player.Send(message);

        private static float Distance(Merc m, float x, float z) => (float)Math.Sqrt((m.X - x) * (m.X - x) + (m.Z - z) * (m.Z - z));

        private static float AngleTo(Merc m, float x, float z) => Normalise((float)(Math.Atan2(z - m.Z, x - m.X) * 180.0 / Math.PI));

        private static float Normalise(float angle) => ((angle % 360f) + 360f) % 360f;
    }
}
