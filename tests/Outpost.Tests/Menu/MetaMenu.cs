using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Outpost.Tests.Menu
{
    /// <summary>
    /// A returning user's start at the main menu: the backend holds a named user past the tutorial, set up as
    /// its user/create would and changed by setUp, whose id and uid the client kept; then bootstrap runs to the menu.
    /// Parts are tapped as the device stand-in taps them (pointer down, up, click through ExecuteEvents).
    /// </summary>
    internal static class MetaMenu
    {
        public static OutpostRun Start(Action<OutpostServer.User> setUp = null)
        {
            OutpostRun run = OutpostRun.Start();
            // If start-up fails, the run is disposed before the exception goes on, so no run is
            // left open.
            try
            {
                lock (run.Backend.Users.Lock)
                {
                    OutpostServer.User user = run.Backend.Users.Create();
                    // Economy is non-public, so it is reached by reflection and the user is set up
                    // as user/create would set it up.
                    object economy = typeof(OutpostServer.Backend).GetProperty("Economy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(run.Backend);
                    economy.GetType().GetMethod("SetUpNewUser").Invoke(economy, new object[] { user, DateTime.UtcNow });
                    user.Name = "Kestrel";
                    user.TutorialComplete = true;
                    // setUp runs after the defaults so it can override them, and before the ids
                    // are saved and the client starts.
                    setUp?.Invoke(user);
                    PlayerPrefs.SetInt("user_id", (int) user.Id);
                    PlayerPrefs.SetString("user_uid", user.Uid);
                }
                run.RunUntilBootstrapped();
                // A short run after bootstrap lets the menu settle before the tests tap it.
                run.RunFor(0.2f);
                return run;
            }
            catch
            {
                run.Dispose();
                throw;
            }
        }

        /// <summary>The part wired to that field of the view's prefab (a child named after it; A/B is B under A).</summary>
        public static T Part<T>(Component view, string path) where T : Component
        {
            // In Transform.Find, a "/" in the path names a child under a child.
            Transform part = view.transform.Find(path);
            // A missing part fails with its path instead of a null reference.
            Assert.True(part != null, $"{view.name} has no part {path}");
            return part.GetComponent<T>();
        }

        public static void Tap(Component view, string path)
        {
            GameObject part = Part<Transform>(view, path).gameObject;
            // A hidden part cannot be tapped, but a disabled Selectable can; the tests check
            // interactable themselves.
            Assert.True(part.activeInHierarchy, $"{path} is hidden");
            var pointer = new PointerEventData(EventSystem.current);
            // Down, up, then click, in the order a device sends them.
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// Only log lines that start with "Exception" count.
        /// </summary>
        public static void NoException(OutpostRun run) => Assert.DoesNotContain(run.Log, line => line.StartsWith("Exception"));
    }
}
