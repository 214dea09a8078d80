using System;
using System.Linq;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Game.Message;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI.Components;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Outpost.Tests.Match
{
    // Matchmaking against the game-server stand-in, the networked match on the shared model, the end.
    public class MatchTests
    {
        // A bootstrapped user enters the Game scene in that mode, as the menu's play buttons send it; the match is short
        private static OutpostRun Enter(GameMode mode, GameUserMode userMode, int duration = 6)
        {
            OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();
            // The rules are shortened before the scene switch, so the match that matchmaking sets
            // up uses them.
            run.Backend.Data.Rules.Match.Countdown = 1;
            run.Backend.Data.Rules.Match.Duration = duration;
            run.Backend.Data.Rules.Match.DropHeight = 1f;
            Host.Call(() => OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(mode, userMode)));
            return run;
        }

        [Fact]
        public void MatchmakingCompletesWithTheArenaMapAndTeams()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Supply, GameUserMode.Player);
            bool started = false;
            // Subscribed before any frame runs, so the start event cannot pass unseen.
            EventManager.On(MatchmakingManager.EventMatchmakingStarted, (source, data0, data1) => started = true);
            // This relies on the state order: Matched or any later state ends the wait.
            run.RunUntil(() => GameController.Instance != null && GameController.Instance.State >= GameControllerState.Matched, "the matchmaking", 30f);

            // game/server, connect, handshake and auth, request, arena and map, ready, team info: the game is set up with them
            GameController controller = GameController.Instance;
            Assert.True(started);
            Assert.Equal("sandy_beach", controller.CMArena.Id);
            Assert.Equal((32, 32), (controller.GameMap.Width, controller.GameMap.Height));
            Assert.Equal("sandy_beach.map", controller.Game.World.MapName);
            Assert.Equal((2, 2), (controller.Game.TeamCount, controller.Game.MercenaryCount));
            // The mercenaries arrive after the Matched state, so the test waits for them rather
            // than asserting.
            run.RunUntil(() => controller.Game.Mercenaries.Count == 4 && controller.HasUserMercenary, "the mercenaries");
            // Two per team, and the user's team counts the user.
            Assert.Equal(2, controller.Game.Mercenaries.Values.Count(m => m.TeamIndex == controller.UserMercenary.TeamIndex));
        }

        [Fact]
        public void MatchmakingRefusedAuthenticationGoesBackToMainWithTheErrorPopup()
        {
            if (Isolated.Run(this)) return;
            OutpostRun run = OutpostRun.Start();
            using (run)
            {
                run.RunUntilBootstrapped();
                // The token is spoiled only after bootstrap has authenticated with the good one,
                // so only the game server's auth is refused.
                run.Backend.Users.Get(AppUser.Instance.Id).Token = "stale";
                Host.Call(() => OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(GameMode.Survival, GameUserMode.Player)));
                // The test first waits to be in Game. Otherwise the next wait could end at once
                // while still in Main, before the Game controller exists.
                run.RunUntil(() => GameController.Instance != null, "the Game scene");
                run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Main && GameController.Instance == null, "the return to Main", 30f);
                Assert.Equal(GameControllerExitMode.Network, ((MainSceneData) OutpostModel.LoadSceneData).GameControllerExitMode);
                run.RunUntil(() => OutpostRun.Find<PopupView>() != null, "the error popup");
            }
        }

        [Fact]
        public void ObserverVotesAndBetsOnDeathsAndIsPaid()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Survival, GameUserMode.Observer, 4);
            // The vote must end within the 4 second match, so the camera gets a winner to follow.
            run.Backend.Data.Rules.Match.EventVoteTime = 2;
            run.RunUntil(() => GameController.Instance != null && GameController.Instance.State == GameControllerState.Started, "the match start", 30f);
            GameController controller = GameController.Instance;
            Assert.False(controller.HasUserMercenary);
            object betResult = null;
            // Subscribed before the bet is placed, so the result is caught when it comes.
            EventManager.On(ObserverMessageProcessor.EventDeathBetResult, (source, data0, data1) => betResult = data0);

            // The crowd's team bet shows; the model's vote opens and the observer's vote is counted
            BetPanelView bets = OutpostRun.Find<GameUIView>().ObserverView.BetPanelView;
            // Summed over all teams, so exactly one crowd bet is on the panel, whichever team
            // holds it.
            Assert.Equal(1u, (uint) Enumerable.Range(0, controller.Game.TeamCount).Sum(t => bets.GetTeamBetCount((uint) t)));
            run.RunUntil(() => OutpostRun.Find<EventVotePopupView>() != null && OutpostRun.Find<EventVotePopupView>().Active, "the vote");
            EventVotePopupView vote = OutpostRun.Find<EventVotePopupView>();
            Host.Call(() => vote.transform.Find("mercenary0Button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
            run.RunUntil(() => vote.transform.Find("mercenary0VoteCountText").GetComponent<TMPro.TMP_Text>().text == "1", "the vote counted");

            // The camera follows the vote's winner; the observer arms the death bet and touches its head where the camera
            // shows it (a mercenary in front may hide its feet)
            Pellabex.Outpost.Game.View.MercenaryView target = ShownMercenary(run);
            ArmDeathBet(run);
            // The point is 1.5 units up the mercenary, at its head.
            Touch(() => OnScreen(target.transform.position + Vector3.up * 1.5f));
            run.RunUntil(() => target.HasDeathBet, "the bet's marker");
            // Then its event falls where it touches, on parts the client pools (no missing prefab below)
            Host.Call(() => OutpostRun.Find<GameUIView>().ObserverView.transform.Find("eventTriggerButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
            Touch(() => OnScreen(target.transform.position));
            // The balance is read before the result, so the assertion checks only what this bet
            // paid.
            uint soft = AppUser.Instance.SoftCurrency;
            run.RunUntil(() => OutpostRun.Find<NewSurvivalGameResultPanelView>() != null, "the result", 30f);
            // Unboxing throws here if the death bet result never arrived before the result panel.
            bool won = (bool) betResult;
            Assert.Equal(soft + (won ? run.Backend.Data.Rules.Match.DeathBetSoftCurrency : 0u), AppUser.Instance.SoftCurrency);
            Assert.DoesNotContain(run.Log, line => line.StartsWith("Error"));
        }

        [Fact]
        public void ObserversTouchOnNoMercenaryPlacesNoBet()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Survival, GameUserMode.Observer, 30);
            run.Backend.Data.Rules.Match.EventVoteTime = 1;
            ShownMercenary(run);
            ArmDeathBet(run);

            // The middle of the screen's quarter farthest from every mercenary: the ray meets none of them
            Pellabex.Outpost.Game.View.MercenaryView[] views = OutpostRun.FindAll<Pellabex.Outpost.Game.View.MercenaryView>();
            // These are the centres of the four quarters of a 1920 by 1080 screen: 480 = 1920 / 4,
            // 1440 = 3 × 480, 270 = 1080 / 4, 810 = 3 × 270.
            Touch(() => new[] { new Vector2(480, 270), new Vector2(1440, 270), new Vector2(480, 810), new Vector2(1440, 810) }
                .OrderByDescending(p => views.Min(v => (p - OnScreen(v.transform.position)).sqrMagnitude)).First());
            run.RunFor(1f);
            // The bet stays armed because the touch met no one.
            Assert.True(GameController.Instance.IsDeathBetActive);
            Assert.DoesNotContain(views, v => v.HasDeathBet);
        }

        // The mercenary the observer's camera follows once the vote has ended (its winner)
        private static Pellabex.Outpost.Game.View.MercenaryView ShownMercenary(OutpostRun run)
        {
            // `== true` also covers a null camera instance while the scene loads.
            run.RunUntil(() => Pellabex.Outpost.Game.Camera.GameCamera.Instance?.HasTarget == true, "the camera on the vote's winner", 30f);
            return Pellabex.Outpost.Game.Camera.GameCamera.Instance.TargetTransform.GetComponent<Pellabex.Outpost.Game.View.MercenaryView>();
        }

        // The observer's death bet button, once the server opened it
        private static void ArmDeathBet(OutpostRun run)
        {
            var button = OutpostRun.Find<GameUIView>().ObserverView.transform.Find("deathBetButton").GetComponent<UnityEngine.UI.Button>();
            // The button turns interactable only once the server opens the bet.
            run.RunUntil(() => button.interactable, "the death bet button");
            Host.Call(() => button.onClick.Invoke());
            // The click arms the bet at once, before any frame runs.
            Assert.True(GameController.Instance.IsDeathBetActive);
        }

        private static Vector2 OnScreen(Vector3 position) => Pellabex.Outpost.Game.Camera.GameCamera.Instance.UnityCamera.WorldToScreenPoint(position);

        // A finger on that point of the screen for a frame, as Player's device puts it
        private static void Touch(Func<Vector2> point)
        {
            // The point is computed inside the call, with the camera as it is on that frame.
            Host.Call(() => Player.Device.Touch(point(), System.IO.TextWriter.Null));
            // One step, so the game sees the finger down for a frame before the release.
            Host.Step();
            Host.Call(Player.Device.Release);
        }

        [Fact]
        public void SurvivalMatchRunsToItsResultAndBackToMain()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Survival, GameUserMode.Player);
            run.RunUntil(() => GameController.Instance != null && GameController.Instance.State == GameControllerState.Started, "the match start", 30f);
            GameController controller = GameController.Instance;
            Assert.Equal(4, controller.Game.Mercenaries.Count);
            Assert.True(controller.HasUserMercenary);
            Assert.NotEmpty(controller.Game.GetItems());

            run.RunUntil(() => OutpostRun.Find<NewSurvivalGameResultPanelView>() != null, "the result", 30f);

            // The result is the stored user's: the game counted, the contracts' progress as the client's QuestManager counts it
            OutpostServer.User stored = run.Backend.Users.Get(AppUser.Instance.Id);
            Assert.Equal(1u, stored.Games);
            // The progress is compared in order, contract by contract.
            Assert.Equal(stored.Quests.Select(q => q.Progression), AppUser.Instance.Quests.Select(q => q.Progression));
            Host.Call(() => OutpostRun.Find<NewSurvivalGameResultPanelView>().transform.Find("menuButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
            run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Main && GameController.Instance == null, "the return to Main", 15f);
            Assert.Equal(GameControllerExitMode.Default, ((MainSceneData) OutpostModel.LoadSceneData).GameControllerExitMode);
            Assert.DoesNotContain(run.Log, line => line.StartsWith("Error") || line.StartsWith("Exception"));   // no pool or VFX is missing, no view fails
        }

        [Fact]
        public void SurvivalRanksTheFallenAsTheModelAndTheLastToFallWinsWhenAllFall()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Survival, GameUserMode.Player, 60);
            OutpostServer.User stored = run.Backend.Users.Get(AppUser.Instance.Id);

            // A bot falls, then the user: the user is third of four
            Kill(run, userFirst: false, count: 1);
            // Half a second puts the two deaths in separate server ticks, so they rank apart. The
            // user falls second of four and two remain, so the user is #3.
            run.RunFor(0.5f);
            Kill(run, userFirst: true, count: 1);
            run.RunUntil(() => OutpostRun.Find<NewSurvivalGameResultPanelView>() != null, "the result", 30f);
            Assert.Equal("#3", OutpostRun.Find<NewSurvivalGameResultPanelView>().transform.Find("positionText").GetComponent<TMPro.TMP_Text>().text);

            // Again, and all fall together, the user first: the last to fall wins, so the user lost
            Host.Call(() => OutpostRun.Find<NewSurvivalGameResultPanelView>().transform.Find("playAgainButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
            run.RunUntil(() => OutpostRun.Find<NewSurvivalGameResultPanelView>() == null, "the second match");
            // A known count before the second match, so afterwards it must be exactly 50 plus the
            // rule's MedalsLoss.
            stored.Medals = 50;
            Kill(run, userFirst: true, count: 4);
            run.RunUntil(() => OutpostRun.Find<NewSurvivalGameResultPanelView>() != null, "the second result", 30f);
            Assert.Equal((uint) (50 + run.Backend.Data.Rules.Match.MedalsLoss), stored.Medals);
        }

        // Once the match runs, that many mercenaries fall in one tick of the server's model, the user first or last
        private static void Kill(OutpostRun run, bool userFirst, int count)
        {
            // `?.` covers the moment between matches when no controller exists.
            run.RunUntil(() => GameController.Instance?.State == GameControllerState.Started, "the match start", 30f);
            // The client's mercenary id is looked up in the server's model, so the ids must match
            // on both sides.
            int userId = GameController.Instance.UserMercenary.Id;
            run.Backend.LastMatch.OnModel(game =>
            {
                // The key is 0 for the user when userFirst, else 0 for the others. OrderBy is
                // stable, so the rest keep their order, and Take keeps the first count alive ones.
                foreach (Mercenary m in game.Mercenaries.Values.Where(m => m.Alive).OrderBy(m => m.Id == userId == userFirst ? 0 : 1).Take(count))
                {
                    // The damage is far above any health. With no weapon, no one is credited with
                    // the kill.
                    m.DoDamage(10000f, null);
                }
            });
        }

        [Fact]
        public void SupplyMatchEndsInItsResultsThenRewardsThenMain()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Supply, GameUserMode.Player, 10);
            // A 1 second respawn brings the user back well inside the 10 second match.
            run.Backend.Data.Rules.Match.RespawnTime = 1;

            // Once landed the bots walk, and the user's fire joystick shows
            run.RunUntil(() => GameController.Instance != null && GameController.Instance.State == GameControllerState.Started, "the match start", 30f);
            GameController controller = GameController.Instance;
            Mercenary[] bots = controller.Game.Mercenaries.Values.Where(m => m != controller.UserMercenary).ToArray();
            // Taken after the start, so a move means walking, not the drop. Index i in starts is
            // the same bot as bots[i].
            Point[] starts = bots.Select(m => m.Collider.Position).ToArray();
            com.just.joystick.Joystick fire = OutpostRun.Find<GameUIView>().ControlView.SecondaryJoystick;
            run.RunUntil(() => controller.GameInputManager.FireEnabled && fire.gameObject.activeInHierarchy, "the user's fire joystick");
            run.RunUntil(() => bots.Where((m, i) => Point.DistanceXZ(m.Collider.Position, starts[i]) > 1f).Any(), "a bot's move");
            Assert.Null(OutpostRun.Find<GameResultPanelView>());

            // A bot kills the user: the camera follows the killer, and the user again once back
            run.Backend.LastMatch.OnModel(game => game.Mercenaries[controller.UserMercenary.Id].DoDamage(10000f, game.Mercenaries[bots[0].Id].Weapon));
            run.RunUntil(() => !controller.UserMercenary.Alive, "the user's death");
            run.RunUntil(() => controller.UserMercenary.Alive, "the user's respawn");
            // Gives the camera time to turn back to the user.
            run.RunFor(0.2f);
            Assert.Equal(controller.UserMercenary, Pellabex.Outpost.Game.Camera.GameCamera.Instance.TargetTransform.GetComponent<Pellabex.Outpost.Game.View.MercenaryView>().Mercenary);

            run.RunUntil(() => OutpostRun.Find<GameResultPanelView>() != null, "the result", 30f);
            GameResultPanelView panel = OutpostRun.Find<GameResultPanelView>();
            Transform rewards = panel.transform.Find("rewardGameObject");
            // The rewards stay hidden until the first accept.
            Assert.False(rewards.gameObject.activeSelf);
            run.RunUntil(() => panel.Active, "the results shown");

            // Continue shows the rewards, continue again leaves for the menu
            Host.Call(() => panel.transform.Find("acceptButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
            // The first accept shows the rewards at once, within the click.
            Assert.True(rewards.gameObject.activeSelf);
            Host.Call(() => panel.transform.Find("acceptButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
            run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Main && GameController.Instance == null, "the return to Main", 15f);
            Assert.Equal(1u, run.Backend.Users.Get(AppUser.Instance.Id).Games);
        }

        [Fact]
        public void ATouchOnTheGroundFiresThereAndTheFireJoysticksTapOnlyAtTheEnemy()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Supply, GameUserMode.Player, 30);
            run.RunUntil(() => GameController.Instance != null && GameController.Instance.State == GameControllerState.Started, "the match start", 30f);
            GameController controller = GameController.Instance;
            // Fire needs the user landed, or the touch would not shoot.
            run.RunUntil(() => controller.GameInputManager.FireEnabled && controller.UserMercenary.Grounded, "the user's fire");
            var fires = new System.Collections.Generic.List<string>();
            // Each pointer event is logged with whole-pixel screen coordinates, such as "Down at
            // 900 400".
            controller.GameInputManager.PointerUpdate += (source, control, state, index, screen, world) => fires.Add($"{state} at {screen.x:0} {screen.y:0}");
            controller.GameInputManager.JoystickButtonTap += (source, control) => fires.Add("autoaim");

            // A finger on the ground fires towards that point: the pistol's ammo drops
            Mercenary user = controller.UserMercenary;
            int calibre = user.Weapon.CmWeapon.Calibre, ammo = user.GetAmmo(calibre);
            Touch(() => new Vector2(900, 400));
            // Ammo is counted per calibre, so the drop is read for the weapon's own calibre.
            run.RunUntil(() => user.GetAmmo(calibre) < ammo, "the shot's ammo");
            Assert.Equal("Down at 900 400", fires[0]);

            // A tap on the fire joystick fires at the nearest enemy (the model's autoaim), not where the finger was before
            fires.Clear();
            Player.Device.Start(new System.IO.StringReader("tap secondaryJoystick"), System.IO.TextWriter.Null);
            run.RunUntil(() => fires.Count > 0, "the joystick's tap");
            // Extra time catches any pointer event the tap might still raise. Only the autoaim tap
            // may appear.
            run.RunFor(0.5f);
            Assert.Equal(new[] { "autoaim" }, fires);
        }
        [Fact]
        public void TheDropPointAndTheJoysticksPushAreTheServersMoves()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Survival, GameUserMode.Player);

            // During the countdown the user picks the drop point, as a tap on the deploy panel's map sends it; the server
            // echoes it to the panel and drops the user there
            run.RunUntil(() => GameController.Instance != null && GameController.Instance.State >= GameControllerState.Matched, "the matchmaking", 30f);
            // The middle of the 32 by 32 map.
            var drop = new Point(16f, 0f, 16f);
            Host.Call(() => GameController.Instance.TatamiClient.SendReliable(TatamiMessage.GetDeploymentPositionMessage(drop)));
            run.RunUntil(() => GameController.Instance.State == GameControllerState.Started && GameController.Instance.UserMercenary.Grounded, "the landing", 30f);
            Mercenary user = GameController.Instance.UserMercenary;
            Point start = user.Collider.Position;
            // The landing may drift a little, so only the horizontal distance is checked, within 2
            // units.
            Assert.True(Point.DistanceXZ(start, drop) < 2f, $"landed at {start}");

            // The thumb pushes the joystick towards open ground and holds it: the client sends it, the server's model moves
            // the user that way (on screen right is +X and up +Z; the other way round on a map shown mirrored)
            Map map = GameController.Instance.GameMap;
            // A direction is open when the tiles 1 to 3 steps along it are on the map and
            // walkable.
            bool Open(Vector2 d) => Enumerable.Range(1, 3).All(k =>
            {
                int x = Mathf.RoundToInt(start.X + d.x * k), z = Mathf.RoundToInt(start.Z + d.y * k);
                return x >= 0 && z >= 0 && x < map.Width && z < map.Height && map.Tiles[x, z].Walkable;
            });
            // First throws if none of the four directions is open.
            Vector2 way = new[] { new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, -1f) }.First(Open);
            // On a mirrored map, the push on screen must be reversed to move the same way in the
            // world.
            float mirror = GameController.Instance.IsMirrored ? -1f : 1f;
            com.just.joystick.Joystick joystick = OutpostRun.Find<GameUIView>().ControlView.Joystick;
            var corners = new Vector3[4];
            (joystick.transform as RectTransform)?.GetWorldCorners(corners);
            // Corners 0 and 2 are opposite (bottom left and top right), so their midpoint is the
            // joystick's centre.
            Vector2 centre = (corners[0] + corners[2]) * 0.5f;
            // The finger sits 200 pixels from the centre, along the chosen way.
            var finger = new PointerEventData(EventSystem.current) { pointerId = 0, pressPosition = centre, position = centre + way * mirror * 200f };
            Host.Call(() => ExecuteEvents.Execute(joystick.gameObject, finger, ExecuteEvents.pointerDownHandler));
            // Down then drag, with no up until the move is seen, holds the push.
            Host.Call(() => ExecuteEvents.Execute(joystick.gameObject, finger, ExecuteEvents.dragHandler));
            // The dot product of the move with the way must exceed 0.5. A death also ends the
            // wait, so the assertion below reports it.
            run.RunUntil(() => (user.Collider.Position.X - start.X) * way.x + (user.Collider.Position.Z - start.Z) * way.y > 0.5f || !user.Alive, $"the user's move {way} from {start}", 15f);
            Host.Call(() => ExecuteEvents.Execute(joystick.gameObject, finger, ExecuteEvents.pointerUpHandler));
            Assert.True(user.Alive);
            // The cross product is the sideways drift. For example, with way (1, 0) and a move of
            // (3, 0.2) it is |3·0 − 0.2·1| = 0.2, under 0.5.
            Assert.True(System.Math.Abs((user.Collider.Position.X - start.X) * way.y - (user.Collider.Position.Z - start.Z) * way.x) < 0.5f, $"from {start} to {user.Collider.Position}");
        }
        [Fact]
        public void PlayAgainFromTheResultEntersTheSameModeAgain()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Survival, GameUserMode.Player);
            run.RunUntil(() => OutpostRun.Find<NewSurvivalGameResultPanelView>() != null, "the result", 30f);
            // Kept to tell the second match's controller apart from this one.
            GameController first = GameController.Instance;
            Host.Call(() => OutpostRun.Find<NewSurvivalGameResultPanelView>().transform.Find("playAgainButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke());

            // Through the Main scene (exit mode Replay) back into a new Game scene, matchmaking in Survival again
            run.RunUntil(() => GameController.Instance != null && GameController.Instance != first && GameController.Instance.State >= GameControllerState.Matched, "the second matchmaking", 30f);
            Assert.Equal((GameMode.Survival, GameUserMode.Player), (GameController.Instance.GameMode, GameController.Instance.GameUserMode));
            Assert.Contains(run.Log, line => line.Contains("sending SceneChanged, scene: main, exitMode: Replay"));
        }
    }
}
