using Pellabex.Outpost.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Outpost.Tests.Menu
{
    /// <summary>What the J4-J8 tests read beside MetaMenu's start at the menu: the stored user, a part's state.</summary>
    internal static class Menu
    {
        public static OutpostServer.User User(OutpostRun run) => run.Backend.Users.Get(AppUser.Instance.Id);

        public static bool Interactable(Component view, string path) => MetaMenu.Part<Selectable>(view, path).interactable;
    }
}
