/*
 * Drives the app's startup as a chain of steps (config, asset bundles, IAP, user login, push
 * notifications) and reports progress, completion and errors both as EventManager signals and as
 * static C# events. ProcessStep is the hub: each step method records itself in the static step
 * field, does its work, often asynchronously, and calls ProcessStep again when done, which then
 * starts the step after the one recorded. Loading config also sets up app settings, the shared web
 * service client, analytics, audio and localisation, and starts platform authentication, which
 * runs alongside the asset bundle step; the IAP step waits for it through two flags guarded by a
 * lock. Asset bundles load one at a time from a pending list, either from embedded files or from a
 * remote server. Login is a second state machine that tries stored platform credentials, then the
 * stored id and uid, then creates a new user, and asks the player when the accounts it finds
 * disagree.
 */
using UnityEngine;
using Pellabex.Parzival;
using Pellabex.Parzival.Analytics;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Notifications;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Platform;
using Pellabex.Outpost.Analytics;
using Pellabex.Outpost.Audio;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Model.Config;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

namespace Pellabex.Outpost.Bootstrap
{
    /// <summary>
    /// All state is held in static fields, so a second Bootstrap call in the same process continues
    /// from the stored step and login state rather than starting fresh; after a full run, step is
    /// PushNotifications and another call only raises completion again.
    /// </summary>
    public static class BootstrapManager
    {
        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public static bool IsFirstInit { get; private set; }

        // Signals /////////////////////////////////////////////////////////////////////////////////////////////////////

        public const string EventBootstrapProgress = "BootstrapManager.BootstrapProgress";
        /// <summary>
        /// Signal names dispatched through EventManager alongside the C# events below, so a
        /// listener can use either channel.
        /// </summary>
        public const string EventDownloadProgress = "BootstrapManager.DownloadProgress";
        public const string EventBootstrapComplete = "BootstrapManager.BootstrapComplete";
        public const string EventBootstrapError = "BootstrapManager.BootstrapError";

        // Events //////////////////////////////////////////////////////////////////////////////////////////////////////

        public delegate void BootstrapProgressEventHandler(BootstrapStep step, float time);
        /// <summary>
        /// Receives the step just finished and the unscaled seconds since the previous ProcessStep
        /// call.
        /// </summary>
        public static event BootstrapProgressEventHandler BootstrapProgress;

        public delegate void BootstrapDownloadProgressEventHandler(BootstrapStep step, WWW www, float progress);
        /// <summary>
        /// Receives the WWW of the load in progress and the overall fraction across all startup
        /// bundles, from 0 to 1.
        /// </summary>
        public static event BootstrapDownloadProgressEventHandler DownloadProgress;

        public delegate void BootstrapCompleteEventHandler();
        public static event BootstrapCompleteEventHandler BootstrapComplete;

        public delegate void BootstrapErrorEventHandler(BootstrapStep step, string error);
        /// <summary>
        /// Receives the step that was running when the error happened and the error text.
        /// </summary>
        public static event BootstrapErrorEventHandler BootstrapError;

        // Private properties //////////////////////////////////////////////////////////////////////////////////////////

        private static readonly object socialPlatformLock = new object();

        /// <summary>
        /// Progress through the user step's login fallbacks; the null-response and create-failure
        /// paths reset it to Default so a rerun starts the login chain over.
        /// </summary>
        private static LoginState login = LoginState.Default;
        /// <summary>
        /// The step in progress, set at the start of each step method; ProcessStep reads it to
        /// choose the one that follows.
        /// </summary>
        private static BootstrapStep step = BootstrapStep.Default;
        /// <summary>
        /// Both flags are read and written under socialPlatformLock; the IAP step advances only
        /// once both are true.
        /// </summary>
        private static bool isSocialBootstrapComplete;
        private static bool isIAPBootstrapComplete;
        /// <summary>
        /// Unscaled time of the last ProcessStep call, used for the delta it reports.
        /// </summary>
        private static float time;
        /// <summary>
        /// Bundles still to load, with the one being loaded at the head; built once, so it persists
        /// across retries of the step.
        /// </summary>
        private static List<PendingAssetBundleData> pendingAssetBundleData;
        /// <summary>
        /// The list entry being loaded, removed from the list by reference once it succeeds.
        /// </summary>
        private static PendingAssetBundleData currentAssetBundleData;
        private static int totalAssetBundleCount = -1;

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public static void Bootstrap()
        {
            // Only the key's presence is checked, so the first call on a fresh install sees true
            // and every later launch sees false, whatever value is stored.
            IsFirstInit = !PlayerPrefs.HasKey("first_init");

            // Writing the key marks later launches; Save flushes PlayerPrefs to disk right away
            // instead of waiting for the app to quit.
            PlayerPrefs.SetInt("first_init", (IsFirstInit ? 1 : 0));
            PlayerPrefs.Save();

            // Starts from whatever step is stored; in a new process it is Default, so the config
            // step runs first.
            ProcessStep();
        }

        /// <summary>
        /// The given step is treated as already finished, and ProcessStep runs the one after it.
        /// For example, BootstrapFrom(BootstrapStep.Config) reruns from the asset bundle step on,
        /// and since the pending list survives, a failed download resumes at the bundle that
        /// failed.
        /// </summary>
        public static void BootstrapFrom(BootstrapStep step)
        {
            BootstrapManager.step = step;

            // Goes through Bootstrap, so the first-launch check runs again; by then the key exists
            // and IsFirstInit turns false.
            Bootstrap();
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private static void ProcessStep()
        {
            // time starts at 0, so the first delta is the seconds since the app started; unscaled
            // time ignores Time.timeScale.
            float deltaTime = (UnityEngine.Time.unscaledTime - time);
            time = UnityEngine.Time.unscaledTime;

            Log(string.Format("[{0}.{1}] {2} with delta time {3}", nameof(BootstrapManager), nameof(ProcessStep), step, deltaTime));

            // Listeners hear about the step just finished before the next one begins.
            EventManager.Dispatch(null, EventBootstrapProgress, step, deltaTime);

            if (BootstrapProgress != null)
            {
                BootstrapProgress(step, deltaTime);
            }

            // Each case starts the step that follows the one just recorded; that step finishes
            // later, possibly after async work, by calling ProcessStep again.
            switch (step)
            {
                case BootstrapStep.Default:
                    BootstrapConfig();
                    break;
                case BootstrapStep.Config:
                    BootstrapAssetBundles();
                    break;
                case BootstrapStep.AssetBundles:
                    BootstrapIAP();
                    break;
                case BootstrapStep.IAP:
                    BootstrapUser();
                    break;
                case BootstrapStep.User:
                    BootstrapPushNotifications();
                    break;
                case BootstrapStep.PushNotifications:
                    // Complete leaves step at PushNotifications, so any later ProcessStep call
                    // raises completion again without rerunning a step.
                    Complete();
                    break;
            }
        }

        private static void Complete()
        {
            EventManager.Dispatch(null, EventBootstrapComplete, null, null);

            if (BootstrapComplete != null)
            {
                BootstrapComplete();
            }
        }

        private static void ProcessError(string error)
        {
            // Errors do not change step, so it still names the step that failed. To retry, resume
            // from the step before it: a failure with step AssetBundles is retried by
            // BootstrapFrom(BootstrapStep.Config), while BootstrapFrom(BootstrapStep.AssetBundles)
            // would skip to IAP.
            LogError(string.Format("[{0}.{1}] error {2}", nameof(BootstrapManager), nameof(ProcessError), error));

            EventManager.Dispatch(null, EventBootstrapError, step, error);

            if (BootstrapError != null)
            {
                BootstrapError(step, error);
            }
        }

        private static void BootstrapConfig()
        {
            // Marks config as in progress; ProcessStep later reads Config and moves on to asset
            // bundles.
            step = BootstrapStep.Config;

            Log(string.Format("[{0}.{1}] bootstrapping config", nameof(BootstrapManager), nameof(BootstrapConfig)));

            // Handlers are attached before Initialize in case it completes synchronously; both
            // handlers remove both subscriptions, so a later Initialize does not re-enter this
            // flow.
            ConfigManager.Init += ConfigManagerOnInit;
            ConfigManager.InitError += ConfigManagerOnInitError;

            ConfigManager.Initialize();
        }

        private static void ConfigManagerOnInit()
        {
            // Config is now available, so every setup below may read ConfigManager.Config. They
            // run in one synchronous pass; the web service manager registered here serves the
            // later user step, and the language chosen in localisation is the one CreateUser
            // sends. BootstrapSocial only starts authentication; its result is awaited in the IAP
            // step.
            BootstrapApp();
            BootstrapSocial();
            BootstrapTimeManager();
            BootstrapWebServiceManager();
            BootstrapAds();
            BootstrapAnalytics();
            BootstrapAudio();
            BootstrapLocalisation();

            ConfigManager.Init -= ConfigManagerOnInit;
            ConfigManager.InitError -= ConfigManagerOnInitError;

            // step is Config here, so ProcessStep starts asset bundles.
            ProcessStep();
        }

        private static void ConfigManagerOnInitError(string error)
        {
            ConfigManager.Init -= ConfigManagerOnInit;
            ConfigManager.InitError -= ConfigManagerOnInitError;

            // step stays Config; BootstrapFrom(BootstrapStep.Default) retries loading config.
            ProcessError(error);
        }

        private static void BootstrapApp()
        {
            Application.runInBackground = ConfigManager.Config.RunInBackground;
            Application.targetFrameRate = ConfigManager.Config.TargetFrameRate;
            QualitySettings.vSyncCount = ConfigManager.Config.VSyncCount;

            // Config value -1 keeps the screen awake, 0 uses the device setting, and any other
            // value is passed as seconds of idle time. Example: 300 lets the screen dim after five
            // idle minutes.
            switch (ConfigManager.Config.SleepTimeout)
            {
                case -1:
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                    break;
                case 0:
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                    break;
                default:
                    Screen.sleepTimeout = ConfigManager.Config.SleepTimeout;
                    break;
            }
        }

        private static void BootstrapTimeManager()
        {
            // Needs no config values; it runs here so the timer starts only once config has
            // loaded.
            TimeManager.StartTimer("TimeManager.OneSecondTimer", 1.0f);
        }

        private static void BootstrapWebServiceManager()
        {
            Log(string.Format("[{0}.{1}] bootstrapping ads", nameof(BootstrapManager), nameof(BootstrapWebServiceManager)));

            // Base URI and custom status codes come from config; the codes are copied into a
            // HashSet here, and OnUserCreateError checks the config list again.
            var baseUri = ConfigManager.Config.BushidoBaseUri;
            var customErrorStatusCodes = ConfigManager.Config.BushidoCustomErrorStatusCodes;
            var webServiceManager = new WebServiceManager(baseUri, new HashSet<int>(customErrorStatusCodes));
            // Every request gets a JSON content type. Each route maps to the type its response
            // data is expected as; the user step casts callback data to UserCheckPlatformResponse,
            // UserAuthResponse and UserCreateResponse, so those three routes must stay mapped.
            webServiceManager.AddHeader("content-type", "application/json");
            webServiceManager.AddRouteTypeMap("game/server", typeof(GameServerResponse));
            webServiceManager.AddRouteTypeMap("news", typeof(NewsResponse));
            webServiceManager.AddRouteTypeMap("mercenary/upgrade", typeof(MercenaryUpgradeResponse));
            webServiceManager.AddRouteTypeMap("reward/unlock", typeof(RewardUnlockResponse));
            webServiceManager.AddRouteTypeMap("reward/force/cost", typeof(RewardForceCostResponse));
            webServiceManager.AddRouteTypeMap("reward/force", typeof(RewardForceResponse));
            webServiceManager.AddRouteTypeMap("reward/open", typeof(RewardOpenResponse));
            webServiceManager.AddRouteTypeMap("shop", typeof(ShopResponse));
            webServiceManager.AddRouteTypeMap("shop/mercenary", typeof(ShopMercenaryResponse));
            webServiceManager.AddRouteTypeMap("shop/reward", typeof(ShopRewardResponse));
            webServiceManager.AddRouteTypeMap("shop/soft", typeof(ShopSoftResponse));
            webServiceManager.AddRouteTypeMap("shop/soft/amount", typeof(ShopSoftAmountResponse));
            webServiceManager.AddRouteTypeMap("shop/hard", typeof(ShopHardResponse));
            webServiceManager.AddRouteTypeMap("user/create", typeof(UserCreateResponse));
            webServiceManager.AddRouteTypeMap("user/auth", typeof(UserAuthResponse));
            webServiceManager.AddRouteTypeMap("user/check/platform", typeof(UserCheckPlatformResponse));
            webServiceManager.AddRouteTypeMap("quest", typeof(QuestUserResponse));
            webServiceManager.AddRouteTypeMap("quest/claim", typeof(QuestClaimResponse));
            // The renew and skip routes share QuestResponse.
            webServiceManager.AddRouteTypeMap("quest/renew", typeof(QuestResponse));
            webServiceManager.AddRouteTypeMap("quest/skip", typeof(QuestResponse));
            webServiceManager.AddRouteTypeMap("quest/skip/force", typeof(QuestForceSkipResponse));
            // Makes this instance the one WebServiceManager.Shared returns, which CreateUser and
            // AssociateLocalUserToPlatformUser call.
            WebServiceManager.InitSharedWebServiceManager(webServiceManager);
        }

        private static void BootstrapAds()
        {
            // Only logs; no ad setup happens in this step.
            Log(string.Format("[{0}.{1}] bootstrapping ads", nameof(BootstrapManager), nameof(BootstrapAds)));
        }

        private static void BootstrapAnalytics()
        {
            Log(string.Format("[{0}.{1}] bootstrapping analytics", nameof(BootstrapManager), nameof(BootstrapAnalytics)));

            // The generic manager is initialised before the game-specific one; ProcessUser later
            // sets the analytics user id.
            AnalyticManager.Init();
            OutpostAnalyticManager.Init();
        }

        private static void BootstrapAudio()
        {
            Log(string.Format("[{0}.{1}] bootstrapping audio", nameof(BootstrapManager), nameof(BootstrapAudio)));

            AudioManager.Instance.Init(10u, 15u);
            OutpostAudioManager.Init();
        }

        private static void BootstrapLocalisation()
        {
            Log(string.Format("[{0}.{1}] bootstrapping localisation", nameof(BootstrapManager), nameof(BootstrapLocalisation)));

            // Languages are registered by enum member name, so the ids are the strings "En", "Es"
            // and so on; the literal ids passed to SetLanguage below must match these names.
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.En));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.Es));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.Fr));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.De));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.It));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.Tr));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.Ru));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.Pt));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.Ko));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.Ja));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.ZhSi));
            LocalisationManager.AddLanguage(nameof(Pellabex.Parzival.Localisation.Language.ZhTr));

            // Each locale row holds one id and a column per language; blank cells are skipped, so
            // a key missing in one language is simply not registered for it.
            var locales = ConfigManager.ConfigModel.Locales;

            for (var i = 0; i < locales.Length; i++)
            {
                var item = locales[i];

                if (!string.IsNullOrEmpty(item.En))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.En), item.Id, item.En);
                }

                if (!string.IsNullOrEmpty(item.Es))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.Es), item.Id, item.Es);
                }

                if (!string.IsNullOrEmpty(item.Fr))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.Fr), item.Id, item.Fr);
                }

                if (!string.IsNullOrEmpty(item.De))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.De), item.Id, item.De);
                }

                if (!string.IsNullOrEmpty(item.It))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.It), item.Id, item.It);
                }

                if (!string.IsNullOrEmpty(item.Tr))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.Tr), item.Id, item.Tr);
                }

                if (!string.IsNullOrEmpty(item.Ru))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.Ru), item.Id, item.Ru);
                }

                if (!string.IsNullOrEmpty(item.Pt))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.Pt), item.Id, item.Pt);
                }

                if (!string.IsNullOrEmpty(item.Ko))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.Ko), item.Id, item.Ko);
                }

                if (!string.IsNullOrEmpty(item.Ja))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.Ja), item.Id, item.Ja);
                }

                if (!string.IsNullOrEmpty(item.ZhSi))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.ZhSi), item.Id, item.ZhSi);
                }

                if (!string.IsNullOrEmpty(item.ZhTr))
                {
                    LocalisationManager.AddLocale(nameof(Pellabex.Parzival.Localisation.Language.ZhTr), item.Id, item.ZhTr);
                }
            }

            // A stored choice wins over the device language. Example: stored "Fr" on a German
            // device sets French.
            var selectedLanguageId = PlayerPrefs.GetString("selected_language_id", string.Empty);

            if (string.IsNullOrEmpty(selectedLanguageId))
            {
                // Maps the device language to a registered id. Basque and Catalan fall back to
                // Spanish, and both generic and simplified Chinese go to ZhSi. Unknown leaves the
                // language unset here, while any language not listed, such as Dutch, falls back to
                // En.
                switch (Application.systemLanguage)
                {
                    case SystemLanguage.Basque:
                    case SystemLanguage.Catalan:
                        LocalisationManager.SetLanguage("Es");
                        break;
                    case SystemLanguage.Chinese:
                    case SystemLanguage.ChineseSimplified:
                        LocalisationManager.SetLanguage("ZhSi");
                        break;
                    case SystemLanguage.French:
                        LocalisationManager.SetLanguage("Fr");
                        break;
                    case SystemLanguage.German:
                        LocalisationManager.SetLanguage("De");
                        break;
                    case SystemLanguage.Italian:
                        LocalisationManager.SetLanguage("It");
                        break;
                    case SystemLanguage.Japanese:
                        LocalisationManager.SetLanguage("Ja");
                        break;
                    case SystemLanguage.Korean:
                        LocalisationManager.SetLanguage("Ko");
                        break;
                    case SystemLanguage.Portuguese:
                        LocalisationManager.SetLanguage("Pt");
                        break;
                    case SystemLanguage.Russian:
                        LocalisationManager.SetLanguage("Ru");
                        break;
                    case SystemLanguage.Spanish:
                        LocalisationManager.SetLanguage("Es");
                        break;
                    case SystemLanguage.Turkish:
                        LocalisationManager.SetLanguage("Tr");
                        break;
                    case SystemLanguage.ChineseTraditional:
                        LocalisationManager.SetLanguage("ZhTr");
                        break;
                    case SystemLanguage.Unknown:
                        break;
                    default:
                        LocalisationManager.SetLanguage("En");
                        break;
                }
            }
            else
            {
                LocalisationManager.SetLanguage(selectedLanguageId);
            }
        }

        private static void BootstrapAssetBundles()
        {
            // Marks asset bundles as in progress; ProcessStep later reads AssetBundles and moves
            // on to IAP.
            step = BootstrapStep.AssetBundles;

            Log(string.Format("[{0}.{1}] bootstrapping asset bundles", nameof(BootstrapManager), nameof(BootstrapAssetBundles)));

            // The list is built only once per process. If a load fails and the step is rerun, the
            // remaining bundles, with the failed one still at the head, are reused rather than
            // rebuilt.
            if (pendingAssetBundleData == null)
            {
                // Bundles are filtered by the admin model version against each bundle's inclusive
                // min and max. Example: version 7 keeps a bundle with min 5 and max 9 but skips
                // one with max 6.
                var serverVersion = ConfigManager.AdminModel.Version;
                CMAssetBundle[] assetBundles = ConfigManager.ConfigModel.AssetBundles;

                pendingAssetBundleData = new List<PendingAssetBundleData>();

                for (var i = 0; i < assetBundles.Length; i++)
                {
                    var assetBundle = assetBundles[i];

                    if ((assetBundle.MinClientVersion > serverVersion) || (assetBundle.MaxClientVersion < serverVersion))
                    {
                        continue;
                    }

                    // Only bundles marked both Initial and Active, and not Development, are loaded
                    // at startup.
                    if (((!assetBundle.Initial) || (!assetBundle.Active)))
                    {
                        continue;
                    }

                    if (assetBundle.Development)
                    {
                        continue;
                    }

                    var id = assetBundle.Id;
                    var version = 0;
                    var hash = string.Empty;

                    // The Android version and hash are taken whatever the running platform, while
                    // the URIs built later use the current platform id.
                    version = assetBundle.VersionAndroid;
                    hash = assetBundle.HashAndroid;

                    var embedded = assetBundle.Embed;
                    var postLoadAssetBundleActionType = PostLoadAssetBundleActionType.CacheAndLoadAllAsync;

                    // These five bundles are only cached; every other bundle is cached and has all
                    // of its assets loaded asynchronously.
                    if ((id == "sandy_beach") ||
                        (id == "sandy_beach_scenes") ||
                        (id == "vfx") ||
                        (id == "mercenaries") ||
                        (id == "weapons"))
                    {
                        postLoadAssetBundleActionType = PostLoadAssetBundleActionType.Cache;
                    }

                    pendingAssetBundleData.Add(new PendingAssetBundleData(id, version, hash, embedded, postLoadAssetBundleActionType));
                }
            }

            // -1 marks an unset total. It is fixed on the first run, so progress keeps the full
            // bundle count as its denominator across retries.
            if (totalAssetBundleCount == -1)
            {
                totalAssetBundleCount = pendingAssetBundleData.Count;
            }

            // Loading continues in a coroutine; each successful load starts the next one, and an
            // empty list advances the step.
            CoroutineManager.Instance.StartExternalCoroutine(ProcessNextPendingAssetBundle());
        }

        private static IEnumerator ProcessNextPendingAssetBundle()
        {
            // The head of the list is the bundle being loaded; it leaves the list only in
            // OnAssetBundleLoaded, after success.
            if (pendingAssetBundleData.Count > 0)
            {
                currentAssetBundleData = pendingAssetBundleData[0];

                var assetBundleLocalUri = string.Empty;
                var assetBundleRemoteUri = string.Empty;
                // The local URI points into StreamingAssets with the case-sensitive platform id;
                // the remote one sits under the static base URI with PlatformId.
                assetBundleLocalUri = string.Format("{0}/EmbeddedAssetBundles/{1}/{2}",
                    Application.streamingAssetsPath, PlatformUtils.CaseSensitivePlatformId, currentAssetBundleData.Id);

                var staticBaseUri = ConfigManager.Config.StaticBaseUri;
                assetBundleRemoteUri = string.Format("{0}/asset_bundles/{1}/{2}",
                    staticBaseUri, PlatformUtils.PlatformId, currentAssetBundleData.Id);

                // Checks Unity's cache for this bundle name at exactly this version.
                var isVersionCached = Caching.IsVersionCached(currentAssetBundleData.Id, currentAssetBundleData.Version);

                // When enabled, a version not yet cached causes every cached version of the bundle
                // to be cleared, so older downloads do not stay on disk.
                if (ConfigManager.Config.ClearOldCachedBundles && (!isVersionCached))
                {
                    Caching.ClearAllCachedVersions(currentAssetBundleData.Id);
                }

                // Embedded bundles ship in StreamingAssets. A cached version loads from the local
                // URI; an uncached one loads locally only if its shipped manifest hash matches the
                // config hash.
                if (currentAssetBundleData.Embedded)
                {
                    if (!isVersionCached)
                    {
                        var assetBundleManifestUri = Path.Combine(
                            Application.streamingAssetsPath, 
                            string.Format("EmbeddedAssetBundles/{0}/{1}.manifest", 
                                PlatformUtils.CaseSensitivePlatformId, currentAssetBundleData.Id));
                        var localManifestHash = string.Empty;
                        var result = string.Empty;

                        // A StreamingAssets path with a scheme, as on Android where the folder
                        // sits inside the package, cannot be read with File, so a web request is
                        // used; otherwise the file is read directly. Read failures are logged and
                        // leave result empty.
                        if (assetBundleManifestUri.Contains("://"))
                        {
                            var www = UnityWebRequest.Get(assetBundleManifestUri);
                            yield return www.SendWebRequest();

                            if (string.IsNullOrEmpty(www.error))
                            {
                                result = www.downloadHandler.text;
                            }
                            else
                            {
                                LogError(string.Format("[{0}.{1}] error ${2} reading embedded asset bundle manifest", nameof(BootstrapManager), nameof(ProcessNextPendingAssetBundle), www.error));
                            }
                        }
                        else
                        {
                            try
                            {
                                result = File.ReadAllText(assetBundleManifestUri);
                            }
                            catch (Exception e)
                            {
                                LogError(string.Format("[{0}.{1}] error ${2} reading embedded asset bundle manifest", nameof(BootstrapManager), nameof(ProcessNextPendingAssetBundle), e.Message));
                            }
                        }

                        if (!string.IsNullOrEmpty(result))
                        {
                            // The hash is read from the sixth line, after the "Hash: " marker.
                            // Example: "    Hash: 1a2b" splits into the indentation and "1a2b", so
                            // element 1 is taken. A line with nothing before the marker gives one
                            // piece and leaves the hash empty.
                            var lines = result.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                            if ((lines.Length >= 6) && (lines[5].Split(new[] { "Hash: " }, StringSplitOptions.RemoveEmptyEntries).Length > 1))
                            {
                                localManifestHash = lines[5].Split(new[] { "Hash: " }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                        }

                        // Any mismatch, including an empty hash from a failed read, falls back to
                        // the remote URI.
                        if (localManifestHash == currentAssetBundleData.Hash)
                        {
                            AssetManager.LoadAssetBundle(assetBundleLocalUri, currentAssetBundleData.PostLoadAssetBundleActionType,
                                currentAssetBundleData.Version,
                                OnAssetBundleLoaded, OnAssetBundleLoadProgress);
                        }
                        else
                        {
                            AssetManager.LoadAssetBundle(assetBundleRemoteUri, currentAssetBundleData.PostLoadAssetBundleActionType,
                                currentAssetBundleData.Version,
                                OnAssetBundleLoaded, OnAssetBundleLoadProgress);
                        }
                    }
                    else
                    {
                        AssetManager.LoadAssetBundle(assetBundleLocalUri, currentAssetBundleData.PostLoadAssetBundleActionType,
                            currentAssetBundleData.Version,
                            OnAssetBundleLoaded, OnAssetBundleLoadProgress);
                    }
                }
                else
                {
                    // Non-embedded bundles always come from the remote URI.
                    AssetManager.LoadAssetBundle(assetBundleRemoteUri, currentAssetBundleData.PostLoadAssetBundleActionType,
                        currentAssetBundleData.Version, OnAssetBundleLoaded, OnAssetBundleLoadProgress);
                }
            }
            else
            {
                // Nothing left to load; step is AssetBundles, so ProcessStep moves on to IAP.
                ProcessStep();
            }
        }

        private static void OnAssetBundleLoaded(WWW www, AssetBundle bundle)
        {
            // On failure the bundle stays at the head of the list and currentAssetBundleData stays
            // set. The error is reported with step AssetBundles, and no further load starts.
            if (!string.IsNullOrEmpty(www.error))
            {
                ProcessError(www.error);

                return;
            }

            // Removal must come before the next coroutine starts, since that coroutine loads
            // whatever is at the head of the list.
            pendingAssetBundleData.Remove(currentAssetBundleData);
            currentAssetBundleData = null;
            CoroutineManager.Instance.StartExternalCoroutine(ProcessNextPendingAssetBundle());

            // Checks the loaded bundle's own name, not the config id. For the bundle named
            // initial, its shader variant collection is loaded and warmed up.
            if (bundle.name == "initial")
            {
                var variantsAsset = AssetManager.LoadFromBundleAndPath<ShaderVariantCollection>("initial", "Assets/Outpost/OutpostVariants.shadervariants");
                variantsAsset.WarmUp();
            }
        }

        private static void OnAssetBundleLoadProgress(WWW www, float progress)
        {
            // Each bundle counts as one equal share. Example: with 4 bundles in total and 3 still
            // pending (the current one counts as pending until it loads), progress 0.5 gives (1 +
            // 0.5) × 0.25 = 0.375.
            var assetBundleCountPercentage = 1.0f / totalAssetBundleCount;
            var currentAssetBundleProcessedCount = totalAssetBundleCount - pendingAssetBundleData.Count;

            var overallProgress = ((currentAssetBundleProcessedCount + progress) * assetBundleCountPercentage);

            // The EventManager signal carries the WWW; only the C# event carries the computed
            // fraction.
            EventManager.Dispatch(null, EventDownloadProgress, step, www);

            if (DownloadProgress != null)
            {
                DownloadProgress(step, www, overallProgress);
            }
        }

        private static void BootstrapIAP()
        {
            step = BootstrapStep.IAP;

            Log(string.Format("[{0}.{1}] bootstrapping in-app purchases", nameof(BootstrapManager), nameof(BootstrapIAP)));

            // Meets BootstrapSocial or its authentication callback: whichever sets its flag second
            // calls ProcessStep, under the lock, so the step advances once both are done. If
            // social finished during config, this call goes straight on to the user step;
            // otherwise OnPlatformUtilsAuthenticate does.
            lock(socialPlatformLock)
            {
                isIAPBootstrapComplete = true;

                if (isSocialBootstrapComplete)
                {
                    ProcessStep();
                }
            }
        }

        private static void BootstrapPushNotifications()
        {
            step = BootstrapStep.PushNotifications;

            Log(string.Format("[{0}.{1}] bootstrapping push notifications", nameof(BootstrapManager), nameof(BootstrapPushNotifications)));

            // Notifications are set up only when the stored flag is 1, and with no stored value
            // the default 0 skips them. The step then advances to completion either way.
            if (PlayerPrefs.GetInt("notifications_enabled", 0) == 1)
            {
                NotificationManager.Init();
            }

            ProcessStep();
        }

        private static void BootstrapSocial()
        {
            Log(string.Format("[{0}.{1}] bootstrapping social platform", nameof(BootstrapManager), nameof(BootstrapSocial)));

            // Any non-empty stored value means authentication was requested before; the callback
            // writes it whatever the result, so later launches skip the prompt.
            var platformCredentialsRequested = PlayerPrefs.GetString("platform_credentials_requested");
            var platformCredentialsHaveBeenRequested = string.IsNullOrEmpty(platformCredentialsRequested) ? false : true;

            // With the platform disabled or already asked, the flag is set at once. No ProcessStep
            // is needed here, since this runs during config, before the IAP step reads the flag.
            if (ConfigManager.Config.EnableSocialPlatform)
            {
                if (!platformCredentialsHaveBeenRequested)
                {
                    // Authentication is asynchronous; its callback may arrive before or after the
                    // IAP step.
                    PlatformUtils.Authenticate(OnPlatformUtilsAuthenticate);
                }
                else
                {
                    lock (socialPlatformLock)
                    {
                        isSocialBootstrapComplete = true;
                    }
                }
            }
            else
            {
                lock (socialPlatformLock)
                {
                    isSocialBootstrapComplete = true;
                }
            }
        }

        private static void OnPlatformUtilsAuthenticate(bool authenticated)
        {
            Debug.LogWarning(string.Format("[{0}.{1}] authenticated {2}", nameof(BootstrapManager), nameof (OnPlatformUtilsAuthenticate), authenticated));

            // On success the platform id and name are kept in PlayerPrefs, where the login step
            // reads them to find or create the account.
            if (authenticated)
            {
                ILocalUser localUser = Social.localUser;

                Log(string.Format("[{0}.{1}] authenticated with id {2} and name {3}", nameof(BootstrapManager), nameof(OnPlatformUtilsAuthenticate), localUser.id, localUser.userName));

                PlayerPrefs.SetString("platform_user_id", localUser.id);
                PlayerPrefs.SetString("platform_user_name", localUser.userName);
            }
            else
            {
                Log(string.Format("[{0}.{1}] not authenticated", nameof(BootstrapManager), nameof(OnPlatformUtilsAuthenticate)));
            }

            PlayerPrefs.SetString("platform_credentials_requested", true.ToString());
            PlayerPrefs.Save();

            // If the IAP step has already run, this callback is the one that advances to the user
            // step.
            lock (socialPlatformLock)
            {
                isSocialBootstrapComplete = true;

                if (isIAPBootstrapComplete)
                {
                    ProcessStep();
                }
            }
        }

        private static void BootstrapUser()
        {
            // Marks the user step as in progress; ProcessStep later reads User and moves on to
            // push notifications.
            step = BootstrapStep.User;

            Log(string.Format("[{0}.{1}] bootstrapping user", nameof(BootstrapManager), nameof(BootstrapUser)));

            ProcessLogin();
        }

        private static void ProcessLogin()
        {
            // The state names the attempt just tried, and each case moves to the next fallback:
            // check for a platform account, auth by platform credentials, auth by stored id and
            // uid, then create a user. An attempt that has nothing stored to use calls back here
            // to fall through. Logged ends the step.
            switch (login)
            {
                case LoginState.Default:
                    login = LoginState.CheckPlatformCredentials;
                    CheckPlatformCredentials();
                    break;
                case LoginState.CheckPlatformCredentials:
                    login = LoginState.PlatformCredentials;
                    AuthUserByPlatformCredentials();
                    break;
                case LoginState.PlatformCredentials:
                    login = LoginState.IdUid;
                    AuthUserByIdUid();
                    break;
                case LoginState.IdUid:
                    Log(string.Format("[{0}.{1}] no user credential stored, creating new user", nameof(BootstrapManager), nameof(ProcessLogin)));
                    CreateUser();
                    break;
                case LoginState.Logged:
                    // step is User here, so ProcessStep goes on to push notifications.
                    ProcessStep();
                    break;
            }
        }

        private static void UserNameSelectionPopupViewOnComplete(UserNameSelectionPopupView source, string name)
        {
            // Unsubscribes first so the popup's completion is handled once, then stores the name
            // and advances the step.
            source.Complete -= UserNameSelectionPopupViewOnComplete;
            AppUser.Instance.SetName(name, true);
            ProcessStep();
        }

        private static void CheckPlatformCredentials()
        {
            Log(string.Format("[{0}.{1}] checking platform credentials", nameof(BootstrapManager), nameof(CheckPlatformCredentials)));

            // With a stored platform id, the server is asked whether an account uses it; a request
            // error quits the app.
            if (PlayerPrefs.HasKey("platform_user_id"))
            {
                string platformUserId = PlayerPrefs.GetString("platform_user_id", string.Empty);

                var request = new UserCheckPlatformRequest(platformUserId);
                OutpostWebServiceManager.RetriableRequest("user/check/platform", request, OnCheckPlatformCredentialsComplete, OnRetriableRequestError);
            }
            else
            {
                Log(string.Format("[{0}.{1}] undefined platform credentials", nameof(BootstrapManager), nameof(CheckPlatformCredentials)));

                // Jumping to PlatformCredentials makes ProcessLogin go straight to the id/uid
                // attempt, skipping platform auth.
                login = LoginState.PlatformCredentials;
                ProcessLogin();
            }
        }

        private static void OnCheckPlatformCredentialsComplete(BestHTTP.HTTPRequest request, object data, string stringData, object extraData)
        {
            UserCheckPlatformResponse userCheckPlatformResponse = data as UserCheckPlatformResponse;

            if (userCheckPlatformResponse != null)
            {
                // With no account, the state jumps ahead so ProcessLogin tries id/uid next. If one
                // exists, the state is still CheckPlatformCredentials, so ProcessLogin
                // authenticates by platform credentials.
                if (!userCheckPlatformResponse.Exists)
                {
                    Log(string.Format("[{0}.{1}] no user associated with current credentials.", nameof(BootstrapManager), nameof(OnCheckPlatformCredentialsComplete)));
                    login = LoginState.PlatformCredentials;
                }

                ProcessLogin();
            }
            else
            {
                LogError(string.Format("[{0}.{1}] Empty response from server.", nameof(BootstrapManager), nameof(OnCheckPlatformCredentialsComplete)));
                // A response that is not a UserCheckPlatformResponse ends the app.
                Application.Quit();
            }
        }

        private static void OnRetriableRequestError(BestHTTP.HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            LogError(string.Format("[{0}.{1}] Error response from server.", nameof(BootstrapManager), nameof(OnRetriableRequestError)));
            // Shared by both retriable request paths; an error that reaches here quits the app
            // instead of raising a bootstrap error.
            Application.Quit();
        }

        private static void AuthUserByPlatformCredentials()
        {
            Log(string.Format("[{0}.{1}] loging using platform credentials", nameof(BootstrapManager), nameof(AuthUserByPlatformCredentials)));

            // Needs both id and name stored. Otherwise ProcessLogin picks the next attempt from
            // the current state, which from PlatformCredentials is the id/uid attempt.
            if (PlayerPrefs.HasKey("platform_user_id") && PlayerPrefs.HasKey("platform_user_name"))
            {
                string idfv = SystemInfo.deviceUniqueIdentifier;
                string platformUserId = PlayerPrefs.GetString("platform_user_id", string.Empty);
                string platformUserName = PlayerPrefs.GetString("platform_user_name", string.Empty);
                int clientVersion = ConfigManager.AdminModel.Version;

                // The time zone is sent as whole hours of the current UTC offset. Example:
                // UTC+5:30 sends 5, and UTC-3:30 sends -3.
                var request = new UserAuthRequestByPlatformCredentials(idfv, platformUserId, platformUserName,
                    clientVersion, TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours, PlatformUtils.BuildVersion);
                OutpostWebServiceManager.RetriableRequest("user/auth", request, OnUserAuthComplete, OnRetriableRequestError);
            }
            else
            {
                Log(string.Format("[{0}.{1}] undefined platform credentials", nameof(BootstrapManager), nameof(AuthUserByPlatformCredentials)));

                ProcessLogin();
            }
        }

        private static void AuthUserByIdUid()
        {
            Log(string.Format("[{0}.{1}] loging using Id and Uid", nameof(BootstrapManager), nameof(AuthUserByIdUid)));

            // Needs both values stored by an earlier ProcessUser; otherwise, from the IdUid state,
            // ProcessLogin creates a user.
            if (PlayerPrefs.HasKey("user_id") && PlayerPrefs.HasKey("user_uid"))
            {
                // The id was stored as an int; casting back to uint restores values above
                // int.MaxValue that were stored as negatives.
                uint id = (uint)PlayerPrefs.GetInt("user_id", -1);
                string uid = PlayerPrefs.GetString("user_uid", String.Empty);
                int clientVersion = ConfigManager.AdminModel.Version;

                var request = new UserAuthRequestByIdUid(id, uid, clientVersion, TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours, PlatformUtils.BuildVersion);
                OutpostWebServiceManager.RetriableRequest("user/auth", request, OnUserAuthComplete, OnRetriableRequestError);
            }
            else
            {
                Log(string.Format("[{0}.{1}] Id and Uid undefined", nameof(BootstrapManager), nameof(AuthUserByIdUid)));

                ProcessLogin();
            }
        }

        private static void OnUserAuthComplete(BestHTTP.HTTPRequest request, object data, string stringData, object extraData)
        {
            UserAuthResponse userAuthResponse = data as UserAuthResponse;

            if (userAuthResponse != null)
            {
                // A refused auth shows an error popup with no options that cannot be closed, and
                // the bootstrap goes no further.
                if (!userAuthResponse.Auth)
                {
                    var popupView = UIManager.ShowPopup("general_error_title".ToLocale(), "general_error_body".ToLocale(), new Locale[0], null, null);
                    popupView.DisableClose();
                }
                else
                {
                    // Ids from an earlier session on this device, compared below with the account
                    // the server returned.
                    uint recoveredId = (uint)PlayerPrefs.GetInt("user_id", 0);
                    string recoveredUid = PlayerPrefs.GetString("user_uid", string.Empty);

                    switch (login)
                    {
                        // Platform auth found an account, and it conflicts when a stored uid or a
                        // non-zero stored id differs from it. Example: stored id 42 and returned
                        // id 57 mean another account is already local, so that local account is
                        // authenticated next under LocalUserConflict.
                        case LoginState.PlatformCredentials:
                            if ((!string.IsNullOrEmpty(recoveredUid) && (recoveredUid != userAuthResponse.Uid)) ||
                                (recoveredId != 0 && recoveredId != userAuthResponse.Id))
                            {
                                login = LoginState.LocalUserConflict;
                                AuthUserByIdUid();
                            }
                            else
                            {
                                ProcessUserResponse(userAuthResponse);
                            }
                            break;
                        // The response now describes the local account. If it already has platform
                        // details, the platform account is taken and authenticated again as
                        // resolved; otherwise the player chooses in a yes/no popup, and closing it
                        // quits.
                        case LoginState.LocalUserConflict:
                            if (!string.IsNullOrEmpty(userAuthResponse.PlatformUserId) || !string.IsNullOrEmpty(userAuthResponse.PlatformUserName))
                            {
                                login = LoginState.LocalUserConflictResolved;
                                AuthUserByPlatformCredentials();
                            }
                            else
                            {
                                var popupView = UIManager.ShowErrorPopup("general_error_title".ToLocale(), "local_user_conflict".ToLocale(), new Locale[] { "option_yes".ToLocale(), "option_no".ToLocale() });
                                // The response is attached to the popup so the option handler can
                                // use it.
                                popupView.ExtraData = userAuthResponse;
                                popupView.Closed += source =>
                                {
                                    Application.Quit();
                                };
                                popupView.OptionSelected += LocalUserConflictOnOptionSelected;
                            }
                            break;
                        // Id/uid auth succeeded. With platform details on the device, a server
                        // account without a platform id gets linked to them, and one with a
                        // different platform id triggers a choice popup; a match, or no details on
                        // the device, is accepted as it is.
                        case LoginState.IdUid:
                            string platformUserId = PlayerPrefs.GetString("platform_user_id", string.Empty);
                            string platformUserName = PlayerPrefs.GetString("platform_user_name", string.Empty);

                            if (!string.IsNullOrEmpty(platformUserId) || !string.IsNullOrEmpty(platformUserName))
                            {
                                if (string.IsNullOrEmpty(userAuthResponse.PlatformUserId))
                                {
                                    AssociateLocalUserToPlatformUser();
                                    ProcessUserResponse(userAuthResponse);
                                }
                                else if (platformUserId != userAuthResponse.PlatformUserId)
                                {
                                    var popupView = UIManager.ShowErrorPopup("general_error_title".ToLocale(), "social_platform_conflict".ToLocale(), new Locale[] { "option_yes".ToLocale(), "option_no".ToLocale() });
                                    popupView.ExtraData = userAuthResponse;
                                    popupView.Closed += source =>
                                    {
                                        Application.Quit();
                                    };
                                    popupView.OptionSelected += PlatformConflictOnOptionSelected;
                                }
                                else
                                {
                                    ProcessUserResponse(userAuthResponse);
                                }
                            }
                            else
                            {
                                ProcessUserResponse(userAuthResponse);
                            }
                            break;
                        // Reached after the conflict check or the player picked the platform
                        // account; accepted without further checks.
                        case LoginState.LocalUserConflictResolved:
                            ProcessUserResponse(userAuthResponse);
                            break;
                    }
                }
            }
            else
            {
                // Resetting to Default makes a rerun of the user step, for example via
                // BootstrapFrom(BootstrapStep.IAP), start the whole login chain again.
                login = LoginState.Default;
                ProcessError(string.Format("[{0}.{1}] userAuthResponse is null", nameof(BootstrapManager), nameof(OnUserAuthComplete)));
            }
        }

        private static void AssociateLocalUserToPlatformUser()
        {
            string platformUserId = PlayerPrefs.GetString("platform_user_id", string.Empty);
            string platformUserName = PlayerPrefs.GetString("platform_user_name", string.Empty);

            var request = new UserUpdatePlatformRequest(platformUserId, platformUserName);
            // Sent through the shared manager with no callbacks, so the flow does not wait for it
            // and does not check its result.
            WebServiceManager.Shared.Request("user/update/platform", request, null, null);
        }

        private static void LocalUserConflictOnOptionSelected(PopupView popupView, uint optionIndex)
        {
            popupView.OptionSelected -= LocalUserConflictOnOptionSelected;

            // Option 0 takes the account tied to the platform credentials and authenticates it;
            // option 1 links the local account to the platform and keeps the response carried by
            // the popup. Any other index does nothing beyond unsubscribing.
            switch (optionIndex)
            {
                case 0:
                    Log(string.Format("[{0}.{1}] recovering remote user associated with platform credentials", nameof(BootstrapManager), nameof(LocalUserConflictOnOptionSelected)));

                    login = LoginState.LocalUserConflictResolved;
                    AuthUserByPlatformCredentials();
                    break;
                case 1:
                    Log(string.Format("[{0}.{1}] associating local user to platform credentials", nameof(BootstrapManager), nameof(LocalUserConflictOnOptionSelected)));

                    AssociateLocalUserToPlatformUser();
                    login = LoginState.LocalUserConflictResolved;
                    ProcessUserResponse((UserAuthResponse)popupView.ExtraData);
                    break;
            }
        }

        private static void PlatformConflictOnOptionSelected(PopupView popupView, uint optionIndex)
        {
            popupView.OptionSelected -= PlatformConflictOnOptionSelected;

            // Option 0 keeps the id/uid account and links it to the device's platform credentials;
            // option 1 creates a new user.
            switch (optionIndex)
            {
                case 0:
                    Log(string.Format("[{0}.{1}] associating local user to platform credentials", nameof(BootstrapManager), nameof(PlatformConflictOnOptionSelected)));

                    AssociateLocalUserToPlatformUser();
                    login = LoginState.PlatformUserConflictResolved;
                    ProcessUserResponse((UserAuthResponse)popupView.ExtraData);
                    break;
                case 1:
                    Log(string.Format("[{0}.{1}] create new user", nameof(BootstrapManager), nameof(PlatformConflictOnOptionSelected)));

                    login = LoginState.PlatformUserConflictResolved;
                    CreateUser();
                    break;
            }
        }

        private static void CreateUser()
        {
            // Null defaults send absent platform details as null rather than as empty strings.
            string platformUserId = PlayerPrefs.GetString("platform_user_id", null);
            string platformUserName = PlayerPrefs.GetString("platform_user_name", null);

            // The language id comes from the localisation setup during config, and the version
            // from the admin model.
            var request = new UserCreateRequest(platformUserId, platformUserName,
                PlatformUtils.PlatformId, SystemInfo.deviceUniqueIdentifier,
                (uint)ConfigManager.AdminModel.Version, LocalisationManager.CurrentLanguageId,
                TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours, PlatformUtils.BuildVersion);
            // Unlike the auth requests, this goes straight through the shared manager and has its
            // own error handler.
            WebServiceManager.Shared.Request("user/create", request, OnUserCreateComplete, OnUserCreateError);
        }

        private static void OnUserCreateComplete(BestHTTP.HTTPRequest request, object data, string stringData, object extraData)
        {
            UserCreateResponse userCreateResponse = data as UserCreateResponse;

            if (userCreateResponse != null)
            {
                ProcessUserResponse(userCreateResponse);
            }
            else
            {
                login = LoginState.Default;
                ProcessError(string.Format("[{0}.{1}] userCreateResponse is null", nameof(BootstrapManager), nameof(OnUserCreateComplete)));
            }
        }

        private static void OnUserCreateError(BestHTTP.HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            // Status codes listed in config go to the custom handler first; if it reports them
            // handled, the bootstrap neither resets nor reports an error. Any other failure resets
            // login and reports the message.
            if (ConfigManager.Config.BushidoCustomErrorStatusCodes.Contains(statusCode))
            {
                if (OutpostWebServiceManager.ProcessCustomError(statusCode, message))
                {
                    return;
                }
            }

            login = LoginState.Default;
            ProcessError(message);
        }

        private static void ProcessUserResponse(UserAuthResponse response)
        {
            // Both overloads fill the AppUser singleton from their response type and then share
            // ProcessUser.
            AppUser.FromUserAuthResponse(response);
            ProcessUser();
        }

        private static void ProcessUserResponse(UserCreateResponse response)
        {
            AppUser.FromUserCreateResponse(response);
            ProcessUser();
        }

        private static void ProcessUser()
        {
            var appUser = AppUser.Instance;
            // Persists id and uid so the next launch can authenticate with them. The uint id is
            // stored as an int, so values above int.MaxValue are stored as negatives and restored
            // by the cast in AuthUserByIdUid.
            PlayerPrefs.SetInt("user_id", (int)appUser.Id);
            PlayerPrefs.SetString("user_uid", appUser.Uid);
            AnalyticManager.SetUserId(appUser.Id.ToString());

            Log(string.Format("[{0}.{1}] user {2}", nameof(BootstrapManager), nameof(ProcessUser), AppUser.Instance));

            // Logged makes ProcessLogin advance the bootstrap step.
            login = LoginState.Logged;
            ProcessLogin();
        }


        // Private classes /////////////////////////////////////////////////////////////////////////////////////////////

        private class PendingAssetBundleData
        {
            // Public properties ///////////////////////////////////////////////////////////////////////////////////////

            public string Id;
            /// <summary>
            /// One bundle queued for startup loading. Version and Hash are the Android values from
            /// config, Embedded says a copy ships under StreamingAssets, and the action tells
            /// AssetManager what to do after loading.
            /// </summary>
            public int Version;
            public string Hash;
            public bool Embedded;
            public PostLoadAssetBundleActionType PostLoadAssetBundleActionType;
            
            // Constructors ////////////////////////////////////////////////////////////////////////////////////////////

            public PendingAssetBundleData(string id, int version, string hash, bool embedded, PostLoadAssetBundleActionType postLoadAssetBundleActionType)
            {
                Id = id;
                Version = version;
                Hash = hash;
                Embedded = embedded;
                PostLoadAssetBundleActionType = postLoadAssetBundleActionType;
            }
        }


        // Debug //////////////////////////////////////////////////////////////////////////////////////////////////////

        public static void Log(object message)
        {
            // These public wrappers send every bootstrap message to Unity's console.
            Debug.Log(message);
        }

        public static void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            Debug.LogError(message);
        }
    }
}
