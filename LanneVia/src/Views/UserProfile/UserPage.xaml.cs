namespace LanneVia.Views.UserProfile
{
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using LanneVia.Data;
    using LanneVia.Helpers;
    using LanneVia.Views.Onboarding;
    using Microsoft.AppCenter.Analytics;
    using NLog;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Code behind class for the UserPage Xaml.
    /// </summary>
    public partial class UserPage : ContentPage
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private List<string> selectedContacts;
        private bool refreshOnAppearing;
        private bool backButtonClicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPage"/> class.
        /// </summary>
        /// <param name="currentUser">The current User.</param>
        public UserPage(User currentUser)
        {
            this.InitializeComponent();
            this.Logger.Debug("Initializing UserPage.");

            NavigationPage.SetHasNavigationBar(this, false);

            General.TrackEvent("Opened own userprofile");

            // Attach current Ranking to User Object if vailable.
            UserRanking ranking = App.dbConnectionManager.GetRankingUser(Settings.UserGUID);

            // Rank and score are copied onto the user only when a ranking row exists; otherwise
            // the user's own values stay bound.
            if (ranking != null)
            {
                currentUser.RankingRank = ranking.Rank;
                currentUser.RankingScore = ranking.Score;
            }

            this.BindingContext = currentUser;

            Settings.HasOpenedHisOwnUserProfile = true;

            this.ShowHeader();

            this.Logger.Debug("Finished initializing UserPage for user '" + Settings.UserGUID + "'.");
        }

        /// <summary>
        /// Called whenever Page appears.
        /// </summary>
        protected override async void OnAppearing()
        {
            this.Logger.Debug("OnAppearing UserPage -> Start.");
            base.OnAppearing();

            // The constructor has already bound fresh data, so the first appearance skips the
            // reload. Every later appearance, for example after returning from a modal edit page,
            // reloads the user and ranking from the database.
            if (this.refreshOnAppearing)
            {
                this.RefreshData();
            }
            else
            {
                this.refreshOnAppearing = true;
            }

            this.ShowHeader();
            this.SetValues();

            this.Logger.Debug("OnAppearing UserPage -> End.");
        }

        /// <summary>
        /// Reloads the data from database.
        /// </summary>
        private async void RefreshData()
        {
            this.Logger.Debug("Refresh User Details.");

            // Get current values from database
            User currentUser = await App.dbConnectionManager.GetCurrentUserAsync();

            // Attach current Ranking to User Object if vailable.
            UserRanking ranking = await App.dbConnectionManager.GetRankingUserAsync(Settings.UserGUID);

            if (ranking != null)
            {
                currentUser.RankingRank = ranking.Rank;
                currentUser.RankingScore = ranking.Score;
            }

            this.BindingContext = currentUser;
        }

        /// <summary>
        /// Sets visibility of different elements.
        /// </summary>
        public void SetValues()
        {
            this.Logger.Debug("SetValues -> Start.");

            this.Logger.Debug("Show userpage for currently logged in user '" + Settings.UserGUID + "'.");

            // These buttons follow the grid's visibility, so they stay hidden until a contact list
            // has been shown.
            this.UpdateContactsButton.IsVisible = this.ContactList.IsVisible;
            this.CreateEmailButton.IsVisible = this.ContactList.IsVisible;

            // Activate / deactivate buttons for joining a quizround if already joined a quizround
            this.QuizIsBlockedStackLayout.IsVisible = !(ConfigValues.HasQuizBlocked() == Guid.Empty);
            this.Logger.Debug("SetValues -> End.");
        }

        /// <summary>
        /// Displays contacts of current user if 'PopulateContacts' from DBConnection was called before.
        /// Primary sets one gridcolumn visible per row. If you want to display multiple column you have to trigger this function multiple times
        /// or extend the display logic.
        /// </summary>
        /// <exception cref="PermissionException">Access to contacts not granted!</exception>
        /// <exception cref="FeatureNotSupportedException">Contacts are not supported on this device!</exception>
        /// <exception cref="Exception">General error while reading contacts!</exception>
        /// <returns>The status of the visibility of the contacts or all contacts.</returns>
        private async Task<bool> ShowMyContactList()
        {
            // Get matching contacts.
            List<Contacts> contacts = await App.dbConnectionManager.GetContacts(false, true);
            // A null or empty list is treated as missing contact permission. The user is offered a
            // jump to the app settings, and the grid keeps its previous visibility.
            if (contacts == null || contacts?.Count == 0)
            {
                this.Logger.Debug("No contacts retrieved. Maybe user did not allow access?");
                this.UpdateContactsButton.IsVisible = false;
                if (await UserDialogs.Instance.ConfirmAsync("Leider konnten wir deine Kontakte nicht lesen. Hast du die Erlaubnis erteilt? Bitte schau in den Einstellungen ob die lannevia-App deine Kontakte lesen darf.", "Kein Zugriff", "Einstellungen", "Später"))
                {
                    General.OpenAppSettings();
                }
            }
            else
            {
                this.Logger.Debug("Show " + contacts.Count + " local contacts from addressbook of current user.");
                this.ShowContactsButton.IsVisible = false;
                this.UpdateContactsButton.IsVisible = true;

                // display contacts
                this.ContactList.Children.Clear();
                int rowCount = 0;
                int colCount = 0;

                // Go through list of contacts and display them.
                foreach (Contacts currentContact in contacts)
                {
                    // Create a new label with the contact information:
                    Label labelText = new Label()
                    {
                        Text = currentContact.DisplayName,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.White,
                        StyleId = currentContact.Id,
                    };

                    // Attach GestureRegocnizer to Label, so you can tap the whole cell.
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (sender, e) =>
                    {
                        this.ToggleContactSelection(currentContact.Id, rowCount, colCount);
                    };
                    labelText.GestureRecognizers.Add(tapGestureRecognizer);

                    // Create ContentView to show the Label, this also gives us a small padding
                    ContentView contactView = new ContentView()
                    {
                        Content = labelText,
                        Padding = 10,
                        StyleId = currentContact.Id,
                        BackgroundColor = Color.White,
                    };

                    // Add the ContentView to the ContactList Grid
                    this.ContactList.Children.Add(contactView, colCount, rowCount);

                    // Switch the column between 0 and 1 to display in two rows.
                    colCount += 1;
                    if (colCount == 1)
                    {
                        colCount = 0;
                        rowCount += 1;
                    }
                }
                // Finally, make the grid visible.
                this.ContactList.IsVisible = true;
            }

            // only activate email button if lists are enabled
            this.CreateEmailButton.IsVisible = this.ContactList.IsVisible;

            return this.ContactList.IsVisible;
        }

        /// <summary>
        /// Toggles selection of contacts in Grid by toggling the color between white (not selected) and green (sellected).
        /// </summary>
        /// <param name="selectedContactID">Unique ID of Contact selected.</param>
        /// <param name="rowCount">Row of the Contact on the grid.</param>
        /// <param name="colCount">Column of the Contact on the grid.</param>
        private void ToggleContactSelection(string selectedContactID, int rowCount, int colCount)
        {
            this.Logger.Debug("Toggle selection of contact '{0}'.", selectedContactID);
            bool isNowSelected;
            // Add or remove contact from list of selected friends
            if (this.selectedContacts == null)
            {
                this.selectedContacts = new List<string>();
                this.selectedContacts.Add(selectedContactID);
                this.Logger.Debug("Initialized selected contacts list with first contact '" + selectedContactID + "'.");
                isNowSelected = true;
            }
            else
            {
                if (this.selectedContacts.Contains(selectedContactID))
                {
                    this.selectedContacts.Remove(selectedContactID);
                    this.Logger.Debug("Removed selected contact '" + selectedContactID + "' from selection list.");
                    isNowSelected = false;
                }
                else
                {
                    this.selectedContacts.Add(selectedContactID);
                    this.Logger.Debug("Added selected contact '" + selectedContactID + "' to selection list.");
                    isNowSelected = true;
                }
            }

            // Set color respectively
            foreach (Xamarin.Forms.View view in this.ContactList.Children)
            {
                // search for contact in all children cells
                if (view.StyleId == selectedContactID)
                {
                    if (isNowSelected)
                    {
                        // if found and is selected -> set green.
                        view.BackgroundColor = Color.Green;
                        return;
                    }
                    else
                    {
                        // not selected -> set default value back to white.
                        view.BackgroundColor = Color.White;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Starts emailing of shop.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        /// <exception cref="FeatureNotSupportedException">Email not supported on this device!</exception>
        /// <exception cref="Exception">General error while starting email client!</exception>
        private async void CreateEmail_Clicked(object sender, EventArgs e)
        {
            this.Logger.Debug("Send Email to selected friends");
            // The selection list is created lazily on the first tap, so null means nothing was
            // ever tapped. An empty list means every tapped contact was later deselected.
            if (this.selectedContacts == null)
            {
                this.Logger.Debug("No contacts selected.");
                UserDialogs.Instance.Alert("Bitte wähle zuerst die Empfänger die du einladen möchtest.", "Keine Empfänger gewählt", "OK");
                return;
            }

            if (this.selectedContacts.Count == 0)
            {
                this.Logger.Debug("0 contacts selected.");
                UserDialogs.Instance.Alert("Bitte wähle zuerst die Empfänger die du einladen möchtest.", "Keine Empfänger gewählt", "OK");
                return;
            }
            else
            {
                this.Logger.Debug("Send email to " + this.selectedContacts.Count + " recipients.");
            }

            // parse emails from selected Friends.
            string recipients = string.Empty;
            foreach (string selectedId in this.selectedContacts)
            {
                Contacts contact = await App.dbConnectionManager.GetContact(selectedId);

                // Unknown ids and contacts without an email are skipped, so the recipient list can
                // be shorter than the selection, or empty.
                if (contact == null)
                {
                    this.Logger.Debug("Could not find user id '" + selectedId + "'.");
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(contact.Emails))
                    {
                        this.Logger.Debug("User '" + selectedId + "' has no email address.");
                        await UserDialogs.Instance.AlertAsync(contact.DisplayName + " kann nicht informiert werden weil keine Emailadresse vorhanden ist.", "Keine Emailadresse", "OK");
                    }
                    else
                    {
                        // Each address is followed by a comma, so the list always ends in a comma,
                        // which is stripped after the loop.
                        recipients = recipients + contact.Emails + ",";
                        this.Logger.Debug("Added '" + contact.Emails + "' to recipients list.");
                    }
                }
            }

            // This is reached when every selected contact was missing or had no address. No mail
            // client is opened then.
            if (string.IsNullOrEmpty(recipients))
            {
                this.Logger.Debug("None of the selected recipients has an email address.");
                return;
            }

            recipients = recipients.Trim();
            while (recipients.Substring(recipients.Length - 1) == ",")
            {
                recipients = recipients.Substring(0, recipients.Length - 1);
            }

            string address;
            string cc;
            string body;

            if (recipients.Contains(","))
            {
                address = recipients.Substring(0, recipients.IndexOf(",", StringComparison.Ordinal));
                cc = "cc=" + recipients.Substring(recipients.IndexOf(",", StringComparison.Ordinal) + 1) + "&";
                body = string.Format("Hallo,{0}ich habe mir die kostenlose LanneVia-App installiert, und euch würde sie bestimmt auch gefallen. Dort könnt ihr über Fußballfragen abstimmen und mit mir und anderen Fans diskutieren.{0}Schaut doch mal rein: https://app.example", Environment.NewLine);
            }
            else
            {
                address = recipients;
                cc = string.Empty;
                body = string.Format("Hallo,{0}ich habe mir die kostenlose LanneVia-App installiert, und dir würde sie bestimmt auch gefallen. Dort kannst du über Fußballfragen abstimmen und mit mir und anderen Fans diskutieren.{0}Schau doch mal rein: https://app.example", Environment.NewLine);
            }

            this.Logger.Debug("Recipient: '" + address + "'.");
            this.Logger.Debug("CC: '" + cc + "'.");

            // With no cc, the query starts straight with "subject=". Only the subject and body are
            // escaped; the addresses go into the URI as they are.
            string mailtoUri = "mailto:" + address + "?" + cc + "subject=" + Uri.EscapeUriString("LanneVia - kostenlose Fußball-App") + "&body=" + Uri.EscapeUriString(body);

            this.Logger.Debug("Uri: '" + mailtoUri + "'.");
            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(mailtoUri));
        }

        /// <summary>
        /// Starts logoff.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void Logoff_Clicked(object sender, EventArgs e)
        {
            this.Logger.Debug("Logoff -> Start.");

            UserDialogs.Instance.ShowLoading("Abmeldung wird durchgeführt...");

            // LogOut empties the user GUID and puts the app back into onboarding; the registration
            // page then registers a new anonymous user.
            await App.dbConnectionManager.LogOut();
            this.Logger.Debug("User GUID for anonymous user: '" + Settings.UserGUID + "'.");

            UserDialogs.Instance.HideLoading();
            Application.Current.MainPage = new RegistrationPage();

            this.Logger.Debug("Logoff -> End.");
        }

        /// <summary>
        /// Triggers reloading of all table data.
        /// </summary>
        /// <returns>True when finished.</returns>
        private async Task<bool> LoadAllData()
        {
            this.Logger.Debug("Reload all data from Server as requested by user.");
            UserDialogs.Instance.ShowLoading("Alle Daten werden aktualisiert...");
            // The loading dialog is hidden before SetValues, so the visibility updates happen
            // after the dialog is gone.
            await General.updateTablesSilentAsync(true);
            UserDialogs.Instance.HideLoading();
            this.SetValues();
            return true;
        }

        /// <summary>
        /// Activate reload button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void ReloadAllData_Clicked(object sender, EventArgs e)
        {
            await this.LoadAllData();
        }

        /// <summary>
        /// Loads the current user for the header bar.
        /// </summary>
        private void ShowHeader()
        {
            User currentUser = App.dbConnectionManager.GetCurrentUser();
        }

        /// <summary>
        /// Close the page if the back button on the header bar is pressed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        public async void OnHeaderBackImagePressed(object sender, EventArgs e)
        {
            // Set before PopModalAsync so repeated taps during the pop animation do not pop a
            // second modal. The flag is never reset, so this page instance can be closed only
            // once.
            if (!this.backButtonClicked)
            {
                this.backButtonClicked = true;
                this.Logger.Debug("Close UserPage.");

                await this.Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Activate feedback button.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void Feedback_Clicked(object sender, EventArgs e)
        {
            await General.SendFeedbackAsync();
        }

        /// <summary>
        /// Shows contact list of current user.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        /// <exception cref="PermissionException">Access to contacts not granted!</exception>
        /// <exception cref="FeatureNotSupportedException">Contacts are not supported on this device!</exception>
        /// <exception cref="Exception">General error while reading contacts!</exception>
        private async void ShowContacts_Clicked(object sender, EventArgs e)
        {
            General.TrackEvent("Invitation via Email started");
            // Passing true first refreshes the stored contacts from the address book.
            // ShowMyContactList then reads them back with false, without refreshing again.
            await App.dbConnectionManager.GetContacts(true, true);
            await this.ShowMyContactList();
        }

        /// <summary>
        /// Shows contact list of current user.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        /// <exception cref="PermissionException">Access to contacts not granted!</exception>
        /// <exception cref="FeatureNotSupportedException">Contacts are not supported on this device!</exception>
        /// <exception cref="Exception">General error while reading contacts!</exception>
        private async void UpdateContacts_Clicked(object sender, EventArgs e)
        {
            await App.dbConnectionManager.GetContacts(true, true);
            await this.ShowMyContactList();
        }

        /// <summary>
        /// Async void because it is an event handler; exceptions from the link fetch or share are
        /// not caught here.
        /// </summary>
        private async void InviteViaWhatsappButton_Clicked(object sender, EventArgs e)
        {
            // Logged before the share opens, so it counts started invitations, not completed ones.
            General.TrackEvent("Invitation via WhatsApp started");

            string downloadLink = await ConfigValues.DownloadLink();
            // On iPad the share sheet is a popover and needs an anchor; a zero-size rectangle at
            // (0, 20) places it near the top edge. Other platforms and phones pass
            // Rectangle.Empty, so no anchor is used.
            await Xamarin.Essentials.Share.RequestAsync(new Xamarin.Essentials.ShareTextRequest
            {
                Title = "LanneVia Voting App",
                Text = "Hallo," + Environment.NewLine + "schau dir doch mal die kostenlose LanneVia Fußball-App an. Würde mich freuen dich dort zu treffen!",
                Uri = downloadLink,
                PresentationSourceBounds = Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
            });
        }

        /// <summary>
        /// Asks for favorite team.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void SelectFavoriteTeam_Clicked(object sender, EventArgs e)
        {
            this.Logger.Debug("Selecting Favorite Team now.");
            FavoriteTeamSelectionPage teamPage = new FavoriteTeamSelectionPage();
            // Team data is loaded before the page is pushed, so the page opens with its list
            // already filled.
            await teamPage.SetDataAsync();
            await this.Navigation.PushModalAsync(teamPage);
        }

        /// <summary>
        /// Triggered when Add button for promocodes is clicked.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnPromocodeAdd_Clicked(object sender, EventArgs e)
        {
            this.Logger.Debug("OnFanGroupAdd_Clicked -> Start.");

            // An empty entry is rejected locally without a server call. Whitespace-only text is
            // still sent.
            if (string.IsNullOrEmpty(this.Promocode.Text))
            {
                await UserDialogs.Instance.AlertAsync("Bitte gib den Namen der Gruppe ein der du beitreten möchtest.", "Keinen Namen eingegeben");
            }
            else
            {
                // Try to add the user to the group.
                UserDialogs.Instance.ShowLoading("Eingabe wird überprüft...");
                bool currentSuccess = await App.dbConnectionManager.AddOptionToUserAsync(this.Promocode.Text);                
                this.Logger.Debug(string.Format("Added user to group '{0}': {1}.", this.Promocode.Text, currentSuccess));

                // On success the options are reloaded first, because the category lookup below
                // reads the local option list by the entered text.
                if (currentSuccess)
                {
                    // Reload all UserOptions.
                    await App.dbConnectionManager.RetrieveAllUserOptionsAsync();

                    // If the added Option needs special handling, handle it promptly.
                    UserOptions currentOption = await App.dbConnectionManager.GetUserOptionAsync(this.Promocode.Text);
                    // If the option is not found locally, the join still counts as a success and
                    // the generic welcome message is shown.
                    if (currentOption == null)
                    {
                        this.Logger.Debug("No user option with optiontext '" + this.Promocode.Text + "' found in options list .... ???");

                        // Show that joining was successfull.
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync("Du wurdest erfolgreich zur Gruppe '" + this.Promocode.Text + "' hinzugefügt. Viel Spaß!", "Willkommen!");
                    }
                    else
                    {
                        this.Logger.Debug("Category of option '" + currentOption.OptionName + "' is '" + currentOption.OptionCategory + "'.");

                        // BlockQuiz and BlockAdverts options change what the app shows, so quiz
                        // rounds or config values are reloaded at once, before the full update
                        // further down.
                        if (currentOption.OptionCategory == "BlockQuiz")
                        {
                            // Directly reload Quizrounds, which might be hidden by the action added.
                            await App.dbConnectionManager.RetrieveAllQuizroundsAsync();

                            // Show that quiz is now no longer activated.
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync("Dir werden nun keine Quizrunden mehr angezeigt. Du kannst das aber hier im Profil jederzeit wieder aktivieren.", "Quiz ausgeblendet");
                        }
                        else if (currentOption.OptionCategory == "BlockAdverts")
                        {
                            // Directly reload ConfigValues, which might hide adverts.
                            await App.dbConnectionManager.RetrieveAllConfigValuesAsync();

                            // Show that adverts are now not activated.
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync("Dir wird nun keine Werbung mehr angezeigt.", "Werbung abgeschaltet");
                        }
                        else
                        {
                            // Show that joining was successfull.
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync("Du wurdest erfolgreich zur Gruppe '" + this.Promocode.Text + "' hinzugefügt. Viel Spaß!", "Willkommen!");
                        }
                    }

                    // Clear input.
                    this.Promocode.Text = string.Empty;

                    // Completely reload all data to respect new group availability.
                    await General.updateTablesSilentAsync(true);

                    // Now also check for new Questions because new groups may offer new questions.
                    await General.updateTableAsync(General.UpdateRequests.Questions);
                }
                else
                {
                    // Show that joining was not successfull.
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Du konntest leider nicht zu dieser Gruppe hinzugefügt werden. Hast du den Namen richtig geschrieben?", "Nicht erfolgreich");
                }
            }

            this.Logger.Debug("OnFanGroupAdd_Clicked -> End.");
        }

        /// <summary>
        /// Starts change of User Image.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        public async void OnEditUserImagePressed(object sender, EventArgs e)
        {
            this.Logger.Debug("Edit User Image.");
            await this.Navigation.PushModalAsync(new UserPhotoSelectionPage());
        }

        /// <summary>
        /// Starts change of User Settings.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        public async void OnEditUserSettingsPressed(object sender, EventArgs e)
        {
            this.Logger.Debug("Edit User Settings.");

            await this.Navigation.PushModalAsync(new UserSettingsPage());
        }

        /// <summary>
        /// Start removal of quiz round blocking.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        public async void RemoveQuizBlock_Clicked(object sender, EventArgs e)
        {
            this.Logger.Debug("Remove Quiz Blocking -> Start.");
            UserDialogs.Instance.ShowLoading("Blockierung wird aufgehoben...");

            // Get available block option.
            Guid unblockQuizOptionID = ConfigValues.HasQuizBlocked();

            this.Logger.Debug($"Remove current option '{unblockQuizOptionID}'.");
            // The block option id is passed with the flags false and true, unlike the
            // single-argument call used to add a promo code. Removal of the block is reported
            // through the returned bool.
            bool removed = await App.dbConnectionManager.AddOptionToUserAsync(unblockQuizOptionID, false, true);
            this.Logger.Debug($"Blockoption {unblockQuizOptionID} removed successfully: {removed}.");

            if (removed)
            {
                // Make sure to download ConfigValues & Quizrounds, so new updates are taken into account.
                Settings.LastRetrievalConfigValues = Settings.MinDate;
                Settings.LastRetrievalQuizRounds = Settings.MinDate;
                await General.updateTablesSilentAsync(false);

                // Activate / deactivate buttons for joining a quizround if already joined a quizround
                this.QuizIsBlockedStackLayout.IsVisible = false;
                List<QuizRounds> quizRoundsAvailable = await App.dbConnectionManager.GetAllQuizRoundsForInboxAsync(false);
                // The message depends on how many quiz rounds are open now: none, exactly one
                // (named by its title), or several (given as a count).
                switch (quizRoundsAvailable.Count)
                {
                    case 0:
                        await UserDialogs.Instance.AlertAsync("Im Moment findet zwar keine Quizrunde statt, aber ab sofort verpasst Du kein Quiz mehr denn jedes Quiz wird dir nun wieder bei deinen Fragen angezeigt.", "Quiz wieder aktiv", "Großartig!");
                        break;
                    case 1:
                        await UserDialogs.Instance.AlertAsync("Ab sofort findest Du alle Quizrunden wieder bei deinen Fragen. Nimm doch direkt am aktuell laufenden " + quizRoundsAvailable[0].QuizRoundTitle + "-Quiz teil.", "Quiz wieder aktiv", "Großartig!");
                        break;
                    default:
                        await UserDialogs.Instance.AlertAsync($"Ab sofort findest Du alle Quizrunden wieder bei deinen Fragen. Aktuell laufen gerade {quizRoundsAvailable.Count} Quizrunden, nimm doch direkt teil!", "Quiz wieder aktiv", "Großartig!");
                        break;
                }
            }

            // The loading dialog is hidden on both paths. The failure alert is shown only after it
            // is gone.
            UserDialogs.Instance.HideLoading();
            if (!removed)
            {
                //  All other cases.
                await UserDialogs.Instance.AlertAsync("Die Änderung konnte leider nicht gespeichert werden. Bitte prüfe deine Internetverbindung und probiere es später erneut.", "Verbindung prüfen");
            }
        }

        /// <summary>
        /// Shows help page for FanRanking.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnShowRankingHelp_Tapped(object sender, EventArgs e)
        {
            this.Logger.Debug("Show Ranking Help Page.");
            await this.Navigation.PushModalAsync(new WebSiteModalPage("Fan Rangliste", new Uri("https://app.example/punkte-fan-rangliste/")));
        }

        /// <summary>
        /// Shows Following page.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnShowFollowingTapped(object sender, EventArgs e)
        {
            this.Logger.Debug("Show Following Page.");
            await this.Navigation.PushModalAsync(new FollowersPage(false));
        }

        /// <summary>
        /// Shows Followers page.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnShowFollowersTapped(object sender, EventArgs e)
        {
            this.Logger.Debug("Show Following Page.");
            await this.Navigation.PushModalAsync(new FollowersPage(true));
        }

        /// <summary>
        /// Shows Ranking for all users and own friends.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnShowRankingTapped(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading())
            {
                this.Logger.Debug("Get Ranking lists to show on Ranking Page.");

                // Check if currently logged in user is already ranked and reload lists of user score does not equal score in user object.
                bool reloadRanking;
                // ConfigureAwait(true) keeps the continuation on the UI thread, which the
                // navigation and dialog calls below require.
                UserRanking ur = await App.dbConnectionManager.GetRankingUserAsync(Settings.UserGUID).ConfigureAwait(true);
                if (ur == null)
                {
                    this.Logger.Debug(string.Format("Current user '{0}' not found in rankings. Reload data.", Settings.UserGUID));
                    reloadRanking = true;
                }
                else
                {
                    this.Logger.Debug(string.Format("Current user '{0}' has {1} points and is on rank {2} in Ranking.", Settings.UserGUID, ur.Score, ur.Rank));
                    User currentUser = await App.dbConnectionManager.GetCurrentUserAsync().ConfigureAwait(true);
                    // The ranking is reloaded from the server when the user is not ranked locally,
                    // or when the local ranking row disagrees with the user record on score or
                    // rank.
                    if (ur.Score == currentUser.RankingScore && ur.Rank == currentUser.RankingRank)
                    {
                        this.Logger.Debug("Ranking fits to user profile. No need to reload data.");
                        reloadRanking = false;
                    }
                    else
                    {
                        this.Logger.Debug(string.Format("Ranking (Score {0}, Rank {1}) does not fit with data from user profile (Score {2}, Rank {3}). Reload data.", ur.Score, ur.Rank, currentUser.RankingScore, currentUser.RankingRank));
                        reloadRanking = true;
                    }
                }

                if (reloadRanking)
                {
                    // Shown inside the outer Loading scope, so the outer dialog is disposed when
                    // the using block ends, even if a reload happened.
                    UserDialogs.Instance.ShowLoading("Aktuelle Rangliste wird geladen...");
                    await App.dbConnectionManager.RetrieveRankingAsync();
                    await App.dbConnectionManager.RetrieveAllFriendsAndUserAsync();
                    UserDialogs.Instance.HideLoading();
                    this.Logger.Debug("Finished reloading ranking and userdata.");
                }

                // Only show first 10 elements of ranking.
                List<UserRanking> topRanking = await App.dbConnectionManager.GetRankingTop10Async();

                // Get all ranked users sorted by score
                List<UserRanking> friendsRanking = await App.dbConnectionManager.GetRankingFriendsAsync();

                this.Logger.Debug("Show Ranking Page.");
                await this.Navigation.PushModalAsync(new UserRankingPage(topRanking, friendsRanking));
            }
        }

        /// <summary>
        /// Shows Questions and Comments of Current User.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnShowOwnQuestionAndComments(object sender, EventArgs e)
        {
            this.Logger.Debug("Get own questions and comments on  Page.");

            // Open Modal.
            this.Logger.Debug("Show OwnQuestionsAndComments Page.");
            User user = await App.dbConnectionManager.GetCurrentUserAsync();
            await this.Navigation.PushModalAsync(new OwnQuestionsAndCommentsPage(user.UserID));
        }

        /// <summary>
        /// Shows edit profile page.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnEditProfile_Clicked(object sender, EventArgs e)
        {
            // Editing needs a server connection. Offline, only an alert is shown and no page is
            // opened.
            if (await ConnectivityCheck.CheckIfOnline() == true)
            {
                this.Logger.Debug("Open Edit Profile Page.");

                // Try to work with same values as would have been available for a different user.
                User user = await App.dbConnectionManager.GetCurrentUserAsync();
                await this.Navigation.PushModalAsync(new UserEditPage(user));
            }
            else
            {
                this.Logger.Debug("Show Infobox Server nicht erreichbar");
                General.TrackEvent("server not available");
                await UserDialogs.Instance.AlertAsync("Da Du momentan nicht online bist, kannst Du zur Zeit Dein Profil nicht bearbeiten!", "Server nicht erreichbar", "OK");
                return;
            }
        }

        /// <summary>
        /// Triggered when tapping on changing name
        /// </summary>
        /// <param name="sender">Sender of tap.</param>
        /// <param name="e">Event arguments.</param>
        private async void ChangeNameTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            this.Logger.Debug("Change name tapped.");
            // The page is refreshed only when the prompt reports a successful change, so the new
            // name appears in the bound user.
            bool result = await NavigationService.ShowNameChangePromt("", "Dein Benutzername muss mindestens 5 Zeichen lang sein.");
            if (result)
            {
                this.RefreshData();
            }
        }
    }
}
