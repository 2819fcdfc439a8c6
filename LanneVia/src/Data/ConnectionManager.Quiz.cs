/*
 * Part of the ConnectionManager class that moves quiz data between a REST server and the local
 * SQLite database, and also posts crash reports and user profile changes. The bulk download
 * methods fetch JSON for quiz rounds, pubs, rankings or questions, hand the parsed rows to
 * ReplaceTableRows, and on success stamp a last-retrieval time in Settings.
 * Settings.OngoingDownloads is shared state: each bulk download adds a key before its request and
 * removes it afterwards, so a second call for the same kind returns false instead of downloading
 * in parallel. The per-round Retrieve overloads pass a QuizRoundID query parameter and return the
 * parsed result, and only the ranking overload also writes it to the database. The Get and Count
 * methods read the local tables through the async connection conn, except GetQuizRound, which uses
 * the synchronous _connSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using LanneVia.Helpers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using NLog;
using Plugin.Contacts;
using Plugin.Contacts.Abstractions;
using Plugin.Connectivity;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Settings = LanneVia.Helpers.Settings;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        #region *** CrashReports ***

        /// <summary>
        /// Builds the report in one try block and sends it in another, so a failure while copying
        /// fields leaves crashReportMsg null and skips the request. Returns true only when the POST
        /// answers with a success status code; build errors, send exceptions and error statuses all
        /// give false.
        /// </summary>
        public async Task<bool> SendCrashReport(ErrorReport crashReport)
        {
            Logger.Debug("SendCrashReport -> Start");
            bool result = false;
            RestClasses.CrashReportsClass crashReportMsg = null;
            try
            {
                // Times are sent as UTC and the exception message is sent empty; only the stack
                // trace carries exception details.
                crashReportMsg = new RestClasses.CrashReportsClass
                {
                    ErrorId = crashReport.Id,
                    UserID = Settings.UserGUID,
                    AppStartTime = crashReport.AppStartTime.UtcDateTime,
                    AppErrorTime = crashReport.AppErrorTime.UtcDateTime,
                    ExceptionMessage = string.Empty,
                    ExceptionStackTrace = crashReport.StackTrace,
                    OperatingSystem = crashReport.Device.OsBuild,
                    OperatingSystemVersion = crashReport.Device.OsVersion,
                    OperatingSystemName = crashReport.Device.OsName,
                    Locale = crashReport.Device.Locale,
                    Model = crashReport.Device.Model,
                    AppVersion = crashReport.Device.AppVersion,
                    OemName = crashReport.Device.OemName,
                    ScreenSize = crashReport.Device.ScreenSize
                };
            }
            catch (Exception ex)
            {
                General.TrackException("Error creating crash report.", ex);
            }

            try
            {
                // Reached with null only when the mapping above threw and the exception was
                // tracked.
                if (crashReportMsg != null)
                {
                    Logger.Debug("Sending crash report to server.");
                    var response = await RestService.PostJSON(_crashReportsUrl, crashReportMsg);
                    if (response.IsSuccessStatusCode)
                    {
                        Logger.Debug("CrashReport sent successfully.");
                        result = true;
                    }
                    else
                    {
                        Logger.Debug("CrashReport was not sent to server.");
                        result = false;
                    }
                }
                else
                    Logger.Debug("Could not send crash report because it was not created correct.");
            }
            catch (Exception ex)
            {
                General.TrackException("Error sending crash report", ex);
                result = false;
            }

            Logger.Debug("SendCrashReport -> End.");
            return result;
        }

        #endregion
        
        #region *** QuizRounds ***

        /// <summary>
        /// Downloads every quiz round and replaces the local rows with them. Returns false without
        /// any request when a quiz round download is already registered, when the response is null
        /// or empty, or when parsing or storing fails.
        /// </summary>
        public async Task<bool> RetrieveAllQuizroundsAsync()
        {
            Logger.Debug("RetrieveAllQuizroundsAsync -> Start");
            bool result;
            // The key must match the Add and Remove calls below exactly, or the guard no longer
            // detects a running download.
            if (Settings.OngoingDownloads.Contains("Quizrounds"))
            {
                result = false;
                Logger.Debug("Download of Quizrounds is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("Quizrounds");

                string response = await RestService.GetJSON(_quizRoundsUrl);

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var AllQuizRounds = JsonConvert.DeserializeObject<IEnumerable<QuizRounds>>(response);

                        // ReplaceTableRows takes one parameter slot per entity list, and the quiz
                        // round list goes in the slot that belongs to "quizrounds"; every other
                        // slot stays null.
                        result = await ReplaceTableRows("quizrounds", true, null, null, null, null, null, null, null, null, null, null, null, null, AllQuizRounds, null, null, null, null, null, null);

                        if (result)
                        {
                            // The timestamp moves forward only when the table replacement reported
                            // success.
                            Settings.LastRetrievalQuizRounds = DateTime.UtcNow;
                        }

                        Logger.Debug($"Processed {AllQuizRounds?.Count()} quizrounds successfully.");
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        General.TrackException("Error retrieving and processing downloaded quizrounds", ex);
                    }
                }
                else
                {
                    result = false;
                }

                // Unregisters the download so a later call can run again.
                Settings.OngoingDownloads.Remove("Quizrounds");
            }

            Logger.Debug($"RetrieveAllQuizroundsAsync -> End [{result}].");
            return result;
        }

        /// <summary>
        /// Asks the server for a single round by ID and returns it without writing it to the
        /// database. The result is null unless the response parses to exactly one element: zero or
        /// several entries give null, and a null parse result throws on Count, which the catch
        /// turns into null.
        /// </summary>
        public async Task<QuizRounds> RetrieveQuizroundAsync(Guid quizRoundId)
        {
            Logger.Debug("RetrieveAllQuizroundsAsync -> Start");
            QuizRounds qr = null;
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("QuizRoundID", quizRoundId.ToString());

            string response = await RestService.GetJSON(_quizRoundsUrl, parms);

            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    var AllQuizRounds = JsonConvert.DeserializeObject<List<QuizRounds>>(response);
                    if (AllQuizRounds.Count == 1)
                    {
                        qr = AllQuizRounds[0];
                        Logger.Debug("RetrieveQuizroundAsync -> retrieved " + AllQuizRounds[0]?.ToString() + " rounds");
                    }
                }
                catch (Exception ex)
                {
                    General.TrackException("Error retrieving and processing single quizround", ex);
                }
            }
            Logger.Debug("RetrieveQuizroundAsync -> End");
            return qr;
        }

        /// <summary>
        /// Builds the inbox list from local rounds that have started and are either still running
        /// or joined by the user, optionally keeping only rounds that need no promo code, newest
        /// start first. The loop then drops rounds the user has fully answered: for example, a
        /// round scored "Finished" whose LastDownload entry shows comments last downloaded three
        /// days ago is removed, because more than two days have passed.
        /// </summary>
        public async Task<List<QuizRounds>> GetAllQuizRoundsForInboxAsync(bool publicQuizzesOnly)
        {
            var quizesList = new List<QuizRounds>();
            quizesList = await conn.Table<QuizRounds>().Where(
                        q => q.StartDate <= DateTime.UtcNow &&
                            (q.EndDate >= DateTime.UtcNow || q.IsParticipating) &&
                            (!publicQuizzesOnly || !q.NeedPromoCode))
                        .OrderByDescending(q => q.StartDate).ToListAsync();

            var LastDownloaded = await conn.Table<LastDownload>().ToListAsync();

            // i moves forward only when the current entry stays, since RemoveAt shifts the next
            // entry into position i.
            int i = 0;
            while (quizesList.Count > i)
            {
                bool EqualFound = false;
                bool delete = false;
                // Rounds the user has not finished answering are never removed here.
                if (quizesList[i].AllQuestionsAnsweredByCurrentUser)
                {
                    if (quizesList[i].ScoreEvaluation == "Finished")
                    {
                        for (int j = 0; LastDownloaded.Count > j; j++)
                        {
                            // LastDownload rows are matched by comparing their QuestionID with the
                            // round's QuizRoundID.
                            if (LastDownloaded[j].QuestionID == quizesList[i].QuizRoundID)
                            {
                                EqualFound = true;
                                // DateTime.Compare returns 1 when now is later than two days after
                                // the last comment download. A LastRead value other than
                                // Settings.MinDate also removes the round. Both use local time.
                                if (DateTime.Compare(DateTime.Now, LastDownloaded[j].LastCommentsDownloadFromServer.AddDays(2)) == 1 ||
                                    LastDownloaded[j].LastRead != Settings.MinDate)
                                {
                                    delete = true;
                                }
                            }
                        }
                    }
                    else if (quizesList[i].ScoreEvaluation == "Not started" ||
                            quizesList[i].ScoreEvaluation == "Ongoing" ||
                            quizesList[i].ScoreEvaluation == "Archived")
                    {
                        delete = true;
                    }
                }
                if (delete)
                {
                    quizesList.RemoveAt(i);
                }
                else
                {
                    // EqualFound becomes true only on the "Finished" path, so every other kept
                    // round, and finished ones without a matching row, get SetQuestionDate called
                    // with the current local time and Settings.MinDate before moving on.
                    if (!EqualFound)
                    {
                        await SetQuestionDate(quizesList[i].QuizRoundID, DateTime.Now, Settings.MinDate);
                        i++;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            return quizesList;
        }

        /// <summary>
        /// Returns rounds the user takes part in that have started and ended no more than seven
        /// days ago or are still running, newest start first. The seven-day cutoff is computed
        /// once, before the query is built.
        /// </summary>
        public async Task<List<QuizRounds>> GetAllQuizRoundsForResultViewAsync()
        {
            DateTime maxDate = DateTime.UtcNow.AddDays(-7);
            return await conn.Table<QuizRounds>().Where(
                        q => q.StartDate <= DateTime.UtcNow &&
                            q.EndDate >= maxDate && 
                            q.IsParticipating)
                        .OrderByDescending(q => q.StartDate).ToListAsync();
        }

        public async Task<List<QuizRounds>> GetAllQuizRoundsAsync()
        {
            return await conn.Table<QuizRounds>().OrderByDescending(q => q.StartDate).ToListAsync();
        }

        public async Task<List<QuizRoundSponsors>> GetAllQuizRoundSponsorsAsync()
        {
            return await conn.Table<QuizRoundSponsors>().OrderByDescending(q => q.StartRank).ToListAsync();
        }

        /// <summary>
        /// Any exception is logged and turned into null, which callers cannot tell apart from a
        /// round that is not stored locally.
        /// </summary>
        public async Task<QuizRounds> GetQuizRoundAsync(Guid quizRoundID)
        {
            try
            {
                var ret = await conn.Table<QuizRounds>().Where(q => q.QuizRoundID == quizRoundID).FirstOrDefaultAsync();
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Debug("GetQuizRoundAsync Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Synchronous twin of GetQuizRoundAsync, reading through the separate _connSync connection
        /// with the same null-on-error behaviour.
        /// </summary>
        public QuizRounds GetQuizRound(Guid quizRoundID)
        {
            try
            {
                var ret = _connSync.Table<QuizRounds>().Where(q => q.QuizRoundID == quizRoundID).FirstOrDefault();
                return ret;
            }
            catch (Exception ex)
            {
                Logger.Debug("GetQuizRound Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Marks a locally stored round as fully answered by the current user. When the round is
        /// missing it starts a full quiz round download and returns false, so the flag is not set
        /// in this call even if the download brings the round in.
        /// </summary>
        public async Task<bool> SetQuizRoundAnsweredAsync(Guid quizRoundID)
        {
            var quizRound = await GetQuizRoundAsync(quizRoundID);

            if (quizRound == null)
            {
                await RetrieveAllQuizroundsAsync();
                return false;
            }

            quizRound.AllQuestionsAnsweredByCurrentUser = true;
            await conn.UpdateAsync(quizRound);

            return true;
        }

        /// <summary>
        /// Sets IsParticipating and writes the row only when the flag changes, so repeated calls
        /// cause no extra database writes. Returns the same instance it received, or null for null
        /// input.
        /// </summary>
        public async Task<QuizRounds> SetQuizRoundParticipatingAsync(QuizRounds quizRound)
        {
            if (quizRound != null)
            {
                if (!quizRound.IsParticipating)
                {
                    quizRound.IsParticipating = true;
                    await conn.UpdateAsync(quizRound);
                }

                return quizRound;
            }
            return null;
        }

        public async Task<int> CountAllQuizRoundsAsync()
        {
            return await conn.Table<QuizRounds>().CountAsync();
        }

        #endregion

        #region *** QuizPubs ***

        /// <summary>
        /// Same pattern as RetrieveAllQuizroundsAsync for the pubs list, using the "QuizPubs"
        /// download key and the pubs slot of ReplaceTableRows.
        /// </summary>
        public async Task<bool> RetrieveAllQuizPubsAsync()
        {
            Logger.Debug("RetrieveAllQuizPubsAsync -> Start");
            bool result;
            if (Settings.OngoingDownloads.Contains("QuizPubs"))
            {
                result = false;
                Logger.Debug("Download of QuizPubs is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("QuizPubs");

                string response = await RestService.GetJSON(_quizPubsUrl);

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var AllQuizPubs = JsonConvert.DeserializeObject<IEnumerable<QuizPubs>>(response);

                        result = await ReplaceTableRows("quizpubs", true, null, null, null, null, null, null, null, null, null, null, null, null, null, AllQuizPubs, null, null, null, null, null);

                        if (result)
                        {
                            Settings.LastRetrievalQuizPubs = DateTime.UtcNow;
                        }

                        Logger.Debug($"Processed {AllQuizPubs?.Count()} quizpubs successfully.");
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        General.TrackException("Error retrieving and processing downloaded quizrounds", ex);
                    }
                }
                else
                {
                    result = false;
                }
                Settings.OngoingDownloads.Remove("QuizPubs");
            }
            Logger.Debug($"RetrieveAllQuizPubsAsync -> End [{result}].");
            return result;
        }

        public async Task<List<QuizPubs>> GetAllQuizPubsAsync()
        {
            // Sorted by city, then by pub name within each city.
            return await conn.Table<QuizPubs>().OrderBy(p => p.City).ThenBy(p => p.PubName).ToListAsync();
        }

        public async Task<int> CountAllQuizPubsAsync()
        {
            return await conn.Table<QuizPubs>().CountAsync();
        }

        #endregion

        #region *** QuizQuestions ***

        /// <summary>
        /// With onlyOpenQuestions false, returns this round's questions whose answer is shown plus
        /// the open ones; with true, only the open ones. Open means the current UTC time is within
        /// StartDate and EndDate and the user has no answer recorded. Sorted by descending
        /// priority, then start date, then question text.
        /// </summary>
        public async Task<List<Questions>> GetAllQuizQuestionsAsync(Guid quizRoundID, bool onlyOpenQuestions)
        {
            return await conn.Table<Questions>()
                .Where(q => q.QuizRoundID == quizRoundID && (
                                (!onlyOpenQuestions && q.ShowAnswer) ||
                                (DateTime.UtcNow >= q.StartDate && q.EndDate >= DateTime.UtcNow && q.AnsweredByCurrentUser == null)
                           ))
                .OrderByDescending(q => q.Priority).ThenBy(q => q.StartDate).ThenBy(q => q.Question).ToListAsync();
        }

        #endregion


        #region *** QuizRanking ***

        /// <summary>
        /// Full ranking download for all rounds, following the same guard-download-replace pattern
        /// as the other bulk downloads, with the "QuizRankings" key.
        /// </summary>
        public async Task<bool> RetrieveAllQuizRankingsAsync()
        {
            Logger.Debug("RetrieveAllQuizRankingsAsync -> Start.");
            bool result;
            if (Settings.OngoingDownloads.Contains("QuizRankings"))
            {
                result = false;
                Logger.Debug("Download of QuizRankings is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("QuizRankings");

                string response = await RestService.GetJSON(_quizRankingUrl);

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var AllQuizRankings = JsonConvert.DeserializeObject<IEnumerable<QuizRanking>>(response);

                        result = await ReplaceTableRows("quizranking", true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, AllQuizRankings, null, null, null, null);

                        if (result)
                        {
                            Settings.LastRetrievalQuizRankings = DateTime.UtcNow;
                        }

                        Logger.Debug($"Processed {AllQuizRankings.Count()} quizrankings successfully.");
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        General.TrackException("Error retrieving and processing downloaded quizranking", ex);
                    }
                }
                else
                {
                    result = false;
                }
                Settings.OngoingDownloads.Remove("QuizRankings");
            }
            Logger.Debug($"RetrieveAllQuizroundsAsync -> End [{result}].");

            return result;
        }

        /// <summary>
        /// Downloads the ranking of one round, clears the whole local QuizRanking table (every
        /// round, not only this one) and inserts the received rows one by one. Returns the parsed
        /// list, or null when the response is empty, parses to null, or processing throws.
        /// </summary>
        public async Task<List<QuizRanking>> RetrieveAllQuizRankingsAsync(Guid quizRoundID)
        {
            Logger.Debug($"RetrieveAllQuizRankingsAsync -> Start. [Quizround ID: {quizRoundID}]");

            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("QuizRoundID", quizRoundID.ToString());


            string response = await RestService.GetJSON(_quizRankingUrl, parms);
            List<QuizRanking> AllQuizRankings;

            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    AllQuizRankings = JsonConvert.DeserializeObject<List<QuizRanking>>(response);
                    if (AllQuizRankings != null)
                    {
                        Logger.Debug($"Retrieved {AllQuizRankings?.Count()} quizrankings successfully.");

                        // The delete runs only after parsing gave a non-null list, so an empty or
                        // unparsable response leaves the existing rows in place.
                        await conn.DeleteAllAsync<QuizRanking>();
                        foreach (QuizRanking stat in AllQuizRankings)
                        {
                            await conn.InsertOrReplaceAsync(stat);
                        }
                    }
                    else
                    {
                        Logger.Debug("No Quiz Ranking retrieved from server.");
                    }
                }
                catch (Exception ex)
                {
                    AllQuizRankings = null;
                    General.TrackException("Error retrieving and processing downloaded quizranking", ex);
                }
            }
            else
            {
                AllQuizRankings = null;
                Logger.Debug("Returned quiz ranking result from server is empty. No rankings returned.");
            }
            Logger.Debug($"RetrieveAllQuizroundsAsync -> End [{quizRoundID}].");

            return AllQuizRankings;
        }

        /// <summary>
        /// Ordered by rank, with display name breaking ties between equal ranks.
        /// </summary>
        public async Task<List<QuizRanking>> GetQuizRankingAsync(Guid quizRoundID)
        {
            return await conn.Table<QuizRanking>().Where(q => q.QuizRoundID == quizRoundID).OrderBy(q => q.Rank).ThenBy(q => q.DisplayName).ToListAsync();
        }

        public async Task<List<QuizRanking>> GetQuizRankingTop10Async_OLD(Guid quizRoundID)
        {
            return await conn.Table<QuizRanking>().Where(q => q.QuizRoundID == quizRoundID && (q.Rank <= 10)).OrderBy(q => q.Rank).ThenBy(q => q.DisplayName).ToListAsync();
        }

        /// <summary>
        /// The cut-off is the highest sponsor EndRank, but never below 10. For example, sponsors
        /// ending at ranks 5 and 25 give 25, so entries with Rank or CategoryRank up to 25 are
        /// returned; an empty sponsor list gives 10. The sponsor list must not be null, since
        /// foreach over null throws.
        /// </summary>
        public async Task<List<QuizRanking>> GetQuizRankingTopAsync(Guid quizRoundID, List<QuizRoundSponsors> quizRoundSponsors)
        {
            int minMaxRank = 10;
            foreach (QuizRoundSponsors qrs in quizRoundSponsors)
            {
                if (qrs.EndRank > minMaxRank)
                {
                    minMaxRank = qrs.EndRank;
                }
            }
            // An entry qualifies through either its overall rank or its category rank.
            return await conn.Table<QuizRanking>().Where(q => q.QuizRoundID == quizRoundID && (q.Rank <= minMaxRank || q.CategoryRank <= minMaxRank)).OrderBy(q => q.Rank).ThenBy(q => q.DisplayName).ToListAsync();
        }

        public async Task<List<QuizRoundSponsors>> GetQuizRoundSponsorsAsync(Guid quizRoundID)
        {
            return await conn.Table<QuizRoundSponsors>().Where(q => q.QuizRoundID == quizRoundID).OrderBy(q => q.StartRank).ToListAsync();
        }

        /// <summary>
        /// Uses the same sponsor-derived cut-off as GetQuizRankingTopAsync and then adds one before
        /// filtering on Rank greater than it. With no sponsor ending above 10, startRank becomes 11
        /// and only ranks 12 and up are returned.
        /// </summary>
        public async Task<List<QuizRanking>> GetQuizRankingFriendsAsync(Guid quizRoundID, List<QuizRoundSponsors> quizRoundSponsors)
        {
            int startRank = 10;
            foreach (QuizRoundSponsors qrs in quizRoundSponsors)
            {
                if (qrs.EndRank > startRank)
                {
                    startRank = qrs.EndRank;
                }
            }
            startRank += 1;

            return await conn.Table<QuizRanking>().Where(q => q.QuizRoundID == quizRoundID && (q.Rank > startRank)).OrderBy(q => q.Rank).ThenBy(q => q.DisplayName).ToListAsync();
        }

        public async Task<int> CountAllQuizRankingAsync()
        {
            return await conn.Table<QuizRanking>().CountAsync();
        }

        public async Task<int> CountLastDownloadAsync()
        {
            return await conn.Table<LastDownload>().CountAsync();
        }

        public async Task<int> CountReadedNewsAsync()
        {
            return await conn.Table<ReadedNews>().CountAsync();
        }
        #endregion

        #region *** QuizQuestions ***

        /// <summary>
        /// Bulk download of all quiz questions into the local table under the "QuizQuestions" key.
        /// On success it stamps Settings.LastRetrievalQuizRounds.
        /// </summary>
        public async Task<bool> RetrieveAllQuizQuestionsAsync()
        {

            Logger.Debug("RetrieveAllQuizQuestionsAsync -> Start.");

            bool result;

            if (Settings.OngoingDownloads.Contains("QuizQuestions"))
            {
                result = false;
                Logger.Debug("Download of QuizQuestions is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("QuizQuestions");

                string response = await RestService.GetJSON(_quizQuestionsUrl);

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var AllQuizQuestions = JsonConvert.DeserializeObject<IEnumerable<QuizQuestions>>(response);
                        result = await ReplaceTableRows("quizquestions", true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, AllQuizQuestions, null, null, null);

                        if (result)
                        {
                            Settings.LastRetrievalQuizRounds = DateTime.UtcNow;
                        }

                        Logger.Debug($"Processed {AllQuizQuestions?.Count()} quizquestions successfully.");
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        General.TrackException("Error retrieving and processing downloaded quizquestions", ex);
                    }
                }
                else
                {
                    result = false;
                }
                Settings.OngoingDownloads.Remove("QuizQuestions");
            }

            Logger.Debug($"RetrieveAllQuizQuestionsAsync -> End [{result}].");

            return result;
        }

        /// <summary>
        /// Fetches the questions of one round and returns them without storing them. Returns null
        /// when the response is empty or processing throws, including a null parse result, which
        /// throws on Count.
        /// </summary>
        public async Task<List<QuizQuestions>> RetrieveAllQuizQuestionsAsync(Guid quizRoundId)
        {
            Logger.Debug($"RetrieveAllQuizQuestionsAsync -> Start [{quizRoundId}]");
            List<QuizQuestions> qq = null;

            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("QuizRoundID", quizRoundId.ToString());
            string response = await RestService.GetJSON(_quizQuestionsUrl, parms);

            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    qq = JsonConvert.DeserializeObject<List<QuizQuestions>>(response);
                    Logger.Debug($"Retrieved {qq.Count} questions from quiz '{quizRoundId}'.");
                }
                catch (Exception ex)
                {
                    General.TrackException("Error retrieving and processing questions for single quizround", ex);
                }
            }
            Logger.Debug($"RetrieveAllQuizQuestionsAsync -> End [{quizRoundId}]");
            return qq;
        }

        public async Task<List<QuizQuestions>> GetQuizQuestionsAsync(Guid quizRoundID)
        {
            // Ordered by descending priority, then by end date, then by question text.
            return await conn.Table<QuizQuestions>().Where(q => q.QuizRoundID == quizRoundID).OrderByDescending(q => q.Priority).ThenBy(q => q.EndDate).ThenBy(q => q.Question).ToListAsync();
        }

        /// <summary>
        /// Picks the question of the round with a correct answer set and the newest LastModifiedAt,
        /// or null when no question has a correct answer yet.
        /// </summary>
        public async Task<QuizQuestions> GetLatestQuizQuestionUpdate(Guid quizRoundID)
        {
            return await conn.Table<QuizQuestions>().Where(q => q.QuizRoundID == quizRoundID && q.CorrectAnswer != null).OrderByDescending(q => q.LastModifiedAt).FirstOrDefaultAsync();
        }

        public async Task<QuizQuestions> GetQuizQuestion(Guid questionId)
        {
            return await conn.Table<QuizQuestions>().Where(q => q.QuestionID == questionId).FirstOrDefaultAsync();
        }

        #endregion

        #region *** Helper ***

        /// <summary>
        /// Maps a quiz round onto a Questions row so it can be listed with ordinary questions,
        /// keyed by the round's ID. Rounds that need a promo code get priority 99999, and the
        /// Reactions field carries the user's score, or -1 while the round is "Not started".
        /// </summary>
        private Questions CreateQuestionFromQuizRound(QuizRounds quiz)
        {
            return new Questions()
            {
                ID = quiz.QuizRoundID,
                Question = quiz.QuizRoundTitle,
                QuestionType = "Quiz",
                StartDate = quiz.StartDate,
                EndDate = quiz.EndDate,
                Priority = (quiz.NeedPromoCode) ? 99999 : quiz.Priority,
                ShowAnswer = false,
                ImageURL = string.Empty,
                ImageUrlInboxBreaking = quiz.ImageUrlInboxBreaking,
                ImageUrlInboxHighlight = quiz.ImageUrlInboxHighlight,
                ImageUrlInbox = quiz.ImageUrlInbox,
                ImageURLResult = quiz.ImageURLRanking,
                ImageURLsmallAnswers = quiz.ImageURLsmallAnswers,
                AnsweredByCurrentUser = null,
                TotalAnswers = quiz.Participants,
                TotalComments = quiz.Comments,
                FriendsAnswers = -1,
                Reactions = (quiz.ScoreEvaluation == "Not started") ? -1 : quiz.MyScore,
                Popularity = quiz.Popularity,
                QuizRoundID = quiz.QuizRoundID,
                CategoryID = 10,
                LabelText = quiz.LabelText,
                QuestionInbox = quiz.QuizRoundTitle,
            };
        }
        #endregion
        #region *** User ***
        /// <summary>
        /// Posts the profile fields and, on a success status, reads the user and friends list from
        /// the response body and passes it to syncUserTable before returning true. Any other status
        /// is logged with its reason phrase and returns false without touching local data.
        /// </summary>
        public async Task<bool> UpdateUserDetailsAsync(DateTime ?birthDay, string aboutMe, string bestMoment, string myIdol, int? geoDataID, string city)
        {
            var body = new RestClasses.UserDetailsClass
            {
                BirthDay = birthDay,
                AboutMe = aboutMe,
                BestMoment = bestMoment,
                MyIdol = myIdol,
                GeoDataID = geoDataID,
                City = city
            };
            Logger.Debug("Updating user details on server.");
            var UpdateUserDetailsMsg = await RestService.PostJSON(_userDetailsUrl, body);
            if (UpdateUserDetailsMsg.IsSuccessStatusCode)
            {
                Logger.Debug("Updated userdetails on server successfully.");
                var stringUpdatedUsers = await UpdateUserDetailsMsg.Content.ReadAsStringAsync();
                var users = JsonConvert.DeserializeObject<IEnumerable<User>>(stringUpdatedUsers);
                Logger.Debug("Retrieved " + users.Count() + " friends and user from Server.");
                await syncUserTable(users);
                return true;
            }
            else
            {
                Logger.Debug("Error trying to update user details: " + UpdateUserDetailsMsg.ReasonPhrase + ".");
                return false;
            }
        }
        /// <summary>
        /// Posts the three visibility flags. Only the status code decides the result, and no local
        /// data is changed.
        /// </summary>
        public async Task<bool> UpdateUserDetailsSettingsAsync(bool showQuestions, bool showComments, bool showRank)
        {
            var body = new RestClasses.UserDetailsSettingsClass
            {
                ShowQuestions = showQuestions,
                ShowComments = showComments,
                ShowRank = showRank
            };
            Logger.Debug("Updating user details settings on server.");
            var UpdateUserDetailsSettingsMsg = await RestService.PostJSON(_userDetailsSettingsUrl, body);
            if (UpdateUserDetailsSettingsMsg.IsSuccessStatusCode)
            {
                Logger.Debug("Updated userdetails settings on server successfully.");
                return true;
            }
            else
            {
                Logger.Debug("Error trying to update user details settings: " + UpdateUserDetailsSettingsMsg.ReasonPhrase + ".");
                return false;
            }
        }
        #endregion
    }
}
