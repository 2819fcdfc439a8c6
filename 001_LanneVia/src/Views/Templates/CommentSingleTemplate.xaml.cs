using FFImageLoading.Forms;
using LanneVia.Helpers;
using LanneVia.Views.UserProfile;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentSingleTemplate : ViewCell
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The reaction is fixed when the cell is built, so a later change in reaction only shows
        /// after the cell is rebuilt, for example after a refresh_comments message reloads the
        /// list.
        /// </summary>
        public CommentSingleTemplate(string myReaction)
        {
            InitializeComponent();

            SetMyReactionIcon(myReaction);
        }

        /// <summary>
        /// Constructor de  designer
        /// </summary>
        public CommentSingleTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the icon for the current user's reaction
        /// </summary>
        /// <param name="myReaction">User's reaction</param>
        private void SetMyReactionIcon(string myReaction)
        {
            // With no reaction, all four icons are reset from application resources. With a
            // reaction, only that icon is set, and the other three keep whatever the XAML gave
            // them.
            if (string.IsNullOrWhiteSpace(myReaction))
            {
                iconLike.Source = (string)Application.Current.Resources["IconLike"];
                iconDislike.Source = (string)Application.Current.Resources["IconDislike"];
                iconLaughing.Source = (string)Application.Current.Resources["IconLaughing"];
                iconBored.Source = (string)Application.Current.Resources["IconBored"];
                return;
            }

            // Only Like, Dislike, Laughing and Bored have a selected icon. Excited, Angry or any
            // other value changes nothing.
            switch (myReaction)
            {
                case "Like":
                    iconLike.Source = "iconlikeselected.png";
                    break;
                case "Dislike":
                    iconDislike.Source = "icondislikeselected.png";
                    break;
                case "Laughing":
                    iconLaughing.Source = "iconlaughingselected.png";
                    break;
                case "Bored":
                    iconBored.Source = "iconboredselected.png";
                    break;

                default:
                    break;
            }
        }

        private async void OnShowUserProfileTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Show User Profile.");

                // This is reset in finally, so the cell is enabled again on every path, including
                // the early return for an empty id.
                IsEnabled = false;

                // The tap parameter must be a boxed Guid, or this cast throws. The handler has no
                // catch, so the exception leaves an async void method.
                Guid userID = (Guid)((TappedEventArgs)e).Parameter;

                if (userID == Guid.Empty)
                {
                    Logger.Debug("Could not find user id. Nothing to do.");
                    return;
                }

                // The user's own profile opens with the full current user record from the
                // database. Any other id opens a page built from the id alone.
                if (userID == Settings.UserGUID)
                {
                    Logger.Debug("Opening UserPage of current user '" + userID.ToString() + "'.");

                    UserPage page = new UserPage(await App.dbConnectionManager.GetCurrentUserAsync());
                    await Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
                else
                {
                    Logger.Debug("Opening UserPage of selected user '" + userID.ToString() + "'.");

                    OtherUserPage page = new OtherUserPage(userID);
                    await Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
            }
            finally
            {
                IsEnabled = true;
            }
        }

        private async void OnLikeTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Like tapped.");
                // The tap parameter must be a boxed Guid comment id, or the cast throws and the
                // catch logs it.
                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(commentID, "Like");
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
                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(commentID, "Excited");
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
                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;
                await StoreReaction(commentID, "Dislike");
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
                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(commentID, "Laughing");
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
                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(commentID, "Angry");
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
                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;

                await StoreReaction(commentID, "Bored");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving Bored reaction");
            }
        }

        private async Task StoreReaction(Guid commentID, string reaction)
        {
            // The cell stays disabled while both the local save and the post run. If either
            // throws, the line that enables it again never runs, and the caller only logs the
            // error.
            IsEnabled = false;

            // The reaction is saved locally first, so the list can refresh with "local" before the
            // network post finishes. A second refresh with "global" follows once the post returns.
            await App.dbConnectionManager.SaveQuestionCommentReactionAsync(commentID, reaction);
            MessagingCenter.Send<object, string>(this, "refresh_comments", "local");

            await App.dbConnectionManager.PostQuestionCommentReactionAsync(commentID, reaction);
            MessagingCenter.Send<object, string>(this, "refresh_comments", "global");

            IsEnabled = true;
        }

        private async void OnReplyTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Reply tapped.");
                // If the push throws, the catch does not enable the cell again, so it stays
                // disabled.
                IsEnabled = false;

                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;
                ReplyPage page = new ReplyPage(commentID);
                await Application.Current.MainPage.Navigation.PushModalAsync(page);

                IsEnabled = true;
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

                Guid CommentID = (Guid)((TappedEventArgs)e).Parameter;
                Logger.Debug("Comment to report: '" + CommentID.ToString() + "'.");

                const string cancelText = "Abbrechen";
                const string spamText = "Spam oder Betrug";
                const string abusiveText = "Missbräuchlicher Inhalt";
                const string inappropriateText = "Unangemessener Inhalt";

                // The cancel text comes back when the sheet is dismissed. It matches no case
                // below, so IssueType stays empty.
                string respose = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Warum meldest du diesen Kommentar?", cancelText, null, null, spamText, abusiveText, inappropriateText);
                Logger.Debug("Selected reason: '" + respose + "'.");

                // The German labels shown to the user map to fixed English issue types sent with
                // the report. The label constants and the case values must stay the same strings.
                string IssueType = string.Empty;
                switch (respose)
                {
                    case spamText:
                        IssueType = "Spam";
                        break;
                    case abusiveText:
                        IssueType = "Abusive";
                        break;
                    case inappropriateText:
                        IssueType = "Inappropriate";
                        break;
                }

                // An empty IssueType means the sheet was cancelled or some other text came back,
                // so nothing is reported.
                if (IssueType == string.Empty) { Logger.Debug("Nothing to do."); return; }

                // An empty Guid here stands for a failed report. The user is told to try again
                // later, and no thanks message is shown.
                Guid ReportID = await App.dbConnectionManager.ReportContent(reportType: "Comment", CommentID, IssueType);

                if (ReportID == Guid.Empty)
                {
                    Logger.Warn("Error appeared while reporting. No Report ID was returned from server.");
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Leider ist bei der Meldung ein Fehler aufgetreten. Bitte probiere es später erneut.", "Fehler beim Speichern", "OK");
                    return;
                }

                Logger.Info("Comment reported successfully. Report ID is '" + ReportID.ToString() + "'.");
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("für deine Unterstützung!", "Danke ...", "Gern geschehen");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error saving report");
            }
        }

        private async void OnEditTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Edit tapped.");
                // If the push throws, the catch does not enable the cell again, so it stays
                // disabled.
                IsEnabled = false;

                Guid commentID = (Guid)((TappedEventArgs)e).Parameter;
                EditCommentPage page = new EditCommentPage(commentID);
                await Application.Current.MainPage.Navigation.PushModalAsync(page);

                IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error opening tapped Edit");
            }
        }
    }
}
