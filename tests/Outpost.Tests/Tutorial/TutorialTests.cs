using System;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Tutorial;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outpost.Tests.Tutorial
{
    // Issue 9 (J3): the offline tutorial a named new user plays, from Player's start to the menu.
    public class TutorialTests
    {
        [Fact]
        public void Explore()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();
            run.RunUntil(() => OutpostRun.Find<TutorialSplashPanelView>() != null, "the tutorial pages");
            for (int page = 0; page < 3; page++) OutpostRun.Find<TutorialSplashPanelView>().transform.Find("nextButton").GetComponent<Button>().onClick.Invoke();
            run.RunUntil(() => OutpostRun.Find<UserNameSelectionPopupView>() != null, "the user name popup");
            UserNameSelectionPopupView popup = OutpostRun.Find<UserNameSelectionPopupView>();
            popup.transform.Find("inputField").GetComponent<TMP_InputField>().text = "Kestrel";
            popup.transform.Find("acceptButton").GetComponent<Button>().onClick.Invoke();
            try
            {
                run.RunUntil(() => GameController.Instance != null && GameController.Instance.TutorialController != null, "the tutorial", 20f);
                run.RunFor(2f);
            }
            finally
            {
                Console.WriteLine(run.Tail(80));
            }
        }
    }
}
