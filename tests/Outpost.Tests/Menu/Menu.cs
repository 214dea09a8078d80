using Pellabex.Outpost.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Outpost.Tests.Menu
{
    /// <summary>What the menu tests read beside MetaMenu's start at the menu: the stored user, a part's state.</summary>
    internal static class Menu
    {
        /// <summary>
        /// This is the backend's stored user under the client's id, read without the users' Lock.
        /// </summary>
        public static OutpostServer.User User(OutpostRun run) => run.Backend.Users.Get(AppUser.Instance.Id);

        /// <summary>Taps the crate panel's background card by card to its summary, then its close button.</summary>
        public static void TapThrough(OutpostRun run, Pellabex.Outpost.UI.View.Rewards.RewardOpenPanelView panel)
        {
            GameObject close = MetaMenu.Part<Transform>(panel, "closeButton").gameObject;
            // There are at most 12 taps, 1.6 apart, stopping once the summary shows the close
            // button; RunUntil then fails if it never shows.
            for (int taps = 0; taps < 12 && !close.activeSelf; taps++)
            {
                run.RunFor(1.6f);
                MetaMenu.Tap(panel, "background");
            }
            run.RunUntil(() => close.activeSelf, "the crate panel's close button");
            MetaMenu.Tap(panel, "closeButton");
            // The pause lets the Destroy complete, so Unity's == reports the panel as null.
            run.RunFor(0.1f);
            Xunit.Assert.True(panel == null, "the crate panel is closed");
        }

        /// <summary>
        /// Assumes the part carries a Selectable, because Part returns null for a missing
        /// component.
        /// </summary>
        public static bool Interactable(Component view, string path) => MetaMenu.Part<Selectable>(view, path).interactable;
    }
}
