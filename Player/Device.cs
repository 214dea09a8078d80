// Stand-in for the phone (the device is not rebuilt): its touch screen, keyboard, back button and display, as Player's
// standard input and output. It reads one action a line and applies it on the frame loop, sending the events the
// EventSystem and the on-screen keyboard would send, so the views' own handlers run:
//   tap NAME          pointer down, up and click on the active part named NAME (object name; "A/B": B under A); the
//                     mouse on the part's point with its first button down for that frame, the raycast there meeting it
//   tap X Y           a finger on that point of the screen (pixels, origin bottom left): the mouse there with its first
//                     button down for that frame, and the tap NAME events to the UI part under it, if any
//   type NAME TEXT    TEXT typed into that input field (value changed, end edit)
//   drag NAME DX DY   pointer down, begin drag, a few drag steps over DX DY pixels, end drag, pointer up; the mouse's
//                     first button held meanwhile, the mouse on the finger
//   drag X Y DX DY    a finger down on that point, moved by DX DY over a few frames and let go: the mouse held and moved
//                     with it, and the drag NAME events to the UI part under it, if any
//   back              the Android back button (KeyCode.Escape for one frame)
//   wait SECONDS      that much time passes before the next line
//   screen            each active view under the canvases: its name, the texts it shows, its tappable parts; in a
//                     match, the user's mercenary (position, energy, ammo), the entities GameView shows with their
//                     screen points, the explosions, and the areas it shows (tutorial target, storm, shrink target)
//   quit              closes the app as the OS would (OnApplicationQuit, PlayerPrefs saved)
// An action it cannot apply prints one line saying so and changes nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using static System.FormattableString;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Device
    {
        private const int DragSteps = 10;

        /// <summary>Reads actions from input on a thread of its own until it ends; the app runs on after that.</summary>
        public static void Start(TextReader input, TextWriter output)
        {
            new Thread(() => Read(input, output)) { IsBackground = true, Name = "Device" }.Start();
        }

        private static void Read(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                switch (words[0])
                {
                    case "wait" when words.Length == 2 && Number(words[1], out float seconds):
                        Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0f, seconds)));
                        break;
                    case "back" when words.Length == 1:
                        OnLoop(() => Input.SimulateKey(KeyCode.Escape, true));
                        OnLoop(() => Input.SimulateKey(KeyCode.Escape, false));
                        break;
                    case "quit" when words.Length == 1:
                        OnLoop(Application.Quit);
                        return;
                    case "screen" when words.Length == 1:
                        OnLoop(() => output.Write(Screen()));
                        break;
                    case "tap" when words.Length == 2:
                        OnLoop(() => Tap(words[1], output));
                        OnLoop(Release);
                        break;
                    case "tap" when words.Length == 3 && Number(words[1], out float x) && Number(words[2], out float y):
                        OnLoop(() => Touch(new Vector2(x, y), output));
                        OnLoop(Release);
                        break;
                    case "type" when words.Length >= 2:
                        string[] typed = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);   // type, NAME, the text as typed
                        OnLoop(() => Type(words[1], typed.Length == 3 ? typed[2].Trim() : "", output));
                        break;
                    case "drag" when words.Length == 4 && Number(words[2], out float dx) && Number(words[3], out float dy):
                        Drag(words[1], null, new Vector2(dx, dy), output);
                        break;
                    case "drag" when words.Length == 5 && Number(words[1], out float fx) && Number(words[2], out float fy)
                                                       && Number(words[3], out float fdx) && Number(words[4], out float fdy):
                        Drag(null, new Vector2(fx, fy), new Vector2(fdx, fdy), output);
                        break;
                    default:
                        output.WriteLine($"[Device] cannot apply \"{line.Trim()}\": unknown action");
                        break;
                }
                output.Flush();
            }
        }

        // Runs the action at the start of the next frame and waits until it ran (each call is a frame of its own).
        private static void OnLoop(Action action)
        {
            using var done = new ManualResetEventSlim();
            Host.Post(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        // Actions ////

        private static void Tap(string name, TextWriter output)
        {
            GameObject part = Find(name, output);
            if (part == null)
            {
                return;
            }
            PointerEventData pointer = Pointer(part);
            Press(part, pointer.position);
            Click(part, pointer);
        }

        /// <summary>A finger on that point of the screen, for this frame: the mouse there with its first button down, as Unity's
        /// touch-as-mouse makes it, and the pointer events of a tap to the topmost UI part under it, if any. The button is let
        /// go by the caller on the next frame.</summary>
        public static void Touch(Vector2 point, TextWriter output)
        {
            if (!OnScreen(point, output))
            {
                return;
            }
            Press(null, point);
            GameObject hit = Hit(point);
            if (hit != null)
            {
                Click(hit, Finger(point));
            }
        }

        // A number as the README writes them (a dot for decimals, whatever the machine's culture)
        private static bool Number(string word, out float value)
        {
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static bool OnScreen(Vector2 point, TextWriter output)
        {
            bool on = point.x >= 0f && point.y >= 0f && point.x < UnityEngine.Screen.width && point.y < UnityEngine.Screen.height;
            if (!on)
            {
                output.WriteLine(Invariant($"[Device] cannot touch {point.x} {point.y}: off the screen ({UnityEngine.Screen.width}x{UnityEngine.Screen.height})"));
            }
            return on;
        }

        // The topmost UI part under that point of the screen, if any
        private static GameObject Hit(Vector2 point)
        {
            var hits = new List<RaycastResult>();
            EventSystem.current?.RaycastAll(Finger(point), hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        // The finger down on the part at that point: the mouse there with its first button down, as Unity's touch-as-mouse
        // makes it, and the EventSystem's raycast there meeting the part
        private static void Press(GameObject part, Vector2 point)
        {
            Input.SimulateMousePosition(point);
            Input.SimulateMouseButton(0, true);
            EventSystem.SimulatePress(part, point);
        }

        /// <summary>The finger lifted: the mouse's first button up, and no part pressed.</summary>
        public static void Release()
        {
            Input.SimulateMouseButton(0, false);
            EventSystem.SimulatePress(null, Vector2.zero);
        }

        private static void Click(GameObject part, PointerEventData pointer)
        {
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerClickHandler);
        }

        private static void Type(string name, string text, TextWriter output)
        {
            GameObject part = Find(name, output);
            if (part == null)
            {
                return;
            }
            TMP_InputField field = part.GetComponents<TMP_InputField>().FirstOrDefault();
            if (field == null || !field.IsInteractable())
            {
                output.WriteLine($"[Device] cannot type into {name}: {(field == null ? "not an input field" : "not interactable")}");
                return;
            }
            field.Select();
            field.ActivateInputField();
            field.text = text;
            field.onEndEdit.Invoke(field.text);
        }

        // The part named, or the one under the point (none on the ground); the mouse's first button is the finger
        private static void Drag(string name, Vector2? at, Vector2 delta, TextWriter output)
        {
            GameObject part = null;
            PointerEventData pointer = null;
            OnLoop(() =>
            {
                if (at != null && !OnScreen(at.Value, output))
                {
                    return;
                }
                part = at == null ? Find(name, output) : Hit(at.Value);
                if (at == null && part == null)
                {
                    return;
                }
                pointer = at == null ? Pointer(part) : Finger(at.Value);
                Press(part, pointer.position);
                if (part != null)
                {
                    ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerDownHandler);
                    ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.initializePotentialDrag);
                    ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.beginDragHandler);
                }
            });
            if (pointer == null)
            {
                return;
            }
            for (int i = 1; i <= DragSteps; i++)
            {
                Thread.Sleep(50);
                OnLoop(() =>
                {
                    Vector2 next = pointer.pressPosition + delta * ((float) i / DragSteps);
                    pointer.delta = next - pointer.position;
                    pointer.position = next;
                    Press(part, next);
                    if (part != null)
                    {
                        ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.dragHandler);
                    }
                });
            }
            if (at != null)
            {
                Thread.Sleep(500);   // the finger rests on its last point before it is let go, as the observer's map eases to it
            }
            OnLoop(() =>
            {
                Release();
                if (part != null)
                {
                    ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.endDragHandler);
                    ExecuteEvents.ExecuteHierarchy(part, pointer, ExecuteEvents.pointerUpHandler);
                }
            });
        }

        // A finger on the middle of the part's rectangle.
        private static PointerEventData Pointer(GameObject part)
        {
            Vector2 position = Vector2.zero;
            if (part.transform is RectTransform rect)
            {
                var corners = new Vector3[4];
                rect.GetWorldCorners(corners);
                position = (corners[0] + corners[2]) * 0.5f;
            }
            return Finger(position);
        }

        // The first finger's pointer, pressed at that point
        private static PointerEventData Finger(Vector2 point)
        {
            return new PointerEventData(EventSystem.current) { pointerId = 0, position = point, pressPosition = point };
        }

        // The active object named by the path's last name, under objects named by the ones before it; the topmost
        // (latest in the hierarchy) when several are.
        private static GameObject Find(string path, TextWriter output)
        {
            string[] names = path.Split('/');
            GameObject found = UnityEngine.Object.FindObjectsOfType<Transform>()
                .Where(t => t.name == names[names.Length - 1] && Under(t.parent, names, names.Length - 2))
                .Select(t => t.gameObject).LastOrDefault();
            if (found == null)
            {
                output.WriteLine($"[Device] cannot find {path}: no active part of that name");
            }
            return found;
        }

        private static bool Under(Transform t, string[] names, int index)
        {
            for (; index >= 0 && t != null; t = t.parent)
            {
                if (t.name == names[index])
                {
                    index--;
                }
            }
            return index < 0;
        }

        // The display ////

        private static string Screen()
        {
            var screen = new System.Text.StringBuilder();
            IEnumerable<Canvas> canvases = UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.isRootCanvas).OrderBy(c => c.sortingOrder);
            foreach (Canvas canvas in canvases)
            {
                foreach (BaseUIView view in canvas.GetComponentsInChildren<BaseUIView>().Where(v => !v.Hidden))
                {
                    screen.AppendLine(view.name);
                    foreach (Transform part in view.GetComponentsInChildren<Transform>().Where(p => p.GetComponentInParent<BaseUIView>() == view))
                    {
                        // GetComponents: a blank part's GetComponent would add what its prefab would carry
                        TMP_Text text = part.GetComponents<TMP_Text>().FirstOrDefault();
                        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
                        {
                            screen.AppendLine("  text: " + text.text);
                        }
                        if (part.GetComponents<IEventSystemHandler>().Any() || part.GetComponents<TMP_InputField>().Any())
                        {
                            Selectable selectable = part.GetComponents<Selectable>().FirstOrDefault();
                            string typed = selectable is TMP_InputField field ? $" \"{field.text}\"" : "";
                            screen.AppendLine("  part: " + part.name + typed + (selectable != null && !selectable.IsInteractable() ? " (not interactable)" : ""));
                        }
                    }
                }
            }
            // The Game scene: the user's mercenary (an observer has none), the entities GameView shows where the game camera
            // shows them, and the areas it shows
            if (GameView.Instance == null || GameController.Instance == null || GameCamera.Instance == null)
            {
                return screen.ToString();
            }
            if (GameController.Instance.UserMercenary is Mercenary user)
            {
                int calibre = user.Weapon.CmWeapon.Calibre;
                screen.AppendLine(Invariant($"mercenary {user.Name} at {user.Collider.Position.X:0.0} {user.Collider.Position.Z:0.0}: energy {user.Energy:0}/{user.MaxEnergy:0}, {user.Weapon.CmWeapon.Id} ammo {(calibre == 0 ? "-" : user.GetAmmo(calibre).ToString())}, special {user.SpecialWeapon.Energy:0%}"));
            }
            foreach (EntityView view in GameView.Instance.GetEntityViews<EntityView>().Where(v => v.Entity != null && v.Entity.Alive))
            {
                string energy = view.Entity is Mercenary mercenary ? Invariant($" team {mercenary.TeamIndex} energy {mercenary.Energy:0}") : "";
                screen.AppendLine(Invariant($"  {view.Entity.Type} {view.Entity.Id} at {view.Entity.Collider.Position.X:0.0} {view.Entity.Collider.Position.Z:0.0}{energy}, screen {ScreenPoint(view.transform.position)}"));
            }
            foreach (ExplosionView explosion in UnityEngine.Object.FindObjectsOfType<ExplosionView>().Where(e => e.enabled))   // until its duration ends
            {
                Vector3 centre = explosion.transform.position;
                screen.AppendLine(Invariant($"  explosion at {centre.x:0.0} {centre.z:0.0}, screen {ScreenPoint(centre)}"));
            }
            Transform tutorialTarget = GameView.Instance.transform.Find("tutorialTargetAreaTransform");
            if (tutorialTarget != null && tutorialTarget.gameObject.activeInHierarchy)
            {
                screen.AppendLine(Area("tutorial target area", tutorialTarget.position, tutorialTarget.localScale.x));   // ShowTutorialTargetArea scales it to the radius
            }
            GameStormView storm = GameView.Instance.GameStormView;
            if (storm != null && storm.gameObject.activeInHierarchy)
            {
                screen.AppendLine(Area("storm", storm.transform.position, storm.Radius));
            }
            foreach (ShrinkTargetAreaView target in UnityEngine.Object.FindObjectsOfType<ShrinkTargetAreaView>())
            {
                var radius = (float) typeof(ShrinkTargetAreaView).GetField("radius", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);   // its serialized radius, which its mesh is drawn at
                screen.AppendLine(Area("shrink target", target.transform.position, radius));
            }
            return screen.ToString();
        }

        private static string ScreenPoint(Vector3 world)
        {
            Vector3 point = GameCamera.Instance.UnityCamera.WorldToScreenPoint(world);
            return Invariant($"{point.x:0} {point.y:0}");
        }

        private static string Area(string name, Vector3 centre, float radius)
        {
            return Invariant($"{name} at {centre.x:0.0} {centre.z:0.0} radius {radius:0.0}, screen {ScreenPoint(centre)}");
        }
    }
}
