/*
 * Manages screen-space UI statically. It keeps one RectTransform canvas per UILayer, switches to a
 * wider reference resolution on wide screens, and builds views from prefabs loaded through
 * UnityObjectUtils. Init and InitCanvases (or AddCanvas) must run before anything that resolves a
 * layer, because every Show method parents its view under GetCanvas. The splash, tutorial splash,
 * pointer, hint, loading panel, vignette and disable overlay are single instances held in static
 * fields and replaced or reused on each show. Popups and panels are created on every call and left
 * to the caller. Most prefab references are cached after their first load.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Outpost;
using Pellabex.Parzival.Coroutines;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI
{
    public class UIManager
    {
        /// <summary>
        /// These values are static and writable rather than constant because Init overwrites them
        /// when the screen is wider than AspectRatioThreshold.
        /// </summary>
        public static float ReferenceWidth = 1334;
        public static float ReferenceWidthDiv2 = ReferenceWidth * 0.5f;
        public static float ReferenceHeight = 750;
        public static float ReferenceHeightDiv2 = ReferenceHeight * 0.5f;
        public static float ReferenceAspectRatio = ReferenceWidth / ReferenceHeight;
        /// <summary>
        /// The default reference ratio, 1334 / 750 ≈ 1.7787, sits just below this threshold. A
        /// screen at exactly that ratio therefore keeps the default reference size.
        /// </summary>
        public static float AspectRatioThreshold = 1.78f;
        
        public static float HighAspectRatioReferenceWidth = 1480;
        public static float HighAspectRatioReferenceHeight = 750;
        
        /// <summary>
        /// The screen ratio is divided by the current reference ratio, and the result is cached.
        /// For example, a 2340x1080 screen has a ratio of about 2.167. That is over the threshold,
        /// so Init switches the reference to 1480 / 750 ≈ 1.973, and the factor becomes about
        /// 1.098. The cache is cleared only by Init, so screen size changes made after the first
        /// read are not picked up.
        /// </summary>
        public static float AspectRatioFactor
        {
            get
            {
                if (!aspectRatioFactorInitialised)
                {
                    var aspectRatio = (float) Screen.width / (float) Screen.height;
                    aspectRatioFactor = aspectRatio / ReferenceAspectRatio;

                    aspectRatioFactorInitialised = true;
                }

                return aspectRatioFactor;
            }
        }
        
        /// <summary>
        /// Unlike AspectRatioFactor, this is evaluated from the live screen size on every read.
        /// </summary>
        public static bool IsOverAspectRatioThreshold
        {
            get
            {
                return (float) Screen.width / (float) Screen.height > AspectRatioThreshold;
            }
        }
        
        /// <summary>
        /// Maps each layer to its canvas. It is filled by InitCanvases or AddCanvas, and
        /// UILayer.Global is resolved outside this map by GetCanvas.
        /// </summary>
        private static readonly Dictionary<UILayer, RectTransform> canvases = new Dictionary<UILayer, RectTransform>();

        private static SplashScreenPanelView splashScreenPanelView;
        
        private static TutorialSplashPanelView tutorialSplashPanelView;

        private static GameObject disableOverlayPrefabGameObject;
        private static Image disableOverlayImage;
        /// <summary>
        /// Counts outstanding ShowDisableOverlay calls, so that one shared overlay image serves all
        /// callers. The overlay is deactivated only when the count drops back to zero.
        /// </summary>
        private static int disableOverlayCounter;

        private static GameObject loadingPanelPrefabGameObject;
        private static LoadingPanelView loadingPanelView;

        private static GameObject pointerPrefabGameObject;
        private static PointerView pointerView;

        private static GameObject hintMessagePrefabGameObject;
        private static HintMessageView hintMessageview;

        private static GameObject popupPrefabGameObject;

        private static GameObject notificationPermissionPopupPrefabGameObject;

        private static GameObject vignettePrefabGameObject;
        private static VignetteView vignetteView;

        private static GameObject rewardOpenPanelPrefabGameObject;

        private static GameObject mercenarySelectionPanelPrefabGameObject;
        
        private static GameObject mercenaryInfoPopupGameObject;

        private static GameObject mercenaryRevealPanelGameObject;
        
        private static GameObject userLevelUpGameObject;

        private static float aspectRatioFactor;
        private static bool aspectRatioFactorInitialised;
        
        /// <summary>
        /// Holds coroutines started by DelayedShowLoadingPanel so they can be stopped before they
        /// fire. Entries are removed only by DiscardDelayedShowLoadingPanelCoroutines.
        /// </summary>
        private static List<Coroutine> delayedShowLoadingPanelCoroutines = new List<Coroutine>();
        
        /// <summary>
        /// This only ever switches to the high-aspect reference values and never switches back. It
        /// clears the cached factor so the next read is computed against the new reference ratio.
        /// </summary>
        public static void Init()
        {
            if (IsOverAspectRatioThreshold)
            {
                ReferenceWidth = HighAspectRatioReferenceWidth;
                ReferenceWidthDiv2 = HighAspectRatioReferenceWidth * 0.5f;
                ReferenceHeight = HighAspectRatioReferenceHeight;
                ReferenceHeightDiv2 = HighAspectRatioReferenceHeight * 0.5f;
                ReferenceAspectRatio = HighAspectRatioReferenceWidth / HighAspectRatioReferenceHeight;
                aspectRatioFactorInitialised = false;
            }
        }


        /// <summary>
        /// The child index is cast directly to UILayer, so the order of the root's children must
        /// match the enum values. Clearing first means calling this again replaces the whole map
        /// rather than throwing on duplicate keys.
        /// </summary>
        public static void InitCanvases(Transform rootTransform)
        {
            canvases.Clear();

            for (var i = 0; i < rootTransform.childCount; i++)
            {
                canvases.Add((UILayer) i, rootTransform.GetChild(i).GetComponent<RectTransform>());
            }
        }
        
        /// <summary>
        /// Unlike InitCanvases, an existing entry is overwritten (with a warning) instead of
        /// causing an exception.
        /// </summary>
        public static void AddCanvas(UILayer layer, RectTransform canvas)
        {
            if (canvases.ContainsKey(layer))
            {
                Debug.LogWarning($"UIManager.AddCanvas overriding layer {layer}");
            }
            canvases[layer] = canvas;
        }
        
        /// <summary>
        /// Global always comes from the app's own canvas, even if an entry for it was added to the
        /// map. A missing layer returns null, and callers that dereference the result need the
        /// layer to be registered.
        /// </summary>
        public static RectTransform GetCanvas(UILayer layer)
        {
            if (layer == UILayer.Global)
            {
                return OutpostApp.Instance.GlobalCanvasRectTransform;
            }

            if (canvases.ContainsKey(layer))
            {
                return canvases[layer];
            }
            
            Debug.LogWarning($"UIManager.GetCanvas missing canvas with layer {layer}");
            
            return null;
        }

        
        /// <summary>
        /// Only canvases in the map are toggled. The Global canvas is untouched unless it was added
        /// with AddCanvas.
        /// </summary>
        public static void EnableCanvases()
        {
            foreach (var canvas in canvases.Values)
            {
                canvas.gameObject.SetActive(true);
            }
        }

        
        public static void DisableCanvases()
        {
            foreach (var canvas in canvases.Values)
            {
                canvas.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// The map is read directly here, unlike GetCanvas, so Global works only if it was
        /// registered. SetParent without a second argument keeps the world position.
        /// </summary>
        public static void AddToLayer(Transform transform, UILayer layer)
        {
            if (!canvases.ContainsKey(layer))
            {
                Debug.LogWarning($"UIManager.AddToLayer missing canvas with layer {layer}");
                return;
            }
            
            transform.SetParent(canvases[layer]);
        }
        
        /// <summary>
        /// Any previous splash is destroyed first, so at most one instance is ever tracked. The
        /// prefab is reloaded on every call.
        /// </summary>
        public static void ShowSplashScreen()
        {
            HideSplashScreen();
            var prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Splash/PanelSplashScreen");
            splashScreenPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<SplashScreenPanelView>(prefab, "SplashScreenPanelView", 
                GetCanvas(UILayer.Foreground));
        }
        
        public static void HideSplashScreen()
        {
            if (splashScreenPanelView != null)
            {
                splashScreenPanelView.SafeDestroy();
                splashScreenPanelView = null;
            }
        }
        
        /// <summary>
        /// Same replace-then-create pattern as the splash screen. The returned view is also kept so
        /// HideTutorialSplashScreen can destroy it.
        /// </summary>
        public static TutorialSplashPanelView ShowTutorialSplashScreen()
        {
            HideTutorialSplashScreen();
            
            var prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Splash/PanelTutorialSplash");

            tutorialSplashPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<TutorialSplashPanelView>(prefab, "TutorialSplashPanelView", 
                GetCanvas(UILayer.Foreground));
            tutorialSplashPanelView.Init(tutorialSplashPanelView.gameObject.name);

            return tutorialSplashPanelView;
        }
        
        public static void HideTutorialSplashScreen()
        {
            if (tutorialSplashPanelView != null)
            {
                tutorialSplashPanelView.SafeDestroy();
                tutorialSplashPanelView = null;
            }
        }
        
        /// <summary>
        /// By default the overlay goes to sibling index 2 in half-transparent black.
        /// </summary>
        public static void ShowDisableOverlay(UILayer layer, int siblingIndex = 2)
        {
            ShowDisableOverlay(layer, siblingIndex, new Color(0, 0, 0, 0.5f));
        }
        
        /// <summary>
        /// A siblingIndex of -1 places the overlay just below the topmost other child of the
        /// canvas. For example, take a canvas with 5 children and no overlay yet: the index becomes
        /// 4, the new overlay is created as the 6th child, and it is then moved to 4. If the
        /// overlay already sits on this canvas, the count of 6 gives 6 - 2 = 4, with the same
        /// result. Every call reparents and recolours the single overlay, so the latest call's
        /// layer and colour apply.
        /// </summary>
        public static void ShowDisableOverlay(UILayer layer, int siblingIndex, Color color)
        {
            disableOverlayCounter++;
            
            var canvas = GetCanvas(layer);
            var count = canvas.childCount;
            siblingIndex = siblingIndex == -1 ? (disableOverlayImage == null ? count - 1 : count - 2) : siblingIndex;
            
            if (disableOverlayImage == null)
            {
                CreateDisableOverlay(layer, siblingIndex);
            }
        
            disableOverlayImage.gameObject.SetActive(true);
            disableOverlayImage.transform.SetParent(canvas, false);
            disableOverlayImage.color = color;
            disableOverlayImage.transform.SetSiblingIndex(siblingIndex);
        }
        
        /// <summary>
        /// The prefab is loaded once and kept, and the sibling index is applied right after the
        /// overlay is created.
        /// </summary>
        private static void CreateDisableOverlay(UILayer layer, int siblingIndex)
        {
            if (disableOverlayPrefabGameObject == null)
            {
                disableOverlayPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/DisableOverlay");
            }
            
            disableOverlayImage = UnityObjectUtils.InstantiateGameObjectWithComponent<Image>(disableOverlayPrefabGameObject, "DisableOverlay", GetCanvas(layer));
            disableOverlayImage.transform.SetSiblingIndex(siblingIndex);
        }

        /// <summary>
        /// The counter is clamped at zero, so surplus hides do no harm and the next show still
        /// displays the overlay. For example, after two shows, the first hide keeps the overlay
        /// visible and the second deactivates it. The overlay is deactivated rather than destroyed,
        /// so later shows reuse it.
        /// </summary>
        public static void HideDisableOverlay()
        {
            disableOverlayCounter--;
            if (disableOverlayCounter < 0)
            {
                disableOverlayCounter = 0;
            }
            
            if (disableOverlayCounter > 0)
            {
                return;
            }
            
            if (disableOverlayImage != null)
            {
                disableOverlayImage.gameObject.SetActive(false);
            }
            else
            {
                Debug.LogWarning($"UIManager.HideDisableOverlay disable overlay is not being shown");
            }
        }

        /// <summary>
        /// When a panel already exists, its content, tips and layer are updated in place (keeping
        /// its local position), and showSplash is ignored. Only a newly created panel gets
        /// showSplash through Init.
        /// </summary>
        public static LoadingPanelView ShowLoadingPanel(string content = null, UILayer layer = UILayer.Foreground, bool showSplash = true, bool showTips = false)
        {
            if (loadingPanelView != null)
            {
                loadingPanelView.SetContent(content);
                loadingPanelView.ShowTips(showTips);
                loadingPanelView.transform.SetParent(GetCanvas(layer), false);
                return loadingPanelView;
            }
            
            if (loadingPanelPrefabGameObject == null)
            {
                loadingPanelPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/Mock/UI/MockPanelLoading");
            }
            
            loadingPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<LoadingPanelView>(loadingPanelPrefabGameObject, "LoadingPanelView", GetCanvas(layer));
            loadingPanelView.Init(loadingPanelView.name, null, content, showSplash, showTips);
            
            return loadingPanelView;
        }
        
        /// <summary>
        /// Pending delayed shows are stopped first, so a timer cannot reopen the panel after it has
        /// been hidden. The reference is cleared after Hide, so the next show creates a fresh
        /// panel.
        /// </summary>
        public static void HideLoadingPanel(bool animated = true)
        {
            DiscardDelayedShowLoadingPanelCoroutines();
            
            if (loadingPanelView != null)
            {
                loadingPanelView.Hide(animated);
                loadingPanelView = null;
            }
        }

        /// <summary>
        /// The coroutine is recorded so HideLoadingPanel or
        /// DiscardDelayedShowLoadingPanelCoroutines can cancel it before the delay ends.
        /// </summary>
        public static Coroutine DelayedShowLoadingPanel(float delay, string content = null)
        {
            var coroutine = CoroutineManager.Instance.StartExternalCoroutine(InternalDelayedShowLoadingPanel(delay, content));
            delayedShowLoadingPanelCoroutines.Add(coroutine);
            return coroutine;
        }
        
        /// <summary>
        /// WaitForSeconds follows scaled game time. The panel then opens on the Foreground layer
        /// with default settings.
        /// </summary>
        private static IEnumerator InternalDelayedShowLoadingPanel(float delay, string content)
        {
            yield return new WaitForSeconds(delay);
            ShowLoadingPanel(content);
        }

        public static void DiscardDelayedShowLoadingPanelCoroutines()
        {
            foreach (var coroutine in delayedShowLoadingPanelCoroutines)
            {
                CoroutineManager.Instance.StopExternalCoroutine(coroutine);
            }
            delayedShowLoadingPanelCoroutines.Clear();
        }
        
        /// <summary>
        /// Each call creates a separate popup that is not tracked here, so the caller owns its
        /// lifetime. Only the prefab reference is shared.
        /// </summary>
        public static PopupView ShowPopup(Locale titleLocale = new Locale(), Locale bodyLocale = new Locale(), Locale[] optionLocales = null, global::System.Action closeCallback = null, global::System.Action<uint> optionSelectedCallback = null)
        {
            if (popupPrefabGameObject == null)
            {
                popupPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Popup/PopupGenericButtonView");
            }
            
            var popupView = UnityObjectUtils.InstantiateGameObjectWithComponent<PopupView>(popupPrefabGameObject, "PopupView", GetCanvas(UILayer.Foreground));
            popupView.Init(popupView.gameObject.name, null, titleLocale, bodyLocale, optionLocales, closeCallback, optionSelectedCallback);
            
            return popupView;
        }
        
        /// <summary>
        /// Empty locale ids and a null option list are replaced with general error text and a
        /// single accept option. No callbacks are passed on.
        /// </summary>
        public static PopupView ShowErrorPopup(Locale titleLocale = new Locale(), Locale bodyLocale = new Locale(), Locale[] optionLocales = null)
        {
            if (string.IsNullOrEmpty(titleLocale.LocaleId))
            {
                titleLocale = new Locale("general_error_title");
            }
            
            if (string.IsNullOrEmpty(bodyLocale.LocaleId))
            {
                bodyLocale = new Locale("general_error_body");
            }
            
            if (optionLocales == null)
            {
                optionLocales = new[] { "option_accept".ToLocale() };
            }

            return ShowPopup(titleLocale, bodyLocale, optionLocales);
        }


        /// <summary>
        /// The previous pointer is destroyed before a new one is created, so only one pointer is
        /// tracked at a time.
        /// </summary>
        public static PointerView ShowPointer()
        {
            HidePointer();
            
            if (pointerPrefabGameObject == null)
            {
                pointerPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Pointer");
            }
            
            pointerView = UnityObjectUtils.InstantiateGameObjectWithComponent<PointerView>(pointerPrefabGameObject, "PointerView", GetCanvas(UILayer.Foreground));

            return pointerView;
        }
        
        public static void HidePointer()
        {
            if (pointerView != null)
            {
                pointerView.SafeDestroy();
                pointerView = null;
            }
        }
       /// <summary>
       /// The single message is wrapped in a one-element array for the main overload.
       /// </summary>
       public static HintMessageView ShowHintMessageView(Sprite sprite, string message, HintMessageType type, HintMessagePosition position, global::System.Action callback = null)
        {
            return ShowHintMessageView(sprite, new[]{ message }, type, position, callback);
        }
        
        /// <summary>
        /// Any hint already shown is hidden first, so there is never more than one tracked hint.
        /// </summary>
        public static HintMessageView ShowHintMessageView(Sprite sprite, string[] messages, HintMessageType type, HintMessagePosition position, global::System.Action callback = null)
        {
            HideHintMessageView();
            
            if (hintMessagePrefabGameObject == null)
            {
                hintMessagePrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/HintMessage");
            }
            
            hintMessageview = UnityObjectUtils.InstantiateGameObjectWithComponent<HintMessageView>(hintMessagePrefabGameObject, "HintMessageView", GetCanvas(UILayer.Foreground));

            hintMessageview.Init(hintMessageview.gameObject.name, null, sprite, messages, type, position, callback);

            return hintMessageview;
        }
        
        /// <summary>
        /// The hint is hidden through its own Hide with false rather than being destroyed here, and
        /// the reference is then dropped.
        /// </summary>
        public static void HideHintMessageView()
        {
            if (hintMessageview != null)
            {
                hintMessageview.Hide(false);
                hintMessageview = null;
            }
        }

        /// <summary>
        /// The prefab is reloaded on every call, and the view is not tracked.
        /// </summary>
        public static UserNameSelectionPopupView ShowUserNameSelectionPopup()
        {
            var prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Popup/PopupUserNameSelection");
            var userNameSelectionPopupView = UnityObjectUtils.InstantiateGameObjectWithComponent<UserNameSelectionPopupView>(prefab, "UserNameSelectionPopupView", GetCanvas(UILayer.Foreground));
            userNameSelectionPopupView.Init(userNameSelectionPopupView.gameObject.name);

            return userNameSelectionPopupView;
        }
        
        /// <summary>
        /// The two options are passed in a fixed order: "not now" first, "accept" second.
        /// </summary>
        public static PopupView ShowNotificationPermissionPopup(global::System.Action closeCallback = null, global::System.Action<uint> optionSelectedCallback = null)
        {
            if (notificationPermissionPopupPrefabGameObject == null)
            {
                notificationPermissionPopupPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Popup/PopupNotificationsPrompt");
            }
            
            var popupView = UnityObjectUtils.InstantiateGameObjectWithComponent<PopupView>(notificationPermissionPopupPrefabGameObject, "PopupView", GetCanvas(UILayer.Foreground));
            
            popupView.Init(popupView.gameObject.name, null, "settings_popup_notification_title".ToLocale(), "settings_popup_notification_body".ToLocale(),
                new[] 
                { 
                    "option_not_now".ToLocale(), 
                    "option_accept".ToLocale()
                }, closeCallback, optionSelectedCallback);
            
            return popupView;
        }

        /// <summary>
        /// Creates the single vignette on the background layer on first use and leaves it inactive.
        /// Later calls return at once, so every vignette method can call this safely.
        /// </summary>
        public static void InitVignette()
        {
            if (vignetteView != null)
            {
                return;
            }
            
            if (vignettePrefabGameObject == null)
            {
                vignettePrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Vignette");
            }
            
            vignetteView = UnityObjectUtils.InstantiateGameObjectWithComponent<VignetteView>(vignettePrefabGameObject, "VignetteView", GetCanvas(UILayer.Backgroud));
            
            vignetteView.gameObject.SetActive(false);
        }

        /// <summary>
        /// The duration, -1 by default, is passed through to the view unchanged.
        /// </summary>
        public static void ShowVignetteEffect(VignetteEffect vignetteEffect, float duration = -1f)
        {
            InitVignette();
            vignetteView.ShowEffect(vignetteEffect, duration);
        }

        /// <summary>
        /// Calling InitVignette first lets the special mode be switched on before any other
        /// vignette call.
        /// </summary>
        public static void ActivateVignetteSpecial(string hintLocale)
        {
            InitVignette();
            vignetteView.ActivateSpecial(hintLocale);
        }
        
        public static void DeactivateVignetteSpecial()
        {
            InitVignette();
            vignetteView.DeactivateSpecial();
        }
        
        /// <summary>
        /// Unlike the other vignette methods, this does not create the view when none exists.
        /// </summary>
        public static void HideVignette()
        {
            if (vignetteView != null)
            {
                vignetteView.Hide();
            }
        }

        /// <summary>
        /// This and the panel methods below share one pattern: a cached prefab, a new untracked
        /// instance on the Foreground layer, and Init with the given data.
        /// </summary>
        public static RewardOpenPanelView ShowRewardOpenPanel(RewardContentData rewardContentData, CMReward cMeward)
        {
            if (rewardOpenPanelPrefabGameObject == null)
            {
                rewardOpenPanelPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Reward/PanelRewardOpen");
            }
            
            var rewardOpenPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<RewardOpenPanelView>(rewardOpenPanelPrefabGameObject, "RewardOpenPanelView", GetCanvas(UILayer.Foreground));
            rewardOpenPanelView.Init(rewardOpenPanelView.gameObject.name, null, rewardContentData, cMeward);
            return rewardOpenPanelView;
        }
        
        public static MercenarySelectionPanelView ShowMercenarySelectionPanel()
        {
            if (mercenarySelectionPanelPrefabGameObject == null)
            {
                mercenarySelectionPanelPrefabGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Popup/PopupMercenarySelection");
            }
            
            var mercenarySelectionPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenarySelectionPanelView>(mercenarySelectionPanelPrefabGameObject, "MercenarySelectionPanelView", GetCanvas(UILayer.Foreground));
            mercenarySelectionPanelView.Init(mercenarySelectionPanelView.gameObject.name, null);
            return mercenarySelectionPanelView;
        }
        
        public static MercenaryInfoPopupView ShowMercenaryInfoPopup(UserMercenary userMercenary)
        {
            if (mercenaryInfoPopupGameObject == null)
            {
                mercenaryInfoPopupGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Popup/PopupMercenaryInfo");
            }
            
            var mercenaryInfoPopupView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryInfoPopupView>(mercenaryInfoPopupGameObject, "MercenaryInfoPopupView", GetCanvas(UILayer.Foreground));
            mercenaryInfoPopupView.Init(mercenaryInfoPopupView.gameObject.name, null, userMercenary);
            return mercenaryInfoPopupView;
        }

        public static MercenaryRevealPanelView ShowMercenaryRevealPanel(RewardMercenaryData rewardMercenaryData)
        {
            if (mercenaryRevealPanelGameObject == null)
            {
                mercenaryRevealPanelGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Reward/PanelMercenaryReveal");
            }
            
            var mercenaryRevealPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryRevealPanelView>(mercenaryRevealPanelGameObject, "MercenaryRevealPanelView", GetCanvas(UILayer.Foreground));
            mercenaryRevealPanelView.Init(mercenaryRevealPanelView.gameObject.name, null, rewardMercenaryData);
            return mercenaryRevealPanelView;
        }
        
        public static UserLevelUpPanelView ShowUserLevelUpPanel()
        {
            if (userLevelUpGameObject == null)
            {
                userLevelUpGameObject = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/MenuUI/Universal/PanelUserLevelUp");
            }
            
            var userLevelUpPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<UserLevelUpPanelView>(userLevelUpGameObject, "UserLevelUpPanelView", GetCanvas(UILayer.Foreground));
            userLevelUpPanelView.Init(userLevelUpPanelView.gameObject.name, null);
            return userLevelUpPanelView;
        }

        /// <summary>
        /// Only direct children are counted. activeInHierarchy also depends on the canvas itself,
        /// so a layer switched off by DisableCanvases reports zero. The layer must have a canvas
        /// for the transform lookup to succeed.
        /// </summary>
        public static int GetActiveChildCountInLayer(UILayer layer)
        {
            var layerTransform = GetCanvas(layer).transform;
            
            var totalChildren = layerTransform.childCount;
            var activeChildCount = 0;
            
            for (int i = 0; i < totalChildren; i++)
            {
                if (layerTransform.GetChild(i).gameObject.activeInHierarchy)
                {
                    activeChildCount++;
                }
            }
            
            return activeChildCount;
        }
    }
}
