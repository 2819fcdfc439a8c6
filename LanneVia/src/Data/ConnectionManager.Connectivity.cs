/*
 * Counts locally stored questions and checks whether the device and the backend host can be
 * reached. The count runs one filtered query against `conn`. The connectivity check keeps a
 * process-wide busy flag, a cached result and a timestamp, so that overlapping or frequent calls
 * reuse the last answer instead of probing again. `CheckSuccess` turns a failed HTTP response into
 * an exception with a user-facing message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanneVia.Helpers;
using NLog;
using Plugin.Contacts;
using Plugin.Connectivity;
using SQLite;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {

        /// <summary>
        /// Counts the questions that match either of two groups: open unanswered questions, or
        /// answered ones whose end date has not passed. Passing false for both flags yields zero.
        /// </summary>
        public async Task<int> CountAllQuestionsAsync(bool includeUnansweredQuestions, bool includeAnsweredQuestions)
        {
            List<Guid> conditionQuestions;
            // The list of questions to hide is only fetched when unanswered questions are counted,
            // because only that branch of the filter uses it.
            if (includeUnansweredQuestions)
            {
                conditionQuestions = await GetQuestionsToHideAsync();
            }
            else
            {
                conditionQuestions = new List<Guid>();
            }

            // Because `&&` binds tighter than `||`, the filter has two alternatives. The first
            // matches a question that is unanswered, currently between its start and end dates,
            // not tied to a quiz round and not in the hidden list. The second matches an answered
            // question that has not ended yet.
            return await conn.Table<Questions>().Where(q =>
                includeUnansweredQuestions && q.AnsweredByCurrentUser == null &&
                DateTime.UtcNow >= q.StartDate && DateTime.UtcNow <= q.EndDate && q.QuizRoundID == null &&
                !conditionQuestions.Contains(q.ID)
                || includeAnsweredQuestions &&
                (q.AnsweredByCurrentUser != null && DateTime.UtcNow <= q.EndDate)
            ).CountAsync();
        }
    }

    /// <summary>
    /// Probes network and host reachability, sharing one cached result across all callers through
    /// static state.
    /// </summary>
    public static class ConnectivityCheck
    {
        private const string HostUrl = "https://app-backend.example/";

        /// <summary>
        /// Is true while a probe runs; other callers poll it and then return the cached
        /// `IsConnected` instead of starting their own probe.
        /// </summary>
        private static bool isBusy;
        /// <summary>
        /// Starts as `DateTime.MinValue`, so the first call always probes.
        /// </summary>
        private static DateTime lastCheck;
        private static bool IsConnected { get; set; }

        /// <summary>
        /// Waiting callers return the result of the probe they waited for. A call within 5 seconds
        /// of the last completed probe also returns the cached value.
        /// </summary>
        internal static async Task<bool> IsConnectedAsync(bool checkHost = true, bool showOfflineInfobox = false)
        {
            var Logger = LogManager.GetCurrentClassLogger();

            var wasBusy = false;
            // Polls once per second until the running probe clears the flag.
            while (isBusy)
            {
                wasBusy = true;
                await Task.Delay(1000);
            }

            if (wasBusy)
            {
                Logger.Debug($"{nameof(IsConnectedAsync)} was busy and returned: {IsConnected}");
                return IsConnected;
            }

            if (lastCheck.AddSeconds(5) >= DateTime.Now)
            {
                Logger.Debug($"{nameof(IsConnectedAsync)} was not earler than 5 seconds ago and returned: {IsConnected}");
                return IsConnected;
            }

            // Only retries when `checkHost` is false. Take a device with no network: that gives 10
            // attempts and 9 pauses of 100 ms, about 0.9 s. With `checkHost` true there is a
            // single attempt.
            var maxAttempts = 10;
            var attempt = 0;
            var attemptDelay = 100;

            Logger.Debug($"{nameof(IsConnectedAsync)} -> Start. [{DateTime.Now:O}]");

            isBusy = true;
            bool isConnected;
            do
            {
                Logger.Debug($"{nameof(IsConnectedAsync)} attempt: {(++attempt).ToString()}");
                // The device network state is read first; the host is only probed when that state
                // reports a connection.
                isConnected = CrossConnectivity.Current.IsConnected;
                try
                {
                    if (isConnected)
                    {
                        Logger.Debug($"Device is connected to the network.");

                        if (checkHost)
                        {
                            Logger.Debug(
                                $"Check whether also Host '{HostUrl}' is available on port {80.ToString()}, waiting for {5.ToString()} seconds (starting {DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture)}).");
                            // Waits up to 5000 ms for the host to answer on port 80.
                            isConnected = await CrossConnectivity.Current.IsRemoteReachable(HostUrl, 80, 5000);
                            if (isConnected)
                            {
                                Logger.Debug("Reached host '" + HostUrl + "' on Port " + 80.ToString() + " successfully.");
                            }
                            else
                            {
                                Logger.Debug(
                                    $"Unable to reach Host '{HostUrl}' on port {80.ToString()}, waiting for {5.ToString()} seconds (stopped {DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture)}).");
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("Device is not connected to the network. Checked Async at " + DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture) + ".");
                    }
                }
                catch (Exception ex)
                {
                    General.TrackException("Error checking connectivity", ex);
                    isConnected = false;
                }
                finally
                {
                    // Skips the pause after the last allowed attempt. With `checkHost` true, a
                    // failed attempt still pauses 100 ms before the loop ends.
                    if (!isConnected && attempt < maxAttempts)
                    {
                        await Task.Delay(attemptDelay);
                    }
                }
            } while (!isConnected && attempt < maxAttempts && !checkHost);

            // Both operands are bools, so `&` gives the same result as `&&`.
            if (!isConnected & showOfflineInfobox)
            {
                General.TrackEvent("server not available");
                Logger.Debug("Show Infobox Server nicht erreichbar");
                // The alert is awaited before the busy flag is cleared, so other callers keep
                // waiting while it is open.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Bitte prüfe deine Internetverbindung.", "Server nicht erreichbar", "OK");
            }

            // The cache and its timestamp are updated last; the 5-second window is counted from
            // when the probe finished.
            IsConnected = isConnected;
            isBusy = false;
            lastCheck = DateTime.Now;

            Logger.Debug($"{nameof(IsConnectedAsync)} -> End ({isConnected.ToString()}). [{DateTime.Now:O}]");

            return isConnected;
        }

        /// <summary>
        /// Always checks the host too and never shows the offline dialog.
        /// </summary>
        internal static async Task<bool> CheckIfOnline()
        {
            return await IsConnectedAsync(true, false);
        }

        /// <summary>
        /// Returns without effect for a success status. Otherwise it always throws, with a message
        /// chosen by status code (403, 401, 502 or any other) and the code name added in
        /// parentheses.
        /// </summary>
        internal static void CheckSuccess(System.Net.Http.HttpResponseMessage result)
        {
            if (!result.IsSuccessStatusCode)
            {
                switch (result.StatusCode)

                {
                    case System.Net.HttpStatusCode.Forbidden:
                        throw new Exception(
                            "Der Server akzeptiert im Moment keine neuen Verbindungen. (" +
                            result.StatusCode.ToString() + ")");

                    case System.Net.HttpStatusCode.Unauthorized:
                        throw new Exception("Du musst dich zunächst anmelden. (" +
                                            result.StatusCode.ToString() + ")");
                    case System.Net.HttpStatusCode.BadGateway:
                        throw new Exception(
                            "Der Server kann im Moment nicht erreicht werden. Bitte probiere es noch einmal. (" +
                            result.StatusCode.ToString() + ")");

                    default:
                        throw new Exception(
                            "Es gab ein Problem mit der Verbindung. Bitte versuche es noch einmal. (" +
                            result.StatusCode.ToString() + ")");
                }
            }
        }
    }
}
