/*
 * Loads the client's remote configuration through two chained HTTP requests and announces whether
 * it succeeded or failed. Initialize picks the environment URI from the AdminModel resource,
 * registers the config and model routes for the admin version, and requests the config. The config
 * handler sets the server time offset and checks the build version before requesting the model.
 * Every outcome is announced through EventManager first and then through the static event.
 */
using BestHTTP;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Platform;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Outpost.Model.Admin;
using Pellabex.Senso.Model.Config;
using System;
using UnityEngine;

namespace Pellabex.Outpost.Model.Config
{
	public static class ConfigManager
	{
		public static event InitEventHandler Init;
		public const string EventInit = "ConfigManager.Init";

		public static event InitErrorEventHandler InitError;
		public const string EventInitError = "ConfigManager.InitError";

		public static AdminModel AdminModel { get; private set; }
		public static Config Config { get; private set; }
		public static ConfigModel ConfigModel { get; private set; }

		private static WebServiceManager webServiceManager;

		public static void Initialize()
		{
			AdminModel = Resources.Load("Data/Admin/AdminModel") as AdminModel;
			// CurrentEnvironmentIndex must be a valid index into Environments, or this line
			// throws.
			OutpostEnvironment outpostEnvironment = AdminModel.Environments[AdminModel.CurrentEnvironmentIndex];
			webServiceManager = new WebServiceManager(outpostEnvironment.Uri);
			webServiceManager.AddRouteTypeMap(string.Format("config/{0}", AdminModel.Version), typeof(Config));
			webServiceManager.AddRouteTypeMap(string.Format("model/{0}", AdminModel.Version), typeof(ConfigModel));

			webServiceManager.Request(string.Format("config/{0}", AdminModel.Version), OnConfigRequestComplete, OnConfigRequestError);
		}

		private static void OnConfigRequestComplete(HTTPRequest request, object data, string stringData, object extraData)
		{
			Config = data as Config;

			// Set server time offset
			DateTime serverTime = DateTime.Parse(Config.ServerTime).ToUniversalTime();
			// The offset is the local clock minus the server clock. For example, if the local
			// clock reads 5 s ahead of ServerTime, the offset is +5 s.
			TimeSpan serverDateOffset = DateUtils.UtcNow - serverTime;
			DateUtils.SetServerDateOffset(serverDateOffset);

			int buildVersion = PlatformUtils.BuildVersion;

			// For an old build the popup cannot be closed and the model request is never sent, so
			// neither Init nor InitError fires.
			if (buildVersion < Config.MinBuildVersion)
			{
				PopupView popupView = UIManager.ShowPopup("unsupported_version_title".ToLocale(), "unsupported_version_body".ToLocale());
				popupView.DisableClose();
			}
			else
			{
				webServiceManager.Request(string.Format("model/{0}", AdminModel.Version), OnModelRequestComplete, OnModelRequestError);
			}
		}

		private static void OnConfigRequestError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
		{
			Debug.LogError(string.Format("[ConfigManager.OnConfigRequestError] error {0}", message));
			EventManager.Dispatch(null, EventInitError, message);

			if (InitError != null)
			{
				InitError(message);
			}
		}

		private static void OnModelRequestComplete(HTTPRequest request, object data, string stringData, object extraData)
		{
			try
			{
				ConfigModel = data as ConfigModel;
				// If the data is not a ConfigModel, the property becomes null, PostProcess is
				// skipped and Init is still raised. An exception from PostProcess is reported as
				// InitError instead.
				ConfigModel?.PostProcess();
			}
			catch(Exception exception)
			{
				EventManager.Dispatch(null, EventInitError, exception.Message);

				if (InitError != null)
				{
					InitError(exception.Message);
				}

				return;
			}

			EventManager.Dispatch(null, EventInit);

			if (Init != null)
			{
				Init();
			}
		}

		private static void OnModelRequestError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
		{
			Debug.LogError(string.Format("[ConfigManager.OnModelRequestError] error {0}", message));
			EventManager.Dispatch(null, EventInitError, message);

			if (InitError != null)
			{
				InitError(message);
			}
		}
	}
}
