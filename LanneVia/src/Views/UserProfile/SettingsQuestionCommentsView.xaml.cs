/*
 * Shows three profile visibility settings (questions, comments, rank), each as a pair of checkmark
 * images: one for "enabled" and one for "disabled". On construction it reads the current values
 * from ConfigValues and marks the matching image in each pair. A tap handler takes the wanted
 * value from the gesture parameter and stops if the display already shows it. Otherwise it flips
 * the pair and sends all three settings to the server. The image sources are the only state kept,
 * and SendUpdateToServer reads them back to build its request.
 */
using System;
using System.Threading.Tasks;
using LanneVia.Data;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.UserProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsQuestionCommentsView : ContentView
    {
        /// <summary>
        /// Every state check tests whether an Enabled image's source string contains this name.
        /// "iconcheckmarkempty.png" does not contain "iconcheckmark.png", so Contains tells the two
        /// files apart.
        /// </summary>
        private const string filenameSelected = "iconcheckmark.png";
        private const string filenameNotSelected = "iconcheckmarkempty.png";
        private readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        public SettingsQuestionCommentsView()
        {
            InitializeComponent();

            // The image elements this method sets exist only after InitializeComponent, so this
            // call must come after it.
            SetData();
        }

        private void SetData()
        {
            bool showMyQuestions = ConfigValues.ShowQuestionsInProfile();
            // Each pair is always set to opposite files, so exactly one image in the pair shows
            // the checkmark.
            showMyQuestionsEnabled.Source = showMyQuestions ? filenameSelected : filenameNotSelected;
            showMyQuestionsDisabled.Source = !showMyQuestions ? filenameSelected : filenameNotSelected;

            bool showMyComments = ConfigValues.ShowCommentsInProfile();
            showMyCommentsEnabled.Source = showMyComments ? filenameSelected : filenameNotSelected;
            showMyCommentsDisabled.Source = !showMyComments ? filenameSelected : filenameNotSelected;

            bool showMyRank = ConfigValues.ShowRankInProfile();
            showMyRankEnabled.Source = showMyRank ? filenameSelected : filenameNotSelected;
            showMyRankDisabled.Source = !showMyRank ? filenameSelected : filenameNotSelected;
        }

        private async void OnToggleShowMyQuestionsTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnToggleShowMyQuestionsTapped tapped.");

            try
            {
                // The desired value comes from the tap gesture's parameter, for example "True"
                // gives true. A missing cast or a value that cannot be converted throws, and the
                // catch below handles it before any image changes.
                bool switchEnabled = Convert.ToBoolean(((TappedEventArgs)e).Parameter);
                bool isShownAsEnabled = showMyQuestionsEnabled.Source.ToString().Contains(filenameSelected);

                // Tapping the option that is already selected returns here, with no server call.
                if (switchEnabled == isShownAsEnabled)
                {
                    Logger.Debug("Nothing to do. Show My Questions is already set to '" + switchEnabled + "'.");
                    return;
                }

                Logger.Debug("Update Show My Questions to '" + switchEnabled + "'.");
                // The images change before the server call, because SendUpdateToServer reads the
                // new value from them.
                showMyQuestionsEnabled.Source = switchEnabled ? filenameSelected : filenameNotSelected;
                showMyQuestionsDisabled.Source = !switchEnabled ? filenameSelected : filenameNotSelected;

                // This handler is async void, so this try/catch is the only place that catches
                // exceptions from the server call.
                await SendUpdateToServer();
            }
            catch (Exception exception)
            {
                // Failures are only logged at Debug level, and the user sees nothing for them.
                Logger.Debug(exception.Message);
            }
        }

        private async void OnToggleShowMyCommentsTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnToggleShowMyCommentsTapped tapped.");

            try
            {
                bool switchEnabled = Convert.ToBoolean(((TappedEventArgs)e).Parameter);
                // Uses the same check, flip and send sequence as the questions handler, applied to
                // the comments pair.
                bool isShownAsEnabled = showMyCommentsEnabled.Source.ToString().Contains(filenameSelected);

                if (switchEnabled == isShownAsEnabled)
                {
                    Logger.Debug("Nothing to do. Show My Comments is already set to '" + switchEnabled + "'.");
                    return;
                }

                Logger.Debug("Update Show My Comments to '" + switchEnabled + "'.");
                showMyCommentsEnabled.Source = switchEnabled ? filenameSelected : filenameNotSelected;
                showMyCommentsDisabled.Source = !switchEnabled ? filenameSelected : filenameNotSelected;

                await SendUpdateToServer();
            }
            catch (Exception exception)
            {
                Logger.Debug(exception.Message);
            }
        }

        private async void OnToggleShowMyRankTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnToggleShowMyRankTapped tapped.");

            try
            {
                bool switchEnabled = Convert.ToBoolean(((TappedEventArgs)e).Parameter);
                // Uses the same sequence again for the rank pair.
                bool isShownAsEnabled = showMyRankEnabled.Source.ToString().Contains(filenameSelected);

                if (switchEnabled == isShownAsEnabled)
                {
                    Logger.Debug("Nothing to do. Show My Rank is already set to '" + switchEnabled + "'.");
                    return;
                }

                Logger.Debug("Update Show My Rank to '" + switchEnabled + "'.");

                showMyRankEnabled.Source = switchEnabled ? filenameSelected : filenameNotSelected;
                showMyRankDisabled.Source = !switchEnabled ? filenameSelected : filenameNotSelected;

                await SendUpdateToServer();
            }
            catch (Exception exception)
            {
                Logger.Debug(exception.Message);
            }
        }

        private async Task<bool> SendUpdateToServer()
        {
            Logger.Debug("Send Settings update to server.");

            // All three values are read on every call, so the request carries the full set, not
            // just the setting that changed.
            bool showMyQuestions = showMyQuestionsEnabled.Source.ToString().Contains(filenameSelected);
            bool showMyComments = showMyCommentsEnabled.Source.ToString().Contains(filenameSelected);
            bool showMyRank = showMyRankEnabled.Source.ToString().Contains(filenameSelected);
            bool updated = await App.dbConnectionManager.UpdateUserDetailsSettingsAsync(showMyQuestions, showMyComments, showMyRank);
            // On success the config values are reloaded, so a later SetData shows the saved state.
            if (updated)
            {
                Logger.Debug("Sent user details settings update to server successfully.");
                // refresh ConfigValues
                await App.dbConnectionManager.RetrieveAllConfigValuesAsync();
            }
            else
            {
                Logger.Debug("Error sending user details settings update to server!");
                // The German alert tells the user the change was not saved and asks them to check
                // their internet connection. The images are left at the new value.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Die Änderung konnte leider nicht gespeichert werden. Bitte prüfe deine Internetverbindung.",
                    "Speichern nicht erfolgreich", "OK");
            }

            // This log line runs for both outcomes.
            Logger.Debug($"Update sent to server successfully: {updated}");

            // The handlers in this view await the result but do not use it.
            return updated;
        }
    }
}
