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
    public class Explore
    {
        [Fact]
        public void SupplyExplore()
        {
            if (Isolated.Run(this)) return;
            using OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();
            run.Backend.Data.Rules.Match.Countdown = 1;
            run.Backend.Data.Rules.Match.Duration = 8;
            Host.Call(() => OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(GameMode.Supply, GameUserMode.Player)));
            run.RunUntil(() => GameController.Instance != null && GameController.Instance.State == GameControllerState.Started, "the match start", 30f);
            run.RunUntil(() => OutpostRun.Find<GameResultPanelView>() != null, "the result", 30f);
            run.RunFor(5f);
            Console.WriteLine("PANEL " + string.Join(",", OutpostRun.Find<GameResultPanelView>().GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.name + "=" + t.text)));
        }
    }
}
