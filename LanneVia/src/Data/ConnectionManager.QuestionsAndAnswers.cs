/*
 * Moves questions, their answer statistics and their options between the REST server and the local
 * SQLite store, and reads them back for the app. Server calls go through RestService.GetJSON or
 * PostJSON, and Json.NET turns each reply into a list. Bulk downloads are written through
 * ReplaceTableRows, while search results go to a separate questionssearch table. Local reads use
 * either the async connection conn or the synchronous _connSync under CollisionLock. The bulk
 * answer and option downloads guard against overlap with a marker string in
 * Settings.OngoingDownloads, and the answer download sends Settings.LastRetrievalQuestionAnswers,
 * advancing it only after a successful store. Posting an answer rewrites that question's answer
 * rows, answer fields and conditions locally.
 */
using LanneVia.Helpers;
using LanneVia.Interfaces;
using static LanneVia.Data.RestClasses;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;
using NLog;
using Xamarin.Forms;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Asks the server for questions without storing them. TargetUserID and QuizRoundID are
        /// added to the query only when the matching Guid is not empty, so the default arguments
        /// request no filter. Returns null when the reply is empty or cannot be parsed, and the
        /// exception is reported through General.TrackException instead of being thrown.
        /// </summary>
        public async Task<List<Questions>> RetrieveAllQuestionsAsync(Guid targetUserID = default, Guid quizRoundID = default)
        {
            Logger.Debug($"RetrieveAllQuestionsAsync -> Start (TargetUser: {targetUserID}.");
            IEnumerable<Questions> AllQuestions;

            Dictionary<string, string> queryStringParams = new Dictionary<string, string>();
            if (targetUserID != Guid.Empty)
            {
                queryStringParams.Add("TargetUserID", targetUserID.ToString());
            }
            if (quizRoundID != Guid.Empty)
            {
                queryStringParams.Add("QuizRoundID", quizRoundID.ToString());
            }
            var content = await RestService.GetJSON(_questionsUrl, queryStringParams);
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    AllQuestions = JsonConvert.DeserializeObject<IEnumerable<Questions>>(content);
                    if (AllQuestions != null)
                    {
                        Logger.Debug($"Retrieved {AllQuestions.Count()} questions from server." + ((targetUserID != Guid.Empty) ? $" TargetUserID = '{targetUserID}'." : string.Empty) + ((quizRoundID != Guid.Empty) ? $" QuizroundID = '{quizRoundID}'." : string.Empty));
                    }
                    else
                    {
                        Logger.Debug("No questions returned from server. Nothing to do.");
                    }
                }
                catch (Exception e)
                {
                    AllQuestions = null;
                    General.TrackException("Error retrieving and processing downloaded Question", e);
                }
            }
            else
            {
                AllQuestions = null;
            }

            Logger.Debug($"RetrieveAllQuestionsAsync -> End.");
            // The cast holds because Json.NET builds a List<T> when asked for an IEnumerable<T>; a
            // null from the empty-reply or catch path passes through the cast as null.
            return (List<Questions>)AllQuestions;
        }

        /// <summary>
        /// Fetches one question by ID from the same endpoint as the bulk call. The result is kept
        /// only when the server returns exactly one row, so zero rows, several rows, an empty reply
        /// or a parse failure all give null.
        /// </summary>
        public async Task<Questions> RetrieveQuestionAsync(Guid questionID)
        {
            Logger.Debug($"RetrieveQuestionAsync -> Start (QuestionID: {questionID}.");
            Questions q = null;
            IEnumerable<Questions> AllQuestions;
            Dictionary<string, string> queryStringParams = new Dictionary<string, string>();
            queryStringParams.Add("QuestionID", questionID.ToString());
            var content = await RestService.GetJSON(_questionsUrl, queryStringParams);
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    AllQuestions = JsonConvert.DeserializeObject<IEnumerable<Questions>>(content);
                    if (AllQuestions != null)
                    {
                        Logger.Debug($"Retrieved {AllQuestions.Count()} questions from server for question id '{questionID}'.");
                        // With two matching rows q stays null rather than taking the first one.
                        if (AllQuestions.Count() == 1) // there should be only one
                        {
                            List<Questions> list = (List<Questions>)AllQuestions;
                            q = list[0];
                        }
                    }
                    else
                    {
                        Logger.Debug("No questions returned from server. Nothing to do.");
                    }
                }
                catch (Exception e)
                {
                    AllQuestions = null;
                    General.TrackException("Error retrieving and processing downloaded single Question", e);
                }
            }
            else
            {
                AllQuestions = null;
            }

            Logger.Debug($"RetrieveQuestionAsync -> End .");
            return q;
        }

        /// <summary>
        /// Shortcut that never force-includes a question, never limits the result to the user's
        /// team, and leaves out every type containing "Chat".
        /// </summary>
        public List<Questions> GetAllQuestions(bool includeUnansweredQuestions, bool includeAnsweredQuestions, bool orderByPopularity, bool orderByPriority)
        {
            return GetAllQuestions(includeUnansweredQuestions, includeAnsweredQuestions, orderByPopularity, orderByPriority, Guid.Empty, false, false);
        }

        /// <summary>
        /// Reads questions from the local table, filters them and sorts them. The last Where groups
        /// as (includeChats and neither Support-Chat nor Group-Chat) or no "Chat" in the type. With
        /// includeChats false, only types without "Chat" pass; with it true, other chat types pass
        /// as well, but those two still do not.
        /// </summary>
        public List<Questions> GetAllQuestions(bool includeUnansweredQuestions, bool includeAnsweredQuestions, bool orderByPopularity, bool orderByPriority, Guid alwaysIncludeThisQuestion, bool onlyFromMyTeam, bool includeChats)
        {
            // Collected before the lock is taken; any question whose ID is in this list is dropped
            // by the filter below.
            List<Guid> questionsToHide = GetQuestionsToHide();

            List<Questions> Questions;
            // A row passes the first Where in three cases: it is unanswered by the current user,
            // inside its StartDate to EndDate window and, when answered ones are also wanted, has
            // ShowAnswer set; answered ones are wanted and it either has ShowAnswer set with an
            // answer or has already ended; or it is the alwaysIncludeThisQuestion row with
            // ShowAnswer set. The later Where calls drop hidden IDs, every quiz-round question
            // and, when asked, questions not from the user's team.
            lock (CollisionLock)
                Questions = _connSync.Table<Questions>().Where(q => (includeUnansweredQuestions && (q.AnsweredByCurrentUser == null && (q.ShowAnswer || includeAnsweredQuestions == false)) && (DateTime.UtcNow >= q.StartDate && DateTime.UtcNow <= q.EndDate)) || (includeAnsweredQuestions && ((q.ShowAnswer && q.AnsweredByCurrentUser != null) || (q.EndDate <= DateTime.UtcNow))) || (alwaysIncludeThisQuestion == q.ID && q.ShowAnswer == true)).Where(q => questionsToHide.Contains(q.ID) == false).Where(q => q.QuizRoundID == null).Where(q => onlyFromMyTeam == false || q.FromMyTeam == true).Where(q => includeChats == true && (q.QuestionType != "Support-Chat" && q.QuestionType != "Group-Chat") || !q.QuestionType.Contains("Chat")).ToList();
            // The team view sorts open questions first by OpenForAnswerInt and ignores
            // orderByPopularity and orderByPriority.
            if (onlyFromMyTeam)
            {
                Questions = Questions.OrderByDescending(q => q.OpenForAnswerInt).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
            }
            else
            {
                // Each sort ends with newest StartDate and then the question text, so equal keys
                // still get a fixed order. With both flags set, Popularity 5 comes before 3, and
                // on equal popularity Priority 2 comes before 1.
                if (orderByPopularity)
                {
                    if (orderByPriority)
                    {
                        Questions = Questions.OrderByDescending(q => q.Popularity).ThenByDescending(q => q.Priority).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    }
                    else
                    {
                        Questions = Questions.OrderByDescending(q => q.Popularity).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    }
                }
                else
                {
                    if (orderByPriority)
                    {
                        Questions = Questions.OrderByDescending(q => q.Priority).ThenByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    }
                    else
                    {
                        Questions = Questions.OrderByDescending(q => q.StartDate).ThenBy(q => q.Question).ToList();
                    }
                }
            }

            return Questions;
        }

        /// <summary>
        /// Async variant that delegates to GetAllQuestionsFromSQLite, whose parameters run in a
        /// different order from this signature, so a change here must match arguments by meaning,
        /// not by position. It offers an includeQuizRounds flag that the synchronous overload
        /// lacks.
        /// </summary>
        public async Task<List<Questions>> GetAllQuestionsAsync(bool includeUnansweredQuestions, bool includeAnsweredQuestions, bool orderByPopularity, bool orderByPriority, Guid alwaysIncludeThisQuestion = default, bool includeQuizRounds = false, bool onlyFromMyTeam = false, bool includeChats = false)
        {
            return await this.GetAllQuestionsFromSQLite(includeUnansweredQuestions, includeAnsweredQuestions, alwaysIncludeThisQuestion, onlyFromMyTeam, includeChats, includeQuizRounds, orderByPopularity, orderByPriority);
        }

        /// <summary>
        /// Matches Category exactly, with no date, answer, hidden or chat filtering; when nothing
        /// matches, the result is an empty list.
        /// </summary>
        public async Task<List<Questions>> GetAllCategoryQuestionsAsync(string category)
        {
            var result = await conn.Table<Questions>().Where(q => q.Category == category).ToListAsync();

            return result;
        }

        /// <summary>
        /// Synchronous lookup under CollisionLock; it gives null when the ID is not stored.
        /// </summary>
        public Questions GetQuestion(Guid questionID)
        {
            lock (CollisionLock)
                return _connSync.Table<Questions>().FirstOrDefault(q => q.ID == questionID);
        }

        /// <summary>
        /// Async lookup with no lock, through conn; it gives null when the ID is not stored.
        /// </summary>
        public async Task<Questions> GetQuestionAsync(Guid questionID)
        {
            return await conn.Table<Questions>().Where(q => q.ID == questionID).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Gives the 1-based position of a question in the list GetAllQuestions builds with
        /// popularity sorting off. A missing ID yields one past the end: for three questions with
        /// no match, RowID goes 1, 2, 3, then 4 is returned.
        /// </summary>
        public int GetQuestionRowID(Guid questionID, bool loadOpenQuestions, bool loadAnsweredQuestions, bool orderByPriority)
        {
            List<Questions> Questions = GetAllQuestions(loadOpenQuestions, loadAnsweredQuestions, false, orderByPriority);
            int RowID = 1;
            foreach (Questions q in Questions)
            {
                if (q.ID == questionID)
                {
                    return RowID;
                }
                RowID += 1;
            }
            return RowID;
        }

        /// <summary>
        /// Patches local fields of one stored question, and each argument left null keeps its
        /// field. A lastComment sets both text and author, and isUserMember is written into
        /// SortResultsByVotes. Returns false without any write when the question is not stored.
        /// </summary>
        public async Task<bool> UpdateQuestionAsync(Guid QuestionID, int? commentsCount = null, QuestionComments lastComment = null, bool? isUserMember = null)
        {
            // Read through the synchronous, locked path but saved through the async connection.
            Questions q = GetQuestion(QuestionID);
            if (q != null)
            {
                if (lastComment != null)
                    q.LastComment = lastComment.Comment;
                if (lastComment != null)
                    q.LastCommentBy = lastComment.UserName;
                if (commentsCount.HasValue)
                    q.TotalComments = commentsCount.Value;
                if (isUserMember.HasValue)
                    q.SortResultsByVotes = isUserMember.Value;
                await conn.UpdateAsync(q);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs a server search and replaces the local questionssearch table with the result. The
        /// table and Settings.CurrentSearchTerm are cleared first, so after an empty reply or a
        /// failure both stay empty and null is returned.
        /// </summary>
        public async Task<List<QuestionsSearch>> SearchQuestionsAsync(string searchText)
        {
            Logger.Debug($"SearchQuestionsAsync -> Start.");

            await DeleteSearchQuestionsAsync();

            Dictionary<string, string> queryStringParams = new Dictionary<string, string>();
            // Encoded here before being handed to GetJSON as a query value.
            queryStringParams.Add("SearchText", System.Web.HttpUtility.UrlEncode(searchText));

            var content = await RestService.GetJSON(_searchQuestionsUrl, queryStringParams);
            List<QuestionsSearch> AllQuestions;
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    // A null result makes the Count call below throw, and the catch turns that
                    // into a null return.
                    AllQuestions = (List<QuestionsSearch>)JsonConvert.DeserializeObject<IEnumerable<QuestionsSearch>>(content);
                    Logger.Debug($"Storing {AllQuestions.Count()} questions in search table.");
                    // Only the search-row slot of ReplaceTableRows is filled, and the flag is
                    // false, while the bulk downloads pass true.
                    await ReplaceTableRows("questionssearch", false, null, null, null, AllQuestions, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                    // Set only after the rows are stored, so a saved term goes with saved results.
                    Settings.CurrentSearchTerm = searchText;
                }
                catch (Exception e)
                {
                    General.TrackException("Error searching Question", e);
                    // The event text carries the search text and the current user's display name.
                    General.TrackEvent("Error searching Questions for '" + searchText + "' by '" + Settings.CurrentUser.DisplayName + "'.");
                    AllQuestions = null;
                }
            }
            else
            {
                Logger.Debug("Returned JSON was empty when searching for '" + searchText + "'.");
                AllQuestions = null;
            }

            Logger.Debug($"SearchQuestionsAsync -> End.");
            return AllQuestions;
        }

        /// <summary>
        /// Runs the same search and maps each row to a Questions object; a null search result
        /// becomes an empty list.
        /// </summary>
        public async Task<List<Questions>> SearchQuestionsAsQuestionsAsync(string searchText)
        {
            List<QuestionsSearch> searchQuestions = await SearchQuestionsAsync(searchText);
            return GetSearchQuestionsAsQuestions(searchQuestions);
        }

        /// <summary>
        /// Returns the stored search rows as they are, from the last successful search.
        /// </summary>
        public async Task<List<QuestionsSearch>> GetSearchQuestionsAsync()
        {
            return await conn.Table<QuestionsSearch>().ToListAsync();
        }

        public async Task<int> CountAllSearchQuestionsAsync()
        {
            return await conn.Table<QuestionsSearch>().CountAsync();
        }

        /// <summary>
        /// Reads the stored search results and maps them as in SearchQuestionsAsQuestionsAsync,
        /// without calling the server.
        /// </summary>
        public async Task<List<Questions>> GetSearchQuestionsAsQuestionsAsync()
        {
            List<QuestionsSearch> searchQuestions = await conn.Table<QuestionsSearch>().ToListAsync();
            return GetSearchQuestionsAsQuestions(searchQuestions);
        }

        /// <summary>
        /// Copies the listed fields one by one, and any Questions field not named here keeps its
        /// default, for example Category and AnsweredByCurrentUserMulti. These objects are
        /// therefore not full copies of stored questions. A null input gives an empty list.
        /// </summary>
        public List<Questions> GetSearchQuestionsAsQuestions(List<QuestionsSearch> searchQuestions)
        {
            List<Questions> result = new List<Questions>();
            if (searchQuestions != null)
            {
                foreach (QuestionsSearch qs in searchQuestions)
                {
                    Questions question = new Questions()
                    {
                        ID = qs.ID,
                        Question = qs.Question,
                        QuestionType = qs.QuestionType,
                        StartDate = qs.StartDate,
                        EndDate = qs.EndDate,
                        Priority = qs.Priority,
                        ShowAnswer = qs.ShowAnswer,
                        ImageURL = qs.ImageURL,
                        ImageUrlInboxBreaking = qs.ImageUrlInboxBreaking,
                        ImageUrlInboxHighlight = qs.ImageUrlInboxHighlight,
                        ImageUrlInbox = qs.ImageUrlInbox,
                        ImageURLResult = qs.ImageURLResult,
                        ImageCopyright = qs.ImageCopyright,
                        ImageCopyrightSmall = qs.ImageCopyrightSmall,
                        ImageCopyrightResult = qs.ImageCopyrightResult,
                        ImageURLsmallAnswers = qs.ImageURLsmallAnswers,
                        AnsweredByCurrentUser = qs.AnsweredByCurrentUser,
                        TotalComments = qs.TotalComments,
                        TotalAnswers = qs.TotalAnswers,
                        FriendsAnswers = qs.FriendsAnswers,
                        Reactions = qs.Reactions,
                        LastComment = qs.LastComment,
                        LastCommentBy = qs.LastCommentBy,
                        Popularity = qs.Popularity,
                        DraftCreatedBy = qs.DraftCreatedBy,
                        DraftCreatedByName = qs.DraftCreatedByName,
                        DraftCreatedByImage = qs.DraftCreatedByImage,
                        QuizRoundID = qs.QuizRoundID,
                        InfoText = qs.InfoText,
                        LabelText = qs.LabelText,
                        ShowQuestionTextInApp = qs.ShowQuestionTextInApp
                    };
                    result.Add(question);
                }
            }
            return result;
        }

        /// <summary>
        /// Clears the search term along with the rows, so the two stay in step.
        /// </summary>
        public async Task DeleteSearchQuestionsAsync()
        {
            Settings.CurrentSearchTerm = string.Empty;
            await ExecuteDBOperation("QuestionsSearch", "DELETE FROM questionssearch");
        }

        /// <summary>
        /// Downloads answer statistics for all questions and stores them, returning true only when
        /// the store reports a change. A call made while another is running returns false at once
        /// instead of waiting.
        /// </summary>
        public async Task<bool> RetrieveAllQuestionAnswersAsync()
        {
            Logger.Debug($"RetrieveAllQuestionAnswersAsync -> Start.");
            bool updated;

            if (Settings.OngoingDownloads.Contains("QuestionAnswers"))
            {
                updated = false;
                Logger.Debug("Download of Question Answers is already ongoing. Skipping now.");
            }
            else
            {
                // The marker is added before the request and removed at the end of this branch,
                // whatever happens inside the try.
                Settings.OngoingDownloads.Add("QuestionAnswers");

                // The last stamp is sent as LastRetrieval, formatted with the universal sortable
                // "u" pattern, which ends in Z.
                var content = await RestService.GetJSON(_questionAnswerUrl, "LastRetrieval", Settings.LastRetrievalQuestionAnswers.ToString("u"));
                if (!string.IsNullOrEmpty(content))
                {
                    Logger.Debug("Returned JSON for all QuestionAnswers has some values.");
                    try
                    {
                        IEnumerable<QuestionAnswers> AllQuestionAnswers = JsonConvert.DeserializeObject<IEnumerable<QuestionAnswers>>(content);
                        if (AllQuestionAnswers != null)
                        {
                            // An empty list counts as no update, so the stored rows and the stamp
                            // are left as they were.
                            if (AllQuestionAnswers.Count() > 0)
                            {
                                Logger.Debug("Returned JSON contains " + AllQuestionAnswers.Count().ToString() + " answers.");
                                updated = await ReplaceTableRows("questionanswers", true, null, null, AllQuestionAnswers, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                                if (updated)
                                {
                                    // Advanced only after ReplaceTableRows reports a change, so
                                    // after a failed store the next call sends the old stamp
                                    // again.
                                    Settings.LastRetrievalQuestionAnswers = DateTime.UtcNow;
                                }
                            }
                            else
                            {
                                Logger.Debug("Returned JSON with questionAnswers has no data.");
                                updated = false;
                            }
                        }
                        else
                        {
                            Logger.Debug("Returned JSON with QuestionAnswers has null data.");
                            updated = false;
                        }
                    }
                    catch (Exception e)
                    {
                        updated = false;
                        General.TrackException("Error retrieving and processing downloaded Question Answers", e);
                    }
                }
                else
                {
                    Logger.Debug("Returned JSON with QuestionAnswers is empty.");
                    updated = false;
                }

                Settings.OngoingDownloads.Remove("QuestionAnswers");
            }
            Logger.Debug($"RetrieveAllQuestionAnswersAsync -> End [{updated.ToString()}].");
            return updated;
        }

        /// <summary>
        /// Fetches answer statistics for one question without storing them. Returns null on an
        /// empty reply, a null or empty list, or a parse error, so callers cannot tell these cases
        /// apart.
        /// </summary>
        public async Task<List<QuestionAnswers>> RetrieveQuestionAnswersAsync(Guid questionID)
        {
            Logger.Debug($"RetrieveQuestionAnswersAsync -> Start ({questionID}.");
            List<QuestionAnswers> answers = null;

            var content = await RestService.GetJSON($"{_questionAnswerUrl}?questionID={questionID}");
            if (!string.IsNullOrEmpty(content))
            {
                Logger.Debug($"Returned JSON for QuestionAnswers for question {questionID} has some values.");
                try
                {
                    IEnumerable<QuestionAnswers> AllQuestionAnswers = JsonConvert.DeserializeObject<IEnumerable<QuestionAnswers>>(content);
                    if (AllQuestionAnswers != null)
                    {
                        if (AllQuestionAnswers.Count() > 0)
                        {
                            answers = (List<QuestionAnswers>)AllQuestionAnswers;
                        }
                        else
                        {
                            Logger.Debug("Returned JSON with questionAnswers has no data.");
                        }
                    }
                    else
                    {
                        Logger.Debug("Returned JSON with QuestionAnswers has null data.");
                    }
                }
                catch (Exception e)
                {
                    General.TrackException("Error retrieving and processing downloaded Question Answers for single question", e);
                }
            }
            else
            {
                Logger.Debug("Returned JSON with QuestionAnswers is empty.");
            }

            Logger.Debug($"RetrieveQuestionAnswersAsync -> End [{questionID}].");
            return answers;
        }

        /// <summary>
        /// Counts every stored answer row, across all questions.
        /// </summary>
        private async Task<int> CountAllQuestionAnswersAsync()
        {
            var result = await conn.Table<QuestionAnswers>().CountAsync();

            return result;
        }

        /// <summary>
        /// Sorted by OptionID so the rows come back in option order, lowest ID first.
        /// </summary>
        public List<QuestionAnswers> GetAllQuestionAnswers(Guid QuestionID)
        {
            lock (CollisionLock)
                return _connSync.Table<QuestionAnswers>().Where(qa => qa.QuestionID == QuestionID).OrderBy(qa => qa.OptionID).ToList();
        }

        public async Task<List<QuestionAnswers>> GetAllQuestionAnswersAsync(Guid QuestionID)
        {
            var result = await conn.Table<QuestionAnswers>().Where(qa => qa.QuestionID == QuestionID).OrderBy(qa => qa.OptionID).ToListAsync();

            return result;
        }

        /// <summary>
        /// Single-choice post with no free text and no multi text; that empty multi text later
        /// selects the single-answer path for question conditions.
        /// </summary>
        public async Task<IEnumerable<QuestionAnswers>> PostQuestionAnswerAsync(Guid questionID, int answer, bool hasReadInfoText = false)
        {
            return await this.PostQuestionAnswerAsync(questionID, answer, string.Empty, string.Empty, hasReadInfoText);
        }

        /// <summary>
        /// Multi-answer post: -1 fills the numeric answer, and the text carries the choices.
        /// </summary>
        public async Task<IEnumerable<QuestionAnswers>> PostQuestionMultiAnswerAsync(Guid questionID, string multiAnswerText, bool hasReadInfoText)
        {
            return await this.PostQuestionAnswerAsync(questionID, -1, string.Empty, multiAnswerText, hasReadInfoText);
        }

        /// <summary>
        /// Posts one answer and, on success, stores and returns the server's new answer statistics
        /// for that question. Returns null when offline, when the server reports failure or when
        /// anything throws. The offline check comes before any tracking, so no answered event is
        /// logged then.
        /// </summary>
        public async Task<IEnumerable<QuestionAnswers>> PostQuestionAnswerAsync(Guid questionId, int answer, string freeText, string multiAnswerText, bool hasReadInfoText)
        {
            Logger.Debug($"PostQuestionAnswerAsync -> Start.");
            IEnumerable<QuestionAnswers> allAnswers = null;

            if (!CrossConnectivity.Current.IsConnected)
            {
                Logger.Info($"Could not store answer {answer} for question '{questionId}' because device is not connected to internet.");
            }
            else
            {
                Logger.Debug($"QuestionID: {questionId}. Answer: {answer}. Free Text: {freeText}. MultiAnswer: {multiAnswerText}.");
                General.TrackEvent("QuestionAnswered");
                // The null-conditional call skips the event when no analytics service is
                // registered.
                Xamarin.Forms.DependencyService.Get<IFirebaseAnalyticsService>()?.LogEvent("lannevia_question_answered");
                try
                {
                    // LastRetrievalQuestionAnswers is sent with the answer, but the local stamp is
                    // not changed here.
                    var results = await RestService.PostJSON(_questionAnswerUrl, new QuestionAnswer() { QuestionID = questionId, Answer = answer, AnswerText = freeText, AnswerMultiple = multiAnswerText, LastRetrieval = Settings.LastRetrievalQuestionAnswers, HasReadInfoText = hasReadInfoText });
                    Logger.Debug($"Posted Answer to server: {results.IsSuccessStatusCode}.");
                    if (results.IsSuccessStatusCode)
                    {
                        // A null body would make the loop below throw, which ends in the catch
                        // with a null result.
                        allAnswers = JsonConvert.DeserializeObject<IEnumerable<QuestionAnswers>>(await results.Content.ReadAsStringAsync());
                        foreach (QuestionAnswers qa in allAnswers)
                        {
                            Logger.Debug($"{qa.OptionID} of {allAnswers.Count()}: {qa.VotesPercent} %.");
                        }
                        // The posted answer values are passed on so that the local question
                        // records what the user chose.
                        await UpdateInternalTablesWithNewQuestionAnswers(allAnswers, questionId, answer, multiAnswerText);
                        Logger.Debug($"Updated internal table with {allAnswers.Count()} answers.");
                    }
                    else
                    {
                        Logger.Debug($"Error posting question answer to server: {results.StatusCode}");
                    }
                }
                catch (Exception e)
                {
                    General.TrackException("Error storing answer", e);
                    allAnswers = null;
                }
            }
            Logger.Debug($"PostQuestionAnswerAsync -> End.");

            return allAnswers;
        }

        /// <summary>
        /// Rewrites the local state of one question after an answer: its answer rows are replaced
        /// with the server's, its answer fields are set, and its conditions are updated. It returns
        /// true on every path that finishes, so failures show only as exceptions from the calls.
        /// </summary>
        private async Task<bool> UpdateInternalTablesWithNewQuestionAnswers(IEnumerable<QuestionAnswers> allAnswers, Guid questionId, int answeredByCurrentUser, string answeredByCurrentUserMulti)
        {
            // QuestionAnswers
            string sql = $"DELETE FROM questionanswers WHERE [QuestionID] = '{questionId.ToString()}'";
            // The delete runs first, so options missing from the new set do not linger; the Guid
            // goes into the SQL in its standard string form.
            await ExecuteDBOperation("QuestionAnswers", sql);

            // Passes false, while the bulk download passes true after fetching the rows of every
            // question.
            await ReplaceTableRows("questionanswers", false, null, null, allAnswers, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

            // Update Question
            Questions q = await GetQuestionAsync(questionId);
            if (q != null)
            {
                Logger.Debug($"Updating internal question '{q.Question}' with new count of total answers.");
                // The answer rows hold percentages, not counts, so a first answer of the user
                // adds one to the question's count of answers.
                q.TotalAnswers += q.AnsweredByCurrentUser == null ? 1 : 0;
                // Overwrites any earlier choice; for a multi answer this becomes -1 and the multi
                // text holds the choices.
                q.AnsweredByCurrentUser = answeredByCurrentUser;
                q.AnsweredByCurrentUserMulti = answeredByCurrentUserMulti;
                await conn.UpdateAsync(q);
            }

            // Update QuestionConditions
            if (answeredByCurrentUserMulti == string.Empty)
            {
                // A single answer passes its number as text, for example 2 becomes "2"; a multi
                // answer passes its text unchanged.
                await UpdateQuestionConditionsAsync(questionId, answeredByCurrentUser.ToString());
            }
            else
            {
                await UpdateQuestionConditionsAsync(questionId, answeredByCurrentUserMulti);
            }

            return true;
        }

        /// <summary>
        /// Downloads all question options and stores them. Unlike the answer download, a call that
        /// finds one already running polls every 500 ms until the marker is gone, then returns
        /// false without looking at the other call's result.
        /// </summary>
        public async Task<bool> RetrieveAllQuestionOptionsAsync()
        {
            Logger.Debug($"RetrieveAllQuestionOptionsAsync -> Start.");
            bool updated;

            if (Settings.OngoingDownloads.Contains("QuestionOptions"))
            {
                updated = false;
                Logger.Debug("Download of Question Options is already ongoing. Wait.");
                // Waits with no time limit and ends only when the other call removes its marker.
                while (Settings.OngoingDownloads.Contains("QuestionOptions"))
                {
                    await Task.Delay(500);
                }
            }
            else
            {
                Settings.OngoingDownloads.Add("QuestionOptions");

                // No LastRetrieval value is sent, so the full option list is requested each time.
                var content = await RestService.GetJSON(_questionOptionsUrl);
                if (!string.IsNullOrEmpty(content))
                {
                    try
                    {
                        IEnumerable<QuestionOptions> AllQuestionOptions = JsonConvert.DeserializeObject<IEnumerable<QuestionOptions>>(content);
                        if (AllQuestionOptions != null)
                        {
                            // An empty list leaves the stored options and
                            // LastRetrievalQuestionOptions unchanged, and the raw reply is logged.
                            if (AllQuestionOptions.Any())
                            {
                                updated = await ReplaceTableRows("questionoptions", true, null, AllQuestionOptions, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                                if (updated)
                                {
                                    Settings.LastRetrievalQuestionOptions = DateTime.UtcNow;
                                }
                            }
                            else
                            {
                                Logger.Debug("Returned JSON with QuestionOptions has no data: '" + content + "'");
                                updated = false;
                            }
                        }
                        else
                        {
                            Logger.Debug("Returned JSON with QuestionOptions has null data.");
                            updated = false;
                        }
                    }
                    catch (Exception e)
                    {
                        updated = false;
                        General.TrackException("Error retrieving and processing downloaded Question Options", e);
                    }
                }
                else
                {
                    updated = false;
                }

                // Removing the marker also releases any call waiting in the loop above.
                Settings.OngoingDownloads.Remove("QuestionOptions");
            }
            Logger.Debug($"RetrieveAllQuestionOptionsAsync -> End [{updated.ToString()}].");
            return updated;
        }
    }
}
