/*
 * Turns on-screen joystick callbacks, a gamepad's right stick, the mouse and touches into the
 * game's own input events, each tagged with a UserControl and a state. Init reads settings and
 * detects a gamepad; in player mode it also wires both on-screen joysticks to shared handlers.
 * Once input and fire are enabled, LateUpdate polls the gamepad, the mouse or touches each frame.
 * A secondary-stick press opens a short window: release inside it raises JoystickButtonTap, while
 * outlasting it raises JoystickStartDrag, after which updates and JoystickStopDrag follow. Flags
 * set by the Enable and Disable methods decide which events are raised.
 */
using System;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Input;
using Pellabex.Parzival.UI;
using Pellabex.Senso.Model;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.Input
{
    public class GameInputManager : MonoBehaviour
    {
        public delegate void ButtonUpdateEventHandler(GameInputManager source, UserControl userControl, UserControlState userControlState);

        public delegate void JoystickButtonTapEventHandler(GameInputManager source, UserControl userControl);

        /// <summary>
        /// In these handlers index is 0 for the primary joystick and 1 for the secondary; angle and
        /// value are read at the moment the drag is accepted.
        /// </summary>
        public delegate void JoystickStartDragEventHandler(GameInputManager source, UserControl userControl, int index, float angle, float value);

        public delegate void JoystickStopDragEventHandler(GameInputManager source, UserControl userControl, int index, float angle, float value);

        /// <summary>
        /// lerpAngle is the damped angle and rawAngle the latest unsmoothed one; for the primary
        /// joystick both carry the same value.
        /// </summary>
        public delegate void JoystickUpdateEventHandler(GameInputManager source, UserControl userControl, UserControlState userControlState, int index, float lerpAngle, float value,
            float rawAngle);

        /// <summary>
        /// index is the touch finger id, or 0 for the mouse; worldPosition is the XZ-plane point
        /// that InputUtils.GetXZPlaneInputWorldPosition found for screenPosition.
        /// </summary>
        public delegate void PointerUpdateEventHandler(GameInputManager source, UserControl userControl, UserControlState userControlState, int index, Vector3 screenPosition,
            Vector3 worldPosition);

        private const string Horizontal = "Horizontal";
        private const string Vertical = "Vertical";
        private const string Fire1 = "Fire1";
        private const string Trigger = "Trigger";
        private const string RightHorizontal = "RightHorizontal";
        private const string RightVertical = "RightVertical";
        /// <summary>
        /// Read from PlayerPrefs in Init; when false, the secondary on-screen joystick is hidden
        /// and its callbacks are never subscribed.
        /// </summary>
        public static bool UseSecondaryJoystick { get; private set; } = true;

        [SerializeField] private Button moveLeftButton;

        [SerializeField] private Button moveRightButton;

        [SerializeField] private Button specialFireButton;

        [SerializeField] private com.just.joystick.Joystick joystick;

        [SerializeField] private com.just.joystick.Joystick secondaryJoystick;

        /// <summary>
        /// Smoothing time passed to Mathf.SmoothDampAngle for the secondary stick; larger values
        /// make SecondaryJoystickLerpAngle trail the raw angle longer.
        /// </summary>
        [SerializeField] private float damping;

        public event ButtonUpdateEventHandler ButtonUpdate;
        public event PointerUpdateEventHandler PointerUpdate;
        public event JoystickUpdateEventHandler JoystickUpdate;
        public event JoystickStartDragEventHandler JoystickStartDrag;
        public event JoystickStopDragEventHandler JoystickStopDrag;
        public event JoystickButtonTapEventHandler JoystickButtonTap;

        public bool IsJoystickDragging => joystick.Dragging;

        public bool IsSecondaryJoystickDragging => secondaryJoystick.Dragging;

        /// <summary>
        /// Movement only comes from the primary on-screen joystick, so this mirrors its drag state.
        /// </summary>
        public bool IsMoving => IsJoystickDragging;

        /// <summary>
        /// All these flags start false, so LateUpdate does nothing until Enable is called; pointer
        /// and gamepad polling also needs EnableFire.
        /// </summary>
        public bool InputEnabled { get; private set; }

        public bool MovementEnabled { get; private set; }

        public bool FireEnabled { get; private set; }

        public bool SpecialFireEnabled { get; private set; }

        /// <summary>
        /// In degrees, written both by the on-screen secondary joystick callback and by gamepad
        /// polling, so whichever source updated last wins.
        /// </summary>
        public float SecondaryJoystickRawAngle { get; private set; }

        public float SecondaryJoystickLerpAngle { get; private set; }

        public float SecondaryJoystickValue { get; private set; }

        private bool mouseButtonDown;

        /// <summary>
        /// Finger id of the single touch tracked as a pointer, or -1 when none; while it is set,
        /// all other touches are ignored.
        /// </summary>
        private int touchFingerId = -1;

        /// <summary>
        /// DateTime ticks at which the current secondary-stick press began;
        /// ProcessSecondaryJoystickDrag compares against it to tell a tap from a drag.
        /// </summary>
        private long dragStartTick;

        private float secondaryJoystickIF;
        /// <summary>
        /// True during the tap window after a secondary-stick press. While it is set, secondary
        /// updates are not forwarded, and a release becomes JoystickButtonTap instead of
        /// JoystickStopDrag.
        /// </summary>
        private bool secondaryJoystickAutoaimMode;
        /// <summary>
        /// Gamepad right-stick state from the previous frame, used to detect press and release
        /// edges.
        /// </summary>
        private bool secondaryHardwareJoystickActive;
        private bool primaryHardwareJoystickActive;
        private bool hardwareJoystickAvailable;

        /// <summary>
        /// Velocity state for Mathf.SmoothDampAngle, shared by the on-screen and gamepad secondary
        /// paths.
        /// </summary>
        private float smoothDampingVelocity;

        public void Init(GameMode gameMode, GameUserMode gameUserMode)
        {
            // Called before ProcessFire registers any touch with the joysticks, so this session's
            // registrations start from a cleared static list.
            com.just.joystick.Joystick.ClearBusyPointerIds();

            // secondary joystick
            UseSecondaryJoystick = PlayerPrefs.GetInt("use_secondary_joystick", 1) == 1;
            secondaryJoystickIF = ConfigManager.Config.SecondaryJoystickIF;
            // A zero or negative configured value falls back to 0.25.
            if (secondaryJoystickIF <= 0)
                secondaryJoystickIF = 0.25f;

            // player controlled game
            if (gameUserMode == GameUserMode.Player)
            {
                // Both joysticks share the same three handlers, which tell them apart by
                // reference.
                joystick.OnUpdate += JoystickOnUpdate;
                joystick.OnStartDrag += JoystickOnStartDrag;
                joystick.OnStopDrag += JoystickOnStopDrag;

                if (UseSecondaryJoystick)
                {
                    secondaryJoystick.OnUpdate += JoystickOnUpdate;
                    secondaryJoystick.OnStartDrag += JoystickOnStartDrag;
                    secondaryJoystick.OnStopDrag += JoystickOnStopDrag;
                }
                else
                {
                    secondaryJoystick.gameObject.SetActive(false);
                }
            }
            else
            {
                // In non-player modes both on-screen joysticks are hidden and no callbacks are
                // subscribed, leaving only polled input.
                joystick.gameObject.SetActive(false);
                secondaryJoystick.gameObject.SetActive(false);
            }

            var joysticks = UnityEngine.Input.GetJoystickNames();
            // Only the first reported name is checked; an empty name there counts as no gamepad.
            hardwareJoystickAvailable = joysticks.Length > 0 && !string.IsNullOrEmpty(joysticks[0]);

            InputUtils.Init();
        }

        public void EnableMovement()
        {
            MovementEnabled = true;
        }

        public void DisableMovement()
        {
            MovementEnabled = false;
        }

        public void EnableFire()
        {
            FireEnabled = true;
        }

        public void DisableFire()
        {
            FireEnabled = false;
        }

        public void EnableSpecialFire()
        {
            SpecialFireEnabled = true;
        }

        public void DisableSpecialFire()
        {
            SpecialFireEnabled = false;
        }

        public void Enable()
        {
            InputEnabled = true;
        }

        public void Disable()
        {
            InputEnabled = false;
        }

        /// <summary>
        /// Unity runs this after every Update, so input is polled at the end of each frame; the
        /// on-screen joystick callbacks are not gated by InputEnabled and arrive independently.
        /// </summary>
        private void LateUpdate()
        {
            if (!InputEnabled) return;

            if (MovementEnabled)
            {
                ProcessMovement();
            }

            if (FireEnabled)
            {
                ProcessFire();
            }

            // Runs regardless of FireEnabled, so an open tap window can still expire into a drag.
            ProcessSecondaryJoystickDrag();
        }

        private void ProcessSecondaryJoystickDrag()
        {
            if (!secondaryJoystickAutoaimMode) return;

            // Ticks are 100 ns, so 1,500,000 ticks is 0.15 s; a press held longer than that stops
            // being a tap.
            long tickDiff = DateTime.Now.Ticks - dragStartTick;

            if (tickDiff > 1500000L)
            {
                // Leaving the tap window is what announces the drag; secondary updates are
                // forwarded from here on.
                secondaryJoystickAutoaimMode = false;

                if (JoystickStartDrag != null)
                    JoystickStartDrag(this, UserControl.SecondaryJoystick, 1, secondaryJoystick.Angle, secondaryJoystick.Value);
            }
        }

        private void ProcessMovement()
        {
        }

        private void ProcessFire()
        {
            // Devices with touch support use only the touch path; otherwise a gamepad detected in
            // Init replaces the mouse path entirely.
            bool isTouch = UnityEngine.Input.touchSupported;

            if (!isTouch)
            {
                if (hardwareJoystickAvailable)
                {
                    float rightAxisX = UnityEngine.Input.GetAxis(RightHorizontal);
                    float rightAxisY = UnityEngine.Input.GetAxis(RightVertical);

                    // Atan2 gets x first, so the angle is measured from straight up toward the
                    // right: stick up (0, 1) gives 0°, right (1, 0) gives 90°, left gives -90°.
                    SecondaryJoystickRawAngle = Mathf.Atan2(rightAxisX, rightAxisY) * Mathf.Rad2Deg;
                    // Deflection magnitude, e.g. axes (0.6, 0.8) give 1.0; any nonzero value
                    // counts as dragging.
                    SecondaryJoystickValue = Mathf.Sqrt(rightAxisY * rightAxisY + rightAxisX * rightAxisX);

                    bool secondaryHardwareJoystickDragging = SecondaryJoystickValue > 0;

                    // Press edge: opens the tap window, as JoystickOnStartDrag does for the
                    // on-screen stick.
                    if (secondaryHardwareJoystickDragging && !secondaryHardwareJoystickActive)
                    {
                        dragStartTick = DateTime.Now.Ticks;
                        secondaryJoystickAutoaimMode = true;
                    }
                    else if (!secondaryHardwareJoystickDragging && secondaryHardwareJoystickActive)
                    {
                        // Release edge: still inside the window means a tap; otherwise the drag
                        // ends.
                        if (secondaryJoystickAutoaimMode)
                        {
                            secondaryJoystickAutoaimMode = false;

                            if (JoystickButtonTap != null)
                                JoystickButtonTap(this, UserControl.SecondaryJoystick);
                        }
                        else
                        {
                            if (JoystickStopDrag != null)
                                JoystickStopDrag(this, UserControl.SecondaryJoystick, 1, SecondaryJoystickRawAngle, SecondaryJoystickValue);
                        }
                    }
                    else if (secondaryHardwareJoystickDragging)
                    {
                        // Smoothed on every held frame, even inside the tap window, so the lerp
                        // angle is already near the raw angle when forwarding begins.
                        SecondaryJoystickLerpAngle = Mathf.SmoothDampAngle(SecondaryJoystickLerpAngle, SecondaryJoystickRawAngle, ref smoothDampingVelocity, damping);

                        if (FireEnabled && !secondaryJoystickAutoaimMode)
                        {
                            if (JoystickUpdate != null)
                                JoystickUpdate(this, UserControl.SecondaryJoystick, UserControlState.Update, 1, SecondaryJoystickLerpAngle, SecondaryJoystickValue,
                                    SecondaryJoystickRawAngle);
                        }
                    }
                    else if (UnityEngine.Input.GetAxis(Trigger) < 0)
                    {
                        // With the stick idle, a negative Trigger axis acts as a tap, and it fires
                        // again on every frame the trigger stays pulled.
                        secondaryJoystickAutoaimMode = false;

                        if (JoystickButtonTap != null)
                            JoystickButtonTap(this, UserControl.SecondaryJoystick);
                    }

                    // Stored last so the next frame can detect press and release edges.
                    secondaryHardwareJoystickActive = secondaryHardwareJoystickDragging;
                }
                else
                {
                    if (UnityEngine.Input.GetButtonDown(Fire1))
                    {
                        // Clicks over UI elements are ignored, and so are clicks whose ray misses
                        // the XZ plane; only then is mouseButtonDown latched.
                        if (!UIUtils.IsPointerOverUIObject(UnityEngine.Input.mousePosition, null))
                        {
                            if (InputUtils.GetXZPlaneInputWorldPosition(UnityEngine.Input.mousePosition, out Vector3 worldPosition))
                            {
                                mouseButtonDown = true;

                                if (PointerUpdate != null)
                                    PointerUpdate(this, UserControl.Pointer, UserControlState.Down, 0, UnityEngine.Input.mousePosition, worldPosition);
                            }
                        }
                    }
                    else if (UnityEngine.Input.GetButtonUp(Fire1) && mouseButtonDown)
                    {
                        // Up is only reported for presses that produced a Down; the latch is
                        // cleared even if the release point misses the plane.
                        mouseButtonDown = false;

                        if (InputUtils.GetXZPlaneInputWorldPosition(UnityEngine.Input.mousePosition, out Vector3 worldPosition))
                        {
                            if (PointerUpdate != null)
                                PointerUpdate(this, UserControl.Pointer, UserControlState.Up, 0, UnityEngine.Input.mousePosition, worldPosition);
                        }
                    }

                    // GetButton is also true on the press frame, so a Drag event follows the Down
                    // in that same frame.
                    if (UnityEngine.Input.GetButton(Fire1))
                    {
                        if (mouseButtonDown)
                        {
                            if (InputUtils.GetXZPlaneInputWorldPosition(UnityEngine.Input.mousePosition, out Vector3 worldPosition))
                            {
                                if (PointerUpdate != null)
                                    PointerUpdate(this, UserControl.Pointer, UserControlState.Drag, 0, UnityEngine.Input.mousePosition, worldPosition);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < UnityEngine.Input.touches.Length; i++)
                {
                    Touch touch = UnityEngine.Input.touches[i];

                    // Once a finger is tracked, every other touch is skipped; if two touches begin
                    // in the same frame, the first one to pass the checks wins.
                    if (touchFingerId != -1 && touch.fingerId != touchFingerId)
                        continue;

                    // Fingers already driving either on-screen joystick are never treated as
                    // pointers.
                    if (touch.fingerId == joystick.DraggingPointerId || touch.fingerId == secondaryJoystick.DraggingPointerId)
                        continue;

                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                        {
                            if (!UIUtils.IsPointerOverUIObject(touch.position, null))
                            {
                                if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(touch.position.x, touch.position.y), out Vector3 worldPosition))
                                {
                                    touchFingerId = touch.fingerId;

                                    // The tracked finger is registered with both joysticks through
                                    // AddBusyPointerId and removed again on Ended or Canceled.
                                    joystick.AddBusyPointerId(touchFingerId);
                                    secondaryJoystick.AddBusyPointerId(touchFingerId);

                                    if (PointerUpdate != null)
                                        PointerUpdate(this, UserControl.Pointer, UserControlState.Down, touchFingerId, touch.position, worldPosition);
                                }
                            }
                        }

                            break;
                        case TouchPhase.Moved:
                        // Stationary is handled like Moved, so a held finger emits Drag every
                        // frame.
                        case TouchPhase.Stationary:
                        {
                            if (touch.fingerId == touchFingerId)
                            {
                                if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(touch.position.x, touch.position.y), out Vector3 worldPosition))
                                {
                                    if (PointerUpdate != null)
                                        PointerUpdate(this, UserControl.Pointer, UserControlState.Drag, touchFingerId, touch.position, worldPosition);
                                }
                            }

                            break;
                        }
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                        {
                            if (touch.fingerId == touchFingerId)
                            {
                                // Removed before the world-position check, so the joysticks get
                                // the finger back even when no Up event is sent.
                                joystick.RemoveBusyPointerId(touchFingerId);
                                secondaryJoystick.RemoveBusyPointerId(touchFingerId);

                                touchFingerId = -1;

                                if (InputUtils.GetXZPlaneInputWorldPosition(new Vector3(touch.position.x, touch.position.y), out Vector3 worldPosition))
                                {
                                    if (PointerUpdate != null)
                                        PointerUpdate(this, UserControl.Pointer, UserControlState.Up, touchFingerId, touch.position, worldPosition);
                                }
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The parameter shadows the field, hence this.joystick in the comparison.
        /// </summary>
        private void JoystickOnUpdate(com.just.joystick.Joystick joystick, float angle, float value)
        {
            if (joystick == this.joystick)
            {
                // Primary updates pass the same angle as both lerp and raw.
                if (MovementEnabled)
                {
                    if (JoystickUpdate != null)
                        JoystickUpdate(this, UserControl.Joystick, UserControlState.Update, 0, angle, value, angle);
                }
            }
            else if (joystick == secondaryJoystick)
            {
                // Secondary values are stored and smoothed on every callback, even with fire
                // disabled, so the public properties stay current.
                SecondaryJoystickRawAngle = angle;
                SecondaryJoystickLerpAngle = Mathf.SmoothDampAngle(SecondaryJoystickLerpAngle, angle, ref smoothDampingVelocity, damping);
                SecondaryJoystickValue = value;

                if (FireEnabled && !secondaryJoystickAutoaimMode)
                {
                    if (JoystickUpdate != null)
                        JoystickUpdate(this, UserControl.SecondaryJoystick, UserControlState.Update, 1, SecondaryJoystickLerpAngle, value, angle);
                }
            }
        }

        private void JoystickOnStartDrag(com.just.joystick.Joystick joystick)
        {
            if (joystick == this.joystick)
            {
                if (MovementEnabled)
                {
                    if (JoystickStartDrag != null)
                        JoystickStartDrag(this, UserControl.Joystick, 0, joystick.Angle, joystick.Value);
                }
            }
            else if (joystick == secondaryJoystick)
            {
                // The tap window only opens with fire enabled; otherwise the later stop is
                // reported as JoystickStopDrag, not as a tap.
                if (FireEnabled)
                {
                    dragStartTick = DateTime.Now.Ticks;
                    secondaryJoystickAutoaimMode = true;
                }
            }
        }

        private void JoystickOnStopDrag(com.just.joystick.Joystick joystick)
        {
            if (joystick == this.joystick)
            {
                // Unlike start and update, the primary stop event is raised even when movement is
                // disabled.
                if (JoystickStopDrag != null)
                    JoystickStopDrag(this, UserControl.Joystick, 0, joystick.Angle, joystick.Value);
            }
            else if (joystick == secondaryJoystick)
            {
                if (secondaryJoystickAutoaimMode)
                {
                    secondaryJoystickAutoaimMode = false;
                    if (JoystickButtonTap != null)
                        JoystickButtonTap(this, UserControl.SecondaryJoystick);
                }
                else
                {
                    if (JoystickStopDrag != null)
                        JoystickStopDrag(this, UserControl.SecondaryJoystick, 1, joystick.Angle, joystick.Value);
                }
            }
        }

        [UsedImplicitly]
        public void UISpecialFireButtonDown()
        {
            // Only special fire is gated by its own flag; none of these button methods check
            // InputEnabled.
            if (!SpecialFireEnabled)
                return;

            if (ButtonUpdate != null)
                ButtonUpdate(this, UserControl.SpecialFireButton, UserControlState.Down);
        }

        [UsedImplicitly]
        public void UISpecialFireButtonUp()
        {
            if (!SpecialFireEnabled)
                return;

            if (ButtonUpdate != null)
                ButtonUpdate(this, UserControl.SpecialFireButton, UserControlState.Up);
        }

        [UsedImplicitly]
        public void UIFallSpeedUpButtonDown()
        {
            if (ButtonUpdate != null)
                ButtonUpdate(this, UserControl.FallSpeedUpButton, UserControlState.Down);
        }

        [UsedImplicitly]
        public void UIFallSpeedUpButtonUp()
        {
            if (ButtonUpdate != null)
                ButtonUpdate(this, UserControl.FallSpeedUpButton, UserControlState.Up);
        }

        [UsedImplicitly]
        public void UIExitVehicleButtonDown()
        {
            if (ButtonUpdate != null)
                ButtonUpdate(this, UserControl.ExitVehicleButton, UserControlState.Down);
        }

        [UsedImplicitly]
        public void UIExitVehicleButtonUp()
        {
            if (ButtonUpdate != null)
                ButtonUpdate(this, UserControl.ExitVehicleButton, UserControlState.Up);
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added does nothing, so unsubscribing from both
            // joysticks also works for modes where Init skipped them.
            joystick.OnUpdate -= JoystickOnUpdate;
            joystick.OnStartDrag -= JoystickOnStartDrag;
            joystick.OnStopDrag -= JoystickOnStopDrag;

            secondaryJoystick.OnUpdate -= JoystickOnUpdate;
            secondaryJoystick.OnStartDrag -= JoystickOnStartDrag;
            secondaryJoystick.OnStopDrag -= JoystickOnStopDrag;
        }
    }
}
