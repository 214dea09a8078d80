/*
 * Wraps the BestHTTP client for one base address. Callers pick a Request overload, which builds
 * the request through CreateRequest and sends it. CreateRequest sets the endpoint URI, the stored
 * headers, the priority and a RequestUserData tag. BestHTTP calls RequestOnFinished when the
 * request ends; it reads the tag back and turns the outcome into a success with optional
 * deserialised data, or into a RequestError kind. Results are reported in a fixed order: an
 * EventManager dispatch, this instance's event, then the per-request callback. A static Shared
 * instance lets other code reach one configured manager.
 */
using BestHTTP;

using Pellabex.Parzival.Event;
using Pellabex.Parzival.Reflection;

using Pellabex.Senso.Model.Net;

using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Debug = UnityEngine.Debug;
using Exception = System.Exception;
using Type = System.Type;
using TimeSpan = System.TimeSpan;

namespace Pellabex.Parzival.Net
{
    /// <summary>
    /// Per-request context stored in HTTPRequest.Tag, so the shared finish handler can recover the
    /// route and the caller's callbacks and extra data.
    /// </summary>
    public struct RequestUserData
    {
        public RequestUserData(string route, RequestCompleteCallback completeCallback, RequestErrorCallback errorCallback, object extraData)
        {
            Route = route;
            CompleteCallback = completeCallback;
            ErrorCallback = errorCallback;
            ExtraData = extraData;
        }

        public string Route { get; }
        public RequestCompleteCallback CompleteCallback { get; }
        public RequestErrorCallback ErrorCallback { get; }
        public object ExtraData { get; }
    }

    public class WebServiceManager
    {
        #region Events

        /// <summary>
        /// Names passed to EventManager.Dispatch. Success dispatches carry the route and body text;
        /// error dispatches carry the RequestError kind and the status code.
        /// </summary>
        public const string EventRequestComplete = "WebServiceManager.RequestComplete";
        public const string EventRequestError = "WebServiceManager.RequestError";

        public delegate void RequestCompleteEventHandler(object data, string stringData, object extraData);

        public event RequestCompleteEventHandler RequestComplete;

        public delegate void RequestErrorEventHandler(RequestError error, int statusCode, string message, object extraData);

        public event RequestErrorEventHandler RequestError;

        #endregion

        /// <summary>
        /// Cache of parsed URIs keyed by the full address string; it is static, so all instances
        /// share it.
        /// </summary>
        private static readonly Dictionary<string, global::System.Uri> endpointUriMap = new Dictionary<string, global::System.Uri>();

        /// <summary>
        /// Null until InitSharedWebServiceManager is called; NotificationManager uses it without
        /// checking, so it must be set first.
        /// </summary>
        public static WebServiceManager Shared { get; private set; }

        public string BaseUri;
        public bool IsKeepAlive = true;
        public bool DisableCache = true;

        /// <summary>
        /// Forwards to BestHTTP's static HTTPManager setting, so changing it on one instance
        /// changes it for every request in the process.
        /// </summary>
        public TimeSpan ConnectTimeout
        {
            get => HTTPManager.ConnectTimeout;
            set => HTTPManager.ConnectTimeout = value;
        }

        public TimeSpan RequestTimeout
        {
            get => HTTPManager.RequestTimeout;
            set => HTTPManager.RequestTimeout = value;
        }

        private readonly Dictionary<string, Type> routeTypeMap = new Dictionary<string, Type>();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        /// <summary>
        /// Status codes reported as RequestError.Command even when BestHTTP treats them as success.
        /// </summary>
        private readonly HashSet<int> CustomErrorStatusCodes = new HashSet<int>();

        public WebServiceManager(string baseUri, HashSet<int> customErrorStatusCodes = null)
        {
            BaseUri = baseUri;
            if (customErrorStatusCodes != null)
            {
                // Keeps the caller's set itself, so later changes the caller makes to it change
                // which codes count as errors.
                CustomErrorStatusCodes = customErrorStatusCodes;
            }
        }

        /// <summary>
        /// A later call for the same route replaces the type and logs a warning; returns how many
        /// routes are mapped.
        /// </summary>
        public int AddRouteTypeMap(string route, Type type)
        {
            if (routeTypeMap.ContainsKey(route))
            {
                Debug.LogWarning(string.Format("[WebServiceManager.AddRouteTypeMap] overriding route {0} type map with type {1}", route, type.FullName));
            }

            routeTypeMap[route] = type;
            return routeTypeMap.Count;
        }

        /// <summary>
        /// Headers are copied onto each request when it is created; a repeated key overwrites the
        /// earlier value.
        /// </summary>
        public int AddHeader(string headerKey, string headerValue)
        {
            if (headers.ContainsKey(headerKey))
            {
                Debug.LogWarning(string.Format("[WebServiceManager.AddHeader] overriding header {0}", headerKey));
            }

            headers[headerKey] = headerValue;

            return headers.Count;
        }

        public int RemoveHeader(string headerKey)
        {
            // A missing key only logs a warning; the count is returned either way.
            if (!headers.ContainsKey(headerKey))
            {
                Debug.LogWarning(string.Format("[WebServiceManager.RemoveHeader] missing header {0}", headerKey));
            }
            else
            {
                headers.Remove(headerKey);
            }

            return headers.Count;
        }

        public void RemoveHeaders()
        {
            headers.Clear();
        }

        /// <summary>
        /// Plain GET with no body; the other overloads fall back to this when they have no data to
        /// send.
        /// </summary>
        public HTTPRequest Request(string route, RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null, int priority = -1, object extraData = null)
        {
            HTTPRequest request = CreateRequest(HTTPMethods.Get, route, completeCallback, errorCallback, priority, extraData);

            request.Send();

            return request;
        }

        public HTTPRequest Request(string route, Dictionary<string, object> data, RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null, int priority = -1, object extraData = null)
        {
            // Null or empty data is sent as a GET, not as an empty POST.
            if (data == null || data.Count == 0)
            {
                return Request(route, completeCallback, errorCallback, priority, extraData);
            }

            HTTPRequest request = CreateRequest(HTTPMethods.Post, route, completeCallback, errorCallback, priority, extraData);

            foreach (KeyValuePair<string, object> entry in data)
            {
                // Strings and primitives become invariant-culture text, so 1.5f is sent as "1.5"
                // on any device locale and true as "True". Any other value is sent as JsonUtility
                // JSON.
                request.AddField(entry.Key, entry.Value is string || (entry.Value != null && entry.Value.GetType().IsPrimitive) ? global::System.Convert.ToString(entry.Value, global::System.Globalization.CultureInfo.InvariantCulture) : JsonUtility.ToJson(entry.Value));
            }

            request.Send();

            return request;
        }

        public HTTPRequest Request(string route, string dataKey, object data, RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null, int priority = -1, object extraData = null)
        {
            if (string.IsNullOrEmpty(dataKey) || data == null)
            {
                return Request(route, completeCallback, errorCallback, priority, extraData);
            }

            // Wraps the single value in a one-entry dictionary so it goes through the form-field
            // path above.
            return Request(route, new Dictionary<string, object> { { dataKey, data } }, completeCallback, errorCallback, priority, extraData);
        }

        public HTTPRequest Request(string route, WebServiceRequestData data, RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null, int priority = -1, object extraData = null)
        {
            if (data == null)
            {
                return Request(route, completeCallback, errorCallback, priority, extraData);
            }

            HTTPRequest request = CreateRequest(HTTPMethods.Post, route, completeCallback, errorCallback, priority, extraData);

            // The whole object is serialised with JsonUtility and sent as the UTF-8 request body
            // instead of as form fields.
            request.RawData = global::System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));

            request.Send();

            return request;
        }

        private HTTPRequest CreateRequest(HTTPMethods method, string route, RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null, int priority = -1, object extraData = null)
        {
            global::System.Uri endpointUri = GetEndpointUri(route);

            HTTPRequest request = new HTTPRequest(endpointUri, method, IsKeepAlive, DisableCache, RequestOnFinished);
            ApplyHeaders(request);

            // -1 means BestHTTP's default priority is left unchanged.
            if (priority != -1)
            {
                request.Priority = priority;
            }

            // RequestOnFinished casts Tag back to RequestUserData, so only requests built here may
            // use it as their callback.
            request.Tag = new RequestUserData(route, completeCallback, errorCallback, extraData);

            return request;
        }

        private void RequestOnFinished(HTTPRequest request, HTTPResponse response)
        {
            RequestUserData requestUserData = (RequestUserData)request.Tag;
            // States not listed in this switch fall through without any notification.
            switch (request.State)
            {
                case HTTPRequestStates.Finished:
                    // Custom codes are tested before IsSuccess, so a listed code is an error even
                    // when it is 2xx; the response body becomes the message.
                    if (CustomErrorStatusCodes.Contains(response.StatusCode))
                    {
                        ProcessError(request, response, Pellabex.Parzival.Net.RequestError.Command, response.DataAsText, requestUserData);
                    }
                    else if (response.IsSuccess)
                    {
                        object data = null;
                        // Mapped routes get an object of the mapped type, or null for a blank
                        // body; unmapped routes get the raw response bytes.
                        if (routeTypeMap.ContainsKey(requestUserData.Route))
                        {
                            Type dataType = routeTypeMap[requestUserData.Route];
                            if (!string.IsNullOrWhiteSpace(response.DataAsText))
                            {
                                data = ReflectionUtils.JsonUtilityFromJsonByType(dataType, response.DataAsText);
                            }
                        }
                        else
                        {
                            data = response.Data;
                        }

                        // The global dispatch runs before the instance event and the per-request
                        // callback, so listeners see the result in that order.
                        EventManager.Dispatch(response, EventRequestComplete, requestUserData.Route, response.DataAsText);

                        RequestComplete?.Invoke(data, response.DataAsText, requestUserData.ExtraData);
                        requestUserData.CompleteCallback?.Invoke(request, data, response.DataAsText, requestUserData.ExtraData);
                    }
                    else
                    {
                        // Handles a finished request with a non-success status. The message comes
                        // from any exception on the request and is empty otherwise.
                        ProcessError(request, response, Pellabex.Parzival.Net.RequestError.StatusCode, request.Exception?.Message ?? string.Empty, requestUserData);
                    }

                    break;
                case HTTPRequestStates.Error:
                    ProcessError(request, response, Pellabex.Parzival.Net.RequestError.Unknown, request.Exception?.Message ?? string.Empty, requestUserData);

                    break;
                case HTTPRequestStates.Aborted:
                    ProcessError(request, response, Pellabex.Parzival.Net.RequestError.Aborted, request.Exception?.Message ?? string.Empty, requestUserData);

                    break;
                case HTTPRequestStates.ConnectionTimedOut:
                    ProcessError(request, response, Pellabex.Parzival.Net.RequestError.ConnectionTimedOut, request.Exception?.Message ?? string.Empty, requestUserData);

                    break;
                case HTTPRequestStates.TimedOut:
                    ProcessError(request, response, Pellabex.Parzival.Net.RequestError.RequestTimedOut, request.Exception?.Message ?? string.Empty, requestUserData);

                    break;
            }
        }

        private void ProcessError(HTTPRequest request, HTTPResponse response, RequestError error, string message, RequestUserData requestUserData)
        {
            // A null response is reported with status -1.
            int statusCode = response?.StatusCode ?? -1;

            EventManager.Dispatch(response, EventRequestError, error, statusCode);

            RequestError?.Invoke(error, statusCode, message, requestUserData.ExtraData);
            requestUserData.ErrorCallback?.Invoke(request, error, statusCode, message, requestUserData.ExtraData);
        }

        private void ApplyHeaders(HTTPRequest request)
        {
            if (headers.Count <= 0)
            {
                return;
            }

            // Copies the current header set onto the request at creation time.
            foreach (KeyValuePair<string, string> entry in headers)
            {
                request.AddHeader(entry.Key, entry.Value);
            }
        }

        private global::System.Uri GetEndpointUri(string route)
        {
            // Joins with a single slash, so base "…/api" and route "user/login" give
            // "…/api/user/login". A trailing slash on BaseUri would double the slash.
            string uriString = string.Format("{0}/{1}", BaseUri, route);

            if (endpointUriMap.ContainsKey(uriString))
            {
                return endpointUriMap[uriString];
            }

            // System.Uri throws on a malformed string; in that case nothing is cached and no
            // request is created.
            global::System.Uri uri = new global::System.Uri(uriString);
            endpointUriMap.Add(uriString, uri);

            return uri;
        }

        #region Shared

        public static void InitSharedWebServiceManager(WebServiceManager sharedWebServiceManager)
        {
            // Replaces any earlier shared instance; requests already created still report to the
            // manager that built them.
            Shared = sharedWebServiceManager;
        }

        #endregion
    }
}
