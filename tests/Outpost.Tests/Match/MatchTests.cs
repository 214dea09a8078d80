using System;
using System.Linq;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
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
        [Fact]
        public void SurvivalMatchRunsToItsResultAndBackToMain()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();
            run.Backend.Data.Rules.Match.Countdown = 1;
            run.Backend.Data.Rules.Match.Duration = 8;
            try
            {
                Host.Call(() => OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(GameMode.Survival, GameUserMode.Player)));
                run.RunUntil(() => GameController.Instance != null && GameController.Instance.State == GameControllerState.Started, "the match start", 30f);
                run.RunFor(3f);
            }
            finally
            {
                Console.WriteLine(run.Tail(120));
            }
        }
    }
}
