/*
 * Wraps the server's REST endpoints for following users, follower proposals, quiz round sponsors,
 * rankings, push settings, question drafts and their images, pseudonyms, user search, user options
 * and the user photo, and reads the cached ranking, draft-image and option rows back from the
 * local SQLite database. Most Retrieve methods share one pattern: a string key in
 * Settings.OngoingDownloads blocks a second call while one is in flight, the JSON reply is
 * deserialized, ReplaceTableRows swaps the table contents, and a Settings.LastRetrieval timestamp
 * is stamped. The Get methods only read those tables, so they return empty results until the
 * matching Retrieve call has stored data. Synchronous readers use _connSync under CollisionLock;
 * the async ones use conn without that lock.
 */
using LanneVia.Helpers;
using Newtonsoft.Json;
using NLog;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanneVia.Data
{
	public partial class ConnectionManager
    {
        /// <summary>
        /// Follower
        /// </summary>
        /// <param name="updateUsers"></param>
        /// <returns></returns>
        /// <remarks>Async function for posting array of user to server</remarks>
        public async Task<bool> UpdateUserFollowStatusAsync(RestClasses.FollowUserClass[] updateUsers)
        {
            // updateUsers must not be null, because Count() is called on it for this log line
            // before any request is made.
            Logger.Debug("Updating following status for " + updateUsers.Count().ToString() + " users.");

            // The whole array goes to the server in one POST. _followerUrl is also the GET
            // endpoint that RetrieveFollowerProposalsAsync reads proposals from.
            var postResult = await RestService.PostJSON(_followerUrl, updateUsers);
            if (postResult.IsSuccessStatusCode)
            {
                Logger.Debug("Set Followstatus for " + updateUsers.Count().ToString() + " users successfully.");

                // On success the response body is expected to hold the user plus their friends as
                // a JSON array of User, which replaces what the local user table knows about them.
                var json = await postResult.Content.ReadAsStringAsync();
                var friendsAndUser = JsonConvert.DeserializeObject<IEnumerable<User>>(json);

                Logger.Debug("Retrieved " + friendsAndUser.Count().ToString() + " friends and user from Server.");

                // syncUserTable is awaited before returning true, so a caller that reads the user
                // table after this method completes sees the updated follow state.
                await syncUserTable(friendsAndUser);

                return true;
            }
            else
            {
                // On a non-success status the response body is not read and nothing local changes.
                // The caller only learns false, and the reason goes to the debug log.
                Logger.Debug("Error trying to update follow status of " + updateUsers.Count().ToString() + " users: " + postResult.ReasonPhrase + ".");
                return false;
            }
        }

        /// <summary>
        /// Follower
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving list of user proposals for following</remarks>
        public async Task<List<User>> RetrieveFollowerProposalsAsync()
        {
            Logger.Debug("RetrieveFollowerProposalsAsync -> Start.");
            List<User> returnValue;

            // The "FollowerProposals" key is the reentrancy guard. A call made while another is
            // still awaiting the server returns null at once instead of waiting, so callers must
            // treat null as either skipped or failed.
            if (Settings.OngoingDownloads.Contains("FollowerProposals"))
            {
                returnValue = null;
                Logger.Debug("Download of Follower Proposals is already ongoing. Skipping now.");
            }
            else
            {
                // The key is added before the first await, so a second call that starts while this
                // request is pending already sees it and skips.
                Settings.OngoingDownloads.Add("FollowerProposals");

                string json = await RestService.GetJSON(_followerUrl);

                // An empty or null reply yields null rather than an empty list.
                if (!String.IsNullOrEmpty(json))
                {
                    try
                    {
                        // Json.NET returns null for a body that is the JSON literal null, and the
                        // Count access on the next line would then throw. That exception is caught
                        // below and also results in null.
                        returnValue = JsonConvert.DeserializeObject<List<User>>(json);
                        Logger.Debug($"Server returned {returnValue.Count} users as Follower Proposals.");
                    }
                    catch (Exception ex)
                    {
                        returnValue = null;
                        // Parse errors are reported through TrackException and are not rethrown.
                        // The method still reaches the key removal below.
                        General.TrackException("Error retrieving and processing follower proposals", ex);
                    }
                }
                else
                {
                    returnValue = null;
                }

                // Removing the key re-enables later downloads. It sits outside the try so that a
                // failed parse does not leave the guard set.
                Settings.OngoingDownloads.Remove("FollowerProposals");
            }

            Logger.Debug("RetrieveFollowerProposalsAsync -> End.");

            return returnValue;
        }

        /// <summary>
        /// Data
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving quiz round sponsors</remarks>
        public async Task<bool> RetrieveQuizRoundSponsorsAsync()
        {
            Logger.Debug("RetrieveQuizRoundSponsorsAsync -> Start.");
            bool returnValue;

            // "QuizRoundSponsors" guards this full-table download. It does not guard the per-round
            // overload below, which takes no key.
            if (Settings.OngoingDownloads.Contains("QuizRoundSponsors"))
            {
                returnValue = false;
                Logger.Debug("Download of RetrieveQuizRoundSponsorsAsync is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("QuizRoundSponsors");

                string json = await RestService.GetJSON(_quizroundsponsors);
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        // The whole sponsor list is parsed and then handed to ReplaceTableRows by
                        // table name. The named argument tells it which collection to store, and
                        // the true flag goes with the delete-before-store note.
                        var AllQuizRoundSponsors = JsonConvert.DeserializeObject<IEnumerable<QuizRoundSponsors>>(json);
                        //Delete table content before storing.
                        returnValue = await ReplaceTableRows("quizroundsponsors", true, AllQuizRoundSponsors: AllQuizRoundSponsors);
                        // The timestamp moves only when ReplaceTableRows reports success. A failed
                        // store leaves LastRetrievalQuizRoundSponsors at its previous value, so
                        // the data still counts as stale.
                        if (returnValue)
                        {
                            Settings.LastRetrievalQuizRoundSponsors = DateTime.UtcNow;
                        }
                        // This log runs whatever ReplaceTableRows returned, so it reports the
                        // parsed count rather than a confirmed stored count.
                        Logger.Debug($"Deleted Quiz Round Sponsors and stored {AllQuizRoundSponsors.Count()} Quiz Round Sponsors entries from server.");
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        General.TrackException("Error retrieving and processing Quiz Round Sponsors", ex);
                    }
                }
                else
                {
                    returnValue = false;
                }

                // Removal happens for the empty-reply, success and parse-failure paths alike.
                Settings.OngoingDownloads.Remove("QuizRoundSponsors");
            }

            Logger.Debug("RetrieveQuizRoundSponsorsAsync -> End [" + returnValue + "].");

            return returnValue;
        }

        /// <summary>
        /// Retrieve sponsors for a specific quiz with quiz round id
        /// </summary>
        /// <param name="quizRoundID">id of the quiz round</param>
        /// <returns>a list of sponsors or null</returns>
        public async Task<List<QuizRoundSponsors>> RetrieveQuizRoundSponsorsAsync(Guid quizRoundID)
        {
            // This overload asks the server for the sponsors of one round and returns them
            // directly. It stores nothing locally and takes no OngoingDownloads key, so concurrent
            // calls for different rounds are allowed.
            Logger.Debug($"RetrieveQuizRoundSponsorsAsync -> Start [QuizRoundID: {quizRoundID}].");
            List<QuizRoundSponsors> returnValue;

            var queryDictionary = new Dictionary<string, string>();
            // The round ID is sent as the QuizRoundID query parameter in Guid.ToString() form, for
            // example 32 hex digits in hyphenated groups.
            queryDictionary.Add("QuizRoundID", quizRoundID.ToString());

            string json = await RestService.GetJSON(_quizroundsponsors, queryDictionary);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    returnValue = JsonConvert.DeserializeObject<List<QuizRoundSponsors>>(json);
                    // A reply of the JSON literal null deserializes to null. That result is
                    // returned as null, not as an empty list.
                    if (returnValue == null)
                    {
                        Logger.Debug($"No QuizRound Sponsors retrieved from server.");
                    }
                    else
                    {
                        Logger.Debug($"Retrieved {returnValue.Count} quiz round sponsors.");
                    }
                }
                catch (Exception ex)
                {
                    returnValue = null;
                    General.TrackException("Error retrieving and processing Quiz Round Sponsors", ex);
                }
            }
            else
            {
                Logger.Debug("Server return message is empty. No Quiz Round Sponsors found.");
                // An empty reply also yields null, so callers cannot tell "no sponsors" from
                // "request failed" by the return value alone.
                returnValue = null;
            }

            Logger.Debug($"RetrieveQuizRoundSponsorsAsync -> End [{quizRoundID}].");

            return returnValue;
        }

        /// <summary>
        /// Supergroup Ranking
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving data from the server for UserRanking</remarks>
        public async Task<bool> RetrieveRankingAsync()
        {
            Logger.Debug("RetrieveRankingAsync -> Start.");
            bool returnValue;

            // The "Ranking" key serializes ranking downloads in the same way the other Retrieve
            // methods do.
            if (Settings.OngoingDownloads.Contains("Ranking"))
            {
                returnValue = false;
                Logger.Debug("Download of Ranking is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("Ranking");

                string json = await RestService.GetJSON(_rankingUrl);
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        // The server sends the complete ranking, both the top entries and the
                        // friends, as one array. The readers below split it by Rank.
                        var AllUserRanking = JsonConvert.DeserializeObject<IEnumerable<UserRanking>>(json);
                        //Delete table content before storing.
                        returnValue = await ReplaceTableRows("userranking", true, AllUserRanking: AllUserRanking);
                        if (returnValue)
                        {
                            // The timestamp is set only after a successful store, so a failed
                            // store triggers a new download on the next staleness check.
                            Settings.LastRetrievalUserRanking = DateTime.UtcNow;
                        }
                        Logger.Debug($"Deleted user ranking and stored {AllUserRanking.Count()} ranking entries from server.");
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        General.TrackException("Error retrieving and processing user ranking", ex);
                    }
                }
                else
                {
                    returnValue = false;
                }

                Settings.OngoingDownloads.Remove("Ranking");
            }

            Logger.Debug("RetrieveRankingAsync -> End [" + returnValue + "].");

            return returnValue;
        }

        /// <summary>
        /// Overall ranking Top 10
        /// </summary>
        /// <returns></returns>
        /// <remarks>Retrieving user rankings from database table ordered by rank and limited to rank 10</remarks>
        public List<UserRanking> GetRankingTop10()
        {
            // CollisionLock serializes access to the synchronous connection _connSync, and every
            // synchronous reader here takes it.
            lock (CollisionLock)
            {
                // Rows with Rank up to 10, in ascending rank. Ties are not cut off: if three users
                // share rank 10, all three are returned, so the list can hold more than ten rows.
                return _connSync.Table<UserRanking>().Where(u => u.Rank <= 10).OrderBy(u => u.Rank).ToList();
            }
        }

        /// <summary>
        /// Overall ranking friends
        /// </summary>
        /// <returns></returns>
        /// <remarks>Retrieving user rankings from database table ordered by rank, excluding the ones already retrieved through GetRankingTop10() above</remarks>
        public List<UserRanking> GetRankingFriends()
        {
            lock (CollisionLock)
            {
                // Rank > 10 is the exact complement of the top-ten filter, so the two lists never
                // share a row. For ranks 1 to 15, this returns 11 to 15. Ties keep whatever order
                // SQLite gives them.
                return _connSync.Table<UserRanking>().Where(u => u.Rank > 10).OrderBy(u => u.Rank).ToList();
            }
        }

        /// <summary>
        /// Overall ranking Top 10
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving user rankings from database table ordered by rank and limited to rank 10</remarks>
        public async Task<List<UserRanking>> GetRankingTop10Async()
        {
            // The async variant of GetRankingTop10 uses the async connection conn, so it does not
            // take CollisionLock.
            return await conn.Table<UserRanking>().Where(u => u.Rank <= 10).OrderBy(u => u.Rank).ToListAsync();
        }

        /// <summary>
        /// Overall ranking friends
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving user rankings from database table ordered by rank and display name, excluding the ones already retrieved through GetRankingTop10() above</remarks>
        public async Task<List<UserRanking>> GetRankingFriendsAsync()
        {
            // Rows are filtered in SQL and then sorted in memory.
            var allFollowerRanking = await conn.Table<UserRanking>().Where(u => u.Rank > 10).ToListAsync();
            // Unlike the synchronous GetRankingFriends, ties on Rank are broken by DisplayName.
            // Two users at rank 12, "Ben" and "Anna", come out Anna then Ben.
            return allFollowerRanking.OrderBy(u => u.Rank).ThenBy(u => u.DisplayName).ToList();
        }

        /// <summary>
        /// Get overall rankings for user.
        /// </summary>
        /// <param name="userID">UserID to retrieve overall ranking for</param>
        /// <returns></returns>
        /// <remarks>Async function for retrieving the ranking entry of the given user from database table</remarks>
        public async Task<UserRanking> GetRankingUserAsync(Guid userID)
        {
            // Returns null when the user has no row in userranking, for example before
            // RetrieveRankingAsync has run or when the server omitted that user.
            return await conn.Table<UserRanking>().Where(u => u.UserID == userID).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Synchronous: Get overall rankings for user.
        /// </summary>
        /// <param name="userID">UserID to retrieve overall ranking for</param>
        /// <returns></returns>
        /// <remarks>Retrieving the ranking entry of the given user from database table</remarks>
        public UserRanking GetRankingUser(Guid userID)
        {
            lock (CollisionLock)
            {
                // This is the synchronous twin of GetRankingUserAsync. It uses _connSync under
                // CollisionLock and likewise returns null when no row matches.
                return _connSync.Table<UserRanking>().Where(u => u.UserID == userID).FirstOrDefault();
            }
        }

        /// <summary>
        /// Update Push Notification Service Settings
        /// </summary>
        /// <param name="pushQuestionInfo"></param>
        /// <param name="pushDailySummary"></param>
        /// <param name="pushRepliesFromFriends"></param>
        /// <param name="pushRepliesFromAll"></param>
        /// <param name="pushNewFollower"></param>
        /// <returns></returns>
        /// <remarks>Sending a JSON Post with the push notification settings for this user's device</remarks>
        public async Task<bool> UpdatePushNotificationSettingsAsync(bool pushQuestionInfo, bool pushDailySummary, bool pushRepliesFromFriends, bool pushRepliesFromAll, bool pushNewFollower)
        {
            // The five flags are sent together in one request, so a caller changing one switch
            // must pass the current values of the other four. Anything passed as false is saved as
            // off.
            bool returnValue;

            var setting = new RestClasses.PushNotificationSetting();
            // The device ID comes from Settings, so the settings apply to this device, not to
            // every device of the user.
            setting.LanneViaDeviceID = Settings.LanneViaDeviceID;
            setting.PushQuestionInfo = pushQuestionInfo;
            setting.PushDailySummary = pushDailySummary;
            setting.PushRepliesFromFriends = pushRepliesFromFriends;
            setting.PushRepliesFromAll = pushRepliesFromAll;
            setting.PushNewFollower = pushNewFollower;

            // No try/catch surrounds this call, so an exception from PostJSON reaches the caller
            // instead of becoming false.
            var postResult = await RestService.PostJSON(_pushNotificationConfigUrl, setting);

            if (postResult.IsSuccessStatusCode)
            {
                Logger.Debug("Updated Push Notification Status successfully.");
                returnValue = true;
            }
            else
            {
                Logger.Debug($"Error saving push notification configuration: {postResult.ReasonPhrase}.");
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Create/Draft
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving cover photos for users QuestionDrafts</remarks>
        public async Task<bool> RetrieveQuestionDraftImagesAsync()
        {
            Logger.Debug("RetrieveQuestionDraftImagesAsync -> Start.");
            bool returnValue;

            // The "QuestionDraftImages" key blocks a second concurrent download of the cover
            // images.
            if (Settings.OngoingDownloads.Contains("QuestionDraftImages"))
            {
                returnValue = false;
                Logger.Debug("Download of Question Draft Images is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("QuestionDraftImages");

                string json = await RestService.GetJSON(_questionDraftImagesUrl);
                if (!String.IsNullOrEmpty(json))
                {
                    try
                    {
                        IEnumerable<QuestionDraftImages> allQuestionDraftImages = JsonConvert.DeserializeObject<IEnumerable<QuestionDraftImages>>(json);

                        // The table is replaced only when the reply parsed to a non-null list. A
                        // JSON null reply leaves the existing rows in place.
                        if (allQuestionDraftImages != null)
                        {
                            // ReplaceTableRows' result is not checked here, unlike in the ranking
                            // and sponsor downloads.
                            await ReplaceTableRows("questiondraftimages", true, AllQuestionDraftImages: allQuestionDraftImages);
                        }

                        // The timestamp and the true result are set after any successful parse,
                        // including the JSON null case where nothing was stored.
                        Settings.LastRetrievalQuestionDraftImages = DateTime.UtcNow;

                        returnValue = true;
                    }
                    catch (Exception ex)
                    {
                        returnValue = false;
                        General.TrackException("Error retrieving and processing question draft images", ex);
                    }
                }
                else
                {
                    returnValue = false;
                }

                Settings.OngoingDownloads.Remove("QuestionDraftImages");
            }

            Logger.Debug("RetrieveQuestionDraftImagesAsync -> End [" + returnValue + "].");

            return returnValue;

        }

        /// <summary>
        /// Questions/Drafts and Create new questions
        /// </summary>
        /// <returns></returns>
        /// <remarks>Get all QuestionDraftImages from database table</remarks>
        public async Task<List<QuestionDraftImages>> GetAllQuestionDraftImages()
        {
            // This reads every cached draft image, with no filter or order, and returns an empty
            // list until RetrieveQuestionDraftImagesAsync has stored rows.
            return await conn.Table<QuestionDraftImages>().ToListAsync();
        }

        /// <summary>
        /// Questions/Drafts and Create new questions
        /// </summary>
        /// <returns></returns>
        /// <remarks>Count number of rows in QuestionDraftImages table.</remarks>
        public async Task<int> CountAllQuestionDraftImagesAsync()
        {
            // Counts rows in SQL without loading them, so a caller can test for an empty cache,
            // for example to decide whether a download is needed.
            var returnValue = await conn.Table<QuestionDraftImages>().CountAsync();
            return returnValue;
        }

        /// <summary>
        /// Create/Draft
        /// </summary>
        /// <param name="question"></param>
        /// <param name="questionType"></param>
        /// <param name="availableForOptionID"></param>
        /// <param name="option1"></param>
        /// <param name="option2"></param>
        /// <param name="option3"></param>
        /// <param name="option4"></param>
        /// <param name="option5"></param>
        /// <param name="option6"></param>
        /// <param name="option7"></param>
        /// <param name="option8"></param>
        /// <param name="option9"></param>
        /// <param name="option10"></param>
        /// <param name="userDisplayName"></param>
        /// <returns></returns>
        /// <remarks>Sending a draft for a question to the server</remarks>
        public async Task<bool> SendQuestionDraftAsync(string question, string questionType, Guid availableForOptionID,
            string option1, string option2, string option3, string option4, string option5, string option6, string option7,
            string option8, string option9, string option10, string userDisplayName)
        {
            bool returnValue;
            // All fields are copied into the DTO unchanged. The options and display name are sent
            // exactly as given, including null or empty values for unused options.
            var questionDraft = new RestClasses.QuestionDraftClass();

            questionDraft.Question = question;
            questionDraft.QuestionType = questionType;
            // Guid.Empty is sent as the image ID, so drafts from this method never carry a cover
            // image.
            questionDraft.QuestionDraftImagesID = Guid.Empty; //No question picture available
            questionDraft.AvailableForOptionID = availableForOptionID;
            questionDraft.Option1 = option1;
            questionDraft.Option2 = option2;
            questionDraft.Option3 = option3;
            questionDraft.Option4 = option4;
            questionDraft.Option5 = option5;
            questionDraft.Option6 = option6;
            questionDraft.Option7 = option7;
            questionDraft.Option8 = option8;
            questionDraft.Option9 = option9;
            questionDraft.Option10 = option10;

            questionDraft.UserDisplayName = userDisplayName;

            // No exception handling here, so network failures inside PostJSON reach the caller
            // rather than producing false.
            var postResult = await RestService.PostJSON(_questionDraftsUrl, questionDraft);

            if (postResult.IsSuccessStatusCode)
            {
                Logger.Debug("Sent question draft to server successfully.");
                returnValue = true;
            }
            else
            {
                Logger.Debug($"Error sending question draft to server: {postResult.ReasonPhrase}.");
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <returns></returns>
        /// <remarks>Retrieving pseudonym names to use names that other user did not use before.</remarks>
        public async Task<List<PseudonymNames>> RetrievePseudonymNamesAsync()
        {
            Logger.Debug("RetrievePseudonymNamesAsync -> Start.");
            List<PseudonymNames> returnValue;

            // The "PseudonymNames" key keeps two proposal downloads from running at once. A
            // skipped call returns null.
            if (Settings.OngoingDownloads.Contains("PseudonymNames"))
            {
                returnValue = null;
                Logger.Debug("Download of Pseudonym Names is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("PseudonymNames");

                try
                {
                    // Unlike most downloads here, GetJSON sits inside the try, so its exceptions
                    // are also caught, tracked and turned into null.
                    string json = await RestService.GetJSON(_pseudonymNamesUrl);

                    if (String.IsNullOrEmpty(json))
                    {
                        returnValue = null;
                        Logger.Debug("No names returned from server.");
                    }
                    else if (json == "null")
                    {
                        returnValue = null;
                        Logger.Debug("No names (null) returned from server.");
                    }
                    else
                    {
                        Logger.Debug("Json returned from server.");
                        returnValue = JsonConvert.DeserializeObject<List<PseudonymNames>>(json);
                        Logger.Debug(returnValue.Count.ToString() + " pseudonym proposal names returned by server.");
                    }
                }
                catch (Exception ex)
                {
                    returnValue = null;
                    General.TrackException("Error retrieving and processing pseudonym names", ex);
                }

                // The key is removed after the try/catch, so every path through this branch
                // releases it.
                Settings.OngoingDownloads.Remove("PseudonymNames");
            }

            // When returnValue is null, the count part of the message is null and the brackets
            // enclose only the label.
            Logger.Debug("RetrievePseudonymNamesAsync -> End [" + (returnValue != null ? returnValue.Count().ToString() : null) + " Pseudonym Names].");

            return returnValue;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="pseudonymName"></param>
        /// <returns></returns>
        /// <remarks>Sending currently selected pseudonym name to server.</remarks>
        public async Task<string> SavePseudonymNameAsync(string pseudonymName)
        {
            // The return value is an error text, not a flag. An empty string means saved, and any
            // other text is a message meant for the user.
            string returnValue;
            try
            {
                var toSend = new Dictionary<string, string>();
                toSend.Add("Pseudonym", pseudonymName);

                // The name is posted as a JSON object with a single "Pseudonym" property.
                var result = await RestService.PostJSON(_pseudonymNamesUrl, toSend);

                if (result.IsSuccessStatusCode)
                {
                    Logger.Debug("Sent pseudonym name '" + pseudonymName + "' for current user '" + Settings.UserGUID + "' to server successfully.");

                    // An empty string signals success to the caller.
                    returnValue = String.Empty;

                    // After a successful save the friends and user data are reloaded, so local
                    // copies show the new pseudonym. This call sits inside the try, and if it
                    // throws, the caller gets the fixed error text even though the server already
                    // saved the name.
                    await RetrieveAllFriendsAndUserAsync();
                }
                else
                {
                    // On failure the body is read and then parsed as a JSON string literal, for
                    // example "\"Name already taken\"" becomes Name already taken. A body that is
                    // not a JSON string throws and falls to the catch.
                    returnValue = await result.Content.ReadAsStringAsync();
                    returnValue = JsonConvert.DeserializeObject<string>(returnValue);
                    General.TrackEvent($"Error updating pseudonym to '{pseudonymName}'. Server returned status code '{result.StatusCode.ToString()}': '{returnValue}'.");
                }
            }
            catch (Exception ex)
            {
                General.TrackException("Error saving selected pseudonym.", ex);
                // Every exception, including a failed parse of the error body, yields this fixed
                // German message, so the caller always gets something to display.
                returnValue = "Dein Name konnte leider nicht gespeichert werden";
            }

            return returnValue;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="pseudonymName"></param>
        /// <returns></returns>
        /// <remarks>Checking currently selected pseudonym name on server.</remarks>
        public async Task<string> CheckPseudonymNameAsync(string pseudonymName)
        {
            // Like SavePseudonymNameAsync, this returns a text for the caller, but it performs no
            // save.
            string returnValue;
            try
            {
                var toSend = new Dictionary<string, string>();
                toSend.Add("Pseudonym", pseudonymName);

                // The check is a GET with the name as the Pseudonym query parameter, and GetJSON
                // returns the raw body text.
                var result = await RestService.GetJSON(_pseudonymNameCheckUrl, toSend);

                // The body is parsed as a JSON string, and that string is returned as the result.
                // No status check exists here, because only the body text is available.
                result = JsonConvert.DeserializeObject<string>(result);

                Logger.Debug("Check pseudonym name '" + pseudonymName + "' for current user '" + Settings.UserGUID + "' on server completed.");

                returnValue = result;
            }
            catch (Exception ex)
            {
                General.TrackException("Error check pseudonym.", ex);
                // Any exception, including a body that is not a JSON string, returns the same
                // fixed German message used by SavePseudonymNameAsync.
                returnValue = "Dein Name konnte leider nicht gespeichert werden";
            }

            return returnValue;
        }

        /// <summary>
        /// Profile/Search User
        /// </summary>
        /// <returns></returns>
        /// <remarks>Retrieving user search list to be able to follow new users.</remarks>
        public async Task<List<User>> RetrieveUserSearchAsync(string searchString)
        {
            Logger.Debug("RetrieveUserSearchAsync -> Start");
            List<User> returnValue;

            // "UserSearch" allows only one search at a time. A search started while another is
            // pending returns null and is not queued, so rapid repeated calls can drop all but the
            // first.
            if (Settings.OngoingDownloads.Contains("UserSearch"))
            {
                returnValue = null;
                Logger.Debug("Download of User Search is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("UserSearch");

                var d = new Dictionary<string, string>();
                // The search text goes to the server unchanged as the SearchUser query parameter.
                d.Add("SearchUser", searchString);

                string json = await RestService.GetJSON(_userSearchUrl, d);

                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        // The results are returned to the caller only. Nothing is written to the
                        // local database.
                        returnValue = JsonConvert.DeserializeObject<List<User>>(json);
                    }
                    catch (Exception ex)
                    {
                        returnValue = null;
                        General.TrackException("Error retrieving and processing user search", ex);
                    }
                }
                else
                {
                    returnValue = null;
                }

                Settings.OngoingDownloads.Remove("UserSearch");
            }

            Logger.Debug("RetrieveUserSearchAsync -> End [" + (returnValue != null ? returnValue.Count().ToString() : null) + "].");

            return returnValue;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving list of all userOptions</remarks>
        public async Task<List<UserOptions>> RetrieveAllUserOptionsAsync()
        {
            Logger.Debug("RetrieveAllUserOptionsAsync -> Start");
            List<UserOptions> AllOptions;
            // RetrieveAllUserOptionsAsync and RetrieveAllUserOptionsIsSuccessfullAsync share the
            // "UserOptions" key, so while either is running, the other is skipped.
            if (Settings.OngoingDownloads.Contains("UserOptions"))
            {
                AllOptions = null;
                Logger.Debug("Download of UserOptions is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("UserOptions");

                var json = await RestService.GetJSON(_userOptionsUrl);

                if (!String.IsNullOrEmpty(json))
                {
                    try
                    {
                        // The parsed list is both stored and returned, so the caller gets the same
                        // rows that now sit in the useroptions table.
                        AllOptions = JsonConvert.DeserializeObject<List<UserOptions>>(json);

                        // ReplaceTableRows' result is ignored, and LastRetrievalUserOptions is
                        // stamped right after it whatever it reported.
                        await ReplaceTableRows("useroptions", true, AllOptions: AllOptions);

                        Settings.LastRetrievalUserOptions = DateTime.UtcNow;
                    }
                    catch (Exception ex)
                    {
                        // On any exception in parsing or storing, null is returned and the
                        // timestamp keeps its previous value.
                        AllOptions = null;
                        General.TrackException("Error retrieving and processing all user options", ex);
                    }
                }
                else
                {
                    Logger.Debug("Returned JSON with User Options is empty.");
                    AllOptions = null;
                }

                Settings.OngoingDownloads.Remove("UserOptions");
            }

            Logger.Debug("RetrieveAllUserOptionsAsync -> End [" + (AllOptions != null ? AllOptions.Count().ToString() : null) + "].");

            return AllOptions;
        }


        /// <summary>
        /// Settings
        /// </summary>
        /// <returns></returns>
        /// <remarks>Retreiving any UserOptions with Success message (Boolean)</remarks>
        public async Task<Boolean> RetrieveAllUserOptionsIsSuccessfullAsync()
        {
            // This runs the same download and store as RetrieveAllUserOptionsAsync, but reports a
            // bool instead of the list. Its log lines carry the other method's name.
            Logger.Debug("RetrieveAllUserOptionsAsync -> Start.");
            List<UserOptions> AllOptions;
            if (Settings.OngoingDownloads.Contains("UserOptions"))
            {
                AllOptions = null;
                Logger.Debug("Download of UserOptions is already ongoing. Skipping now.");
            }
            else
            {
                Settings.OngoingDownloads.Add("UserOptions");

                var json = await RestService.GetJSON(_userOptionsUrl);

                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        AllOptions = JsonConvert.DeserializeObject<List<UserOptions>>(json);

                        //Delete table content before storing.
                        await ReplaceTableRows("useroptions", true, AllOptions: AllOptions);

                        Settings.LastRetrievalUserOptions = DateTime.UtcNow;
                    }
                    catch (Exception ex)
                    {
                        AllOptions = null;

                        General.TrackException("Error retrieving and processing all user options", ex);
                    }
                }
                else
                {
                    Logger.Debug("Returned JSON with User Options is empty.");
                    AllOptions = null;
                }

                Settings.OngoingDownloads.Remove("UserOptions");
            }

            Logger.Debug("RetrieveAllUserOptionsAsync -> End [" + (AllOptions != null ? AllOptions.Count().ToString() : null) + "].");

            // True needs a non-null list with at least one entry. A reply that parsed to an empty
            // list still returns false, even though it went through the store step.
            if (AllOptions?.Count > 0)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="optionName"></param>
        /// <returns></returns>
        /// <remarks>Async function for adding a new useroption by optionname.</remarks>
        public async Task<bool> AddOptionToUserAsync(string optionName)
        {
            Logger.Debug("AddOptionToUserAsync -> Start.");
            var isAdded = false;

            // Only OptionName is set, so the server resolves the option by its name. OptionID,
            // AddOption and RemoveOption keep their default values.
            var userOption = new RestClasses.UserOptionClass();
            userOption.OptionName = optionName;

            try
            {
                var postResult = await RestService.PostJSON(_userOptionsUrl, userOption);

                if (postResult.IsSuccessStatusCode)
                {
                    Logger.Debug("User added to option '" + optionName + "' successfully.");
                    isAdded = true;
                }
                else
                {
                    Logger.Debug("User was not added to option '" + optionName + "'.");
                    isAdded = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("AddOptionToUserAsync -> Error " + ex.Message + ".");
            }

            Logger.Debug("AddOptionToUserAsync -> End [" + isAdded + "].");

            return isAdded;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <returns></returns>
        /// <remarks> Async function for adding a new useroption (Add) or removing a userOption (Remove).</remarks>
        public async Task<bool> AddOptionToUserAsync(Guid optionID, bool addOption, bool RemoveOption)
        {
            // This overload names the option by ID and sends both flags as given. The server
            // decides what to do with them, and both are sent even when both are true or both are
            // false.
            Logger.Debug("AddOptionToUserAsync -> Start");
            bool isProcessed = false;

            var userOption = new RestClasses.UserOptionClass();
            userOption.OptionID = optionID;
            userOption.AddOption = addOption;
            userOption.RemoveOption = RemoveOption;

            Logger.Debug("OptionID: '" + optionID.ToString() + "'. Add: " + addOption.ToString() + ". Remove: " + RemoveOption.ToString() + ".");

            try
            {
                var postResult = await RestService.PostJSON(_userOptionsUrl, userOption);

                if (postResult.IsSuccessStatusCode)
                {
                    // The log words come from the flags, so with both flags false the message
                    // names no action.
                    Logger.Debug("Option '" + optionID.ToString() + "' has been " + (addOption ? "added" : "") + (RemoveOption ? "removed" : "") + " successfully.");
                    isProcessed = true;
                }
                else
                {
                    Logger.Debug("Option '" + optionID.ToString() + "' has been NOT been " + (addOption ? "added" : "") + (RemoveOption ? "removed" : "") + ".");
                    isProcessed = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("AddOptionToUserAsync -> Error " + ex.Message + ".");
            }

            Logger.Debug("AddOptionToUserAsync -> End [" + isProcessed + "].");

            return isProcessed;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="favoriteTeamName"></param>
        /// <returns></returns>
        /// <remarks>Async function for retrieving the UserOption chosen as favorite team</remarks>
        public async Task<UserOptions> GetFavoriteTeamAsync(string favoriteTeamName)
        {
            // "Lieblingsteam" is the OptionType value that marks team entries in every
            // favorite-team query in this file. The name must match exactly, unlike the
            // case-insensitive GetUserOptionAsync(string). Returns null when no team matches.
            return await conn.Table<UserOptions>().Where(u => u.OptionType == "Lieblingsteam" && u.OptionName == favoriteTeamName).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving the UserOption chosen as favorite team for the user</remarks>
        public async Task<List<UserOptions>> GetAllFavoriteTeamsAsync()
        {
            // All team options regardless of membership or league, in table order.
            return await conn.Table<UserOptions>().Where(u => u.OptionType == "Lieblingsteam").ToListAsync();
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="selectedLeague"></param>
        /// <returns></returns>
        /// <remarks>Async function for retrieving the UserOption chosen as favorite team filtered by optiontype and value in OptionCategory</remarks>
        public async Task<List<UserOptions>> GetAllFavoriteTeamsAsync(string selectedLeague)
        {
            // Narrows the teams to one league by matching OptionCategory to the given value, and
            // sorts them by OptionSort.
            return await conn.Table<UserOptions>().Where(f => f.OptionType == "Lieblingsteam" && f.OptionCategory == selectedLeague).OrderBy(f => f.OptionSort).ToListAsync();
        }

        /// <returns></returns>
        /// <remarks>Count number of Teams in UserOptions table.</remarks>
        public async Task<int> CountAllFavoriteTeams()
        {
            // Counts team rows in SQL without loading them.
            var returnValue = await conn.Table<UserOptions>().Where(u => u.OptionType == "Lieblingsteam").CountAsync();
            return returnValue;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving the UserOption chosen as favorite leagues for the user horizontal carview with logo</remarks>
        public async Task<List<UserOptions>> GetAllFavoriteTeamsLeaguesAsync()
        {
            //First get all the FavoriteTeams, then go through list and only pick unique categories with associated logos.
            var allFavoriteTeams = await GetAllFavoriteTeamsAsync();

            // allLeagueNames records the categories already emitted. It sees one entry per
            // distinct OptionCategory, so a Contains check on it is cheap.
            List<UserOptions> allLeagues = new List<UserOptions>();
            List<string> allLeagueNames = new List<string>();
            foreach (UserOptions team in allFavoriteTeams)
            {
                // The first team met in a category supplies that league's sort value and image.
                // For teams A (league X), B (league Y) and C (league X), two entries come out, and
                // X uses A's CategoryImageUrl and OptionCategorySort.
                if (!allLeagueNames.Contains(team.OptionCategory))
                {
                    // These are synthetic league entries built for display, not stored options.
                    // Guid.Empty as OptionID and an empty OptionName tell them apart from real
                    // teams, and the league logo is put into ImageURL.
                    allLeagues.Add(new UserOptions()
                    {
                        OptionID = Guid.Empty,
                        OptionType = team.OptionType,
                        OptionCategory = team.OptionCategory,
                        OptionCategorySort = team.OptionCategorySort,
                        OptionName = String.Empty,
                        OptionSort = 0,
                        ImageURL = team.CategoryImageUrl
                    });
                    allLeagueNames.Add(team.OptionCategory);
                }
            }

            // OrderBy is stable, so leagues with equal OptionCategorySort keep the order in which
            // they were first met.
            return allLeagues.OrderBy(f => f.OptionCategorySort).ToList();
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retreiving the UserOption searching by optionname (first occurence)</remarks>
        public async Task<UserOptions> GetUserOptionAsync(string optionName)
        {

            // The whole table is loaded into memory so that the name can be compared with
            // OrdinalIgnoreCase.
            var allUserOptions = await conn.Table<UserOptions>().ToListAsync();

            // The first row whose name matches ignoring case wins, for example "fc example" finds
            // "FC Example". Returns null when nothing matches. Among duplicate names, the type is
            // not considered.
            var returnValue = allUserOptions.Where(f => String.Equals(f.OptionName, optionName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            return returnValue;
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="optionName"></param>
        /// <param name="optionType"></param>
        /// <returns></returns>
        /// <remarks>Async function for retreiving the UserOption, searching by optionname (first occurence)</remarks>
        public async Task<UserOptions> GetUserOptionAsync(string optionName, string optionType)
        {
            // Matching is exact on both name and type, so this is the overload to use when the
            // same name occurs under several option types.
            return await conn.Table<UserOptions>().Where(u => u.OptionName == optionName && u.OptionType == optionType).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <returns></returns>
        /// <remarks>Async function for retrieving all UserOptions, from database table where user is a member.</remarks>
        public async Task<List<UserOptions>> GetAllMyUserOptions()
        {
            // Only options the user belongs to, as marked by IsMember in the last stored download,
            // sorted by name.
            return await conn.Table<UserOptions>().Where(u => u.IsMember == true).OrderBy(u => u.OptionName).ToListAsync();
        }


        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="optionType"></param>
        /// <returns></returns>
        /// <remarks>Async function for retrieving all user options, where user is a member</remarks>
        public async Task<List<UserOptions>> GetAllMyUserOptions(string optionType)
        {
            // Like the overload above, but narrowed to one OptionType, for example "Lieblingsteam"
            // for the user's favorite teams.
            return await conn.Table<UserOptions>().Where(u => u.IsMember == true && u.OptionType == optionType).OrderBy(u => u.OptionName).ToListAsync();
        }

        /// <summary>
        /// Profile
        /// </summary>
        /// <param name="newPhoto"></param>
        /// <param name="fromLibrary"></param>
        /// <returns></returns>
        /// <remarks>Async function for updating a user photo for this user</remarks>
        public async Task<bool> UpdateUserPhotoAsync(byte[] newPhoto, bool fromLibrary)
        {
            Logger.Debug("UpdateUserPhotoAsync -> Start");

            bool returnValue;
            // The raw image bytes and the source flag go to the server in one request.
            var newUserPhoto = new RestClasses.UserPhotoClass();
            newUserPhoto.NewPhoto = newPhoto;
            newUserPhoto.FromLibrary = fromLibrary;

            // Nothing is stored locally, and a failure inside PostJSON is not caught here.
            var postResult = await RestService.PostJSON(_userPhotoUrl, newUserPhoto);

            if (postResult.IsSuccessStatusCode)
            {
                Logger.Debug("UserPhoto updated successfully.");
                returnValue = true;
            }
            else
            {
                // On a non-success status the caller gets false. The ReasonPhrase is not logged
                // here, unlike in the other POST methods.
                Logger.Debug("UserPhoto was not updated.");
                returnValue = false;
            }

            Logger.Debug("UpdateUserPhotoAsync -> End [" + returnValue + "].");

            return returnValue;
        }
    }
}
