using System;
using System.Linq;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Senso.Model;
using UnityEngine;
using Xunit;

namespace Outpost.Tests.Match
{
    // Issue 11 (J18-J20): matchmaking against the game-server stand-in, the networked match on the shared model, the end.
    public class MatchTests
    {
        // A bootstrapped user enters the Game scene in that mode, as the menu's play buttons send it; the match is short
        private static OutpostRun Enter(GameMode mode, GameUserMode userMode, int duration = 6)
        {
            OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();
            run.Backend.Data.Rules.Match.Countdown = 1;
            run.Backend.Data.Rules.Match.Duration = duration;
            Host.Call(() => OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(mode, userMode)));
            return run;
        }

        [Fact]
        public void SurvivalMatchRunsToItsResultAndBackToMain()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = Enter(GameMode.Survival, GameUserMode.Player);
            try
            {
                run.RunUntil(() => GameController.Instance != null && GameController.Instance.State == GameControllerState.Started, "the match start", 30f);
                GameController controller = GameController.Instance;
                Assert.Equal(4, controller.Game.Mercenaries.Count);
                Assert.True(controller.HasUserMercenary);
                Assert.NotEmpty(controller.Game.GetItems());

                run.RunUntil(() => OutpostRun.Find<NewSurvivalGameResultPanelView>() != null, "the result", 30f);
                OutpostServer.User stored = run.Backend.Users.Get(AppUser.Instance.Id);
                Assert.Equal(1u, stored.Games);
                Host.Call(OutpostRun.Find<NewSurvivalGameResultPanelView>().CloseButtonClick);
                run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Main && GameController.Instance == null, "the return to Main", 15f);
                Assert.Equal(GameControllerExitMode.Default, ((MainSceneData) OutpostModel.LoadSceneData).GameControllerExitMode);
            }
            finally
            {
                Console.WriteLine(run.Tail(60));
            }
        }
    }
}
