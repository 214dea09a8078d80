// The host's part (what Unity's player does when the app opens): builds the scenes' root objects, as the scene files
// would hold them, and runs the engine stand-in's frames until Application.Quit(). Scenes are not written: each scene
// is this builder's plain roots, whose serialized references the stand-in wires with blank children. The device stand-in
// (Device.cs) reads a user's actions from standard input.
using System;
using System.Runtime.InteropServices;
using DefaultNamespace;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.Input;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Levels;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Graphics;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UI.Scroll;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        /// <summary>The serialized arrays that the code reads by a fixed count, with the blank elements their prefabs hold.</summary>
        private static readonly (Type owner, string field, int count, string under)[] PrefabArrays =
        {
            (typeof(PopupView), "optionButtons", 2, null),   // two option locales at most (DefaultRewardView: cancel, accept)
            (typeof(PopupView), "optionButtonText", 2, "optionButtons"),
            (typeof(DefaultRewardPanelView), "rewardViewContainers", 4, null),   // "we only have 4 containers"
            (typeof(DefaultRewardPanelView), "rewardViewContainerTexts", 4, "rewardViewContainers"),
            (typeof(TutorialSplashPanelView), "tutorialInfoPanels", 3, null),   // survive, pick up, move and shoot
            (typeof(AmountPickUpIndicatorView), "iconSprites", 3, null),   // by calibre 1..3; health 1, armour 2
        };

        /// <summary>The wired parts their prefabs hold inactive, shown by their owners once set up.</summary>
        private static readonly (Type owner, string field)[] InactivePrefabParts =
        {
            (typeof(DefaultRewardView), "unlockingRewardView"),
            (typeof(GameView), "gameStormView"),   // GameView.WarmUpShrinkAreas shows them for a frame
            (typeof(GameView), "shrinkTargetAreaView"),
            (typeof(GameView), "tutorialTargetAreaTransform"),   // shown by ShowTutorialTargetArea
            (typeof(SurvivalScoreView), "shrinkCompassTransform"),   // shown by ShowShrinkCompass
            (typeof(GrassManager), "shakeParticlesPrefab"),   // a prefab, not a part of the scene
            (typeof(QuestItemView), "completeGameObject"),   // shown once the contract is finished
        };

        /// <summary>Scripts that only the code adds to objects (GameTutorialPopupManager's trackers), which no prefab carries.</summary>
        private static readonly Type[] ScriptsAddedByCode =
        {
            typeof(TutorialPopupBoxTracker),
        };

        /// <summary>The script a prefab carries, by the start of its name: what the VFX, weapon and scenery pools ask it for.</summary>
        private static readonly (string prefix, Type script)[] PrefabScripts =
        {
            ("projectile_", typeof(ProjectileView)),
            ("explosion_", typeof(ExplosionView)),
            ("effect_", typeof(ParticleView)),
            ("muzzle_flash", typeof(MuzzleFlashView)),
            ("shakeParticlesPrefab", typeof(ParticleView)),   // GrassManager's
            ("ammo_", typeof(ItemView)),   // VfxPoolContainer.PoolGameItems' models, as the model's items and crates name them
            ("health_", typeof(ItemView)),
            ("armor_", typeof(ItemView)),
            ("special_charge", typeof(ItemView)),
            ("flare_gun", typeof(ItemView)),
            ("weapon_item_", typeof(WeaponItemView)),
            ("small_loot", typeof(CrateView)),
            ("large_loot", typeof(CrateView)),
            ("puff", typeof(ParticleView)),   // puff, puff_big: the one-shot particles TutorialTargetItemView and GoatView take from their pools
            ("item_disappear", typeof(ParticleView)),   // CrateView's and WeaponItemView's
            ("mercenary_death", typeof(ParticleView)),   // MercenaryView's
            ("goats", typeof(GoatView)),   // the model's standalone weapon "goats"
            ("goat_portal", typeof(GoatPortalView)),
            ("meteor", typeof(ProjectileView)),   // the meteor event's falling meteor, its explosion and the zone it marks
            ("meteor_explosion", typeof(ExplosionView)),
            ("meteor_drop_zone", typeof(SimpleAnimationWeaponView)),
        };

        /// <summary>The colliders their prefabs hold, by the start of the prefab's name: a capsule standing on its origin (radius, height).</summary>
        private static readonly (string prefix, float radius, float height)[] PrefabColliders =
        {
            ("MercenaryContainer", 0.4f, 1.8f),   // MercenaryView's: the model's mercenary collider (CMClass.ColliderRadius, ColliderHeight)
        };

        /// <summary>Wired parts that are a given part of another script of the same prefab: the input manager listens to the HUD's joysticks.</summary>
        private static readonly (Type owner, string field, Type holder, string holderField)[] PrefabPartsOfOthers =
        {
            (typeof(GameInputManager), "joystick", typeof(ControlView), "joystick"),
            (typeof(GameInputManager), "secondaryJoystick", typeof(ControlView), "secondaryJoystick"),
        };

        /// <summary>The serialized numbers the code computes with, as their prefabs hold them.</summary>
        private static readonly (Type owner, string field, object value)[] PrefabValues =
        {
            (typeof(GameStormView), "arcLength", 1f),   // [Range(0.01, 3)]: the storm's mesh holds 70 segments at most
            (typeof(ShrinkTargetAreaView), "arcLength", 1f),
            (typeof(ShopPanelView), "panelIndex", (int) RootPanel.Shop),   // each root panel's page in the pager
            (typeof(MainMenuPanelView), "panelIndex", (int) RootPanel.Main),
            (typeof(SquadPanelView), "panelIndex", (int) RootPanel.Squad),
            (typeof(GuildPanelView), "panelIndex", (int) RootPanel.Guild),
            (typeof(FootstepController), "minSpeed", 0.01f),   // a step a frame below which a mercenary stands (about a quarter of a walk's)
            (typeof(FootstepController), "timeBetweenFootsteps", 0.25f),
        };

        /// <summary>The wired parts whose handlers the prefab names after another spelling of the field.</summary>
        private static readonly (Type owner, string field, string handlerName)[] PrefabHandlerNames =
        {
            (typeof(SettingPanelView), "switchLanguateButton", "switchLanguageButton"),   // SwitchLanguageButtonClick
            (typeof(NewSurvivalGameResultPanelView), "menuButton", "closeButton"),   // CloseButtonClick, back to the menu
            (typeof(CrateOverviewView), "startButton", "openButton"),   // OpenButtonClick: start unlocking
            (typeof(QuestItemView), "claimButton", "claimQuestButton"),   // ClaimQuestButtonClick
            (typeof(UserCurrencyPanelView), "softCurrencButton", "softCurrencyButton"),   // SoftCurrencyButtonClick
            (typeof(UserCurrencyPanelView), "hardCurrencButton", "hardCurrencyButton"),
            (typeof(UserLevelUpPanelView), "closeButtonGameObject", "closeButton"),   // a button: CloseButtonClick
            (typeof(MercenaryRevealPanelView), "closeButtonGameObject", "closeButton"),
        };

        /// <summary>The wired parts their prefabs hold inside a container of their own, which the code shows and hides through the part's parent.</summary>
        private static readonly (Type owner, string field, string container)[] PrefabPartContainers =
        {
            (typeof(CrateOverviewView), "timeAmountField", "timeContainer"),
            (typeof(CrateOverviewView), "progressText", "progressContainer"),
            (typeof(QuestItemView), "claimButton", "completeGameObject"),
            (typeof(SupplyTotaliserBarView), "scrollImage", "container"),   // the wipe's width is its container's
            (typeof(NewSurvivalGameResultPanelView), "victoryHeaderText", "victoryHeaderGameObject"),   // each result's header shows its own texts
            (typeof(NewSurvivalGameResultPanelView), "defaultHeaderPositionText", "defaultHeaderGameObject"),
            (typeof(NewSurvivalGameResultPanelView), "defaultHeaderUserNameText", "defaultHeaderGameObject"),
            (typeof(NewSurvivalGameResultPanelView), "killLabelText", "killGameObject"),
            (typeof(NewSurvivalGameResultPanelView), "killText", "killGameObject"),
            (typeof(MercenaryInfoPopupView), "upgradeButtonLabelText", "upgradeButton"),   // each button's label in it
            (typeof(MercenaryInfoPopupView), "notUpgradableButtonLabelText", "notUpgradableButton"),
            (typeof(MercenaryInfoPopupView), "lockedLabelText", "lockedLabelContainer"),
            (typeof(MercenaryInfoPopupView), "medalText", "medalContainer"),
            (typeof(MinimapView), "bigMapUIPointerClickHandler", "bigMapGameObject"),   // one map shows at a time (SetMode)
            (typeof(MinimapView), "bigMapCloseButton", "bigMapGameObject"),
            (typeof(MinimapView), "bigMapImage", "bigMapGameObject"),
            (typeof(MinimapView), "smallMapUiPointerClickHandler", "smallMapGameObject"),
            (typeof(MinimapView), "smallMapImage", "smallMapGameObject"),
        };

        /// <summary>The references their prefabs point at a part wired elsewhere in the scene (the menu's own panels).</summary>
        private static readonly (Type owner, string field)[] PrefabSharedParts =
        {
            (typeof(MainMenuAnimationsView), "userCurrencyPanelView"),
            (typeof(MainMenuAnimationsView), "questPanelView"),
        };

        /// <summary>The event triggers their prefabs put on a part (a wired field's, or a background of that name).</summary>
        private static readonly (Type owner, string part, EventTriggerType id, string method)[] PrefabTriggers =
        {
            (typeof(RewardOpenPanelView), "background", EventTriggerType.PointerDown, nameof(RewardOpenPanelView.BackgroundPointerDown)),   // next card
            (typeof(MainMenuMercenaryView), "mercenaryImage", EventTriggerType.PointerClick, nameof(MainMenuMercenaryView.OnClick)),   // tap animation
            (typeof(QuestItemView), "activeStateGameObject", EventTriggerType.PointerClick, nameof(QuestItemView.SkipQuestButtonClick)),   // skip popup
        };

        /// <summary>The arenas' level scenes, with the tile grid each one's tile manager holds (its map's width and height).</summary>
        private static readonly (string name, int width, int height)[] Levels =
        {
            ("training_map_sandy_beach", 24, 72),
            ("sandy_beach_survival", 32, 32),
            ("sandy_beach_supply", 32, 32),
        };

        public static void Main(string[] args)
        {
            // Closing the player (Ctrl+C, a terminate signal) quits as Unity does: OnApplicationQuit, PlayerPrefs saved.
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling stops the process from ending on the spot. The quit goes through
                // Host.Post rather than running on the handler's thread.
                e.Cancel = true;
                Host.Post(Application.Quit);
            };
            using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                // The same for SIGTERM. The registration lasts until Main returns, since the using
                // disposes it after Host.Run.
                context.Cancel = true;
                Host.Post(Application.Quit);
            });

            // Scenes and prefab facts go to Host before Host.Start, and Device starts reading
            // before Host.Run. Run comes last: it runs frames until Application.Quit.
            RegisterScenes();
            Host.Start();
            Device.Start(Console.In, Console.Out);
            Host.Run();
        }

        /// <summary>Main = 0 (the app, its managers, the UI canvases and the menu), Game = 1 (the match).</summary>
        public static void RegisterScenes()
        {
            // Scene numbers are OutpostScene's values, the ones the code loads by.
            Host.RegisterScene((int) OutpostScene.Main, "Main", BuildMainScene);
            Host.RegisterScene((int) OutpostScene.Game, "Game", BuildGameScene);
            // The arenas' level scenes (GameView.LoadScenes: the tutorial's, then each arena's SupplySceneId/SurvivalSceneId)
            for (int i = 0; i < Levels.Length; i++)
            {
                // Level i gets Game + 1 + i. With Game = 1, training_map_sandy_beach is 2 and
                // sandy_beach_supply is 4.
                Host.RegisterScene((int) OutpostScene.Game + 1 + i, Levels[i].name, BuildLevelScene);
            }
            foreach ((Type owner, string field, int count, string under) in PrefabArrays)
            {
                // under names another array of the same owner with the same count
                // (optionButtonText with optionButtons), or null.
                Host.SetPrefabArray(owner, field, count, under);
            }
            foreach ((Type owner, string field) in InactivePrefabParts)
            {
                Host.SetPrefabPartInactive(owner, field);
            }
            foreach ((Type owner, string field, Type holder, string holderField) in PrefabPartsOfOthers)
            {
                Host.SetPrefabPartOf(owner, field, holder, holderField);
            }
            foreach ((string prefix, Type script) in PrefabScripts)
            {
                // Prefixes overlap: puff also starts puff_big, and meteor starts the two meteor_
                // entries after it.
                Host.SetPrefabScript(prefix, script);
            }
            foreach ((string prefix, float radius, float height) in PrefabColliders)
            {
                Host.SetPrefabCollider(prefix, radius, height);
            }
            foreach (Type script in ScriptsAddedByCode)
            {
                Host.SetAddedByCode(script);
            }
            foreach ((Type owner, string field, object value) in PrefabValues)
            {
                // Each value keeps the type written in its table entry: int for panelIndex, float
                // for the rest.
                Host.SetPrefabValue(owner, field, value);
            }
            foreach ((Type owner, string field, string handlerName) in PrefabHandlerNames)
            {
                // The field keeps its own spelling; handlerName is the spelling the handler method
                // is named after.
                Host.SetPrefabPartHandlerName(owner, field, handlerName);
            }
            foreach ((Type owner, string field, string container) in PrefabPartContainers)
            {
                Host.SetPrefabPartContainer(owner, field, container);
            }
            foreach ((Type owner, string field) in PrefabSharedParts)
            {
                Host.SetPrefabSharedPart(owner, field);
            }
            foreach ((Type owner, string part, EventTriggerType id, string method) in PrefabTriggers)
            {
                Host.SetPrefabTrigger(owner, part, id, method);
            }
        }

        private static void BuildMainScene(Scene scene)
        {
            // The app object is the scene's first root, so it starts (and hears BootstrapComplete) before the menu.
            GameObject app = Root("OutpostApp", null, typeof(TimeManager), typeof(CoroutineManager), typeof(AudioManager),
                typeof(OutpostGameObjectPoolManager), typeof(GraphicLevelManager), typeof(AudioListener), typeof(OutpostApp));
            // Its Global layer canvas (UIManager.GetCanvas(UILayer.Global)) lives with it across scenes.
            AddCanvas(app.GetComponent<OutpostApp>().GlobalCanvasRectTransform.gameObject, UILayer.Global);
            // BuildUIRoot's canvases cover the layers below Global; the Global one is the app's,
            // set up above.
            Transform canvases = BuildUIRoot();
            // GetChild by the layer's number works because BuildUIRoot adds one child per layer,
            // from Backgroud up.
            LayOutPager(Root("OutpostView", canvases.GetChild((int) UILayer.Backgroud), typeof(RectTransform), typeof(OutpostView)));
        }

        /// <summary>The menu's pager as its prefab lays it out: the view and its scroll over the screen, the scroll's content
        /// one page per RootPanel it snaps to (SnapScrollRect's three), scrolled to the main menu's page.</summary>
        private static void LayOutPager(GameObject outpostView)
        {
            var pager = outpostView.transform.Find("snapScrollRect").GetComponent<SnapScrollRect>();
            // The view, the pager and its content are stretched over their parents with no extra
            // size, so each is exactly its parent's rect.
            foreach (RectTransform rect in new[] { (RectTransform) outpostView.transform, (RectTransform) pager.transform, pager.content })
            {
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = new Vector2(1f, 1f);
                rect.sizeDelta = Vector2.zero;
            }
            // The content then spans three parents' widths, one per page.
            pager.content.anchorMax = new Vector2(3f, 1f);
            // With three pages, page p sits at p / 2 of the horizontal range: 0, 0.5 or 1.
            pager.horizontalNormalizedPosition = (int) RootPanel.Main * 0.5f;
        }

        private static void BuildGameScene(Scene scene)
        {
            BuildUIRoot();
            GameObject camera = Root("Main Camera", null, typeof(Camera), typeof(GameCamera));
            // The MainCamera tag is what Camera.main looks for.
            camera.tag = "MainCamera";
            Root("Shake", camera.transform, typeof(ShakeModifier));
            Root("VfxPoolContainer", null, typeof(VfxPoolContainer));
            GameController controller = Root("GameController", null, typeof(GameController)).GetComponent<GameController>();
            // The special weapon button's pointer-up trigger (its prefab's EventTrigger) calls the input manager
            Button special = controller.GetComponentInChildren<SpecialWeaponButtonView>(true).GetComponentInChildren<Button>(true);
            // The true arguments above let the search reach the button while it is inactive.
            EventTrigger trigger = special.gameObject.AddComponent<EventTrigger>();
            var pointerUp = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            // GameInputManager is read when the pointer comes up, not when the trigger is built.
            pointerUp.callback.AddListener(data => controller.GameInputManager.UISpecialFireButtonUp());
            trigger.triggers.Add(pointerUp);
        }

        /// <summary>A level scene: what GameView.ShowGameScene looks up in it (the tile manager, the lightmap data, the sun).</summary>
        private static void BuildLevelScene(Scene scene)
        {
            (string name, int width, int height) level = Array.Find(Levels, l => l.name == scene.name);
            // The size is set before the tile manager is added below, so the new manager takes
            // this level's grid. Find always matches, as only Levels' names are registered with
            // this builder.
            Host.SetPrefabValue(typeof(RuntimeTileManager), "width", level.width);
            Host.SetPrefabValue(typeof(RuntimeTileManager), "height", level.height);
            Root("Level", null, typeof(RuntimeTileManager), typeof(RuntimeLightmapManager));
            Root("Directional Light", null, typeof(Light));
        }

        /// <summary>The [UI] root: one canvas per UILayer below Global, in order (UIManager.InitCanvases maps child i to layer i).</summary>
        private static Transform BuildUIRoot()
        {
            GameObject ui = Root("[UI]", null);
            // Stops before Global, whose canvas belongs to the app object. Child i is the canvas
            // of layer i.
            for (UILayer layer = UILayer.Backgroud; layer < UILayer.Global; layer++)
            {
                AddCanvas(Root(layer.ToString(), ui.transform, typeof(RectTransform)), layer);
            }
            return ui.transform;
        }

        /// <summary>What a UI canvas object carries: the canvas (drawn in layer order), its scaler (reference resolution as UIManager's) and its raycaster.</summary>
        private static void AddCanvas(GameObject gameObject, UILayer layer)
        {
            // An existing Canvas is kept; only a missing one is added.
            var canvas = gameObject.GetComponent<Canvas>() ?? gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Canvases of higher layers draw over lower ones.
            canvas.sortingOrder = (int) layer;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(UIManager.ReferenceWidth, UIManager.ReferenceHeight);
            gameObject.AddComponent<GraphicRaycaster>();
        }

        private static GameObject Root(string name, Transform parent, params Type[] components)
        {
            var gameObject = new GameObject(name);
            // false keeps the new object's local position, rotation and scale as they are. A null
            // parent leaves it at the scene's top.
            gameObject.transform.SetParent(parent, false);
            // Every object made here is marked, parented or not.
            Host.MarkAsSceneRoot(gameObject);
            foreach (Type component in components)
            {
                // Components are added in the order given, so OutpostApp comes after the managers
                // on its object.
                gameObject.AddComponent(component);
            }
            return gameObject;
        }
    }
}
