/*
 * Creates HttpClient instances that carry the app's identity headers and wraps GET, PUT, POST and
 * DELETE calls with debug logging. Overloads that take no client build a fresh one through
 * GetClient, so header values are read from Settings at call time. GetJSON alone checks
 * connectivity, catches failures, returns null on any problem and counts transfer errors in
 * Settings. The PUT, POST and DELETE methods return the raw HttpResponseMessage and let exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using Newtonsoft.Json;
using ModernHttpClient;
using NLog;
using Plugin.DeviceInfo;
using LanneVia.Helpers;
using Xamarin.Essentials;
using Acr.UserDialogs;
using NLog.Targets;
using LanneVia.Views;

namespace LanneVia.Data
{
	public class RestService
	{
		/// <summary>
		/// Seconds; applied when a client is built and set again before each PUT, POST and DELETE.
		/// </summary>
		private const int defaultTimeout = 30;

		/// <summary>
		/// Header values come from Settings and device info when the client is built, so later
		/// changes to Settings do not reach an existing client.
		/// </summary>
		public static HttpClient GetClient()
		{
			return new HttpClient(new NativeMessageHandler())
			{
				Timeout = TimeSpan.FromSeconds(defaultTimeout),
				DefaultRequestHeaders =
									{
										{ "Accept", "application/json" },
										{ "CurrentUserGuid", Settings.UserGUID.ToString() },
										{ "CurrentUserHash", Settings.PasswordHash },
										{ "DeviceID", CrossDeviceInfo.Current.Id },
										{ "Platform", CrossDeviceInfo.Current.Platform.ToString() },
										{ "LanneViaDeviceID", Settings.LanneViaDeviceID.ToString() }
									}
			};
		}

		/// <summary>
		/// Extra headers are added only when their name is not already present, so they cannot
		/// override the identity headers; a null dictionary yields the plain client.
		/// </summary>
		public static HttpClient GetClient(Dictionary<string, string> parameters)
		{
			HttpClient client = GetClient();

			if (parameters != null)
			{
				foreach (var parameter in parameters)
				{
					if (!client.DefaultRequestHeaders.Contains(parameter.Key))
					{
						client.DefaultRequestHeaders.Add(parameter.Key, parameter.Value);
					}
				}
			}

			return client;
		}

		public static async Task<string> GetJSON(string url)
		{
			return await GetJSON(GetClient(), url);
		}

		public static async Task<string> GetJSON(string url, Dictionary<string, string> parameters)
		{
			return await GetJSON(GetClient(parameters), url);
		}

		public static async Task<string> GetJSON(string url, string parameterName, string parameterValue)
		{
			var client = GetClient();
			// Unlike the dictionary overload, this does not check for an existing header of the
			// same name before adding.
			client.DefaultRequestHeaders.Add(parameterName, parameterValue);
			return await GetJSON(client, url);
		}

		/// <summary>
		/// Returns the response body, or null when the device is offline, the request or success
		/// check fails, or the body is empty or whitespace.
		/// </summary>
		public static async Task<string> GetJSON(HttpClient client, string url)
		{
			ILogger Logger = LogManager.GetCurrentClassLogger();

			Logger.Debug("GetJSON '{0}' -> Start [{1}]", url, DateTime.Now.ToString("O"));

			string json = null;

			bool bConnected;
			// The connectivity check is optional per ConfigValues; when it is off, the request is
			// attempted anyway.
			if (ConfigValues.CheckConnectivityBeforeGet())
			{
				Logger.Debug("Check connectivity before GET.");
				bConnected = await ConnectivityCheck.IsConnectedAsync(true);
				Logger.Debug("Is Connected: " + bConnected.ToString() + ".");
			}
			else
			{
				Logger.Debug("Do not check connectivity before calling GET.");
				bConnected = true;
			}

			if (bConnected)
			{
				try
				{
					// Any exception from the request, the success check or reading the body lands
					// in the catch below and leaves json null.
					LogRequest(client, url, "GET", null);

					Logger.Debug("Calling GET '" + url + "'.");
					var response = await client.GetAsync(url);
					Logger.Debug("Check whether success code was returned from '" + url + "'.");
					ConnectivityCheck.CheckSuccess(response);

					Logger.Debug("SuccessCode returned. Read return value from '" + url + "' into string.");
					json = await response.Content.ReadAsStringAsync();
					Logger.Debug("Processed return result successfully from '" + url + "'.");
				}
				catch (Exception ex)
				{
					{
						Helpers.General.TrackException("Error getting JSON from '" + url + "'", ex);

						// A transfer error is counted only when the device still reports a
						// connection, so failures while offline are not counted.
						if (await ConnectivityCheck.IsConnectedAsync(true, true))
						{
							Settings.TransferErrors++;

							// Within this method the event fires only when the counter reaches
							// exactly 3, so later errors do not log it again.
							if (Settings.TransferErrors == 3)
							{
								Helpers.General.TrackEvent("Bad internet connection. Connected: " + Plugin.Connectivity.CrossConnectivity.Current.IsConnected.ToString() + "; connections: " + string.Join(", ", Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes.ToArray()) + "; Bandwidths: " + string.Join(", ", Plugin.Connectivity.CrossConnectivity.Current.Bandwidths) + " bps");
                            }
						}
					}
				}
			}

			Logger.Debug("GetJSON '{0}' -> End [{1}]", url, DateTime.Now.ToString("O"));

			// Empty or whitespace bodies are returned as null, so callers get the same null for no
			// connection, a failed request or an empty response.
			if (string.IsNullOrWhiteSpace(json))
			{
				return null;
			}
			else
			{
				return json;
			}
		}

		public static async Task<HttpResponseMessage> PutJSON(string url, object objectPost)
		{
			return await PutJSON(GetClient(), url, objectPost);
		}

		public static async Task<HttpResponseMessage> PutJSON(string url, object objectPost, Dictionary<string, string> parameters)
		{
			return await PutJSON(GetClient(parameters), url, objectPost);
		}

		public static async Task<HttpResponseMessage> PutJSON(HttpClient client, string url, object objectPost)
		{
			ILogger Logger = LogManager.GetCurrentClassLogger();

			Logger.Debug("PutJSON '{0}' -> Start [{1}]", url, DateTime.Now.ToString("O"));

			// Serialized with default Json.NET settings and sent as a UTF-8 application/json body.
			var json = JsonConvert.SerializeObject(objectPost);
			HttpContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");

			// Sets the timeout again because the client may have been supplied by the caller.
			client.Timeout = TimeSpan.FromSeconds(defaultTimeout);

			LogRequest(client, url, "PUT", json);

			var response = await client.PutAsync(url, httpContent);

			Logger.Debug("PutJSON '{0}' -> End [{1}]", url, DateTime.Now.ToString("O"));

			return response;
		}

		public static async Task<HttpResponseMessage> PostJSON(string url, object objectPost)
		{
			return await PostJSON(GetClient(), url, objectPost);
		}

		public static async Task<HttpResponseMessage> PostJSON(HttpClient client, string url, object objectPost)
		{
			ILogger Logger = LogManager.GetCurrentClassLogger();

			Logger.Debug("PostJSON '{0}' -> Start [{1}]", url, DateTime.Now.ToString("O"));

			var json = JsonConvert.SerializeObject(objectPost);
			HttpContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");

			client.Timeout = TimeSpan.FromSeconds(defaultTimeout);

			LogRequest(client, url, "POST", json);

			var response = await client.PostAsync(url, httpContent);

			Logger.Debug("PostJSON '{0}' -> End [{1}]", url, DateTime.Now.ToString("O"));

			return response;
		}

		public static async Task<HttpResponseMessage> DeleteAsync(string url, object objectToDelete)
		{
			return await DeleteAsync(GetClient(), url, objectToDelete);
		}

		public static async Task<HttpResponseMessage> DeleteAsync(HttpClient client, string url, object objectToDelete)
		{
			ILogger Logger = LogManager.GetCurrentClassLogger();

			Logger.Debug("Delete '{0} from '{1}' -> Start [{2}]", objectToDelete, url, DateTime.Now.ToString("O"));

			// Appends the object's string form as the last path segment; for example, url
			// "api/items" with 42 gives "api/items/42".
			string uriParameters = string.Format("{0}/{1}", url, objectToDelete);

			Logger.Debug("Call '" + uriParameters + "'.");

			client.Timeout = TimeSpan.FromSeconds(defaultTimeout);

			LogRequest(client, uriParameters, "DELETE", null);

			var response = await client.DeleteAsync(uriParameters);

			Logger.Debug("Delete '{0} from '{1}' -> End [{2}]", objectToDelete, url, DateTime.Now.ToString("O"));

			return response;
		}

		/// <summary>
		/// Logs the URL, method, time, optional body and every default header, one line per value,
		/// with CurrentUserHash masked as "***".
		/// </summary>
		public static void LogRequest(HttpClient client, string url, string method, string parameters)
		{
			ILogger Logger = LogManager.GetCurrentClassLogger();

			Logger.Debug("URL: '" + url + "'.");
			Logger.Debug("{0}: '{1}'.", "Method", method);
			Logger.Debug("{0}: '{1}'.", "Time", DateTime.Now.ToString("O"));

			if (!string.IsNullOrEmpty(parameters))
				Logger.Debug("{0}: '{1}'.", "Params", parameters);

			foreach (var item in client.DefaultRequestHeaders)
			{
				foreach (string value in item.Value)
				{
					Logger.Debug("{0}: '{1}'.", item.Key, item.Key == "CurrentUserHash" ? "***" : value);
				}
			}
		}
	}
}
