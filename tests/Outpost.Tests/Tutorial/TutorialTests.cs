/*
 * Drives the offline tutorial from start to end through simulated UI events and input, and checks
 * what each state leaves behind. StartNamed adds a TutorialController.TutorialProgress handler
 * that appends each raised state to states, then taps through the splash pages and the name popup
 * until Movement0. Play runs once per frame as a RunUntil predicate and picks an input from State.
 * Steer, Aim, Press and Release share the finger, held and pressed fields, so at most one joystick
 * is held, and a press on a different stick first releases the one held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Tutorial;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.UI.Components;
using Pellabex.Senso.Math;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Joystick = com.just.joystick.Joystick;

namespace Outpost.Tests.Tutorial
{
    // The offline tutorial a named new user plays, from Player's start to the menu, driven by the device's input.
    public class TutorialTests
    {
        /// <summary>
        /// The TutorialProgress handler fills this in event order, and the first fact compares it
        /// with the full enum sequence.
        /// </summary>
        private readonly List<TutorialState> states = new List<TutorialState>();
        private OutpostRun run;
        private PointerEventData finger;
        private Joystick held;
        /// <summary>
        /// Counts Play calls; taps and shots are spaced by this count, not by game time.
        /// </summary>
        private int frame;
        /// <summary>
        /// Wall-clock time since Aim pressed the fire stick, so the hold length does not depend on
        /// the simulated frame rate.
        /// </summary>
        private System.Diagnostics.Stopwatch pressed;
        /// <summary>
        /// Set while a special throw started by Play is under way, and cleared once the special's
        /// energy is below 1.
        /// </summary>
        private bool throwing;

        private TutorialState State => states.Count == 0 ? TutorialState.Initial : states[states.Count - 1];

        [Fact]
        public void TheTutorialIsPlayedThroughItsStatesToTheMenu()
        {
            // When Isolated.Run returns true, the body does not run here.
            if (Isolated.Run(this)) return;

            using (run = StartNamed())
            {
                // Play is the predicate, so each frame of the run gets one step of input. The
                // limit is 120.
                run.RunUntil(() => Play() == TutorialState.UserName, "the tutorial's last state", 120f);
                // The camera has followed the user to the last mark; GameView shows the user, the friend and the seven enemies
                Point user = GameController.Instance.UserMercenary.Collider.Position;
                Assert.True(Vector3.Distance(GameCamera.Instance.TargetPosition, user.ToVector3()) < 0.5f, $"camera at {GameCamera.Instance.TargetPosition}, user at {user}");
                // One user, one friend and seven enemies make nine views.
                Assert.Equal(9, GameView.Instance.GetEntityViews<MercenaryView>().Count);

                UserNameSelectionPopupView popup = OutpostRun.Find<UserNameSelectionPopupView>();
                popup.transform.Find("inputField").GetComponent<TMP_InputField>().text = "Kestrel";
                popup.transform.Find("acceptButton").GetComponent<Button>().onClick.Invoke();

                run.RunUntil(() => OutpostApp.Instance.ActiveScene == OutpostScene.Main && GameController.Instance == null, "the return to Main");
                // The recorded states must be every enum value from 0 to Complete, each once and
                // in order. A skipped, repeated or reordered state fails here.
                Assert.Equal(Enumerable.Range(0, (int) TutorialState.Complete + 1).Select(i => (TutorialState) i), states);
                Assert.True(run.Backend.Users.Get(AppUser.Instance.Id).TutorialComplete);
                Assert.True(AppUser.Instance.TutorialComplete);
                Assert.True(OutpostRun.Find<OutpostView>().gameObject.activeInHierarchy);
                // Logged errors fail the run even when the flow reached the menu.
                Assert.DoesNotContain(run.Log, line => line.StartsWith("Error") || line.StartsWith("Exception") || line.Contains("missing weapon pool"));
            }
        }

        [Fact]
        public void AStateWhoseMarkIsNotReachedDoesNotAdvance()
        {
            if (Isolated.Run(this)) return;

            using (run = StartNamed())
            {
                // Play taps the hints away and stops as soon as Movement1 is current, before it
                // steers to the mark.
                run.RunUntil(() => Play() == TutorialState.Movement1, "the hints to be tapped away");
                Release();

                // The joystick pushed away from the mark, then let go: the user walks off and the state stays
                Point start = GameController.Instance.UserMercenary.Collider.Position;
                Point away = start + new Point(0f, 0f, -10f);
                // Sixty frames of 1/60 s, each steering from the current position, so the push
                // keeps pointing at the same spot.
                for (int i = 0; i < 60; i++)
                {
                    Steer(OutpostRun.Find<GameUIView>().ControlView.Joystick, GameController.Instance.UserMercenary.Collider.Position, away);
                    run.RunFor(1f / 60f);
                }
                Release();
                run.RunFor(5f);
                Assert.Equal(TutorialState.Movement1, State);
                // This shows that the input moved the user, so the unchanged state is not just
                // ignored input.
                Assert.True(GameController.Instance.UserMercenary.Collider.Position.Z < start.Z - 0.5f, "the user walked away");
                Assert.True(OutpostRun.Find<PointerView>() != null, "the pointer still shows the joystick");
            }
        }

        // A new user's start up to the tutorial's first state (pages, name)
        private OutpostRun StartNamed()
        {
            // Each state raised from here on, including those raised during start-up, lands in
            // states.
            TutorialController.TutorialProgress += state => states.Add(state);
            OutpostRun started = OutpostRun.Start();
            started.RunUntilBootstrapped();
            started.RunUntil(() => OutpostRun.Find<TutorialSplashPanelView>() != null, "the tutorial pages");
            for (int page = 0; page < 3; page++)
            {
                OutpostRun.Find<TutorialSplashPanelView>().transform.Find("nextButton").GetComponent<Button>().onClick.Invoke();
            }
            started.RunUntil(() => OutpostRun.Find<UserNameSelectionPopupView>() != null, "the user name popup");
            UserNameSelectionPopupView popup = OutpostRun.Find<UserNameSelectionPopupView>();
            popup.transform.Find("inputField").GetComponent<TMP_InputField>().text = "Kestrel";
            popup.transform.Find("acceptButton").GetComponent<Button>().onClick.Invoke();
            // Once the name is accepted, Movement0 must arrive within 20 seconds. The run is
            // returned still open, and the callers dispose of it.
            started.RunUntil(() => State == TutorialState.Movement0, "the tutorial's first message", 20f);
            return started;
        }

        // One frame of a player who follows the hints: taps them away, walks to the marks, shoots and throws at enemies.
        private TutorialState Play()
        {
            frame++;
            GameController game = GameController.Instance;
            ControlView controls = OutpostRun.Find<GameUIView>().ControlView;
            Point user = game.UserMercenary.Collider.Position;
            // The button is up by default on each frame, so a press set below lasts one frame and
            // makes a tap.
            Input.SimulateMouseButton(0, false);
            switch (State)
            {
                case TutorialState.Movement0:
                case TutorialState.SpecialWeapon4:
                    // Down on every 30th frame only, with up frames around it: one tap that
                    // dismisses the hint.
                    Input.SimulateMouseButton(0, frame % 30 == 0);
                    break;
                case TutorialState.Movement1:
                    Steer(controls.Joystick, user, new Point(12f, 0f, 17f));
                    break;
                case TutorialState.Movement3:
                    Steer(controls.Joystick, user, new Point(12f, 0f, 28f));
                    break;
                case TutorialState.Weapon1:
                    Steer(controls.Joystick, user, new Point(9.5f, 0f, 48.5f));
                    break;
                case TutorialState.SpecialWeapon0:
                    Steer(controls.Joystick, user, new Point(9.5f, 0f, 61f));
                    break;
                case TutorialState.Weapon3:
                    // With range 10, the stick leans fully out once mercenary 2 is 10 units or
                    // more away.
                    Aim(controls.SecondaryJoystick, user, game.Game.GetMercenary(2).Collider.Position, 10f);
                    break;
                case TutorialState.SpecialWeapon1:
                    // the special button, then one aimed throw (a retry recharges the special)
                    throwing &= game.UserMercenary.SpecialWeapon.Energy >= 1f;
                    if (!game.IsSpecialFireActive && game.UserMercenary.SpecialWeapon.Energy >= 1f && !throwing)
                    {
                        // The special button is triggered by a pointer-up event sent straight to
                        // its object. throwing then records whether special fire started.
                        ExecuteEvents.Execute(controls.SpecialWeaponButtonView.GetComponentInChildren<Button>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                        throwing = game.IsSpecialFireActive;
                        break;
                    }
                    if (game.IsSpecialFireActive) Aim(controls.SecondaryJoystick, user, new Point(9.5f, 0f, 66f), 8f);
                    break;
                case TutorialState.Weapon0:
                case TutorialState.SpecialWeapon3:
                    Release();
                    // Every 20th frame, a press and release at the stick's centre: a tap with no
                    // offset, unlike Aim's hold.
                    if (frame % 20 == 0)
                    {
                        Press(controls.SecondaryJoystick, Vector2.zero);
                        Release();
                    }
                    break;
                default:
                    Release();
                    break;
            }
            return State;
        }

        // The thumb on the joystick, pushed towards the target
        private void Steer(Joystick joystick, Point from, Point to)
        {
            // World X and Z map to the stick's x and y, and the push is 200 pixels long. For
            // example, from (0,0,0) to (0,0,-10) gives (0,-200).
            Vector2 direction = new Vector2(to.X - from.X, to.Z - from.Z).normalized * 200f;
            // If another stick or none is held, it is let go and this one is pressed already
            // pushed, so the first frame moves too.
            if (held != joystick)
            {
                Release();
                Press(joystick, direction);
                return;
            }
            finger.position = finger.pressPosition + direction;
            ExecuteEvents.Execute(joystick.gameObject, finger, ExecuteEvents.dragHandler);
        }

        // The thumb on the fire joystick, held (longer than a tap) towards the target, then let go: an aimed shot
        private void Aim(Joystick joystick, Point from, Point to, float range)
        {
            Vector2 towards = new Vector2(to.X - from.X, to.Z - from.Z);
            Rect rect = ((RectTransform) joystick.transform).rect;
            // The push grows with distance up to range and is capped at half the stick's smaller
            // side. For example, a target 5 units away, range 10 and a 200 by 160 rect give 0.5 *
            // 160 / 2 = 40 pixels.
            Vector2 offset = towards.normalized * Mathf.Min(towards.magnitude / range, 1f) * Mathf.Min(rect.width, rect.height) / 2f;
            if (held != joystick)
            {
                Release();
                Press(joystick, offset);
                pressed = System.Diagnostics.Stopwatch.StartNew();
                return;
            }
            finger.position = finger.pressPosition + offset;
            ExecuteEvents.Execute(joystick.gameObject, finger, ExecuteEvents.dragHandler);
            // Past 200 ms of real time the finger lifts. The next frame presses again, so a held
            // aim repeats the shot.
            if (pressed.ElapsedMilliseconds > 200)
            {
                Release();
            }
        }

        private void Press(Joystick joystick, Vector2 offset)
        {
            held = joystick;
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 2 are opposite and their midpoint is the centre.
            var corners = new Vector3[4];
            ((RectTransform) joystick.transform).GetWorldCorners(corners);
            Vector2 centre = (corners[0] + corners[2]) * 0.5f;
            // Steer and Aim later move position against this pressPosition.
            finger = new PointerEventData(EventSystem.current) { pointerId = 0, pressPosition = centre, position = centre + offset };
            ExecuteEvents.Execute(joystick.gameObject, finger, ExecuteEvents.pointerDownHandler);
        }

        private void Release()
        {
            // With nothing held, Release does nothing, so it can be called on every frame.
            if (held != null)
            {
                ExecuteEvents.Execute(held.gameObject, finger, ExecuteEvents.pointerUpHandler);
                held = null;
            }
        }
    }
}
