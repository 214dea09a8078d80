/*
 * Runs a scripted tutorial match as a linear state machine over TutorialState, on top of an
 * existing game, its views and its input manager. SetState applies each step's setup: hints, input
 * and control visibility, spawned scripted mercenaries and the storm area. Game events, the
 * per-frame Update, a one-second timer and hint callbacks decide when to advance. The constructor
 * subscribes to game and user-mercenary events and enters Initial. The owner must then call Start,
 * call Update every frame, forward fire requests through ProcessFire and finally call Destroy.
 * Entering UserName asks for a name and reports completion to the web service; Complete then exits
 * the game.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Pellabex.Outpost.Game.Input;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Net;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Point = Pellabex.Senso.Math.Point;

namespace Pellabex.Outpost.Tutorial
{
    using Game = Pellabex.Senso.Model.Game;

    #region TutorialController

    /// <summary>
    /// One tutorial run. Scripted mercenaries use fixed ids (20 is the friend; 1, 2 and 4 to 8 are
    /// enemies), and later steps look them up through game.GetMercenary, so changing an id means
    /// changing every place it appears.
    /// </summary>
    public class TutorialController
    {
        /// <summary>
        /// Event id used with EventManager.Dispatch at the end of every SetState call, with the new
        /// state as payload; the static TutorialProgress event is raised right after with the same
        /// value.
        /// </summary>
        public const string EventTutorialProgress                = "BootstrapManager.TutorialProgress";

        public delegate void TutorialProgressEventHandler(TutorialState state);

        /// <summary>
        /// Static, so its handlers are shared across controller instances and fire on every state
        /// change, including Initial from the constructor and Complete.
        /// </summary>
        public static event TutorialProgressEventHandler TutorialProgress;
        
        private Outpost.Game.GameController             gameController;
        private GameView                                gameView;
        private GameUIView                              gameUIView;

        private readonly GameInputManager               gameInputManager;
        
        private readonly Mercenary                      userMercenary;
        private readonly Game                           game;
        private readonly ControlView                    controlView;

        /// <summary>
        /// Current step. Update, GameOnEntityRemoved, GameOnExplosion, MercenaryOnDead and
        /// MercenaryTargetComplete all branch on it, and OnMessageComplete advances it by one enum
        /// value.
        /// </summary>
        private TutorialState                           state;        

        /// <summary>
        /// Portrait shown with every hint message; loaded once in the constructor from the class_1
        /// config entry.
        /// </summary>
        private Sprite                                  hintMessagePortrait;
        /// <summary>
        /// The user's current movement goal. ShowTargetPosition sets it and CheckTarget tests it;
        /// hiding the marker leaves these values in place.
        /// </summary>
        private Point                                   targetPosition;
        private float                                   targetRadius;
        
        /// <summary>
        /// Goals for scripted mercenaries, keyed by mercenary id and holding the XZ target point
        /// and the arrival radius. SetMercenaryTargetPosition adds or overwrites an entry; Update
        /// removes it when the mercenary arrives or dies, then calls MercenaryTargetComplete.
        /// </summary>
        private readonly Dictionary<int, Tuple<Point, float>>
                                                        mercenaryTargets = new Dictionary<int, Tuple<Point, float>>();

        /// <summary>
        /// Goals the user walks to in Movement1, Movement3 and Weapon1. TargetPosition1 also
        /// anchors enemy 1's spawn point and goal in Movement4.
        /// </summary>
        private readonly Point                          TargetPosition0       = new Point(12.0f, 0.0f, 17.0f);
        private readonly Point                          TargetPosition1       = new Point(12.0f, 0.0f, 28.0f);
        private readonly Point                          TargetPosition2       = new Point(9.5f, 0.0f, 48.5f);        
        /// <summary>
        /// Arrival radius for user goals. ShowTutorialTargetArea receives twice this value, so the
        /// marker is drawn 3.0 across while CheckTarget accepts distances under 1.5.
        /// </summary>
        private const float                             TargetPositionRadius  = 1.5f;
        
        /// <summary>
        /// Storm centre, passed to the view as both start and end position, so only the radius
        /// changes during a shrink.
        /// </summary>
        private readonly Point                          shrinkStartPosition   = new Point(9.5f, 0.0f, 60.0f);
        private readonly Point                          shrinkEndPosition     = new Point(9.5f, 0.0f, 60.0f);
        
        /// <summary>
        /// Set when Weapon1 starts; the one-second timer reads it before applying storm damage.
        /// </summary>
        private bool                                    shrinking;
        /// <summary>
        /// Counts one-second ticks from the moment the timer is registered; every third tick is a
        /// storm damage tick.
        /// </summary>
        private int                                     timerCounter;
        /// <summary>
        /// Warning lead time passed to the shrink views; ShowShrinkWarning receives CeilToInt(3) =
        /// 3.
        /// </summary>
        private const uint                              shrinWarningTime      = 3;        // In seconds
        /// <summary>
        /// The storm shrinks from 40 to 25 in Weapon1, then from 25 to 8 in SpecialWeapon0, each
        /// over 15 seconds.
        /// </summary>
        private const float                             shrinkStartRadius     = 40.0f;
        private const float                             shrinkEndRadius0      = 25.0f;
        private const float                             shrinkEndRadius1      = 8.0f;
        private const float                             shrinkDuration        = 15.0f;    // In seconds

        /// <summary>
        /// Handlers are attached before SetState(Initial) runs, so game events raised while Initial
        /// spawns the friend already reach them. gameUIView.ControlView and the user mercenary's
        /// Weapon and SpecialWeapon are dereferenced here and must be non-null.
        /// </summary>
        public TutorialController(Outpost.Game.GameController gameController, GameView gameView, GameUIView gameUIView, GameInputManager gameInputManager, Mercenary userMercenary, MercenaryView userMercenaryView)
        {
            this.gameController      = gameController;
            this.gameView            = gameView;
            this.gameUIView          = gameUIView;
            this.gameInputManager    = gameInputManager;
            
            this.userMercenary       = userMercenary;
            
            this.game                = gameController.Game;
            this.controlView         = gameUIView.ControlView;
            
            this.game.EntityAdded          += GameOnEntityAdded;
            this.game.EntityRemoved        += GameOnEntityRemoved;
            this.game.Explosion            += GameOnExplosion;
            this.game.World.TileUpdated    += WorldOnTileUpdated;

            this.userMercenary.Weapon.StartedFiring        += WeaponOnStartedFiring;
            this.userMercenary.SpecialWeapon.StartedFiring += SpecialWeaponOnStartedFiring;
            this.userMercenary.SpecialWeapon.StoppedFiring += SpecialWeaponOnStoppedFiring;
            this.userMercenary.Damage                      += MercenaryOnDamage;

            // The portrait always comes from class_1, whatever the user's own class. The lookup
            // first tries the id with a _sprite suffix and falls back to the bare id; if both
            // return null, null is passed on to the hint views.
            CMClass classModel = ConfigManager.ConfigModel.GetClassById("class_1");

            this.hintMessagePortrait = AssetManager.GetObject<Sprite>($"{classModel.PortraitId}_sprite");
            if (this.hintMessagePortrait == null)
            {
                this.hintMessagePortrait = AssetManager.GetObject<Sprite>($"{classModel.PortraitId}");
            }
            
            // Initial locks input and spawns the friend; the tutorial itself waits until Start
            // moves to Movement0.
            this.SetState(TutorialState.Initial);
            
            UIManager.HideSplashScreen();
        }

        private void GameOnEntityAdded(Game game, Entity entity)
        {
        }

        /// <summary>
        /// A projectile that has a view gets a deferred destruction and the method returns. The
        /// state check below therefore only sees projectiles without a view and other entity types.
        /// </summary>
        private void GameOnEntityRemoved(Game game, Entity entity)
        {
            if (entity is Projectile)
            {
                ProjectileView view = this.gameView.GetEntityView<ProjectileView>(entity);
                if (view != null)
                {
                    view.DeferredDestruction(0);
                    return;
                }
            }
            
            switch (this.state)
            {
                case TutorialState.Weapon3:
                {
                    // In Weapon3, a projectile disappearing while enemy 2 still has at least 100
                    // energy shows the failure hint. Enemy 2 spawns with 500 in Weapon2.
                    if (entity is Projectile && game.GetMercenary(2).Energy >= 100.0f)
                    {
                        ShowHintMessage("tutorial_weapon_fail", HintMessageType.AutoClose, HintMessagePosition.BottomRight);
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Every explosion gets a view sized by its config effect radius. During SpecialWeapon1
        /// this handler also decides whether the special shot succeeded.
        /// </summary>
        private void GameOnExplosion(Game game, Explosion explosion)
        {
            Point position = explosion.Collider.Position;

            this.gameView.AddExplosionView(position.X, position.Y, position.Z, explosion.CmExplosion.EffectRadius, explosion.Duration, explosion.CmExplosion.Id);

            switch (this.state)
            {
                case TutorialState.SpecialWeapon1:
                {
                    // The game state is advanced before the alive-enemy count is read, so the
                    // count follows the explosion rather than the previous frame.
                    game.ServerUpdate();
                    if (game.AliveEnemyCount(0) > 0)
                    {
                        // On a miss the special weapon is refilled to 1.0 and the button fill is
                        // redrawn so the user can retry; Update enables special fire at 1.0 or
                        // more from SpecialWeapon1 on.
                        this.userMercenary.SpecialWeapon.UpdateEnergy(1.0f);
                        this.gameUIView.ControlView.UpdateSpecialWeaponButtonViewFill(this.userMercenary.SpecialWeapon.Energy);

                        ShowHintMessage("tutorial_weapon_fail", HintMessageType.AutoClose, HintMessagePosition.BottomRight);
                    }
                    else
                    {
                        // All enemies spawned in SpecialWeapon1 are gone, so the step advances
                        // here. MercenaryOnDead has no SpecialWeapon1 case.
                        SetState(TutorialState.SpecialWeapon2);
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Copies a game tile change into both model and view: a walkable tile is destroyed and any
        /// other tile is regenerated. Only the regenerate path maps x and z through the
        /// controller's mirror-coordinate functions; the destroy path passes them unchanged.
        /// Exceptions are logged and swallowed, so one failing tile does not propagate into
        /// whatever raised TileUpdated.
        /// </summary>
        private void WorldOnTileUpdated(World world, int x, int z, Tile tile)
        {
            try
            {
                if (tile.Walkable)
                {
                    this.game.DestroyTile(x, z);
                    this.gameView.DestroyTile(1, new[] { x, z });
                }
                else
                {
                    this.game.RegenerateTile(x, z);
                    this.gameView.RegenerateTile(this.gameController.ProcessMirrorCoordinateX(x), this.gameController.ProcessMirrorCoordinateZ(z));
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[TutorialController.WorldOnTileUpdated] error {e.Message}");
            }
        }

        /// <summary>
        /// Shared by the user's main weapon and every spawned mercenary's main weapon. A weapon
        /// without a mercenary plays no animation.
        /// </summary>
        private void WeaponOnStartedFiring(Weapon weapon, float angle)
        {
            if (weapon.Mercenary != null)
            {
                this.gameView.GetMercenaryView(weapon.Mercenary.Id).PlayFireAnimation(angle, false);
            }
        }

        /// <summary>
        /// Same as the main-weapon handler but passes true, selecting the special variant of the
        /// fire animation.
        /// </summary>
        private void SpecialWeaponOnStartedFiring(Weapon weapon, float angle)
        {
            if (weapon.Mercenary != null)
            {
                this.gameView.GetMercenaryView(weapon.Mercenary.Id).PlayFireAnimation(angle, true);
            }
        }

        private void SpecialWeaponOnStoppedFiring(Weapon weapon)
        {
        }

        /// <summary>
        /// Called by the owner after construction to leave Initial and show the first hints.
        /// </summary>
        public void Start()
        {
            this.SetState(TutorialState.Movement0);
        }

        /// <summary>
        /// Stores the state first, so handlers and callbacks triggered during the setup below
        /// already see the new value. It then runs that state's setup and finally broadcasts the
        /// state. States with no case, such as Max, are only stored and broadcast.
        /// </summary>
        private void SetState(TutorialState state)
        {
            this.state = state;

            switch (state)
            {
                // Locks every input channel and hides all controls; later steps re-enable them
                // piece by piece.
                case TutorialState.Initial:
                {
                    this.gameInputManager.Disable();
                    this.gameInputManager.DisableMovement();
                    this.gameInputManager.DisableFire();
                    this.gameInputManager.DisableSpecialFire();
                    
                    this.controlView.HideJoystick();
                    this.controlView.HideSecondaryJoystick();
                    this.controlView.HideSpecialWeaponButtonView();
                    this.controlView.HideAutoaimFill();
                    this.controlView.HideFallSpeedUpButton();

                    // Drag-position updates on the aiming joystick are off here and in Weapon0 and
                    // Weapon2, and on in Weapon1 and SpecialWeapon0.
                    this.controlView.SecondaryJoystick.UpdateDragPositionEnabled = false;

                    this.controlView.Joystick.ForceUpdate          = true;
                    this.controlView.SecondaryJoystick.ForceUpdate = true;
                    
                    // SetMercenaryTargetPosition computes JoystickAngle as Atan2(dz, dx) in
                    // degrees. Under that convention 90 points along +Z and 270 along -Z.
                    this.userMercenary.Angle            = 90.0f;
                    this.userMercenary.JoystickAngle    = 90.0f;
                    
                    // The score shows kills and 8 minus kills; for example, 3 kills shows 3 and 5.
                    this.gameUIView.SurvivalScoreView.SetScore((uint)this.userMercenary.Kills, (uint)(8 - this.userMercenary.Kills));

                    // Friend 20 is later steered beside the user in the movement steps and, in
                    // SpecialWeapon3, ordered to fire at enemy 7.
                    this.AddFriend(20, "class_1", 500.0f, new Point(6.0f, 0.0f, 3.0f));
                    
                    break;
                }

                // Two tap-to-close hints. OnMessageComplete is the hint callback and advances to
                // Movement1.
                case TutorialState.Movement0:
                {
                    string[] messageIds = new string[]
                    {
                        "tutorial_movement_0_0",
                        "tutorial_movement_0_1",
                    };
                        
                    ShowHintMessage(messageIds, HintMessageType.TapToClose, HintMessagePosition.TopRight, OnMessageComplete);
                    break;
                }
                
                case TutorialState.Movement1:
                {
                    // Movement is opened for the first time; fire stays disabled until Weapon0.
                    this.gameInputManager.Enable();
                    this.gameInputManager.EnableMovement();
                    
                    this.controlView.ShowJoystick();
                    
                    // The pointer is anchored to the movement joystick; Update hides it again when
                    // it sees the goal reached.
                    PointerView pointer = UIManager.ShowPointer();
                    pointer.Init(pointer.Id, null, this.controlView.Joystick.GetComponent<RectTransform>(), false, -10.0f, 150.0f);
                    pointer.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);
                    
                    this.ShowTargetPosition(TargetPosition0, TargetPositionRadius);
                    
                    // From its spawn point (6, 0, 3) toward (11, 0, 17), dz is 14 and dx is 5, so
                    // the friend's joystick angle is Atan2(14, 5), about 70.3 degrees.
                    this.SetMercenaryTargetPosition(20, new Point(11.0f, 0.0f, 17.0f), 0.5f);
                    
                    break;
                }

                // Movement is taken away while the auto-closing hint plays. Its callback advances
                // to Movement3, which gives movement back.
                case TutorialState.Movement2:
                {
                    this.ShowHintMessage("tutorial_movement_2", HintMessageType.AutoClose, HintMessagePosition.TopRight, OnMessageComplete);
                    
                    this.gameInputManager.DisableMovement();
                    this.controlView.HideJoystick();
                    
                    break;
                }

                case TutorialState.Movement3:
                {
                    // This hint has no callback; Update advances when the user reaches
                    // TargetPosition1.
                    this.ShowHintMessage("tutorial_movement_3", HintMessageType.AutoClose, HintMessagePosition.BottomRight);
                    
                    this.gameInputManager.EnableMovement();
                    this.controlView.ShowJoystick();
                    
                    this.ShowTargetPosition(TargetPosition1, TargetPositionRadius);
                    
                    this.SetMercenaryTargetPosition(20, new Point(13.0f, 0.0f, 27.0f), 0.5f);
                    
                    break;
                }
                    

                // Enemy 1 spawns at TargetPosition1 + (-10, 0, 4) = (2, 0, 32) and is steered to
                // (13, 0, 32): dz 0, dx 11, angle 0. While in this state, the first goal completed
                // moves to Weapon0, whichever mercenary owns that goal.
                case TutorialState.Movement4:
                {
                    this.ShowHintMessage("tutorial_movement_4", HintMessageType.AutoClose, HintMessagePosition.TopRight);
                    
                    this.gameInputManager.DisableMovement();
                    this.controlView.HideJoystick();

                    this.AddEnemy(1, "class_5", 500.0f, this.TargetPosition1 + new Point(-10.0f, 0.0f, 4.0f));                    
                    this.SetMercenaryTargetPosition(1, this.TargetPosition1 + new Point(1.0f, 0.0f, 4.0f), 1.0f);
                    
                    break;
                }
                    

                // Opens firing: the aiming joystick, the autoaim fill and the special button
                // appear. Special fire itself stays disabled until Update takes over after
                // SpecialWeapon0.
                case TutorialState.Weapon0:
                {
                    string[] messageIds = new string[]
                    {
                        "tutorial_weapon_0_0",
                        "tutorial_weapon_0_1",
                    };
                        
                    ShowHintMessage(messageIds, HintMessageType.AutoClose, HintMessagePosition.TopRight);
                    
                    this.gameInputManager.EnableFire();
                        
                    this.controlView.ShowSecondaryJoystick();
                    this.controlView.ShowAutoaimFill();
                    this.controlView.ShowSpecialWeaponButtonView();
                    this.controlView.SecondaryJoystick.UpdateDragPositionEnabled = false;
                    
                    this.gameController.ResetAutoaim(true, 1.0f);

                    PointerView pointer = UIManager.ShowPointer();
                    pointer.Init(pointer.Id, null, this.controlView.SecondaryJoystick.GetComponent<RectTransform>(), false, -10.0f, 150.0f);
                    pointer.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);

                    // Enemy 1 and the user are turned to opposite angles, 270 and 90.
                    this.game.GetMercenary(1).Angle = 270.0f;

                    this.userMercenary.Angle = 90.0f;
                    this.userMercenary.JoystickAngle = 90.0f;
                    
                    break;
                }

                // Entered when enemy 1 dies in Weapon0. Movement returns and the storm starts:
                // shrinking turns on, the warning and the areas are shown, and the one-second
                // timer is registered for storm damage.
                case TutorialState.Weapon1:
                {
                    UIManager.HidePointer();
                    
                    this.ShowHintMessage("tutorial_weapon_1", HintMessageType.AutoClose, HintMessagePosition.BottomRight);
                    
                    this.gameInputManager.EnableMovement();
                    this.controlView.ShowJoystick();
                    this.controlView.SecondaryJoystick.UpdateDragPositionEnabled = true;
                    
                    this.shrinking = true;
                    this.gameUIView.ShowShrinkWarning((uint)(Mathf.CeilToInt(shrinWarningTime)), this.shrinkEndPosition.ToVector3(), shrinkEndRadius0);
                    this.gameView.ShowShrinkWarningArea();
                    this.gameView.ShowShrinkArea();
                    this.gameView.SetShrinkTargetArea(this.shrinkEndPosition.ToVector3(), shrinkEndRadius0);
                    this.gameView.UpdateShrinkArea(this.shrinkStartPosition.ToVector3(), shrinkStartRadius, this.shrinkEndPosition.ToVector3(), shrinkEndRadius0, shrinkDuration, shrinWarningTime);
                    // Removed again on entering SpecialWeapon4 and in Destroy.
                    TimeManager.RegisterTimerCallback(TimeManager.OneSecondTimer, TimeManagerOnOneSecondTimer);
                    
                    this.ShowTargetPosition(TargetPosition2, TargetPositionRadius);
                    
                    // The friend is steered to (9, 0, 47.5), just beside TargetPosition2 at (9.5,
                    // 0, 48.5).
                    this.SetMercenaryTargetPosition(20, new Point(9.0f, 0.0f, 47.5f), 0.5f);
                    
                    break;
                }

                // Entered when the user reaches TargetPosition2. Enemy 2 spawns at (10, 0, 58) and
                // walks to (10, 0, 53.5): dz -4.5, dx 0, angle -90 degrees. Its arrival moves to
                // Weapon3 through MercenaryTargetComplete.
                case TutorialState.Weapon2:
                {
                    this.gameInputManager.DisableMovement();
                    this.controlView.HideJoystick();
                    
                    this.controlView.SecondaryJoystick.UpdateDragPositionEnabled = false;

                    this.gameController.ResetAutoaim(true, 0.0f);
                    
                    this.AddEnemy(2, "class_2", 500.0f, new Point(10.0f, 0.0f, 58.0f));
                    
                    this.SetMercenaryTargetPosition(2, new Point(10.0f, 0.0f, 53.5f), 1.0f);
                    
                    break;
                }

                // The pointer targets enemy 2's status view, so this needs the view of mercenary 2
                // spawned in Weapon2 to exist.
                case TutorialState.Weapon3:
                {
                    this.ShowHintMessage("tutorial_weapon_3", HintMessageType.AutoClose, HintMessagePosition.BottomRight);
                    
                    PointerView pointer = UIManager.ShowPointer();
                    pointer.Init(pointer.Id, null, this.gameView.GetMercenaryView(2).MercenaryStatusView.GetComponent<RectTransform>(), false, -10.0f, 50.0f);
                    pointer.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);

                    break;
                }

                // Entered when no enemy remains alive in Weapon3. The storm target shrinks
                // further, from 25 to 8. The user's goal is the storm centre shifted one unit
                // along Z, (9.5, 0, 61), and the friend heads to (8, 0, 58).
                case TutorialState.SpecialWeapon0:
                {
                    UIManager.HidePointer();

                    this.ShowHintMessage("tutorial_special_weapon_0", HintMessageType.AutoClose, HintMessagePosition.BottomRight);
                    
                    this.gameInputManager.EnableMovement();
                    this.controlView.SecondaryJoystick.UpdateDragPositionEnabled = true;
                    this.gameController.ResetAutoaim(true, 1.0f);
                    
                    this.controlView.ShowJoystick();

                    this.gameView.SetShrinkTargetArea(this.shrinkEndPosition.ToVector3(), shrinkEndRadius1);
                    this.gameView.UpdateShrinkArea(this.shrinkStartPosition.ToVector3(), shrinkEndRadius0, this.shrinkEndPosition.ToVector3(), shrinkEndRadius1, shrinkDuration, shrinWarningTime);
                    this.ShowTargetPosition(this.shrinkEndPosition + new Point(0.0f, 0.0f, 1.0f), TargetPositionRadius);
                    
                    this.SetMercenaryTargetPosition(20, new Point(8.0f, 0.0f, 58.0f), 0.5f);
                    
                    break;
                }
                
                // The special weapon is filled to 1.0 and three low-energy enemies (200 each)
                // spawn close together between Z 65.5 and 66.5. Movement is locked, so progress
                // comes from the special shot, which GameOnExplosion judges. From this state on,
                // Update gates special fire by energy.
                case TutorialState.SpecialWeapon1:
                {
                    this.ShowHintMessage("tutorial_special_weapon_1", HintMessageType.AutoClose, HintMessagePosition.TopRight);
                    this.userMercenary.SpecialWeapon.UpdateEnergy(1.0f);
                    
                    this.AddEnemy(4, "class_2", 200.0f, new Point(9.0f, 0.0f, 66.5f));
                    this.AddEnemy(5, "class_2", 200.0f, new Point(10.0f, 0.0f, 66.5f));
                    this.AddEnemy(6, "class_2", 200.0f, new Point(9.5f, 0.0f, 65.5f));
                    this.game.GetMercenary(4).Angle = 270.0f;
                    this.game.GetMercenary(5).Angle = 270.0f;
                    this.game.GetMercenary(6).Angle = 270.0f;
                    this.userMercenary.Angle = 90.0f;
                    this.userMercenary.JoystickAngle = 90.0f;

                    this.gameInputManager.DisableMovement();
                    this.gameController.ResetAutoaim(true, 0.0f);
                    this.controlView.HideJoystick();
                    
                    PointerView pointer = UIManager.ShowPointer();
                    pointer.Init(pointer.Id, null, this.controlView.SpecialWeaponButtonView.GetComponent<RectTransform>(), false, -10.0f, 150.0f);
                    pointer.transform.eulerAngles = new Vector3(0.0f, 0.0f, 180.0f);

                    break;
                }
                
                // Entered from GameOnExplosion once no enemy remains; the hint callback advances
                // to SpecialWeapon3.
                case TutorialState.SpecialWeapon2:
                {
                    UIManager.HidePointer();
                    
                    this.ShowHintMessage("tutorial_special_weapon_2", HintMessageType.AutoClose, HintMessagePosition.TopRight, OnMessageComplete);
                    
                    this.gameInputManager.EnableMovement();
                    this.controlView.ShowJoystick();

                    break;
                }

                // Two tougher enemies (750 energy each) walk in from both sides along Z 59.5.
                // Enemy 7 goes from X 1 to 7 (angle 0); enemy 8 goes from X 19 to 12.5 (dx -6.5,
                // angle 180). Each arrival makes that enemy fire at the user, and MercenaryOnDead
                // moves on when none are left alive.
                case TutorialState.SpecialWeapon3:
                {
                    this.ShowHintMessage("tutorial_special_weapon_3", HintMessageType.AutoClose, HintMessagePosition.TopRight);

                    this.gameController.ResetAutoaim(true, 1.0f);
                    
                    this.AddEnemy(7, "class_4", 750.0f, new Point(1.0f, 0.0f, 59.5f));                    
                    this.SetMercenaryTargetPosition(7, new Point(7.0f, 0.0f, 59.5f), 1.0f);

                    this.AddEnemy(8, "class_6", 750.0f, new Point(19.0f, 0.0f, 59.5f));
                    this.SetMercenaryTargetPosition(8, new Point(12.5f, 0.0f, 59.5f), 1.0f);

                    break;
                }

                // Stops the storm view and the damage timer, then removes all input and controls,
                // as Initial does apart from the fall speed-up button. The tap-to-close hint's
                // callback advances to UserName.
                case TutorialState.SpecialWeapon4:
                {
                    this.ShowHintMessage("tutorial_special_weapon_4", HintMessageType.TapToClose, HintMessagePosition.TopRight, OnMessageComplete);

                    this.gameView.HideShrinkArea();
                    TimeManager.UnregisterTimerCallback(TimeManager.OneSecondTimer, TimeManagerOnOneSecondTimer);
                    
                    this.gameInputManager.Disable();
                    this.gameInputManager.DisableMovement();
                    this.gameInputManager.DisableFire();
                    this.gameInputManager.DisableSpecialFire();
                    
                    this.controlView.HideJoystick();
                    this.controlView.HideSecondaryJoystick();
                    this.controlView.HideSpecialWeaponButtonView();
                    this.controlView.HideAutoaimFill();
                    
                    break;
                }

                // The hint stays up while the popup asks for a name; the popup's Complete event
                // continues the flow.
                case TutorialState.UserName:
                {
                    this.ShowHintMessage("tutorial_user_name", HintMessageType.Persistent, HintMessagePosition.TopRight);
                    
                    UserNameSelectionPopupView popup = UIManager.ShowUserNameSelectionPopup();
                    popup.Complete += UserNameSelectionPopupViewOnComplete;

                    break;
                }
                    

                // Reached from the successful web-service callback. It exits the game, and the
                // broadcast below still runs afterwards.
                case TutorialState.Complete:
                {
                    this.gameController.Exit();
                    break;
                }
            }

            // Both notifications run after the setup, once per SetState call.
            EventManager.Dispatch(null, EventTutorialProgress, this.state);
            TutorialProgress?.Invoke(this.state);
        }

        /// <summary>
        /// Detaches itself first, so one popup finishes the flow only once. It then stores the name
        /// through AppUser with true as the second argument and reports tutorial completion to the
        /// server.
        /// </summary>
        private void UserNameSelectionPopupViewOnComplete(UserNameSelectionPopupView source, string name)
        {
            source.Complete -= UserNameSelectionPopupViewOnComplete;

            AppUser.Instance.SetName(name, true);
            
            // Set tutorial complete        
            OutpostWebServiceManager.RetriableRequest("user/tutorial/complete", OnUserTutorialComplete, OnUserTutorialError);
        }

        /// <summary>
        /// Marks the tutorial complete locally only after the server accepted the request, then
        /// enters Complete, which exits the game.
        /// </summary>
        private void OnUserTutorialComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            AppUser.Instance.CompleteTutorial();
            this.SetState(TutorialState.Complete);
        }

        /// <summary>
        /// Reissues the same request with the same callbacks, so the tutorial stays in UserName
        /// until a request succeeds.
        /// </summary>
        private void OnUserTutorialError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            OutpostWebServiceManager.RetriableRequest("user/tutorial/complete", OnUserTutorialComplete, OnUserTutorialError);
        }

        /// <summary>
        /// Shared hint callback: hides any pointer and moves to the next enum value, which ties the
        /// step order to TutorialState's declaration order. It is used from Movement0, Movement2,
        /// SpecialWeapon2 and SpecialWeapon4.
        /// </summary>
        private void OnMessageComplete()
        {
            UIManager.HidePointer();
            this.SetState(this.state + 1);
        }

        /// <summary>
        /// The owner must call this every frame. It refreshes the weapon energy UI and gates
        /// special fire. It then advances the game, checks the user's goal in the goal-driven
        /// states, and finally checks the scripted mercenaries' goals.
        /// </summary>
        public void Update()
        {
            this.userMercenary.Weapon    .UpdateEnergy(this.userMercenary.Weapon.Energy);
            this.gameUIView.ControlView.UpdateSpecialWeaponButtonViewFill(this.userMercenary.SpecialWeapon.Energy);
            
            // From SpecialWeapon1 onward special fire follows energy: enabled at 1.0 or more,
            // disabled below, so at 0.4 the button stays locked. Before that, only Initial touches
            // special fire and it disables it.
            if (this.state > TutorialState.SpecialWeapon0)
            {
                if (this.userMercenary.SpecialWeapon.Energy >= 1.0f)
                {
                    this.gameController.GameInputManager.EnableSpecialFire();
                }
                else
                {
                    this.gameController.GameInputManager.DisableSpecialFire();
                }
            }
            
            // The tutorial advances the game locally every frame; GameOnExplosion also calls
            // ServerUpdate so it can judge the shot straight away.
            this.game.ServerUpdate();
            
            // States whose progress depends on the user reaching a goal; each hides the marker
            // before switching.
            switch (this.state)
            {
                case TutorialState.Movement1:
                {
                    if (CheckTarget())
                    {
                        UIManager.HidePointer();
                        this.HideTargetPosition();
                        this.SetState(TutorialState.Movement2);
                    }
                    
                    break;
                }
                
                case TutorialState.Movement3:
                {
                    if (this.CheckTarget())
                    {
                        this.HideTargetPosition();
                        this.SetState(TutorialState.Movement4);
                    }

                    break;
                }

                case TutorialState.Weapon1:
                {
                    if (this.CheckTarget())
                    {
                        this.HideTargetPosition();
                        this.SetState(TutorialState.Weapon2);
                    }

                    break;
                }

                case TutorialState.SpecialWeapon0:
                {
                    if (this.CheckTarget())
                    {
                        this.HideTargetPosition();
                        this.SetState(TutorialState.SpecialWeapon1);
                    }

                    break;
                }
            }

            // Checks scripted goals on the XZ plane. A goal completes when the mercenary is closer
            // than its radius or has died. The entry is then removed, the mercenary's joystick
            // stopped, and the method returns at once, because enumerating a Dictionary after
            // Remove throws. So at most one goal completes per frame, and ids whose mercenary is
            // missing keep their entry.
            foreach (int mercenaryId in this.mercenaryTargets.Keys)
            {
                Mercenary mercenary = this.game.GetMercenary(mercenaryId);
                if (mercenary != null)
                {
                    Point targetPosition        = this.mercenaryTargets[mercenaryId].Item1;
                    float targetRadius          = this.mercenaryTargets[mercenaryId].Item2;

                    Point mercenaryPosition     = mercenary.Collider.Position;
                    
                    float distance              = Point.DistanceXZ(mercenaryPosition, targetPosition);
                    if (distance < targetRadius || !mercenary.Alive)
                    {
                        this.mercenaryTargets.Remove(mercenaryId);
                        mercenary.JoystickIntensity = 0.0f;
                        this.MercenaryTargetComplete(mercenary.Id);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Counts every tick. On ticks 3, 6, 9 and so on, while shrinking, it deals 1.0 damage to
        /// each living mercenary outside the storm view's current radius around its end position.
        /// Mercenaries at 1.0 energy or less are skipped. Each hit on the user repeats the storm
        /// hint.
        /// </summary>
        private void TimeManagerOnOneSecondTimer(string timerId, float intervalSeconds)
        {
            this.timerCounter++;
            if (this.shrinking && this.timerCounter % 3 == 0)
            {
                Dictionary<int, Mercenary> mercenaries = this.game.Mercenaries;
                foreach (Mercenary mercenary in mercenaries.Values)
                {
                    if (!mercenary.Alive)
                    {
                        continue;
                    }

                    float distance = Point.DistanceXZ(mercenary.Collider.Position, this.gameView.GameStormView.EndPosition.ToPoint());
                    if (distance > this.gameView.GameStormView.Radius && mercenary.Energy > 1.0f)
                    {
                        mercenary.DoDamage(1.0f, null);

                        if (mercenary == this.userMercenary)
                        {
                            this.ShowHintMessage("tutorial_storm_damage", HintMessageType.AutoClose, HintMessagePosition.TopRight);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Called from Update when a scripted goal completes or its mercenary dies. In Movement4
        /// and Weapon2 any completion advances the step. In SpecialWeapon3 the arriving enemy fires
        /// at the user's current position, and when that enemy is 7, friend 20 fires back at it.
        /// </summary>
        private void MercenaryTargetComplete(int mercenaryId)
        {
            switch (this.state)
            {
                case TutorialState.Movement4:
                {
                    this.SetState(TutorialState.Weapon0);
                    break;
                }

                case TutorialState.Weapon2:
                {
                    this.SetState(TutorialState.Weapon3);
                    break;
                }

                case TutorialState.SpecialWeapon3:
                {
                    Mercenary mercenary = this.game.GetMercenary(mercenaryId);

                    this.game.GetMercenary(mercenaryId).RequestFire(false, false, this.userMercenary.Collider.Position.X, this.userMercenary.Collider.Position.Z);
                    
                    if (mercenaryId == 7)
                    {
                        this.game.GetMercenary(20).RequestFire(false, false, mercenary.Collider.Position.X, mercenary.Collider.Position.Z);
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Entry point for the owner's input: forwards a fire request for the user mercenary with
        /// the given flags and the X and Z of the fire position. The Y value is not used.
        /// </summary>
        public void ProcessFire(bool special, bool autoaim, Point firePosition)
        {
            this.userMercenary.RequestFire(special, autoaim, firePosition.X, firePosition.Z);
        }

        private void ShowHintMessage(string localeId, HintMessageType type, HintMessagePosition position, Action callback = null)
        {
            this.ShowHintMessage(new string[]{localeId}, type, position, callback);
        }
        
        /// <summary>
        /// Localises each id in order and shows them as one hint sequence with the shared portrait;
        /// the callback is handed to UIManager unchanged. The single-id overload wraps its id in a
        /// one-element array.
        /// </summary>
        private void ShowHintMessage(string[] localeIds, HintMessageType type, HintMessagePosition position, Action callback = null)
        {
            string[] localisedStrings = new string[localeIds.Length];
            for (int i = 0; i < localeIds.Length; ++i)
            {
                localisedStrings[i] = LocalisationManager.GetLocale(localeIds[i]);
            }
            UIManager.ShowHintMessageView(this.hintMessagePortrait, localisedStrings, type, position, callback);
        }
        
        private void HideHintMessage()
        {
            UIManager.HideHintMessageView();
        }

        /// <summary>
        /// Stores the user's goal for CheckTarget and shows a marker whose size argument is the
        /// diameter; radius 1.5 gives 3.0.
        /// </summary>
        private void ShowTargetPosition(Point targetPosition, float targetRadius)
        {
            this.targetPosition = targetPosition;
            this.targetRadius = targetRadius;
            this.gameView.ShowTutorialTargetArea(targetPosition.ToVector3(), targetRadius * 2.0f);
        }
        
        /// <summary>
        /// Only hides the marker; targetPosition and targetRadius keep their values.
        /// </summary>
        private void HideTargetPosition()
        {
            this.gameView.HideTutorialTargetArea();
        }

        /// <summary>
        /// Measures distance on the XZ plane only and requires it to be strictly less than the
        /// radius. With goal (12, 0, 17) and radius 1.5, standing at (12, 0, 18.5) is exactly 1.5
        /// away and does not count.
        /// </summary>
        private bool CheckTarget()
        {
            float distance = Point.DistanceXZ(this.userMercenary.Collider.Position, this.targetPosition);
            return distance < this.targetRadius;
        }

        /// <summary>
        /// Builds a user-team mercenary from the class config, places it, spawns it into the game
        /// with the class collider size and passes the given energy twice to UpdateEnergy. Handlers
        /// for firing, damage and death are attached only after spawning, and Destroy detaches them
        /// by walking game.Mercenaries.
        /// </summary>
        private Mercenary AddFriend(int mercenaryId, string classId, float energy, Point position)
        {
            CMClass classModel = ConfigManager.ConfigModel.GetClassById(classId, 1);
            
            Mercenary mercenary = new Mercenary(mercenaryId, 1, classModel, this.game, LocalisationManager.GetLocale(classModel.NameLocaleId), (int)TeamType.User, -1);
            mercenary.SetTeam(mercenary.TeamIndex);
            mercenary.Collider.Position = position;
            this.game.Shared_SpawnEntity(mercenary, classModel.ColliderRadius, classModel.ColliderHeight);
            mercenary.UpdateEnergy(energy, energy, 0.0f, 0.0f);

            mercenary.Weapon.StartedFiring += WeaponOnStartedFiring;
            mercenary.Damage += MercenaryOnDamage;
            mercenary.Dead += MercenaryOnDead;

            return mercenary;
        }

        /// <summary>
        /// Built the same way as AddFriend; the only difference is the team, TeamType.Bots instead
        /// of TeamType.User.
        /// </summary>
        private Mercenary AddEnemy(int mercenaryId, string classId, float energy, Point position)
        {
            CMClass classModel = ConfigManager.ConfigModel.GetClassById(classId, 1);
            
            Mercenary mercenary = new Mercenary(mercenaryId, 1, classModel, this.game, LocalisationManager.GetLocale(classModel.NameLocaleId), (int)TeamType.Bots, -1);
            mercenary.SetTeam(mercenary.TeamIndex);
            mercenary.Collider.Position = position;
            this.game.Shared_SpawnEntity(mercenary, classModel.ColliderRadius, classModel.ColliderHeight);
            mercenary.UpdateEnergy(energy, energy, 0.0f, 0.0f);

            mercenary.Weapon.StartedFiring += WeaponOnStartedFiring;
            mercenary.Damage += MercenaryOnDamage;
            mercenary.Dead += MercenaryOnDead;

            return mercenary;
        }

        /// <summary>
        /// Shows the damage rounded and negated, so 12.6 damage appears as -13, then plays the hit
        /// effect and refreshes the health bar from Energy and MaxEnergy. Mercenaries without a
        /// view are skipped.
        /// </summary>
        private void MercenaryOnDamage(Mercenary mercenary, float damage, Weapon weapon)
        {
            MercenaryView mercenaryView = this.gameView.GetEntityView<MercenaryView>(mercenary);
            if (mercenaryView != null)
            {
                mercenaryView.ShowEnergyUpdateView(-Mathf.RoundToInt(damage), false, false, false);
                mercenaryView.ShowDamage();

                mercenaryView.MercenaryStatusView.UpdateMercenaryHealth(mercenary.Energy, mercenary.MaxEnergy);
            }
        }

        /// <summary>
        /// Sets Alive to false first, so Update's goal loop and the storm timer treat the mercenary
        /// as dead from now on. It then plays the death view, refreshes the score and advances:
        /// Weapon0 moves on only when enemy 1 dies, and Weapon3 and SpecialWeapon3 move on once no
        /// enemy remains alive.
        /// </summary>
        private void MercenaryOnDead(Mercenary mercenary, Mercenary killer, Weapon weapon)
        {
            mercenary.Alive = false;

            MercenaryView mercenaryView = this.gameView.GetMercenaryView(mercenary.Id);
            if (mercenaryView != null)
            {
                mercenaryView.ProcessDead();
            }
            
            this.gameUIView.SurvivalScoreView.SetScore((uint)this.userMercenary.Kills, (uint)(8 - this.userMercenary.Kills));
            
            switch (this.state)
            {
                case TutorialState.Weapon0:
                {
                    if (mercenary.Id == 1)
                    {
                        this.SetState(TutorialState.Weapon1);
                    }
                    break;
                }

                case TutorialState.Weapon3:
                {
                    if (this.game.AliveEnemyCount(0) == 0)
                    {
                        this.SetState(TutorialState.SpecialWeapon0);
                    }

                    break;
                }

                case TutorialState.SpecialWeapon3:
                {
                    if (this.game.AliveEnemyCount(0) == 0)
                    {
                        this.SetState(TutorialState.SpecialWeapon4);
                    }

                    break;
                }
            }
        }
        
        /// <summary>
        /// Steers a scripted mercenary in a straight line: its joystick angle is set to the
        /// direction of the target in degrees, Atan2(dz, dx), at full intensity, and the goal is
        /// recorded for Update. The angle is computed once here and not updated as the mercenary
        /// moves. Unknown ids are ignored.
        /// </summary>
        private void SetMercenaryTargetPosition(int mercenaryId, Point targetPosition, float targetRadius)
        {
            Mercenary mercenary = this.game.GetMercenary(mercenaryId);
            if (mercenary != null)
            {
                Point mercenaryPosition = mercenary.Collider.Position;
                                
                float targetAngle                   = Mathf.Atan2(targetPosition.Z - mercenaryPosition.Z, targetPosition.X - mercenaryPosition.X) * Mathf.Rad2Deg;
                mercenary.JoystickAngle             = targetAngle;
                mercenary.JoystickIntensity         = 1.0f;
                
                this.mercenaryTargets[mercenaryId] = new Tuple<Point, float>(targetPosition, targetRadius);
            }
        }

        /// <summary>
        /// Detaches every handler this controller attached: on the game, on the user's weapons and
        /// on each mercenary in game.Mercenaries. It also unregisters the timer. The owner must
        /// call it before dropping the controller, or the game keeps calling back into it.
        /// </summary>
        public void Destroy()
        {
            this.game.EntityAdded            -= this.GameOnEntityAdded;
            this.game.EntityRemoved          -= this.GameOnEntityRemoved;
            this.game.Explosion              -= this.GameOnExplosion;
            this.game.World.TileUpdated      -= this.WorldOnTileUpdated;
            
            this.userMercenary.Weapon.StartedFiring -= this.WeaponOnStartedFiring;
            this.userMercenary.SpecialWeapon.StartedFiring -= this.SpecialWeaponOnStartedFiring;
            this.userMercenary.SpecialWeapon.StoppedFiring -= this.SpecialWeaponOnStoppedFiring;
            this.userMercenary.Damage -= this.MercenaryOnDamage;
            
            foreach (Mercenary mercenary in this.game.Mercenaries.Values)
            {
                mercenary.Weapon.StartedFiring -= this.WeaponOnStartedFiring;
                mercenary.Damage -= this.MercenaryOnDamage;
                mercenary.Dead -= this.MercenaryOnDead;
            }
                    
            TimeManager.UnregisterTimerCallback(TimeManager.OneSecondTimer, TimeManagerOnOneSecondTimer);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Steps in order. OnMessageComplete moves to the next value and Update tests state &gt;
    /// SpecialWeapon0, so reordering or inserting members changes the flow. Max has no setup in
    /// SetState.
    /// </summary>
    public enum TutorialState
    {
        Initial,
        
        Movement0,
        Movement1,
        Movement2,
        Movement3,
        Movement4,
        
        Weapon0,
        Weapon1,
        Weapon2,
        Weapon3,
        
        SpecialWeapon0,
        SpecialWeapon1,
        SpecialWeapon2,
        SpecialWeapon3,
        SpecialWeapon4,
        
        UserName,
        Complete,
        
        Max
    }

    #endregion
}
