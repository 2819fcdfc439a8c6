/*
 * Lets the user choose one of three ways to hide quiz rounds and saves the choice. Three indicator
 * views act like radio buttons: Option_Tapped toggles the tapped one and hides the other two, so
 * at most one is visible. Tapping the header back image maps the visible indicator to an option
 * key and stores it through App.dbConnectionManager. It then resets three retrieval timestamps,
 * refreshes the tables and returns to the root page; with nothing selected it just pops. A further
 * tap target opens the pubs page.
 */
using NLog;
using System;

using LanneVia.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace LanneVia.Views.Quiz
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HideQuizPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public HideQuizPage()
        {
            InitializeComponent();
            // With the navigation bar hidden, the page's own header back image does the going
            // back, and that tap also saves the selection.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public async void OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            Logger.Debug("Save selection.");
            string selectedOption;
            // Indicators are checked in order 1 to 3; for example, if only Option2Selected is
            // visible the key becomes "BlockQuizForThisSeason".
            if (Option1Selected.IsVisible)
            {
                selectedOption = "BlockQuizFor1Month";
            }
            else if (Option2Selected.IsVisible)
            {
                selectedOption = "BlockQuizForThisSeason";
            }
            else if (Option3Selected.IsVisible)
            {
                selectedOption = "BlockQuizForever";
            }
            else
            {
                selectedOption = string.Empty;
            }
            // An empty key means no indicator was visible, so nothing is saved and the page is
            // simply popped.
            if (string.IsNullOrWhiteSpace(selectedOption))
            {
                Logger.Debug("Nothing selected. No need to store anything.");
                await Navigation.PopAsync();
            }
            else
            {
                Logger.Debug($"Saving selected Option: '{selectedOption}'.");
                // The loading dialog is hidden on both the success and failure branches before any
                // alert is shown.
                UserDialogs.Instance.ShowLoading("Deine Auswahl wird gespeichert...");
                if (await App.dbConnectionManager.AddOptionToUserAsync(selectedOption))
                {
                    Logger.Debug($"Option '{selectedOption}' saved successfully.");
                    //Clear retrieval date so tables are refreshed next status
                    Settings.LastRetrievalQuestions = Settings.MinDate;
                    Settings.LastRetrievalQuizRounds = Settings.MinDate;
                    Settings.LastRetrievalConfigValues = Settings.MinDate;

                    // Awaited, so the refresh with the reset timestamps finishes before the alert
                    // and the pop to root.
                    await General.updateTablesSilentAsync(false);
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Ab sofort werden dir keine Quizrunden mehr angezeigt. Du kannst die Einstellung aber jederzeit in deinem Userprofil wieder ändern.", "Quizrunden ausgeblendet");
                    // Return to root page
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    Logger.Debug($"Option '{selectedOption}' was not saved successfully.");
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Leider konnte deine Auswahl nicht gespeichert werden. Bitte prüfe deine Internetverbindung und probiere es später erneut.", "Speichern fehlgeschlagen");
                    // On failure all indicators are cleared, so the user must pick again; a later
                    // back tap with nothing selected just pops the page.
                    Option1Selected.IsVisible = false;
                    Option2Selected.IsVisible = false;
                    Option3Selected.IsVisible = false;
                }
            }
        }

        void Option_Tapped(object sender, EventArgs e)
        {
            // The cast expects a tap gesture whose Parameter is "1", "2" or "3"; any other value
            // changes nothing. For example, tapping "2" while option 2 is visible hides all three.
            var tappedEvent = (TappedEventArgs)e;
            switch (tappedEvent.Parameter.ToString())
            {
                case "1":
                    Option1Selected.IsVisible = !Option1Selected.IsVisible;
                    Option2Selected.IsVisible = false;
                    Option3Selected.IsVisible = false;
                    break;
                case "2":
                    Option1Selected.IsVisible = false;
                    Option2Selected.IsVisible = !Option2Selected.IsVisible;
                    Option3Selected.IsVisible = false;
                    break;
                case "3":
                    Option1Selected.IsVisible = false;
                    Option2Selected.IsVisible = false;
                    Option3Selected.IsVisible = !Option3Selected.IsVisible;
                    break;
                default:
                    break;
            }
        }

        async void SearchPubs_Tapped(object sender, EventArgs e)
        {
            // Pushes onto the current navigation stack, so going back returns to this page.
            await Navigation.PushAsync(new QuizPubsPage());
        }


    }
}
