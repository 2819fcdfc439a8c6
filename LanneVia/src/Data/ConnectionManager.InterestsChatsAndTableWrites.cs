/*
 * Moves data between a REST server and the local database: interests, geodata, statistics, server
 * status, group membership, error reports and push registration go over RestService, while chats,
 * adverts, interests and comment-read counts are read or written locally. Downloads that replace
 * whole tables go through ReplaceTableRows, and raw statements go through ExecuteDBOperation. Both
 * first ask AllowUpdatingTable for the single write gate held in currentTableUpdate and release it
 * when finished. String markers in Settings.OngoingDownloads keep the interests download, the
 * server status download and the hub registration from overlapping with themselves. Comment-read
 * tracking works as a pair: SetCommentsOpenedDate stores the count seen, GetNumberOfNewComments
 * subtracts it, and a cleanup removes records older than a month.
 */
namespace LanneVia.Data
{
    using LanneVia.Helpers;
    using Microsoft.Azure.NotificationHubs;
    using Newtonsoft.Json;
    using NLog;
    using Plugin.Connectivity;
    using static LanneVia.Data.RestClasses;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Task = System.Threading.Tasks.Task;

    public partial class ConnectionManager
    {
        /// <summary>
        /// Will donwload Interests from REST Server and update in local database.
        /// </summary>
        /// <returns>True of successful. False if error occured or nothing to do.</returns>
        public async Task<bool> RetrieveAllInterestsAsync()
        {
            Logger.Debug("RetrieveAllInterestsAsync -> Start");

            var updated = false;

            // Settings.OngoingDownloads acts as a set of in-progress markers shared with the other
            // downloads. A second call made while "Interests" is present returns false at once
            // instead of waiting, unlike RetrieveServerStatusAsync, which polls.
            if (Settings.OngoingDownloads.Contains("Interests"))
            {
                updated = false;
                Logger.Debug("Download of Interests is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("Interests");
                // An empty or null response skips the store, keeps the table as it was and returns
                // false.
                var json = await RestService.GetJSON(_interestsUrl);

                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        // The result reaches ReplaceTableRows as the seventeenth collection
                        // argument, which binds to AllInterests; the sixteen nulls before it and
                        // the two after it leave every other table alone. A JSON literal null
                        // deserializes to null, in which case the table is cleared, nothing is
                        // inserted and the call still reports success.
                        var AllInterests = JsonConvert.DeserializeObject<IEnumerable<Interests>>(json);

                        // Clears the interests table and then inserts the download. If the write
                        // gate refuses, the old rows stay and ReplaceTableRows returns false
                        // rather than throwing, so the timestamp below is not set.
                        updated = await ReplaceTableRows("interests", true, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, AllInterests, null, null);

                        // Set only after a deserialize and store that succeeded, so an
                        // empty or failed download leaves the previous retrieval time in place.
                        if (updated)
                        {
                            Settings.LastRetrievalInterests = DateTime.UtcNow;
                        }

                        // The null-conditional keeps the log call from throwing when the download
                        // was JSON null; the count placeholder is then empty.
                        Logger.Debug("Processed {0} interests successfully.", AllInterests?.Count());
                    }
                    catch (Exception ex)
                    {
                        // Any exception from deserializing or storing ends up here. The catch does
                        // not rethrow, so the marker below is still removed.
                        updated = false;
                        General.TrackException("Error retrieving and processing downloaded interests", ex);
                    }
                }
                else
                {
                    updated = false;
                }

                // Removing the marker lets the next call download again.
                Settings.OngoingDownloads.Remove("Interests");
            }

            Logger.Debug("RetrieveAllInterestsAsync -> End [" + updated + "].");

            return updated;
        }

        /// <summary>
        /// Retrieves all interests sorted by name.
        /// </summary>
        /// <returns>The interests.</returns>
        public async Task<List<Interests>> GetAllInterestsAsync()
        {
            // Every row is loaded into memory and sorted there, comparing InterestSmallLetters
            // ordinally while ignoring case, so "apple" comes before "Banana".
            var myInterests = await conn.Table<Interests>().ToListAsync();

            myInterests.Sort((first, second) => string.Compare(first.InterestSmallLetters, second.InterestSmallLetters, StringComparison.OrdinalIgnoreCase));

            return myInterests;
        }

        /// <summary>
        /// Sends the selection state of every given interest in one POST to the interests endpoint
        /// and reports whether the server answered with a success status. The local table is not
        /// written here. An empty list still posts an empty array.
        /// </summary>
        public async Task<bool> UpdateInterestsAsync(List<Interests> userInterests)
        {
            var updated = true;

            var userInterestsClassList = new List<UserInterestsClass>();

            foreach (var Interest in userInterests)
            {
                userInterestsClassList.Add(new UserInterestsClass
                {
                    InterestID = Interest.InterestID,
                    IsSelected = Interest.Selected
                });
            }

            var response = await RestService.PostJSON(_interestsUrl, userInterestsClassList);

            if (response.IsSuccessStatusCode)
            {
                Logger.Debug("Updated Interests successfully.");
                updated = true;
            }
            else
            {
                Logger.Debug("Error saving new interests: " + response.ReasonPhrase + ".");
                updated = false;
            }

            return updated;
        }

        /// <summary>
        /// Works like UpdateInterestsAsync but posts a single object rather than an array to the
        /// same URL. The result again reflects only the HTTP status.
        /// </summary>
        public async Task<bool> UpdateInterestAsync(Interests userInterest)
        {
            bool updated;

            var userInterestsClass = new UserInterestsClass
            {
                InterestID = userInterest.InterestID,
                IsSelected = userInterest.Selected
            };

            var response = await RestService.PostJSON(_interestsUrl, userInterestsClass);

            if (response.IsSuccessStatusCode)
            {
                Logger.Debug("Updated Interests successfully.");
                updated = true;
            }
            else
            {
                Logger.Debug("Error saving new interests: " + response.ReasonPhrase + ".");
                updated = false;
            }

            return updated;
        }

        /// <summary>
        /// Flips Selected on the stored row for InterestID, writes it back and returns the updated
        /// row, or null when no row has that ID. Nothing is sent to the server; UpdateInterestAsync
        /// can post the returned row.
        /// </summary>
        public async Task<Interests> ToggleInternalInterestAsync(Guid InterestID)
        {
            // Save to local DB
            var chosenInterest = await conn.Table<Interests>().Where(i => i.InterestID == InterestID).FirstOrDefaultAsync();

            if(chosenInterest != null)
            {
                chosenInterest.Selected = !chosenInterest.Selected;

                await conn.UpdateAsync(chosenInterest);
                return chosenInterest;
            }

            return null;
        }

        /// <summary>
        /// Will donwload GeoData from REST Server.
        /// </summary>
        /// <returns>The geo data.</returns>
        /// <param name="postcode"></param>
        public async Task<List<GeoData>> RetrieveGeoDataAsync(string postcode)
        {
            Logger.Debug("RetrieveGeodataAsync -> Start.");

            IEnumerable<GeoData> AllCities = null;

            // The postcode is appended to the query string as given. An empty response or a parse
            // failure leaves AllCities null, so the method returns null rather than an empty list.
            var json = await RestService.GetJSON(_geodataUrl + "?postcode=" + postcode);

            if (!string.IsNullOrEmpty(json))
            {
                try
                {

                    AllCities = JsonConvert.DeserializeObject<IEnumerable<GeoData>>(json);

                    if (AllCities != null)
                    {
                        Logger.Debug($"Retrieved {AllCities.Count()} cities for postcode '{postcode}'.");

                    }
                    else
                    {
                        Logger.Debug("Null Cities returned for postcode '" + postcode + "'.");
                    }

                }
                catch (Exception e)
                {
                    General.TrackException("Error retrieving geodata", e);
                }
            }

            Logger.Debug("RetrieveGeodataAsync -> End");

            // The cast passes null through unchanged. A non-null value has to be a List<GeoData>
            // at runtime, which holds because Json.NET builds a List<T> for an IEnumerable<T>
            // target.
            return (List<GeoData>)AllCities;
        }

        /// <summary>
        /// Fetches all Questions of type 'Chat' or 'Draft-Chat'
        /// </summary>
        /// <param name="joinedOnly"></param>
        /// <returns></returns>
        public async Task<List<Questions>> GetChats(bool joinedOnly = false)
        {

            // Matches any QuestionType containing "Chat", which covers both "Chat" and
            // "Draft-Chat". With joinedOnly set, only rows whose SortResultsByVotes is true
            // remain; otherwise the second filter is always true. Rows with the newest
            // LastCommentAt come first.
            var chats = await conn.Table<Questions>()
                .Where(q => q.QuestionType.Contains("Chat"))
                .Where(q => !joinedOnly || q.SortResultsByVotes)
                .OrderByDescending(q => q.LastCommentAt)
                .ToListAsync();

            return chats;
        }

        /// <summary>
        /// Gets all Adverts-Links
        /// </summary>
        /// <returns></returns>
        public async Task<List<Questions>> GetAdverts()
        {
            List<Questions> adverts = new List<Questions>();
            // Matches "Advert-Links" exactly and puts the highest Priority first. The query result
            // replaces the empty list created above.
            adverts = await conn.Table<Questions>().
                Where(q => q.QuestionType == "Advert-Links")
                .OrderByDescending(q => q.Priority).ToListAsync();

            return adverts;
        }

        /// <summary>
        /// Posts a Group carrying the question ID and the join flag to the groups endpoint and
        /// returns true on a success status. Local tables are not changed here, and postValues is
        /// not sent.
        /// </summary>
        public async Task<bool> ChangeGroupStatus(Guid id, bool join)
        {
            var postValues = new Dictionary<string, string>
            {
                { "QuestionID", id.ToString() },
                { "Subscribe", join.ToString() }
            };

            bool groupAdded;

            var newgroup = new Group { QuestionId = id, Subscribe = join };

            var response = await RestService.PostJSON(_groupsUrl, newgroup);

            if (response.IsSuccessStatusCode)
            {
                groupAdded = true;
            }
            else
            {
                groupAdded = false;
                Logger.Debug("Returned JSON was empty when changing group status QuestionID: '" + id.ToString() + "' Subscribe: '" + join.ToString() + "'.");
            }

            return groupAdded;
        }

        /// <summary>
        /// Counts the comments added since the stored count was taken. Runs synchronously on
        /// _connSync inside CollisionLock.
        /// </summary>
        public int GetNumberOfNewComments(Questions question)
        {
            lock (CollisionLock)
            {
                var qlo = _connSync.Table<QuestionCommentsLastOpened>().FirstOrDefault(qc => qc.QuestionID == question.ID);
                // No record, either because none was stored or because
                // DeleteOldQuestionCommentsLastOpenedRecordsAsync removed it, makes every comment
                // count as new.
                if(qlo == null)
                {
                    return question.TotalComments;
                }
                else
                {
                    // With TotalComments 12 and a stored count of 9, the result is 3. A stored
                    // count of 15 gives -3, which is clamped to 0, so the result is never
                    // negative.
                    int commentsInThread = (question.TotalComments - qlo.Comments);

                    if(commentsInThread < 0)
                    {
                        commentsInThread = 0;
                    }

                    return commentsInThread;
                }
            }
        }

        /// <summary>
        /// Retrieves the QuestionCommentsLastOpened record for the specified question.
        /// </summary>
        /// <param name="questionID"></param>
        /// <returns>Null if no record exists for this question.</returns>
        private async Task<QuestionCommentsLastOpened> GetLastQuestionCommentsOpenedAsync(Guid questionID)
        {
            QuestionCommentsLastOpened existingRecord;

            try
            {
                // FindAsync looks the record up by primary key. Any error is logged and treated
                // like a missing record, which makes SetCommentsOpenedDate insert a new one.
                existingRecord = await conn.FindAsync<QuestionCommentsLastOpened>(questionID);
                
            }
            catch (Exception ex)
            {
                existingRecord = null;
                Logger.Debug($"Error getting Last Comments Opened record for question {questionID}: {ex.Message}");
                Logger.Debug(ex.StackTrace);
            }

            return existingRecord;
        }

        /// <summary>
        /// Stores the comment count seen and the current UTC time for a question: the first call
        /// creates the record and later calls update it. GetNumberOfNewComments subtracts this
        /// count. Returns true whenever it completes; a failing insert or update throws to the
        /// caller instead.
        /// </summary>
        public async Task<bool> SetCommentsOpenedDate(Guid questionID, int comments)
        {
            bool insert;

            // Check if record exists
            var existingRecord = await GetLastQuestionCommentsOpenedAsync(questionID);

            if(existingRecord == null)
            {
                existingRecord = new QuestionCommentsLastOpened
                {
                    QuestionID = questionID,
                    LastOpened = DateTime.UtcNow,
                    Comments = comments
                };

                insert = true;
            }
            else
            {
                existingRecord.LastOpened = DateTime.UtcNow;
                existingRecord.Comments = comments;
                insert = false;
            }

            if (insert)
            {
                await conn.InsertAsync(existingRecord);
            }
            else
            {
                await conn.UpdateAsync(existingRecord);
            }

            return true;
        }

        /// <summary>
        /// Deletes all OpenLastQuestionComments Records which are older than one month
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteOldQuestionCommentsLastOpenedRecordsAsync()
        {
            bool updated;
            try
            {
                // The count is only logged; the delete does not depend on it.
                var count = await conn.Table<QuestionCommentsLastOpened>().CountAsync();

                Logger.Debug($"Question Comments Last Opened has currently {count} records.");

                // The cutoff is midnight of the same day one month back in local time, written as
                // yyyy-MM-dd. Run on the 15th, it removes rows older than the 15th of the previous
                // month; run on the 31st, AddMonths clamps the cutoff to the last day of a shorter
                // month. LastOpened itself is written from UtcNow.
                var query = "DELETE FROM questionscommentslastopened WHERE [LastOpened] < '" + DateTime.Now.AddMonths(-1).Date.ToString("yyyy-MM-dd") + "'";

                // This goes through the same write gate as the table replacements, so it can wait
                // up to about five seconds and returns false when another write keeps the gate.
                updated = await ExecuteDBOperation("QuestionCommentsLastOpened", query);
            }
            catch (Exception e4)
            {
                updated = false;
                Logger.Debug("Error deleting Last Comments Opened records: " + e4.Message);
                Logger.Debug(e4.StackTrace);
            }

            return updated;
        }
        
        /// <summary>
        /// Downloads statistics and returns the first element of the returned array. An empty array
        /// or JSON null makes the indexing throw; that is caught and yields null, as does an empty
        /// response.
        /// </summary>
        public async Task<StatisticsClass> RetrieveAllStatisticsAsync()
        {
            Logger.Debug("RetrieveAllStatisticsAsync -> Start.");

            StatisticsClass stat;

            var json = await RestService.GetJSON(_statisticsUrl);

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    stat = JsonConvert.DeserializeObject<List<StatisticsClass>>(json)[0];
                    Logger.Debug("Statistics retrieved successfully.");
                }
                catch (Exception ex)
                {
                    General.TrackException("Error retrieving and processing statistics", ex);
                    stat = null;
                }
            }
            else
            {
                stat = null;
            }

            Logger.Debug("RetrieveAllStatisticsAsync -> End");

            return stat;
        }

        /// <summary>
        /// Returns the whole deserialized list. An empty response, a parse failure or JSON null
        /// each give null.
        /// </summary>
        public async Task<List<StatisticsAccordanceClass>> RetrieveAllStatisticsAccordanceAsync()
        {
            Logger.Debug("RetrieveAllStatisticsAccordanceAsync -> Start.");

            List<StatisticsAccordanceClass> stat;

            var json = await RestService.GetJSON(_statisticsAccordanceUrl);

            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    stat = JsonConvert.DeserializeObject<List<StatisticsAccordanceClass>>(json);
                    Logger.Debug("Statistics Accrodances retrieved successfully.");
                }
                catch (Exception ex)
                {
                    General.TrackException("Error retrieving and processing statistics", ex);
                    stat = null;
                }
            }
            else
            {
                stat = null;
            }

            Logger.Debug("RetrieveAllStatisticsAsync -> End");

            return stat;
        }

        /// <summary>
        /// Sends a report with the details, the frequency, the contact address and, when the file
        /// exists, the whole file read into memory as bytes. Returns false when offline, on a
        /// non-success status or on any exception inside the try.
        /// </summary>
        public async Task<bool> PostErrorReportAsync(string errorDetails, string errorFrequency, string fileName, string emailAddress)
        {
            var errorSent = false;

            // The start is logged only when the file name contains ".zip", while the end is logged
            // on every call.
            if (fileName.Contains(".zip"))
            {
                Logger.Debug("PostErrorReportAsync -> Start");
            }

            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var report = new ErrorReport();

                    // Null details are sent as an empty string.
                    if (string.IsNullOrEmpty(errorDetails))
                    {
                        report.Details = string.Empty;
                    }
                    else
                    {
                        report.Details = errorDetails;
                    }

                    report.EmailAddress = emailAddress;
                    report.Frequency = errorFrequency;

                    if (System.IO.File.Exists(fileName))
                    {
                        report.LogFile = System.IO.File.ReadAllBytes(fileName);
                    }
                    else
                    {
                        // A missing file is not an error; the report goes out with no log
                        // attached.
                        report.LogFile = null;
                    }

                    var response = await RestService.PostJSON(_errorReportUrl, report);

                    Logger.Info($"Posted ErrorReport to server: {response.IsSuccessStatusCode}.");

                    errorSent = response.IsSuccessStatusCode;
                }
                catch (Exception ex)
                {
                    General.TrackException("Error storing error report", ex);
                }
            }

            Logger.Debug("PostErrorReportAsync -> End.");

            return errorSent;
        }

        /// <summary>
        /// Returns the server's status entries, or an empty list when the response is empty, is
        /// JSON null or fails to parse.
        /// </summary>
        public async Task<List<ServerStatus>> RetrieveServerStatusAsync()
        {
            Logger.Debug("RetrieveServerStatusAsync -> Start.");

            // updated only feeds the end log; callers see only the list.
            var updated = false;

            IEnumerable<ServerStatus> serverStatuses = new List<ServerStatus>();

            // A concurrent call waits here, polling every 500 ms until the other call removes its
            // marker. It then returns the empty list created above, not the other call's result.
            // There is no timeout, so the wait lasts as long as the marker stays.
            if (Settings.OngoingDownloads.Contains("ServerStatus"))
            {
                updated = false;

                Logger.Debug("Downloading ServerStatus is already ongoing. Wait.");

                while (Settings.OngoingDownloads.Contains("ServerStatus"))
                {
                    // Wait half a second
                    await Task.Delay(500);
                }
            }
            else
            {
                Settings.OngoingDownloads.Add("ServerStatus");

                var json = await RestService.GetJSON(_serverStatusUrl);

                if (!string.IsNullOrEmpty(json))
                {
                    try
                    { 
                        // Deserializing the JSON literal null gives a null serverStatuses, which
                        // is reset to an empty list below.
                        serverStatuses = JsonConvert.DeserializeObject<IEnumerable<ServerStatus>>(json);

                        if(serverStatuses != null)
                        {
                            Logger.Debug("Retrieved " + serverStatuses.Count() + " ServerStatuses from Server.");
                            updated = true;
                        }
                        else
                        {
                            Logger.Debug("No ServerStatuses returned from server. Nothing to do.");
                            serverStatuses = new List<ServerStatus>();
                            updated = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        updated = false;
                        General.TrackException("Error retrieving and processing downloaded ServerStatuses", ex);
                    }
                }
                else
                {
                    Logger.Debug("Returned JSON of RetrieveServerStatusAsync is empty. Nothing to do.");

                    updated = false;
                }

                Settings.OngoingDownloads.Remove("ServerStatus");
            }

            Logger.Debug("RetrieveServerStatusAsync -> End [" + updated + "].");

            // ToList copies whatever the chosen branch left in serverStatuses into a new list.
            return serverStatuses.ToList();
        }

        /// <summary>
        /// Write gate shared by ReplaceTableRows and ExecuteDBOperation through currentTableUpdate:
        /// an empty value means the gate is free, otherwise it holds the owner's key. A caller that
        /// gets true owns the gate and must set currentTableUpdate back to empty when done, as both
        /// callers do in finally. A caller that gets false must not write.
        /// </summary>
        private async Task<bool> AllowUpdatingTable(string tablename)
        {
            var couldUpdate = false;

            // The key joins the table name and the current ticks, so two calls for the same table
            // get different keys unless they read the same tick value.
            var key = tablename + (DateTime.Now.Ticks).ToString();

            if (string.IsNullOrEmpty(currentTableUpdate))
            {
                currentTableUpdate = key;
            }

            // Equality with this call's own key means the claim above succeeded.
            if (currentTableUpdate == key)
            {
                Logger.Debug("It's ok to update table '" + tablename + "' now. No other write access.");
                couldUpdate = true;
            }
            else
            {
                Logger.Debug("Update of table '" + currentTableUpdate + "' is currently ongoing so need to wait before table '" + tablename + "' could be updated.");
                // Retries until currentTry reaches maxTry. The count starts at 1, so there are at
                // most 49 waits of 100 ms, about 4.9 seconds, before the method gives up.
                var currentTry = 1;
                var maxTry = 50;

                do
                {
                    await Task.Delay(100);

                    if (string.IsNullOrEmpty(currentTableUpdate))
                    {
                        currentTableUpdate = key;
                    }

                    if (currentTableUpdate == key)
                    {
                        couldUpdate = true;
                    }
                    else
                    {
                        currentTry++;
                    }
                } while (currentTry < maxTry && !couldUpdate);

                if (couldUpdate)
                {
                    // The logged time is currentTry times 100, for example 100 ms when the first
                    // retry succeeds. By then currentTableUpdate holds this call's key, so that
                    // key is what gets printed.
                    Logger.Debug($"After waiting {currentTry * 100} Milliseconds, table '{currentTableUpdate}' could be updated.");
                }
                else
                {
                    Logger.Warn("Could not update table '" + tablename + "' because currently table '" + currentTableUpdate + "' is still updating...");
                }
            }

            return couldUpdate;
        }

        /// <summary>
        /// Clears one table and refills tables from whichever collections are non-null, all inside
        /// the write gate. Several collections may be passed at once, and callers fill the
        /// positional nulls up to the collection they mean. Returns false when the gate was not
        /// granted or when any step threw.
        /// </summary>
        private async Task<bool> ReplaceTableRows(string tableName, bool clearTable, IEnumerable<Questions> AllQuestions = null, IEnumerable<QuestionOptions> AllQuestionOptions = null, IEnumerable<QuestionAnswers> allAnswers = null, List<QuestionsSearch> AllSearchQuestions = null, IEnumerable<QuestionComments> AllComments = null, IEnumerable<QuestionConditions> AllQuestionConditions = null, IEnumerable<News> AllNews = null, IEnumerable<Quotes> AllQuotes = null, IEnumerable<ConfigValues> AllConfigValues = null, IEnumerable<UserRanking> AllUserRanking = null, IEnumerable<QuestionDraftImages> AllQuestionDraftImages = null, List<UserOptions> AllOptions = null, IEnumerable<QuizRounds> AllQuizRounds = null, IEnumerable<QuizPubs> AllQuizPubs = null, IEnumerable<QuizRanking> AllQuizRankings = null, IEnumerable<QuizQuestions> AllQuizQuestions = null, IEnumerable<Interests> AllInterests = null, IEnumerable<QuizRoundSponsors> AllQuizRoundSponsors = null, IEnumerable<MediaNews> AllMediaNews = null)
        {
            var updateTable = await AllowUpdatingTable(tableName);

            if (updateTable)
            {
                try
                {
                    // An empty tableName skips the delete but still allows the inserts. The DELETE
                    // touches only the named table, not every table the collections are written
                    // to.
                    if (clearTable && !string.IsNullOrEmpty(tableName))
                    {
                        // Delte all old records
                        await conn.ExecuteAsync("DELETE FROM " + tableName);
                        Logger.Debug("Deleted all records from table '" + tableName + "'.");
                    }

                    // Each InsertAllAsync call runs in its own transaction, separate from the
                    // DELETE. If an exception occurs part way, the delete and the earlier inserts
                    // stay in place and the method returns false.
                    if (AllQuestions != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllQuestions, true);
                        Logger.Debug($"Stored all {AllQuestions.Count()} questions in local table.");
                    }

                    if (AllQuestionOptions != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllQuestionOptions, true);
                        Logger.Debug($"Stored all {AllQuestionOptions.Count()} questionoptions in local table.");
                    }

                    if (allAnswers != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(allAnswers, true);
                        Logger.Debug($"Stored all {allAnswers.Count()} answers in local table.");
                    }

                    if (AllSearchQuestions != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllSearchQuestions, true);
                        Logger.Debug($"Stored all {AllSearchQuestions.Count()} search questions in local table.");
                    }

                    if (AllComments != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllComments, true);
                        Logger.Debug($"Stored all {AllComments.Count()} comments in local table.");
                    }

                    if (AllQuestionConditions != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllQuestionConditions, true);
                        Logger.Debug($"Stored all {AllQuestionConditions.Count()} questionconditions in local table.");
                    }

                    if (AllNews != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllNews, true);
                        Logger.Debug($"Stored all {AllNews.Count()} news in local table.");
                    }

                    if (AllQuotes != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllQuotes, true);
                        Logger.Debug($"Stored all {AllQuotes.Count()} quotes in local table.");
                    }

                    if (AllConfigValues != null)
                    {
                        // Add it to local DB
                        await conn.InsertAllAsync(AllConfigValues, true);
                        Logger.Debug($"Stored all {AllConfigValues.Count()} configvalues in local table.");
                    }

                    if (AllUserRanking != null)
                    {
                        await conn.InsertAllAsync(AllUserRanking, true);
                        Logger.Debug($"Stored all {AllUserRanking.Count()} user rankings in local table.");
                    }

                    // Inserts run in the order written here rather than in parameter order; quiz
                    // round sponsors, for instance, are stored right after user rankings.
                    if (AllQuizRoundSponsors != null)
                    {
                        await conn.InsertAllAsync(AllQuizRoundSponsors, true);
                        Logger.Debug($"Stored all {AllQuizRoundSponsors.Count()} Quiz Round Sponsors in local table.");
                    }

                    if (AllQuestionDraftImages != null)
                    {
                        await conn.InsertAllAsync(AllQuestionDraftImages, true);
                        Logger.Debug($"Stored all {AllQuestionDraftImages.Count()} question draft images in local table.");
                    }

                    if (AllOptions != null)
                    {
                        await conn.InsertAllAsync(AllOptions, true);
                        Logger.Debug($"Stored all {AllOptions.Count()} options in local table.");
                    }

                    if (AllQuizRounds != null)
                    {
                        await conn.InsertAllAsync(AllQuizRounds, true);
                        Logger.Debug($"Stored all {AllQuizRounds.Count()} quizrounds in local table.");
                    }

                    if (AllQuizPubs != null)
                    {
                        await conn.InsertAllAsync(AllQuizPubs, true);
                        Logger.Debug($"Stored all {AllQuizPubs.Count()} quizpubs in local table.");
                    }

                    if (AllQuizRankings != null)
                    {
                        await conn.InsertAllAsync(AllQuizRankings, true);
                        Logger.Debug($"Stored all {AllQuizRankings.Count()} quizrankings in local table.");
                    }

                    if (AllQuizQuestions != null)
                    {
                        await conn.InsertAllAsync(AllQuizQuestions, true);
                        Logger.Debug($"Stored all {AllQuizQuestions.Count()} quizquestions in local table.");
                    }

                    if (AllInterests != null)
                    {
                        await conn.InsertAllAsync(AllInterests, true);
                        Logger.Debug($"Stored all {AllInterests.Count()} interests in local table.");
                    }

                    if(AllMediaNews != null)
                    {
                        await conn.InsertAllAsync(AllMediaNews, true);
                        Logger.Debug($"Stored all {AllMediaNews.Count()} AllMediaNews in local table.");
                    }
                }
                catch (Exception e)
                {
                    General.TrackException("Error updating local " + tableName + " Datatable", e);

                    updateTable = false;
                }
                finally
                {
                    // Releasing the gate in finally frees it even after an exception, so later
                    // writers do not wait out the retries. The gate is released only on the path
                    // that acquired it.
                    currentTableUpdate = string.Empty;
                }
            }
            else
            {
                // When the gate is refused, nothing is written, not even the delete.
                Logger.Info("Was not allowed to update table '" + tableName + "' so keep old data.");
            }

            return updateTable;
        }

        /// <summary>
        /// Runs one raw SQL statement inside the write gate. tableName only names the gate owner in
        /// logs and exceptions; the table actually touched comes from the query. Returns false if
        /// the gate was not granted or the statement threw.
        /// </summary>
        private async Task<bool> ExecuteDBOperation(string tableName, string query)
        {
            var updateTable = await AllowUpdatingTable(tableName);

            if (updateTable)
            {
                try
                {
                    await conn.ExecuteAsync(query);
                    Logger.Debug("Executed '" + query + "' on table '" + tableName + "' successfully.");
                }
                catch (Exception e)
                {
                    General.TrackException("Error executing DB operation on local " + tableName + " Datatable", e);
                    Logger.Error(e, "Error executing '" + query + "' on '" + tableName + "': " + e.Message);
                    updateTable = false;
                }
                finally
                {
                    currentTableUpdate = string.Empty;
                }
            }
            else
            {
                Logger.Info("Was not allowed to update table '" + tableName + "' so keep old data.");
            }

            return updateTable;
        }

        /// <summary>
        /// Posts the notification hub registration ID to the server. Returns false without sending
        /// a request when the device reports no connection, and false on a non-success status or an
        /// exception.
        /// </summary>
        public async Task<bool> PostAnhRegistraion(string registrationId)
        {
            Logger.Debug("PostPushHandle -> Start.");

            var result = false;

            if (!CrossConnectivity.Current.IsConnected)
            {
                Logger.Info("Could not store handle because device is not connected to internet.");
            }
            else
            {
                Logger.Debug($"registrationId: {registrationId}, UserId: {Settings.UserGUID}");

                try
                {
                    var handle = new AzurePushHandle
                    {
                        PushHandle = registrationId
                    };

                    var response = await RestService.PostJSON(_postAnhRegistrationUrl, handle);

                    Logger.Debug($"Posted handle to server: {response.IsSuccessStatusCode}.");

                    result = response.IsSuccessStatusCode;
                }
                catch (Exception ex)
                {
                    General.TrackException("Error post handle", ex);
                }
            }

            Logger.Debug("PostPushHandle -> End.");

            return result;
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or see its exceptions. Every
        /// exception inside the try is therefore caught and logged here.
        /// </summary>
        public async void RegisterAtNotificationHub()
        {
            Logger.Debug("PNS Token: " + Settings.NewPnsHandle + ".");
            Logger.Debug($"Push registration already completed: {Settings.PushRegistrationCompleted}.");

            // Work is needed only when a device handle exists and one of three things holds: the
            // handle differs from the one last registered, no hub registration ID is stored, or
            // the server has not yet confirmed the registration.
            if (!string.IsNullOrEmpty(Settings.NewPnsHandle) && 
                (Settings.NewPnsHandle != Settings.OldPnsHandle || string.IsNullOrEmpty(Settings.AnhRegistrationId) || !Settings.PushRegistrationCompleted))
            {
                // The "ANH" marker keeps overlapping calls from registering twice. A call that
                // finds the marker present simply returns.
                if (!Settings.OngoingDownloads.Contains("ANH"))
                {
                    Logger.Debug("RegisterNotificationHub -> Start.");

                    Settings.OngoingDownloads.Add("ANH");

                    try
                    {
                        NotificationHubClient hub = new NotificationHubClient("Endpoint=sb://<your-namespace>.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<your-shared-access-key>", "<your-notification-hub-name>");

                        // Only "Android" and "iOS" are handled; on any other platform the marker
                        // is set and removed with nothing else done.
                        if (Device.RuntimePlatform == "Android")
                        {
                            // A new native registration is created only when the handle changed or
                            // no ID is stored. When only the server confirmation is missing, the
                            // stored ID is posted again.
                            if (Settings.NewPnsHandle != Settings.OldPnsHandle || string.IsNullOrEmpty(Settings.AnhRegistrationId))
                            {
                                Logger.Debug("Create FCM native registration for " + Settings.NewPnsHandle);

                                var response = await hub.CreateFcmNativeRegistrationAsync(Settings.NewPnsHandle);

                                if (response != null)
                                {
                                    Logger.Debug("Created FCM RegistrationId: " + response.RegistrationId);
                                    Settings.AnhRegistrationId = response.RegistrationId;
                                    // OldPnsHandle advances only after the hub returns a
                                    // registration, so a null result leaves the condition true and
                                    // the next call tries again.
                                    Settings.OldPnsHandle = Settings.NewPnsHandle;
                                }
                            }

                            Logger.Debug("NotificationHub registrationId: " + Settings.AnhRegistrationId + ".");

                            // The post goes through App.dbConnectionManager rather than this
                            // instance. PushRegistrationCompleted stays false on failure, so the
                            // outer condition lets a later call retry.
                            if (await App.dbConnectionManager.PostAnhRegistraion(Settings.AnhRegistrationId))
                            {
                                Settings.PushRegistrationCompleted = true;
                            }
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            // Follows the same flow as the Android branch, with an Apple native
                            // registration in place of the FCM one.
                            if (Settings.NewPnsHandle != Settings.OldPnsHandle || string.IsNullOrEmpty(Settings.AnhRegistrationId))
                            {
                                Logger.Debug("Create Apple native registration for " + Settings.NewPnsHandle);

                                var result = await hub.CreateAppleNativeRegistrationAsync(Settings.NewPnsHandle);

                                if (result != null)
                                {
                                    Logger.Debug("Created FCM RegistrationId: " + result.RegistrationId);
                                    Settings.AnhRegistrationId = result.RegistrationId;
                                    Settings.OldPnsHandle = Settings.NewPnsHandle;
                                }
                            }

                            Logger.Debug("NotificationHub registrationId: " + Settings.AnhRegistrationId + ".");

                            if (await App.dbConnectionManager.PostAnhRegistraion(Settings.AnhRegistrationId))
                            {
                                Settings.PushRegistrationCompleted = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("RegisterNotificationHub -> " + ex.Message + ".");
                        General.TrackException("RegisterNotificationHub", ex);
                    }

                    // This line also runs after the catch, so once the marker is set it is always
                    // released.
                    Settings.OngoingDownloads.Remove("ANH");

                    Logger.Debug("RegisterNotificationHub -> End.");
                }
            }
        }
    }
}
