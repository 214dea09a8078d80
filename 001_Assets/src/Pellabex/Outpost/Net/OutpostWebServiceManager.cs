using System;
using System.Linq;
using BestHTTP;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Outpost.Model.Config;
using Pellabex.Senso.Model.Net;
using UnityEngine;
using Object = System.Object;

namespace Pellabex.Outpost.Net
{
	/// <summary>
	/// Sends web service requests whose failures show a retry popup. The caller's callbacks travel
	/// in the request's extra data as one tuple.
	/// </summary>
	public static class OutpostWebServiceManager
	{
		/// <summary>
		/// Wraps the request with some extra callbacks.
		/// The defined error callback will be called only if the user doesn't retry the failed request.
		/// </summary>
		/// <param name="route">Route</param>
		/// <param name="data">Web service request data</param>
		/// <param name="completeCallback">Callback to be called if the request was positive</param>
		/// <param name="errorCallback">Callback to be called if the request failed</param>
		/// <param name="priority">Priority of the HTTP request</param>
		/// <param name="extraData">Data passed on to the callbacks</param>
		/// <returns>The actual HTTP request</returns>
		public static HTTPRequest RetriableRequest(string route, WebServiceRequestData data,
			RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null,
			int priority = -1, object extraData = null)
		{
			// The tuple is unpacked by RequestOnComplete and RequestOnError, so the caller's
			// callbacks still receive their own extraData.
			return WebServiceManager.Shared.Request(route, data, RequestOnComplete, RequestOnError, priority,
				new Tuple<RequestCompleteCallback, RequestErrorCallback, Object>(completeCallback, errorCallback,
					extraData));
		}

		/// <summary>
		/// Wraps the request with some extra callbacks.
		/// The defined error callback will be called only if the user doesn't retry the failed request.
		/// </summary>
		/// <param name="route">Route</param>
		/// <param name="completeCallback">Callback to be called if the request was positive</param>
		/// <param name="errorCallback">Callback to be called if the request failed</param>
		/// <param name="priority">Priority of the HTTP request</param>
		/// <param name="extraData">Data passed on to the callbacks</param>
		/// <returns>The actual HTTP request</returns>
		public static HTTPRequest RetriableRequest(string route,
			RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null,
			int priority = -1, object extraData = null)
		{
			return WebServiceManager.Shared.Request(route, RequestOnComplete, RequestOnError, priority,
				new Tuple<RequestCompleteCallback, RequestErrorCallback, Object>(completeCallback, errorCallback,
					extraData));
		}

		private static void RequestOnComplete(HTTPRequest request, Object data, string stringData, object extraData)
		{
			// If the extra data is not the tuple, there is no callback and the result is dropped.
			var extraDataTuple = extraData as Tuple<RequestCompleteCallback, RequestErrorCallback, Object>;
			var completeCallback = extraDataTuple is Tuple<RequestCompleteCallback, RequestErrorCallback, Object>
				? extraDataTuple.Item1
				: null;

			var realExtraTuple = extraData as Tuple<RequestCompleteCallback, RequestErrorCallback, Object>;
			var realExtraData = extraData is Tuple<RequestCompleteCallback, RequestErrorCallback, Object>
				? realExtraTuple.Item3
				: null;

			if (completeCallback == null) return;

			completeCallback(request, data, stringData, realExtraData);
		}

		private static void RequestOnError(HTTPRequest request, RequestError error, int statusCode, string message,
			object extraData)
		{

			
			var extraDataTuple = extraData as Tuple<RequestCompleteCallback, RequestErrorCallback, Object>;
			var  errorCallback = extraDataTuple is Tuple<RequestCompleteCallback, RequestErrorCallback, Object>
				? extraDataTuple.Item2
				: null;

			var realExtraTuple = extraData as Tuple<RequestCompleteCallback, RequestErrorCallback, Object>;
			var realExtraData = extraData is Tuple<RequestCompleteCallback, RequestErrorCallback, Object>
				? realExtraTuple.Item3
				: null;
			
			// A custom status code only stops here when ProcessCustomError handles its message;
			// otherwise, e.g. for "sync", the generic retry popup shows.
			if (ConfigManager.Config.BushidoCustomErrorStatusCodes.Contains(statusCode) && ProcessCustomError(statusCode,message))
			{
				return;
			}
			else
			{
				var popupView = UIManager.ShowPopup("general_error_title".ToLocale(), "general_error_body".ToLocale(),
					new[] {"option_cancel".ToLocale(), "option_accept".ToLocale()});
				// Everything needed to retry or report later travels with the popup, since the
				// handlers are static.
				popupView.ExtraData = new Tuple<HTTPRequest, RequestError, int, string, Object, RequestErrorCallback>(request, error, statusCode, message, realExtraData, errorCallback);
				// Whichever handler fires first detaches both, so the error callback runs at most
				// once per popup.
				popupView.Closed += ErrorPopupViewOnClosed;
				popupView.OptionSelected += ErrorPopupOnOptionSelected;
			}
		}

		private static void ErrorPopupViewOnClosed(PopupView source)
		{
			source.Closed -= ErrorPopupViewOnClosed;
			source.OptionSelected -= ErrorPopupOnOptionSelected;

			var tuple = source.ExtraData as Tuple<HTTPRequest, RequestError, int, string, object, RequestErrorCallback>;
			if (tuple == null) return;
			tuple.Item6?.Invoke(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
		}

		private static void ErrorPopupOnOptionSelected(PopupView source, uint optionIndex)
		{
			source.Closed -= ErrorPopupViewOnClosed;
			source.OptionSelected -= ErrorPopupOnOptionSelected;

			var tuple = source.ExtraData as Tuple<HTTPRequest, RequestError, int, string, object, RequestErrorCallback>;
			if (tuple == null) return;

			// Option 1 is "option_accept": the same HTTPRequest object is sent again, and a new
			// failure shows a new popup.
			if (optionIndex == 1)
			{
				tuple.Item1.Send();
			}
			else
			{
				// Cancel, or any other index, gives up and reports the error to the caller.
				tuple.Item6?.Invoke(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4, tuple.Item5);
			}
		}

		public static bool ProcessCustomError(int statusCode, string message)
		{
			bool processed = false;
			// Only "maintenance" and "ban" count as handled; their popups have no options and
			// cannot be closed. "sync" and unknown messages return false.
			switch (message)
			{
				case "maintenance":
					processed = true;
					UIManager.ShowPopup("maintenance_title".ToLocale(), "maintenance_locale".ToLocale(), new Locale[]{}).DisableClose();
					break;
				case "sync":
					break;
				case "ban":
					processed = true;
					UIManager.ShowPopup("ban_title".ToLocale(), "ban_locale".ToLocale(), new Locale[]{}).DisableClose();
					break;
			}

			return processed;
		}
	}
}
