/*
 * A page for writing a question draft and sending it. Each time the page appears, SetData rebuilds
 * the target-group buttons. The buttons sit in a one-column grid, and button i is at row i. Entry
 * i of AvailableTargetGroups holds the id for that button, and selectedTargetGroup indexes into
 * that list. The type buttons set questionType. SendQuestion_Clicked checks the title, type and
 * option count, picks the display name, and sends the draft through App.dbConnectionManager only
 * when ConnectivityCheck reports online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using LanneVia.Helpers;
using LanneVia.Data;

namespace LanneVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewQuestion : ContentPage
    {
        /// <summary>
        /// Used only by Handle_TextChanged to work out the remaining-characters label.
        /// </summary>
        const int MAX_QUESTION_CHAR_COUNT = 120;

        /// <summary>
        /// Kept parallel to the grid rows: entry i is the id for the button at row i, column 0, and
        /// entry 0 goes with the all-fans button.
        /// </summary>
        List<Guid> AvailableTargetGroups;
        /// <summary>
        /// Index into AvailableTargetGroups. SetData resets it to 0, a tap sets it, and
        /// SendQuestion_Clicked reads it to choose the id it sends.
        /// </summary>
        int selectedTargetGroup;

        /// <summary>
        /// Text of the first target-group button, which always sits at row 0.
        /// </summary>
        readonly string targetGroupAllFans = "Alle Fans";

        /// <summary>
        /// Holds "Options" or "Rating5"; SendQuestion_Clicked checks it and passes it to
        /// SendQuestionDraftAsync unchanged.
        /// </summary>
        string questionType;

        /// <summary>
        /// Set on the first back press and never cleared in this class, so later presses do
        /// nothing.
        /// </summary>
        bool backButtonClicked;

        private readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        public CreateNewQuestion()
        {
            InitializeComponent();

            General.TrackEvent("Open QuestionCreation Page");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs every time the page appears, so the list and grid are rebuilt each
            // time, the selection goes back to the first group and the type goes back to
            // "Options".
            await SetData();
        }

        private async Task SetData()
        {
            Logger.Debug("SetData -> Start.");

            // The list and the grid are cleared together so they stay index-aligned; a second
            // appearing would otherwise add duplicate buttons and ids.
            AvailableTargetGroups = new List<Guid>();
            TargetGroupsGrid.Children.Clear();

            int row = 0;
            int column = 0;

            //All Fans group:
            TargetGroupsGrid.Children.Add(CreateTargetGroupButton(targetGroupAllFans, 0), column, row);
            // Matches CreateTargetGroupButton, which draws index 0 as selected.
            selectedTargetGroup = 0;
            row++;
            AvailableTargetGroups.Add(Guid.Empty);

            questionType = "Options";

            // With no team set, the section is hidden and the list keeps only entry 0, so
            // selectedTargetGroup can only be 0.
            if (String.IsNullOrEmpty(Settings.CurrentUser.MyTeam))
            {
                //User did not select a favorite team.
                SelectTargetGroupStackLayout.IsVisible = false;
            }
            else
            {
                // Looks up the team name to get the OptionID stored as this group's id; if nothing
                // is found, no second button is added.
                var userOption = await App.dbConnectionManager.GetUserOptionAsync(Settings.CurrentUser.MyTeam);
                if (userOption == null)
                {
                    Logger.Debug("Users favorite team '" + Settings.CurrentUser.MyTeam + "' was not found in options list and is therefore not shown.");
                }
                else
                {
                    // The index passed is the Count before the Add on the next line, which is 1,
                    // and row was raised to 1 above, so the button's index, its row and its list
                    // slot all agree.
                    TargetGroupsGrid.Children.Add(CreateTargetGroupButton(Settings.CurrentUser.MyTeam, AvailableTargetGroups.Count), column, row);
                    AvailableTargetGroups.Add(userOption.OptionID);
                    Logger.Debug("Added users favorite team '" + Settings.CurrentUser.MyTeam + "' to list of target groups.");
                }
            }
        }

        private Button CreateTargetGroupButton(string text, int index)
        {
            var button = new Button
            {
                Text = text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"],
                BorderWidth = 1d
            };

            // Only index 0 starts highlighted, which matches selectedTargetGroup = 0 in SetData.
            if (index == 0)
            {
                button.BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
                button.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
            }
            else
            {
                button.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
                button.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            }

            // The lambda captures index, so each button reports its own list position when tapped.
            button.Clicked += async (sender, e) =>
            {
                Logger.Debug("Tapped Target group " + index + ".");
                await TargetGroupTappedAsync(index);
            };

            return button;
        }

        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            if (!backButtonClicked)
            {
                backButtonClicked = true;
                await Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Hides the option entries. Any text already typed stays until SendQuestion_Clicked clears
        /// it.
        /// </summary>
        private void QuestionTypeRating_Clicked(object sender, EventArgs e)
        {
            QuestionTypeRating.BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
            QuestionTypeRating.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
            QuestionTypeOptions.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            QuestionTypeOptions.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            questionType = "Rating5";
            EnterOptionsStackLayout.IsVisible = false;
        }

        private void QuestionTypeOptions_Clicked(object sender, EventArgs e)
        {
            QuestionTypeOptions.BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
            QuestionTypeOptions.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
            QuestionTypeRating.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
            QuestionTypeRating.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
            questionType = "Options";
            EnterOptionsStackLayout.IsVisible = true;
        }

        /// <summary>
        /// Records the choice, then recolours every button so only the tapped one looks selected.
        /// </summary>
        async Task TargetGroupTappedAsync(int index)
        {
            selectedTargetGroup = index;

            //Iterate through all buttons
            int row = 0;
            int col = 0;
            // col stays 0 and row rises with i, so the loop visits rows 0 to Count-1. This depends
            // on SetData placing button i at row i. First() throws if a row has no child. Example:
            // tapping index 1 with two groups highlights row 1 and dims row 0.
            for (int i = 0; i < AvailableTargetGroups.Count; i++)
            {
                Button button = (Button)TargetGroupsGrid.Children.Where(c => Grid.GetRow(c) == row && Grid.GetColumn(c) == col).First();

                if (index == i)
                {
                    button.BackgroundColor = (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
                    button.TextColor = (Color)Application.Current.Resources["ButtonSelectedTextColor"];
                }
                else
                {
                    button.BackgroundColor = (Color)Application.Current.Resources["ButtonNotSelectedBackgroundColor"];
                    button.TextColor = (Color)Application.Current.Resources["ButtonNotSelectedTextColor"];
                }

                row++;
            }
        }

        private async void SendQuestion_Clicked(object sender, EventArgs e)
        {
            // An empty title and a title shorter than 10 characters both show the same alert and
            // stop the send.
            if (String.IsNullOrEmpty(QuestionTitle.Text))
            {
                await UserDialogs.Instance.AlertAsync("Bitte trage deine Frage ein.", "Frage fehlt");
                return;
            }
            if (QuestionTitle.Text.Length < 10)
            {
                await UserDialogs.Instance.AlertAsync("Bitte trage deine Frage ein.", "Frage fehlt");
                return;
            }
            if (String.IsNullOrWhiteSpace(questionType))
            {
                await UserDialogs.Instance.AlertAsync("Wähle aus, ob die Fans mit einem Sterne-Rating antworten sollen oder ob du Optionen vorgeben willst.", "Fragetyp auswählen");
                return;
            }
            int optionsCount;
            // A rating question always counts as 5 options. All ten option fields are blanked so
            // no option text is sent with it.
            if (questionType == "Rating5")
            {
                optionsCount = 5;
                Option1.Text = string.Empty;
                Option2.Text = string.Empty;
                Option3.Text = string.Empty;
                Option4.Text = string.Empty;
                Option5.Text = string.Empty;
                Option6.Text = string.Empty;
                Option7.Text = string.Empty;
                Option8.Text = string.Empty;
                Option9.Text = string.Empty;
                Option10.Text = string.Empty;
            }
            else
            {
                // Counts the fields that are not blank. For example, filling only Option1 and
                // Option3 gives 2, which passes. Gaps are kept, because the fields are sent by
                // position.
                optionsCount =
                        (String.IsNullOrWhiteSpace(Option1.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option2.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option3.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option4.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option5.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option6.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option7.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option8.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option9.Text) ? 0 : 1) +
                        (String.IsNullOrWhiteSpace(Option10.Text) ? 0 : 1);
            }
            // Only an options question can fail here, since the rating branch fixes the count at
            // 5.
            if (optionsCount < 2)
            {
                await UserDialogs.Instance.AlertAsync("Bitte trage mindestens 2 Antwortmöglichkeiten ein.", "Optionen eintragen");
                return;
            }
            string nameToShow;
            // The display name is used only when the toggle is on and a current user record is
            // found; otherwise an empty string is sent.
            if (ShowUsername.IsToggled)
            {
                User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();
                if (currentUser != null)
                {
                    nameToShow = currentUser.DisplayName;
                }
                else
                {
                    nameToShow = string.Empty;
                }
            }
            else
            {
                nameToShow = string.Empty;
            }

            // Nothing is sent while offline; the user gets an alert instead, and all inputs stay
            // on the page.
            if (await ConnectivityCheck.CheckIfOnline())
            {
                // The loading dialog covers the await and is hidden once it returns, before the
                // result is checked.
                UserDialogs.Instance.ShowLoading("Deine Frage wird gesendet...");
                bool Result = await App.dbConnectionManager.SendQuestionDraftAsync(
                    QuestionTitle.Text,
                    questionType,
                    AvailableTargetGroups[selectedTargetGroup],
                    Option1.Text,
                    Option2.Text,
                    Option3.Text,
                    Option4.Text,
                    Option5.Text,
                    Option6.Text,
                    Option7.Text,
                    Option8.Text,
                    Option9.Text,
                    Option10.Text,
                    nameToShow);
                UserDialogs.Instance.HideLoading();
                // On success the event is tracked, a thank-you alert is shown and the modal page
                // closes. On failure the page stays open with its inputs, so the user can try
                // again.
                if (Result)
                {
                    General.TrackEvent("New Question created and sent");
                    await UserDialogs.Instance.AlertAsync("Vielen Dank für deinen Vorschlag! Wir werden die Frage prüfen (um z.B. doppelte Fragen zu vermeiden) und dich informieren sobald sie veröffentlicht ist!", "Frage wurde gespeichert");
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Deine Frage konnte leider nicht gespeichert werden. Bitte prüfe deine Internetverbindung und probiere es erneut.", "Fehler beim Speichern");
                }
            }
            else
            {
                Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");
                await UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kann die Frage nicht abgesendet werden! Bitte später noch einmal versuchen.", "Server nicht erreichbar", "OK");
            }
        }

        private void OptionShowMore_Clicked(object sender, EventArgs e)
        {
            // A one-way reveal of the extra option fields; nothing in this class hides them again.
            OptionShowMore.IsVisible = false;
            MoreOptions.IsVisible = true;
        }

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows the limit minus the current length. For example, 30 characters gives "90
            // Zeichen", and 125 gives "-5 Zeichen".
            RemainingCharCountLabel.Text = (MAX_QUESTION_CHAR_COUNT - e.NewTextValue.Length).ToString() + " Zeichen";
        }
    }
}
