using System;
using System.Linq;
using System.Reflection;
using Pellabex.Outpost.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Outpost.Tests.Menu
{
    /// <summary>
    /// A returning user's start at the main menu: the backend holds a named user past the tutorial (set up as its
    /// user/create would), whose id and uid the client kept in PlayerPrefs; then bootstrap runs to the menu.
    /// </summary>
    internal static class Menu
    {
        public static OutpostRun Start(Action<OutpostServer.User> setUp = null)
        {
            OutpostRun run = OutpostRun.Start();
            try
            {
                OutpostServer.User user;
                lock (run.Backend.Users.Lock)
                {
                    user = run.Backend.Users.Create();
                    object economy = typeof(OutpostServer.Backend).GetProperty("Economy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(run.Backend);
                    economy.GetType().GetMethod("SetUpNewUser").Invoke(economy, new object[] { user, DateTime.UtcNow });
                    user.Name = "Kestrel";
                    user.TutorialComplete = true;
                    setUp?.Invoke(user);
                }
                PlayerPrefs.SetInt("user_id", (int) user.Id);
                PlayerPrefs.SetString("user_uid", user.Uid);
                run.RunUntilBootstrapped();
                run.RunFor(0.2f);
                return run;
            }
            catch
            {
                run.Dispose();
                throw;
            }
        }

        public static OutpostServer.User User(OutpostRun run) => run.Backend.Users.Get(AppUser.Instance.Id);

        /// <summary>The part of a view's prefab wired to that field (a child named after it).</summary>
        public static T Part<T>(Component view, string path) where T : Component
        {
            Transform part = view.transform.Find(path);
            Assert.True(part != null, $"{view.name} has no part {path}");
            return part.GetComponent<T>();
        }

        /// <summary>A finger's tap on the part, as the device stand-in sends it (down, up, click through ExecuteEvents).</summary>
        public static void Tap(Component view, string path)
        {
            GameObject part = Part<Transform>(view, path).gameObject;
            Assert.True(part.activeInHierarchy, $"{path} is hidden");
            var pointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Nothing the game ran threw (the engine stand-in logs what a frame's code throws).</summary>
        public static void NoException(OutpostRun run) => Assert.False(run.Log.Any(line => line.StartsWith("Exception")), string.Join("\n", run.Log.Where(line => line.StartsWith("Exception"))));

        public static bool Interactable(Component view, string path) => Part<Selectable>(view, path).interactable;
    }
}
