using LanneVia.Helpers;
using static LanneVia.Data.RestClasses;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanneVia.Data
{
    public partial class ConnectionManager
    {
        /// <summary>
        /// Retrieve the possible answer options of a specific question.
        /// </summary>
        /// <returns>The question options async.</returns>
        /// <param name="questionID">Question I.</param>
        public async Task<List<QuestionOptions>> RetrieveQuestionOptionsAsync (Guid questionID)
        {
            List<QuestionOptions> options = null;

            Logger.Debug ($"RetrieveQuestionOptionsAsync ({ questionID }) -> Start.");

            // Call the REST method
            Dictionary<string, string> Parameters = new Dictionary<string, string> ();
            Parameters.Add ("QuestionID", questionID.ToString ());
            var content = await RestService.GetJSON (_questionOptionsUrl, Parameters);

            if (!string.IsNullOrEmpty (content))
            {
                try
                {
                    IEnumerable<QuestionOptions> AllOptions = JsonConvert.DeserializeObject<IEnumerable<QuestionOptions>> (content);

                    if (AllOptions != null)
                    {
                        // The cast relies on Json.NET materialising IEnumerable<T> as a List<T>; a
                        // different runtime type would throw here and be logged by the catch
                        // below, leaving the result null.
                        options = (List<QuestionOptions>)AllOptions;

                        Logger.Debug ($"Retrieved { options.Count } options for question '{ questionID }'.");
                    }
                    else
                    {
                        Logger.Debug ("Returned JSON with QuestionOptions has null data.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug ($"Error retrieving options for question { questionID }: { ex.Message }");
                }
            }
            else
            {
                Logger.Debug ($"Returned JSON is empty.");
            }

            Logger.Debug ($"RetrieveQuestionOptionsAsync -> End [{ questionID }].");
            // Null means the request returned nothing, the JSON was null or parsing failed;
            // callers cannot tell these cases apart.
            return options;
        }


        /// <summary>
        /// Returns one particular question option.
        /// </summary>
        /// <returns>The question option async.</returns>
        /// <param name="questionId">Question identifier.</param>
        /// <param name="optionID">Option identifier.</param>
        public async Task<QuestionOptions> GetQuestionOptionAsync (Guid questionId, int optionID)
        {
            return await conn.Table<QuestionOptions> ().Where (qo => qo.QuestionID == questionId && qo.OptionID == optionID).FirstOrDefaultAsync ();
        }


        /// <summary>
        /// Gets all question options synchroneously
        /// </summary>
        /// <returns>The all question options.</returns>
        /// <param name="questionID">Question I.</param>
        public List<QuestionOptions> GetAllQuestionOptions (Guid questionID)
        {
            lock (CollisionLock)
            {
                return _connSync.Table<QuestionOptions> ().Where (qo => qo.QuestionID == questionID).OrderBy (qo => qo.OptionID).ToList ();
            }
        }


        /// <summary>
        /// Returns the full set of options for a particular question.
        /// </summary>
        /// <returns>List of Question Options.</returns>
        /// <param name="QuestionID">Question ID for option should belong to.</param>
        public async Task<List<QuestionOptions>> GetAllQuestionOptionsAsync (Guid QuestionID)
        {
            return await conn.Table<QuestionOptions> ().Where (qo => qo.QuestionID == QuestionID).OrderBy (qo => qo.OptionID).ToListAsync ();
        }


        /// <summary>
        /// Counts the all question options.
        /// </summary>
        /// <returns>The all question options async.</returns>
        public async Task<int> CountallQuestionOptionsAsync ()
        {
            return await conn.Table<QuestionOptions> ().CountAsync ();
        }


        /// <summary>
        /// Downloads all the comments and changes stored in the local SqlLite database.
        /// </summary>
        public async Task<bool> RetrieveAllQuestionCommentsAsync ()
        {
            return await RetrieveAllQuestionCommentsAsync (Guid.Empty);
        }


        /// <summary>
        /// Downloads  all the comments and changes relating to one particular question.
        /// </summary>
        /// <param name="questionId"> Question for which Comments are to be downloaded. </param>
        /// <param name="commentId"> Comment for which Comments are to be downloaded. </param>
        public async Task<bool> RetrieveAllQuestionCommentsAsync (Guid questionId, Guid commentId = new Guid ())
        {
            bool updated;

            Logger.Debug ($"RetrieveAllQuestionCommentsAsync -> Start.");

            // First check that ongoing downloads do not exist
            if (Settings.OngoingDownloads.Contains ("QuestionComments"))
            {
                updated = false;
                Logger.Debug ($"Downloading QuestionComments is already ongoing. Wait.");

                // This polls every 500 ms with no timeout, so if the marker is never removed every
                // later caller waits forever.
                while (Settings.OngoingDownloads.Contains ("QuestionComments"))
                {
                    await Task.Delay (500);
                }
            }
            else
            {
                // Set terminator as downloading started
                Settings.OngoingDownloads.Add ("QuestionComments");

                // Call the REST method
                Dictionary<string, string> Parameters = new Dictionary<string, string> ();

                if (questionId != Guid.Empty)
                {
                    Parameters.Add ("QuestionID", questionId.ToString ());
                    Logger.Debug ($"Supply QuestionID '" + questionId.ToString () + "' as parameter to server.");
                }
                else
                {
                    Logger.Debug ($"No Question ID supplied so retrieve all comments for all questions.");
                }

                if (commentId != Guid.Empty)
                {
                    Parameters.Add ("CommentID", commentId.ToString ());
                    Logger.Debug ($"Supply CommentID '" + commentId.ToString () + "' as parameter to server.");
                }

                var content = await RestService.GetJSON (_questionCommentsUrl, Parameters);

                if (!string.IsNullOrEmpty (content))
                {
                    try
                    {
                        IEnumerable<QuestionComments> AllComments = JsonConvert.DeserializeObject<IEnumerable<QuestionComments>> (content);

                        if (AllComments != null)
                        {
                            if (AllComments.Count () > 0)
                            {
                                Logger.Debug ($"Retrieved " + AllComments.Count ().ToString () + " comments from Server.");

                                // Guid.Empty means the whole comment set was requested. Rows are
                                // upserted and none are deleted, so comments removed on the server
                                // stay in the local table.
                                if (questionId == Guid.Empty)
                                {
                                    // All questions were downloaded, replace everything
                                    foreach (var comment in AllComments)
                                    {
                                        await conn.InsertOrReplaceAsync (comment).ConfigureAwait (false);
                                    }
                                }
                                else
                                {
                                    // Replace all comments for a particular question
                                    string sqlCommand = "DELETE FROM questioncomments WHERE [QuestionID] = '" + questionId.ToString () + "'";

                                    await ExecuteDBOperation ("QuestionComments", sqlCommand);

                                    await ReplaceTableRows ("questioncomments", false, null, null, null, null, AllComments);
                                }

                                updated = true;
                                // The timestamp is set only when at least one comment arrived; an
                                // empty or null response leaves it unchanged.
                                Settings.LastRetrievalComments = DateTime.UtcNow;
                            }
                            else
                            {
                                Logger.Debug ($"Returned JSON with QuestionComments has no data.");

                                updated = false;
                            }
                        }
                        else
                        {
                            Logger.Debug ($"Returned JSON with QuestionComments has null data.");

                            updated = false;
                        }

                        // This runs after any successful parse, even when no rows were written,
                        // and with Guid.Empty when all comments were requested.
                        await App.dbConnectionManager.SetQuestionDate (questionId, DateTime.UtcNow);
                    }
                    catch (Exception ex)
                    {
                        General.TrackException ("Error retrieving and processing downloaded Comments", ex);
                        updated = false;
                    }
                }
                else
                {
                    updated = false;
                }

                // Reset terminator as downloading complete
                Settings.OngoingDownloads.Remove ("QuestionComments");
            }

            Logger.Debug ($"RetrieveAllQuestionCommentsAsync -> End [" + updated.ToString () + "].");

            return updated;
        }


        public async Task<List<QuestionCommentsFromUser>> RetrieveAllQuestionCommentsFromUserAsync (Guid targetUserID)
        {
            IEnumerable<QuestionCommentsFromUser> comments;

            Logger.Debug ($"RetrieveAllQuestionCommentsFromUserAsync -> Start.");

            // Call the REST method
            Dictionary<string, string> Parameters = new Dictionary<string, string> ();
            Parameters.Add ("TargetUserID", targetUserID.ToString ());

            Logger.Debug ($"Supply TargetUserID '" + targetUserID + "' as parameter to server.");

            var content = await RestService.GetJSON (_questionCommentsUrl, Parameters);

            if (!string.IsNullOrEmpty (content))
            {
                try
                {
                    comments = JsonConvert.DeserializeObject<IEnumerable<QuestionCommentsFromUser>> (content);

                    if (comments != null)
                    {
                        if (comments.Count () > 0)
                        {
                            Logger.Debug ($"Retrieved " + comments.Count ().ToString () + " comments from Server.");

                        }
                        else
                        {
                            Logger.Debug ($"Returned JSON with QuestionCommentsFromUser has no data.");
                        }
                    }
                    else
                    {
                        Logger.Debug ($"Returned JSON with QuestionCommentsFrom has null data.");
                    }
                }
                catch (Exception ex)
                {
                    General.TrackException ("Error retrieving and processing downloaded CommentsFromUser", ex);
                    comments = null;
                }
            }
            else
            {
                comments = null;
            }

            Logger.Debug ($"GetAllQuestionCommentsFromAsync -> End.");

            // The cast relies on Json.NET materialising IEnumerable<T> as a List<T>; null comes
            // back as null. Nothing is written to the local database.
            return (List<QuestionCommentsFromUser>)comments;
        }



        /// <summary>
        /// Counts all the question comments.
        /// </summary>
        /// <returns>The all question comments async.</returns>
        public async Task<int> CountAllQuestionCommentsAsync ()
        {
            return await conn.Table<QuestionComments> ().CountAsync ();
        }


        /// <summary>
        /// Returns the full set of comments for a particular question.
        /// </summary>
        /// <returns>List of Question Comments.</returns>
        /// <param name="QuestionID">Question ID for comment should belong to.</param>
        /// <param name="createdAfter">If comments after a given date should only be returned. </param>
        public List<QuestionComments> GetAllQuestionComments (Guid QuestionID, DateTime createdAfter)
        {
            lock (CollisionLock)
            {
                // The comparison is strictly greater, so a comment created exactly at createdAfter
                // is excluded. Results are oldest first.
                return _connSync.Table<QuestionComments> ().Where (qc => qc.QuestionID == QuestionID && qc.CreationDate > createdAfter).OrderBy (qc => qc.CreationDate).ToList ();
            }
        }


        /// <summary>
        /// Returns the full set of comments for a particular question.
        /// </summary>
        /// <returns>List of Question Comments.</returns>
        /// <param name="QuestionID">Question ID for comment should belong to.</param>
        /// <param name="createdAfter">If comments after a given date should only be returned. </param>
        public async Task<List<QuestionComments>> GetAllQuestionCommentsAsync (Guid QuestionID, DateTime createdAfter)
        {
            return await conn.Table<QuestionComments> ().Where (qc => qc.QuestionID == QuestionID && qc.CreationDate > createdAfter).OrderBy (qc => qc.CreationDate).ToListAsync ();
        }


        /// <summary>
        /// onlyFromMyFriends takes precedence when both flags are true. The "not from friends"
        /// branch also leaves out the current user's own comments. Results are newest first, at
        /// most maxCount.
        /// </summary>
        public async Task<List<QuestionComments>> GetLatestQuestionCommentsAsync (int maxCount, bool onlyFromMyFriends, bool onlyNotFromMyFriends = false)
        {
            List<QuestionComments> comments;

            if (onlyFromMyFriends)
            {
                // Retrieve all friends of user
                var allMyFriends = await GetAllFriendsGuidsAsync ();

                // The friend list is captured in the query so SQLite-net can translate Contains
                // into an IN clause.
                comments = await conn.Table<QuestionComments> ()
                                                       .Where (q => allMyFriends.Contains (q.UserID))
                                                       .OrderByDescending (qc => qc.CreationDate)
                                                       .Take (maxCount)
                                                       .ToListAsync ();
            }
            else if (onlyNotFromMyFriends)
            {
                // Retrieve all friends of user
                var allMyFriends = await GetAllFriendsGuidsAsync ();

                comments = await conn.Table<QuestionComments> ()
                                                       .Where (q => !allMyFriends.Contains (q.UserID) && (q.UserID != Settings.UserGUID))
                                                       .OrderByDescending (qc => qc.CreationDate)
                                                       .Take (maxCount)
                                                       .ToListAsync ();
            }
            else
            {
                comments = await conn.Table<QuestionComments> ().OrderByDescending (qc => qc.CreationDate).Take (maxCount).ToListAsync ();
            }

            return comments;
        }


        public QuestionComments GetQuestionComment (Guid CommentID)
        {
            lock (CollisionLock)
            {
                return _connSync.Table<QuestionComments> ().FirstOrDefault (qc => qc.CommentID == CommentID);
            }
        }


        public async Task<QuestionComments> GetQuestionCommentAsync (Guid CommentID)
        {
            return await conn.Table<QuestionComments> ().Where (qc => qc.CommentID == CommentID).FirstOrDefaultAsync ();
        }



        /// <summary>
        /// Changes a user reaction to a comment locally and in the local DB.
        /// </summary>
        /// <param name="CommentID">Comment ID.</param>
        /// <param name="Reaction">Reaction.</param>
        public async Task SaveQuestionCommentReactionAsync (Guid CommentID, string Reaction)
        {
            var selectedComment = await conn.Table<QuestionComments> ().Where (qc => qc.CommentID == CommentID).FirstOrDefaultAsync ();

            if (selectedComment != null)
            {
                // The old reaction is saved before it is cleared so that picking the same reaction
                // again works as a toggle. For example, MyReaction "Like" with Likes 5 and "Like"
                // picked gives Likes 4 and MyReaction null.
                string myPreviousReaction = selectedComment.MyReaction;

                // The first switch removes the old reaction's count. The second one adds the new
                // reaction. Picking "Like" over "Angry" gives Angry - 1 and Likes + 1.
                if (selectedComment.MyReaction != null)
                {
                    switch (selectedComment.MyReaction)
                    {
                        case "Like":
                            selectedComment.Likes--;
                            break;

                        case "Excited":
                            selectedComment.Excited--;
                            break;

                        case "Dislike":
                            selectedComment.Dislikes--;
                            break;

                        case "Laughing":
                            selectedComment.Laughing--;
                            break;

                        case "Angry":
                            selectedComment.Angry--;
                            break;

                        case "Bored":
                            selectedComment.Bored--;
                            break;

                    }

                    selectedComment.MyReaction = null;
                }

                // An unknown reaction string is still stored in MyReaction, but no counter
                // changes.
                if (myPreviousReaction != Reaction)
                {
                    selectedComment.MyReaction = Reaction;

                    switch (Reaction)
                    {
                        case "Like":
                            selectedComment.Likes++;
                            break;

                        case "Excited":
                            selectedComment.Excited++;
                            break;

                        case "Dislike":
                            selectedComment.Dislikes++;
                            break;

                        case "Laughing":
                            selectedComment.Laughing++;
                            break;

                        case "Angry":
                            selectedComment.Angry++;
                            break;

                        case "Bored":
                            selectedComment.Bored++;
                            break;
                    }
                }

                // This changes only the local row; the server is not contacted here.
                await conn.UpdateAsync (selectedComment);
            }
        }



        /// <summary>
        /// A reaction is posted as a comment whose text is the reaction name. It has no comment ID,
        /// no question ID and an empty tag list, so the question is found later through the parent
        /// comment.
        /// </summary>
        public async Task<IEnumerable<QuestionComments>> PostQuestionCommentReactionAsync (Guid? parentCommentID, string Reaction)
        {
            return await PostQuestionCommentAsync (null, null, parentCommentID, Reaction, string.Empty);
        }


        /// <summary>
        /// Add new Comment from user to server and also store in local database.
        /// </summary>
        public async Task<List<QuestionComments>> PostQuestionCommentAsync (Guid? commentID = null, Guid? questionID = null, Guid? parentCommentID = null, string comment = null, string taggedUserIDs = null)
        {
            Logger.Debug ($"PostQuestionCommentAsync -> Start.");

            List<QuestionComments> allComments = null;

            // Without a connection nothing is sent and null is returned.
            if (await ConnectivityCheck.IsConnectedAsync ())
            {
                try
                {
                    var item = new QuestionComment ();
                    item.CommentID = commentID;
                    item.QuestionID = questionID;
                    item.ParentCommentID = parentCommentID;
                    item.Comment = comment;
                    item.TaggedUsersList = taggedUserIDs;

                    Logger.Debug ("Posting new comment to server.");
                    Logger.Debug ("Tagged Users: '" + taggedUserIDs + "'.");

                    HttpResponseMessage response = await RestService.PostJSON (_questionCommentsUrl, item);

                    Logger.Debug ("Checking Result code of returned data.");
                    if (response.IsSuccessStatusCode)
                    {
                        Logger.Debug ("Comment posted to server successfully.");

                        allComments = JsonConvert.DeserializeObject<List<QuestionComments>>((await response.Content.ReadAsStringAsync ()));

                        if (allComments != null)
                        {
                            if (allComments.Count () > 0)
                            {
                                Logger.Debug ($"Question has now " + allComments.Count ().ToString () + " comments.");


                                // The response does not carry the question ID back, so it is
                                // looked up locally through the parent comment, or else through
                                // the posted comment's own ID.
                                if (questionID == null)
                                {
                                    Logger.Debug ($"Find out Question ID of comment.");

                                    if (parentCommentID != (Guid?)null)
                                    {
                                        // It was an answer to a comment
                                        var parentcomment = await conn.Table<QuestionComments> ().Where (qc => qc.CommentID == (Guid)parentCommentID).FirstOrDefaultAsync ();
                                        // If the parent comment is not stored locally, this
                                        // throws; the catch below logs it and null is returned.
                                        questionID = parentcomment.QuestionID;
                                    }
                                    else
                                    {
                                        // It was a direct comment to a question
                                        var ownComment = await conn.Table<QuestionComments> ().Where (qc => qc.CommentID == (Guid)commentID).FirstOrDefaultAsync ();
                                        questionID = ownComment.QuestionID;
                                    }

                                    Logger.Debug ($"QuestionID for comment '" + parentCommentID.ToString() + " is '" + questionID.ToString() + "'.");
                                }

                                // The response holds the question's full comment set, so the local
                                // rows for that question are deleted and then rebuilt from it.
                                string sqlCommand = "DELETE FROM questioncomments WHERE [QuestionID] = '" + questionID.ToString () + "'";
                                await ExecuteDBOperation ("QuestionComments", sqlCommand);

                                await ReplaceTableRows ("questioncomments", false, null, null, null, null, allComments);

                                // The first returned comment is passed on as the latest one, so
                                // this depends on the server returning newest first.
                                var lqc = allComments.First ();

                                if (await UpdateQuestionAsync ((Guid)questionID, allComments.Count (), lqc))
                                {
                                    Logger.Debug ($"Updated Questions Table. Total Comments: " + allComments.Count ().ToString () + ". Last Comment by " + lqc.UserName + ".");
                                }
                                else
                                {
                                    Logger.Debug ("Could not update questions table.");
                                }

                                await App.dbConnectionManager.SetQuestionDate ((Guid)questionID, DateTime.UtcNow, DateTime.UtcNow);

                            }
                            else
                            {
                                Logger.Debug ($"No Comments were returned for current question....??");
                            }
                        }
                        else
                        {
                            Logger.Debug ($"Returned JSON with all QuestionComments has null data.");
                        }

                    }
                    else
                    {
                        allComments = null;
                        Logger.Debug ("Comment was not posted to server. Return code: " + response.StatusCode.ToString ());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug ("Error saving new comment: " + ex.Message);

                    allComments = null;
                    General.TrackException ("Error storing comment", ex);
                }
            }
            else
            {
                allComments = null;
                Logger.Debug ("Device is not connected to network.");
            }

            Logger.Debug ($"PostQuestionCommentAsync -> End.");

            return allComments;
        }


        /// <summary>
        /// Retrieves the conditions that are assigned to all questions.
        /// If a user fullfills any of these conditions the question will be hidden.
        /// </summary>

        public async Task<bool> RetrieveAllQuestionConditionsAsync ()
        {
            Logger.Debug ($"RetrieveAllQuestionConditionsAsync -> Start.");

            bool updated;

            // First check that ongoing downloads do not exist
            if (Settings.OngoingDownloads.Contains ("QuestionConditions"))
            {
                // As with comments, a waiting caller reports false and polls with no timeout until
                // the running download finishes.
                updated = false;
                Logger.Debug ($"Download of QuestionConditions is already ongoing. Wait.");

                while (Settings.OngoingDownloads.Contains ("QuestionConditions"))
                {
                    await Task.Delay (500);
                }
            }
            else
            {
                // Set terminator as downloading started
                Settings.OngoingDownloads.Add ("QuestionConditions");

                var content = await RestService.GetJSON (_questionConditionsUrl);

                if (!string.IsNullOrEmpty (content))
                {
                    try
                    {
                        IEnumerable<QuestionConditions> AllQuestionConditions = JsonConvert.DeserializeObject<IEnumerable<QuestionConditions>> (content);

                        if (AllQuestionConditions != null)
                        {
                            if (AllQuestionConditions.Count () > 0)
                            {
                                // The true argument appears to make this call replace the whole
                                // conditions table; an empty response skips it, so the old
                                // conditions stay.
                                await ReplaceTableRows ("questionconditions", true, null, null, null, null, null, AllQuestionConditions);

                                updated = true;
                            }
                            else
                            {
                                Logger.Debug ($"Returned JSON with QuestionConditions has no data: '" + content + "'");

                                updated = false;
                            }
                        }
                        else
                        {
                            Logger.Debug ($"Returned JSON with QuestionConditions has null data.");

                            updated = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        General.TrackException ("Error retrieving and processing downloaded Question Conditions", ex);

                        updated = false;
                    }
                }
                else
                {
                    updated = false;
                }

                // Reset terminator as downloading complete
                Settings.OngoingDownloads.Remove ("QuestionConditions");
            }

            Logger.Debug ($"RetrieveAllQuestionConditionsAsync -> End [" + updated.ToString () + "].");

            return updated;
        }

        /// <summary>
        /// Update Question Conditions based on the answer of the last user question.
        /// </summary>
        /// <returns>True if the any question conditions were removed, false if not.</returns>
        /// <param name="questionID">Question id of last question answered.</param>
        /// <param name="selectedOptions">Selected option of last question answered.</param>

        public async Task<bool> UpdateQuestionConditionsAsync (Guid questionID, string selectedOptions)
        {
            // The result reports whether any condition refers to the answered question, not
            // whether a condition was actually removed.
            bool questionFound = false;

            // The conditions are loaded once, so rows deleted inside the loop may still be
            // visited. Deleting rows that are already gone does no harm.
            List<QuestionConditions> allQuestionConditions = await conn.Table<QuestionConditions> ().ToListAsync ();

            foreach (QuestionConditions qc in allQuestionConditions)
            {
                if (qc.QuestionConditionID == questionID)
                {
                    questionFound = true;

                    string[] individualselectedOptions;

                    // selectedOptions is a semicolon-separated list of option numbers such as
                    // "2;4". A non-numeric entry makes Convert.ToInt32 throw, and this method does
                    // not catch it.
                    individualselectedOptions = selectedOptions.Split (new[] { ';' });

                    foreach (string optionText in individualselectedOptions)
                    {
                        int selectedOption = Convert.ToInt32 (optionText);

                        // -1 means any answer meets the condition. Meeting it deletes every
                        // condition of the dependent question, which makes that question visible.
                        if (qc.QuestionConditionAnswer == selectedOption || qc.QuestionConditionAnswer == -1)
                        {
                            Logger.Debug ($"Remove all conditions to enable question '" + qc.QuestionID.ToString () + "' because user answered question '" + qc.QuestionConditionID.ToString () + "' with option '" + qc.QuestionConditionAnswer.ToString () + "'.");

                            string sqlCommand;
                            sqlCommand = "DELETE FROM questionconditions WHERE [QuestionID] = '" + qc.QuestionID.ToString () + "'";
                            await ExecuteDBOperation ("QuestionConditions", sqlCommand);

                            // Condition met, exit loop
                            break;
                        }
                        else
                        {
                            Logger.Debug ($"Keep Condition '" + qc.ConditionID.ToString () + "' to hide question '" + qc.QuestionID.ToString () + "' because user answered question '" + qc.QuestionConditionID.ToString () + "' with option '" + selectedOption.ToString () + "' instead of '" + qc.QuestionConditionAnswer.ToString () + "'.");
                        }
                    }
                }
            }

            return questionFound;
        }


        public async Task<QuestionConditions> GetQuestionConditionAsync (Guid questionId)
        {
            // This returns one condition out of possibly several, with no defined order.
            return (await conn.Table<QuestionConditions> ().Where (x => x.QuestionConditionID == questionId).ToListAsync ()).FirstOrDefault ();
        }


        public async Task<List<QuestionConditions>> GetQuestionConditionsAsync (Guid questionId)
        {
            return await conn.Table<QuestionConditions> ().Where (x => x.QuestionConditionID == questionId).ToListAsync ();
        }


        /// <summary>
        /// Returns all questions that meet the criteria required for hiding them.
        /// </summary>
        /// <returns>List of the IDs of all hidden questions.</returns>

        public List<Guid> GetQuestionsToHide ()
        {
            List<QuestionConditions> questionConditions;

            lock (CollisionLock)
            {
                questionConditions = _connSync.Table<QuestionConditions> ().ToList ();
            }

            // Any remaining condition hides its question; Distinct makes each question appear once
            // even when it has several conditions.
            List<Guid> questionsToHide = questionConditions.Select (q => q.QuestionID).Distinct ().ToList ();

            return questionsToHide;
        }


        public async Task<List<Guid>> GetQuestionsToHideAsync ()
        {
            var allConditions = await conn.Table<QuestionConditions> ().ToListAsync ();

            var questionsToHide = allConditions.Select (q => q.QuestionID).Distinct ().ToList ();

            return questionsToHide;
        }


        /// <summary>
        /// Gets the number of question conditions.
        /// </summary>
        /// <returns>The question conditions count.</returns>

        public async Task<int> CountallQuestionConditionsAsync ()
        {
            return await conn.Table<QuestionConditions> ().CountAsync ();
        }

        /// <summary>
        /// Retrieve the full set of friends and user from the server.
        /// </summary>

        public async Task<bool> RetrieveAllFriendsAndUserAsync ()
        {
            Logger.Debug ($"RetrieveAllFriendsAndUserAsync -> Start.");

            bool updated;

            // First check that ongoing downloads do not exist
            if (Settings.OngoingDownloads.Contains ("FriendsAndUsers"))
            {
                updated = false;
                Logger.Debug ($"Download of Friends and Users is already ongoing. Skipping now.");
            }
            else
            {
                // Set terminator as downloading started
                Settings.OngoingDownloads.Add ("FriendsAndUsers");

                // Call the REST method to retrieve all updated users.
                var content = await RestService.GetJSON (_friendsUrl);

                if (!string.IsNullOrEmpty (content))
                {
                    try
                    {
                        IEnumerable<User> AllUsersFromServer = JsonConvert.DeserializeObject<IEnumerable<User>> (content);

                        // A JSON "null" body gives a null collection, so Count throws; the catch
                        // reports it and returns false.
                        Logger.Debug ("Retrieved " + AllUsersFromServer.Count ().ToString () + " friends and user from Server.");

                        await syncUserTable (AllUsersFromServer);

                        Settings.LastRetrievalFriends = DateTime.UtcNow;

                        updated = true;
                    }
                    catch (Exception ex)
                    {
                        updated = false;
                        General.TrackException ("Error retrieving and processing downloaded Friends", ex);
                    }
                }
                else
                {
                    Logger.Debug ($"Returned JSON of RetrieveAllFriendsAndUserAsync is empty. Nothing to do.");

                    updated = false;
                }

                // Reset terminator as downloading complete
                Settings.OngoingDownloads.Remove ("FriendsAndUsers");
            }

            Logger.Debug ($"RetrieveAllFriendsAndUserAsync -> End [" + updated.ToString () + "].");

            return updated;
        }


        /// <summary>
        /// Synchronize all retrieved users with local sqlite database.
        /// </summary>
        /// <returns>The user table.</returns>
        /// <param name="AllUsersFromServer">All users from server.</param>

        async Task<bool> syncUserTable (IEnumerable<User> AllUsersFromServer)
        {
            // Server users are upserted first. Then every local user missing from the server list,
            // except the current user, is deleted.
            Logger.Debug ($"Sync {AllUsersFromServer.Count ()} retrieved users with internal database.");

            // Replace all users in local database
            foreach (var u in AllUsersFromServer)
            {
                await conn.InsertOrReplaceAsync (u);
            }


            // Start with a check whether somebody was de-friended
            var AllUsersInternal = await GetAllUsersAsync ();

            Logger.Debug ("Check whether some of currently " + AllUsersInternal.Count ().ToString () + " internal friends are un-friended.");

            foreach (var localUser in AllUsersInternal)
            {
                // The current user's row is never deleted; it only refreshes the Settings copy.
                if (localUser.UserID == Settings.UserGUID)
                {
                    Settings.CurrentUser = localUser;
                    Logger.Debug ($"Updated internal variable storage of current user '" + localUser.Name + "'. Picture: " + localUser.Picture);
                    continue;
                }

                // Find out if between the retrieved users there is also the user from the internal storage.
                bool foundInServerList = false;

                foreach (var serverUser in AllUsersFromServer)
                {
                    if (localUser.UserID == serverUser.UserID)
                    {
                        foundInServerList = true;

                        // Found user in both lists, retrieving user and internal list.
                        // Do they have same value for being a friend. If not, then update the internal status.
                        if (localUser.isFriend != serverUser.isFriend)
                        {
                            Logger.Debug ($"Updating friendship status of '" + localUser.Name + "' (" + localUser.UserID.ToString () + ") to '" + serverUser.isFriend.ToString () + "'.");

                            localUser.isFriend = serverUser.isFriend;
                            await conn.UpdateAsync (localUser);
                        }

                        if (localUser.isBlocked != serverUser.isBlocked)
                        {
                            Logger.Debug ($"Updating blocked status of '" + localUser.Name + "' (" + localUser.UserID.ToString () + ") to '" + serverUser.isBlocked.ToString () + "'.");

                            localUser.isBlocked = serverUser.isBlocked;
                            await conn.UpdateAsync (localUser);
                        }

                        // Exit inner loop
                        break;
                    }
                }

                // If not found anymore then above the server that user is also not a friend of the current user.
                // This means that the internal data storage needs to be updated to not showing the user anymore.
                if (!foundInServerList)
                {
                    // This removes users the server no longer returns, so local blocked and follow
                    // flags for them are lost too.
                    string sqlCommand = "DELETE FROM user WHERE [UserID] = '" + localUser.UserID.ToString () + "'";
                    await ExecuteDBOperation ("User", sqlCommand);

                    Logger.Debug ($"Deleted user '" + localUser.UserID.ToString () + "' from internal usertable because user was not found in list supplied by server.");
                }
            }

            return true;
        }




        /// <summary>
        /// Retrieve all Users (even someone that's not a friend).
        /// </summary>
        /// <returns>List of all Users.</returns>
        public async Task<List<User>> GetAllUsersAsync ()
        {
            return await conn.Table<User> ().ToListAsync ();
        }


        /// <summary>
        /// Retrieve all Users (even someone that's not a friend).
        /// </summary>
        /// <returns>List of all Users.</returns>
        public async Task<List<User>> GetAllUsersByNameAsync ()
        {
            return await conn.Table<User> ().OrderBy (u => u.Name).ToListAsync ();
        }



        /// <summary>
        /// Retrieve all people that currently follow the user.
        /// </summary>
        /// <returns>List of all Users.</returns>
        public List<User> GetAllMyFollowers ()
        {
            lock (CollisionLock)
            {
                return _connSync.Table<User> ().Where (u => u.FollowingMe == true).OrderBy (u => u.Name).ToList ();
            }
        }


        /// <summary>
        /// Retrieve all users that are blocked by the current user.
        /// </summary>
        /// <returns>List of all Users.</returns>
        public List<User> GetAllBlockedUsers ()
        {
            lock (CollisionLock)
            {
                return _connSync.Table<User> ().Where (u => u.isBlocked == true).OrderBy (u => u.Name).ToList ();
            }
        }


        /// <summary>
        /// Retrieve all users that are blocked by the current user.
        /// </summary>
        /// <returns>List of all Users.</returns>
        public async Task<List<User>> GetAllBlockedUsersAsync ()
        {
            return await conn.Table<User> ().Where (u => u.isBlocked == true).OrderBy (u => u.Name).ToListAsync ();
        }



        /// <summary>
        /// Retrieve all people that are currently followed by the user.
        /// </summary>
        /// <returns>List of all Users.</returns>
        public async Task<List<User>> GetAllIAmFollowingAsync ()
        {
            var allUsers = await conn.Table<User> ().Where (u => u.isFollowed == true).ToListAsync ();

            var users = allUsers.OrderBy (u => u.Name).ToList ();

            return users;
        }

        /// <summary>
        /// Retrieve all people that currently follow the user.
        /// </summary>
        /// <returns>List of all Users.</returns>
        public async Task<List<User>> GetAllMyFollowersAsync ()
        {
            var allUsers = await conn.Table<User> ().Where (u => u.FollowingMe == true).ToListAsync ();

            var users = allUsers.OrderBy (u => u.Name).ToList ();

            return users;
        }

        /// <summary>
        /// Retrieve all people that currently follow the user or that user is following. This is for the general search big.
        /// </summary>
        /// <returns>List of all Users.</returns>
        public async Task<List<User>> GetAllMyFollowersAndFollowingAsync ()
        {
            var allUsers = await conn.Table<User> ().Where (u => u.FollowingMe == true || u.isFollowed == true).ToListAsync ();

            var users = allUsers.OrderBy (u => u.Name).ToList ();

            return users;
        }


        /// <summary>
        /// Checks if user is blocked by the current user.
        /// </summary>
        /// <returns><c>true</c>, if user is blocked, <c>false</c> otherwise.</returns>
        /// <param name="userID">User I.</param>
        public bool IsUserBlocked (Guid userID)
        {
            // A user who is not stored locally counts as not blocked.
            var user = GetUser (userID, true);

            if (user != null)
            {
                return user.isBlocked;
            }

            return false;
        }
    }
}
