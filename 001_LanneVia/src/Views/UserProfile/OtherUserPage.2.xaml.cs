using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;
using LanneVia.Data;
using LanneVia.Helpers;
using NLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherUserPage : ContentPage
    {
        // --------------------------------------------------------------------
        // Loading data methods
        // --------------------------------------------------------------------

        /// <summary>
        /// Load data from specified selected user including questions and comments created by this user.
        /// </summary>
        /// <returns>Success of data retrieval.</returns>
        public async Task<bool> LoadDataForSelectedUser()
        {
            try
            {
                Logger.Debug(string.Format("Loading data for selected user '{0}' from server...", userId));
                UserDialogs.Instance.ShowLoading("Profil wird geladen");
                User user = await App.dbConnectionManager.RetrieveUserAsync(userId);

                // Both settings are re-read on every load, so a change takes effect on the next
                // refresh.
                this.showComments = ConfigValues.ShowCommentsInProfile();
                this.showQuestions = ConfigValues.ShowQuestionsInProfile();

                if (user != null)
                {
                    Logger.Info("User '" + user.Name + "' retrieved from server.");
                    this.user = user;
                    this.BindingContext = user;

                    // A null count from the server is treated as zero, which takes the path that
                    // clears the question display.
                    int questionsCreated = user.QuestionsCreated ?? 0;
                    if (questionsCreated > 0)
                    {
                        if (showQuestions)
                        {
                            // Questions are fetched only while userQuestions is null; once loaded
                            // they are reused, so a later call never picks up new questions unless
                            // the list is reset to null first.
                            if (userQuestions == null)
                            {
                                Logger.Debug(string.Format("Get all {0} questions created by current user '{1}'.", user.QuestionsCreated, user.Name));
                                // Guid.Empty is passed as the second argument to fetch every
                                // question of this user.
                                this.userQuestions = await App.dbConnectionManager.RetrieveAllQuestionsAsync(userId, Guid.Empty);
                                Logger.Debug(string.Format("Retrieved {0} questions created by user '{1}' from server.", userQuestions?.Count, userId));

                            }
                            else
                            {
                                Logger.Debug(string.Format("All {0} are already retrieved. No need to retrieve again.", userQuestions.Count));
                            }
                        }
                        else
                        {
                            Logger.Debug("User has selected not to show questions in profile.");
                            if (QuestionsShowing > 0)
                            {
                                Logger.Debug(string.Format("Currently {0} questions are shown so clear display.", QuestionsShowing));
                                QuestionsCreatedSL.Children.Clear();
                                // Resetting to null makes the next load fetch again if the setting
                                // is turned back on, and DisplayMoreQuestions then renders an
                                // empty list.
                                this.userQuestions = null;
                                DisplayMoreQuestions();
                            }
                        }
                    }
                    else
                    {
                        Logger.Debug("User did not create any questions so far. No need to retrieve.");
                        QuestionsCreatedSL.Children.Clear();
                        DisplayMoreQuestions();
                    }

                    // Change bindings in case there are no questions to display
                    if ((userQuestions == null || userQuestions?.Count == 0) && (userComments?.Count > 0))
                    {
                        QuestionsCreatedSL.IsVisible = false;
                        CommentsPostedSL.IsVisible = true;
                        QuestionsCreatedLabel.FontAttributes = FontAttributes.None;
                        CommentsPostedLabel.FontAttributes = FontAttributes.Bold;
                    }
                }
                else
                {
                    // This logs the signed-in user's GUID, not the userId that was looked up.
                    Logger.Warn("Could not find any information about user '" + Settings.UserGUID.ToString() + "'.");
                }

                // Runs for a missing user too, so the visible tab is still filled from whatever
                // questions or comments are already held.
                if (QuestionsCreatedSL.IsVisible)
                {
                    DisplayMoreQuestions();
                }
                else
                {
                    DisplayMoreComments();
                }
                // HideLoading is only reached on success; an exception is rethrown with the
                // loading dialog still shown.
                UserDialogs.Instance.HideLoading();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load data from server for the selected user. This is used in frequent updates and
        /// it is simplified as not all data is reloaded. This method is to retrieve specific
        /// information that can be changed. Other information should be retrieved from the server
        /// if it is loaded the first time only.
        /// </summary>
        public async Task LoadDataUpdatesForSelectedUser()
        {
            try
            {
                // This assumes user was set by LoadDataForSelectedUser; if that never found the
                // user, this dereference throws.
                if (user.CommentsPosted > 0)
                {
                    UserDialogs.Instance.ShowLoading("Kommentare werden geladen");

                    if (showComments)
                    {
                        // Comments are cached like questions: fetched once while userComments is
                        // null and reused on later updates.
                        if (userComments == null)
                        {
                            Logger.Debug(string.Format("Get all {0} comments posted by current user '{1}'.", user.CommentsPosted, user.Name));
                            // The local name shadows the field; the field is assigned on the next
                            // line.
                            List<QuestionCommentsFromUser> userComments = await App.dbConnectionManager.RetrieveAllQuestionCommentsFromUserAsync(userId);
                            this.userComments = userComments;
                            Logger.Debug(string.Format("Retrieved {0} comments posted by user '{1}' from server.", userComments?.Count, userId));
                        }
                        else
                        {
                            Logger.Debug(string.Format("Already retrieved {0} comments from server for current user. No need to retrieve again.", userComments.Count));
                        }
                    }
                    else
                    {
                        Logger.Debug("User has selected not to show comments in profile.");
                        if (CommentsShowing > 0)
                        {
                            Logger.Debug(string.Format("Currently {0} comments are shown so clear display.", CommentsShowing));
                            CommentsPostedSL.Children.Clear();
                            // Clearing the field lets a later update fetch comments again if the
                            // setting is re-enabled.
                            this.userComments = null;
                            DisplayMoreComments();
                        }
                    }
                }
                else
                {
                    // With no comments the loading dialog is never shown, but HideLoading is still
                    // called below.
                    Logger.Debug("User did not post any comments yet. No need to retrieve.");
                    CommentsPostedSL.Children.Clear();
                    DisplayMoreComments();
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
