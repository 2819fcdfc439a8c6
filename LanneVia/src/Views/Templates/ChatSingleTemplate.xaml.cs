/*
 * Code-behind for a chat comment cell; every tap handler casts the gesture's parameter to a Guid
 * and acts on it. Taps can open a user profile or a reply page, store one of six reactions, or
 * report the comment. All six reaction handlers pass a fixed reaction name to StoreReaction, which
 * saves locally, broadcasts a "local" refresh, posts to the server, then broadcasts a "global"
 * refresh. The profile and reply handlers and StoreReaction disable the chatSingleTemplate element
 * while they work, so further taps on the cell are ignored until they finish. Failures are written
 * to the NLog logger; only reporting shows dialogs to the user.
 */
using System;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatSingleTemplate
    {
        /// <summary>
        /// GetCurrentClassLogger names the logger after this class, so every handler's messages
        /// share one logger.
        /// </summary>
        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        public ChatSingleTemplate(string myReaction)
        {
            // Builds the XAML-declared elements; it must run before any handler uses named
            // elements such as chatSingleTemplate.
            InitializeComponent();
        }

        public ChatSingleTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This handler has no catch, so an exception escapes the async void method; the finally
        /// only restores IsEnabled.
        /// </summary>
        private async void OnShowUserProfileTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Show User Profile.");

                chatSingleTemplate.IsEnabled = false;

                // The cast throws if the event args are not TappedEventArgs or the parameter is
                // not a boxed Guid; a null parameter makes the unboxing throw as well.
                var tappedUserId = (Guid)((TappedEventArgs)e).Parameter;

                // Returning here still runs the finally, so the cell is re-enabled.
                if (tappedUserId == Guid.Empty)
                {
                    Logger.Debug("Could not find user id. Nothing to do.");
                    return;
                }

                // The signed-in user's id comes from Settings; their own profile page is built
                // from the user record loaded from the database, while any other user's page gets
                // only the id.
                if (tappedUserId == Helpers.Settings.UserGUID)
                {
                    Logger.Debug("Opening UserPage of current user '" + tappedUserId.ToString() + "'.");
                    UserProfile.UserPage page = new UserProfile.UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                    // PushModalAsync finishes once the page is shown, not when it is closed, so
                    // the cell is re-enabled while the modal is still open.
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
                else
                {
                    Logger.Debug("Opening UserPage of selected user '" + tappedUserId.ToString() + "'.");
                    UserProfile.OtherUserPage page = new UserProfile.OtherUserPage(tappedUserId);
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
            }
            finally
            {
                chatSingleTemplate.IsEnabled = true;
            }
        }

        private async void OnLikeTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Like tapped.");

                // The gesture parameter carries the comment's id; StoreReaction handles disabling
                // the cell, and its exceptions end up in the catch below.
                var CommentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(CommentID, "Like");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving Like reaction");
            }
        }

        private async void OnExcitedTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Excited tapped.");

                var CommentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(CommentID, "Excited");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving Excited reaction");
            }
        }

        private async void OnDislikeTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("DisLike tapped.");

                var CommentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(CommentID, "Dislike");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving Dislike reaction");
            }
        }

        private async void OnLaughingTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Laughing tapped.");

                var CommentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(CommentID, "Laughing");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving laughing reaction");
            }
        }

        private async void OnAngryTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Angry tapped.");

                var CommentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(CommentID, "Angry");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving Angry reaction");
            }
        }

        private async void OnBoredTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Bored tapped.");

                var CommentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(CommentID, "Bored");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving Bored reaction");
            }
        }

        /// <summary>
        /// Saves the reaction locally first and refreshes with "local" so the list updates at once,
        /// then posts it to the server and refreshes again with "global". If either await throws,
        /// the finally block still re-enables the cell.
        /// </summary>
        private async Task StoreReaction(Guid commentID, string reaction)
        {
            // Disabling happens before the try, so the finally always has a matching disable to
            // undo.
            chatSingleTemplate.IsEnabled = false;

            try
            {
                await App.dbConnectionManager.SaveQuestionCommentReactionAsync(commentID, reaction);
            
                // Subscribers to "refresh_comments" get this cell as sender and "local" as the
                // argument, so they can redraw from local data before the server answers.
                Xamarin.Forms.MessagingCenter.Send<object, string>(this, "refresh_comments", "local");

                // If the post throws, the local save and the "local" refresh have already
                // happened, but "global" is never sent; the exception goes to the calling
                // handler's catch.
                await App.dbConnectionManager.PostQuestionCommentReactionAsync(commentID, reaction);

                Xamarin.Forms.MessagingCenter.Send<object, string>(this, "refresh_comments", "global");
            }
            finally
            {
                chatSingleTemplate.IsEnabled = true;
            }
        }

        private async void OnReplyTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Reply tapped.");

                // The cell is re-enabled inside the try with no finally, so it comes back only if
                // the page push succeeds.
                chatSingleTemplate.IsEnabled = false;

                var CommentID = (Guid)((TappedEventArgs)e).Parameter;

                ReplyPage page = new ReplyPage(CommentID);

                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(page);

                chatSingleTemplate.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error opening tapped Reply");
            }
        }

        private async void OnReportTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Report tapped.");

                TappedEventArgs args = (TappedEventArgs)e;

                Guid CommentID = (Guid)args.Parameter;

                Logger.Debug("Comment to report: '" + CommentID.ToString() + "'.");

                var cancelText = "Abbrechen";
                var spamText = "Spam oder Betrug";
                var abusiveText = "Missbräuchlicher Inhalt";
                var inappropriateText = "Unangemessener Inhalt";

                // The dialog returns the text of the button chosen, or cancelText on cancel; the
                // null argument means no destructive button is shown.
                string action = await UserDialogs.Instance.ActionSheetAsync("Warum meldest du diesen Kommentar?", cancelText,
                   null, default(System.Threading.CancellationToken?),
                   spamText,
                   abusiveText,
                   inappropriateText);

                Logger.Debug("Selected reason: '" + action + "'.");

                string reportReason = string.Empty;

                // Maps the German button label to the reason code sent to the server, for example
                // "Spam oder Betrug" becomes "Spam"; cancel or any other text yields an empty
                // reason.
                if (action == spamText)
                    reportReason = "Spam";
                else if (action == abusiveText)
                    reportReason = "Abusive";
                else if (action == inappropriateText)
                    reportReason = "Inappropriate";
                else 
                    reportReason = string.Empty;

                // With no reason, nothing is sent and no dialog is shown.
                if (reportReason == string.Empty)
                {
                    Logger.Debug("Nothing to do.");
                    return;
                }

                // The content type "Comment" and the chosen code are sent with the id; an empty
                // Guid back is treated as failure.
                Guid ReportID = await App.dbConnectionManager.ReportContent("Comment", CommentID, reportReason);

                if (ReportID == Guid.Empty) 
                {
                    Logger.Warn("Error appeared while reporting. No Report ID was returned from server.");
                    await UserDialogs.Instance.AlertAsync("Leider ist bei der Meldung ein Fehler aufgetreten. Bitte probiere es später erneut.", "Fehler beim Speichern", "OK");
                }
                else
                {
                    Logger.Info("Comment reported successfully. Report ID is '" + ReportID.ToString() + "'.");
                    await UserDialogs.Instance.AlertAsync("für deine Unterstützung!", "Danke ...", "Gern geschehen");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the cast, the dialogs or the report call are only logged; the
                // user sees no error dialog.
                Logger.Error(ex, "Error saving report");
            }
        }

    }
}
