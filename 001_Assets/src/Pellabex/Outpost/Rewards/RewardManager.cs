/*
 * Sends reward requests (unlock, force-cost lookup, force, open) through
 * OutpostWebServiceManager.RetriableRequest and reports each outcome in three ways: the caller's
 * optional Action<bool>, a string-keyed EventManager dispatch, and a static C# event. Each
 * completion handler checks the response type, then looks the reward up by id in
 * AppUser.Instance.RewardMap. Unlock updates the reward's end date. Force and open apply user and
 * mercenary updates, remove the reward, show the open panel and call the notification cancel. A
 * response of the wrong type or an id missing from the map is reported as a failure, just like an
 * HTTP error.
 */
using System;
using UnityEngine;
using BestHTTP;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UI;
using Pellabex.Senso;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Rewards
{
	public static class RewardManager
	{
		/// <summary>
		/// These names are used with EventManager.Dispatch. Each success/error pair matches a
		/// static C# event below, so a listener can subscribe either by name or by delegate.
		/// </summary>
		public const string EventRewardUnlock = "RewardManager.RewardUnlock";
		public const string EventRewardUnlockError = "RewardManager.RewardUnlockError";

		public const string EventRewardForceCost = "RewardManager.RewardForceCost";
		public const string EventRewardForceCostError = "RewardManager.RewardForceCostError";

		public const string EventRewardForce = "RewardManager.RewardForce";
		public const string EventRewardForceError = "RewardManager.RewardForceError";

		public const string EventRewardOpen = "RewardManager.RewardOpen";
		public const string EventRewardOpenError = "RewardManager.RewardOpenError";

		//
		// complete event
		//
		public delegate void RewardUnlockEventHandler(RewardUnlockResponse rewardUnlockResponse);
		/// <summary>
		/// Raised only after the matching Reward in AppUser's map has taken the new unlock end
		/// date, so handlers already see the updated state.
		/// </summary>
		public static event RewardUnlockEventHandler RewardUnlock;
		public delegate void RewardUnlockErrorEventHandler(string message);
		public static event RewardUnlockErrorEventHandler RewardUnlockError;

		public delegate void RewardForceCostEventHandler(RewardForceCostResponse rewardForceCostResponse);
		public static event RewardForceCostEventHandler RewardForceCost;
		public delegate void RewardForceCostErrorEventHandler(string message);
		public static event RewardForceCostErrorEventHandler RewardForceCostError;

		/// <summary>
		/// The Reward passed with force and open events has already been removed from AppUser's
		/// reward map by the time handlers run.
		/// </summary>
		public delegate void RewardForceEventHandler(RewardForceResponse rewardForceResponse, Reward reward);
		public static event RewardForceEventHandler RewardForce;
		public delegate void RewardForceErrorEventHandler(string message);
		public static event RewardForceErrorEventHandler RewardForceError;

		//
		// lootbox open
		//
		public delegate void RewardOpenEventHandler(RewardOpenResponse rewardOpenResponse, Reward reward);
		public static event RewardOpenEventHandler RewardOpen;
		public delegate void RewardOpenErrorEventHandler(string message);
		public static event RewardOpenErrorEventHandler RewardOpenError;

		//
		// unlock request
		//
		public static void UnlockReward(Reward reward, Action<bool> callback = null)
		{
			// Only the reward's Id goes into the request. The optional callback is handed over as
			// extra data and comes back to the completion or error handler, where an 'as' cast
			// recovers it.
			RewardRequest rewardRequest = new RewardRequest(reward.Id);
			OutpostWebServiceManager.RetriableRequest("reward/unlock", rewardRequest, RewardManager.OnRewardUnlockComplete, RewardManager.OnRewardUnlockError, -1, callback);
		}

		public static void GetForceRewardCost(Reward reward, Action<bool> callback = null)
		{
			// The cost lookup changes no local state. On success the response is only forwarded to
			// the callback, the named dispatch and the event.
			RewardRequest rewardRequest = new RewardRequest(reward.Id);
			OutpostWebServiceManager.RetriableRequest("reward/force/cost", rewardRequest, RewardManager.OnRewardForceCostComplete, RewardManager.OnRewardForceCostError, -1, callback);
		}

		public static void ForceReward(Reward reward, Action<bool> callback = null)
		{
			RewardRequest rewardRequest = new RewardRequest(reward.Id);
			OutpostWebServiceManager.RetriableRequest("reward/force", rewardRequest, RewardManager.OnRewardForceComplete, RewardManager.OnRewardForceError, -1, callback);
		}

		public static void OpenReward(Reward reward, Action<bool> callback = null)
		{
			RewardRequest rewardRequest = new RewardRequest(reward.Id);
			OutpostWebServiceManager.RetriableRequest("reward/open", rewardRequest, RewardManager.OnRewardOpenComplete, RewardManager.OnRewardOpenError, -1, callback);
		}
		
		//
		// request complete
		//
		private static void OnRewardUnlockComplete(HTTPRequest request, object data, string stringData, object extraData)
		{
			// The 'as' cast means a null payload or one of any other type takes the else branch
			// and is reported as a null response instead of throwing.
			RewardUnlockResponse rewardUnlockResponse = data as RewardUnlockResponse;
			if( rewardUnlockResponse != null )
			{
				uint rewardId = rewardUnlockResponse.Reward.Id;

				AppUser appUser = AppUser.Instance;
				// The id is read from the response, not from the Reward the caller passed. If the
				// user's map holds no entry for it, the call counts as a failure but is logged
				// only as a warning.
				if( appUser.RewardMap.ContainsKey(rewardId) )
				{
					Reward reward = appUser.RewardMap[rewardId];
					// The end date is parsed from the reward object nested in the response and
					// written onto the locally held Reward instance.
					reward.SetUnlockEndDate(Reward.ParseUnlockEndDate(rewardUnlockResponse.Reward.UnlockEndDate), true);

					// On every path the callback runs before the named dispatch and the C# event,
					// so a caller's own continuation acts before other listeners hear of the
					// result.
					Action<bool> callback = extraData as Action<bool>;
					if( callback != null )  callback(true);

					EventManager.Dispatch(null, EventRewardUnlock, rewardUnlockResponse, null);

					if( RewardUnlock != null )
						RewardUnlock(rewardUnlockResponse);
				}
				else
				{
					string msg = string.Format("[RewardManager.OnRewardUnlockComplete] missing reward {0}", rewardUnlockResponse.Reward.Id);

					Debug.LogWarning(msg);

					Action<bool> callback = extraData as Action<bool>;
					if( callback != null )  callback(false);

					EventManager.Dispatch(null, EventRewardUnlockError, msg, null);

					if( RewardUnlockError != null )
						RewardUnlockError(msg);
				}
			}
			else
			{
				// A missing or mistyped response is logged at error level through ProcessError,
				// whereas a missing map entry above only produces a warning.
				Action<bool> callback = extraData as Action<bool>;
				if( callback != null )  callback(false);

				ProcessError("[RewardManager.OnRewardUnlockComplete] rewardUnlockResponse is null");

				EventManager.Dispatch(null, EventRewardUnlockError, "[RewardManager.OnRewardUnlockComplete] rewardUnlockResponse is null", null);

				if( RewardUnlockError != null )
					RewardUnlockError("[RewardManager.OnRewardUnlockComplete] rewardUnlockResponse is null");
			}
		}

		private static void OnRewardForceCostComplete(HTTPRequest request, object data, string stringData, object extraData)
		{
			RewardForceCostResponse rewardForceCostResponse = data as RewardForceCostResponse;
			if( rewardForceCostResponse != null )
			{
				Action<bool> callback = extraData as Action<bool>;
				if( callback != null )  callback(true);

				EventManager.Dispatch(null, EventRewardForceCost, rewardForceCostResponse, null);

				if( RewardForceCost != null )
					RewardForceCost(rewardForceCostResponse);
			}
			else
			{
				Action<bool> callback = extraData as Action<bool>;
				if( callback != null )  callback(false);

				ProcessError("[RewardManager.OnRewardForceCostComplete] rewardForceCostResponse is null");

				EventManager.Dispatch(null, EventRewardForceCostError, "[RewardManager.OnRewardForceCostComplete] rewardForceCostResponse is null", null);

				if( RewardForceCostError != null )
					RewardForceCostError("[RewardManager.OnRewardForceCostComplete] rewardForceCostResponse is null");
			}
		}

		private static void OnRewardForceComplete(HTTPRequest request, object data, string stringData, object extraData)
		{
			RewardForceResponse rewardForceResponse = data as RewardForceResponse;
			if( rewardForceResponse != null )
			{
				uint rewardId = rewardForceResponse.RewardId;

				AppUser appUser = AppUser.Instance;
				// Unlike unlock, the force response carries the reward id directly rather than in
				// a nested reward object.
				if( appUser.RewardMap.ContainsKey(rewardId) )
				{
					Reward reward = appUser.RewardMap[rewardId];

					// User and mercenary updates are applied before the reward is removed and
					// before any callback or event fires, so every listener observes the
					// post-force state.
					appUser.ProcessUserUpdateData(rewardForceResponse.UserUpdateData, true);

					appUser.ProcessMercenaryUpdateData(rewardForceResponse.MercenaryUpdateData);

					//
					// remove/ consume reward
					//
					appUser.RemoveReward(reward, true);

					Action<bool> callback = extraData as Action<bool>;
					if( callback != null ) callback(true);

					// The panel shows the server-supplied content alongside the reward's own
					// CMReward data.
					UIManager.ShowRewardOpenPanel(rewardForceResponse.RewardContentData, reward.CMReward);

					EventManager.Dispatch(null, EventRewardForce, rewardForceResponse, reward);

					if( RewardForce != null )
						RewardForce(rewardForceResponse, reward);

					CancelRewardLocalNotification(reward);
				}
				else
				{
					string msg = string.Format("[RewardManager.OnRewardForceComplete] missing reward {0}", rewardForceResponse.RewardId);

					Debug.LogWarning(msg);
					
					Action<bool> callback = extraData as Action<bool>;
					if( callback != null ) callback(false);

					EventManager.Dispatch(null, EventRewardForceError, msg, null);

					if( RewardForceError != null )
						RewardForceError(msg);
				}
			}
			else
			{
				Action<bool> callback = extraData as Action<bool>;
				if( callback != null ) callback(false);

				ProcessError("[RewardManager.OnRewardForceComplete] rewardForceResponse is null");

				EventManager.Dispatch(null, EventRewardForceError, "[RewardManager.OnRewardForceComplete] rewardForceResponse is null", null);

				if( RewardForceError != null )
					RewardForceError("[RewardManager.OnRewardForceComplete] rewardForceResponse is null");
			}
		}

		private static void OnRewardOpenComplete(HTTPRequest request, object data, string stringData, object extraData)
		{
			RewardOpenResponse rewardOpenResponse = data as RewardOpenResponse;
			if( rewardOpenResponse != null )
			{
				uint rewardId = rewardOpenResponse.RewardId;

				AppUser appUser = AppUser.Instance;
				if( appUser.RewardMap.ContainsKey(rewardId) )
				{
					Reward reward = appUser.RewardMap[rewardId];

					appUser.ProcessUserUpdateData(rewardOpenResponse.UserUpdateData, true);

					appUser.ProcessMercenaryUpdateData(rewardOpenResponse.MercenaryUpdateData);

					//
					// remove/ consume reward
					//
					appUser.RemoveReward(reward, true);

					// The null-conditional makes a missing FreeReward and an empty RewardId both
					// skip this step. When present, the free reward is added only after the opened
					// reward has been removed.
					if( !string.IsNullOrEmpty(rewardOpenResponse.FreeReward?.RewardId) )
					{
						appUser.AddReward(Reward.FromRewardData(rewardOpenResponse.FreeReward), true);
					}

					Action<bool> callback = extraData as Action<bool>;
					if( callback != null ) callback(true);

					UIManager.ShowRewardOpenPanel(rewardOpenResponse.RewardContentData, reward.CMReward);

					EventManager.Dispatch(null, EventRewardOpen, rewardOpenResponse, reward);

					if( RewardOpen != null )
						RewardOpen(rewardOpenResponse, reward);

					CancelRewardLocalNotification(reward);
				}
				else
				{
					string msg = string.Format("[RewardManager.OnRewardOpenComplete] missing reward {0}", rewardOpenResponse.RewardId);

					Debug.LogWarning(msg);
					
					Action<bool> callback = extraData as Action<bool>;
					if( callback != null ) callback(false);

					EventManager.Dispatch(null, EventRewardOpenError, msg, null);

					if( RewardOpenError != null )
						RewardOpenError(msg);
				}
			}
			else
			{
				Action<bool> callback = extraData as Action<bool>;
				if( callback != null ) callback(false);

				// ProcessError, the named dispatch and the event all receive this same literal
				// message.
				ProcessError("[RewardManager.OnRewardOpenComplete] rewardForceResponse is null");

				EventManager.Dispatch(null, EventRewardOpenError, "[RewardManager.OnRewardOpenComplete] rewardForceResponse is null", null);

				if( RewardOpenError != null )
					RewardOpenError("[RewardManager.OnRewardOpenComplete] rewardForceResponse is null");
			}
		}
		
		//
		// request error
		//
		private static void OnRewardUnlockError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
		{
			// Reached when the request itself fails rather than when its response is handled, and
			// reports failure the same three ways as the completion handlers.
			Action<bool> callback = extraData as Action<bool>;
			if( callback != null ) callback(false);
			
			ProcessError(message);

			// On this path EventManager listeners receive the RequestError object as data, while
			// the C# event gets the message string. Response-handling failures dispatch a string
			// instead, so a by-name subscriber to an error event may receive either type.
			EventManager.Dispatch(null, EventRewardUnlockError, error, null);

			if( RewardUnlockError != null )
				RewardUnlockError(message);
		}

		private static void OnRewardForceCostError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
		{
			// Same pattern as the unlock error handler: callback false, log, dispatch the
			// RequestError, then raise the event with the message.
			Action<bool> callback = extraData as Action<bool>;
			if( callback != null ) callback(false);
			
			ProcessError(message);

			EventManager.Dispatch(null, EventRewardForceCostError, error, null);

			if( RewardForceCostError != null )
				RewardForceCostError(message);
		}

		private static void OnRewardForceError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
		{
			Action<bool> callback = extraData as Action<bool>;
			if( callback != null ) callback(false);
			
			ProcessError(message);

			EventManager.Dispatch(null, EventRewardForceError, error, null);

			if( RewardForceError != null )
				RewardForceError(message);
		}

		private static void OnRewardOpenError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
		{
			Action<bool> callback = extraData as Action<bool>;
			if( callback != null ) callback(false);
			
			ProcessError(message);

			// As in the other error handlers, the RequestError is dispatched by name while
			// RewardOpenError receives the message text.
			EventManager.Dispatch(null, EventRewardOpenError, error, null);

			if( RewardOpenError != null )
				RewardOpenError(message);
		}
		
		//
		// helper method
		//
		private static void ProcessError(string error)
		{
			// Every failure path funnels through here, so all reward errors share one log prefix
			// followed by the specific message.
			Debug.LogError(string.Format("[RewardManager.ProcessError] error {0}", error));
		}

		public static void ScheduleRewardLocalNotification(Reward reward)
		{
		}

		public static void CancelRewardLocalNotification(Reward reward)
		{
		}
	}
}
