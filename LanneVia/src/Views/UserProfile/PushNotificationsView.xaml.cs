/*
 * Lets the user pick push notification options in four groups: daily question reminder, daily
 * summary, replies to comments and new followers. InitializeComponent builds the screen in code,
 * and SetData then ticks one check image per choice from the stored config values. It also shows a
 * hint with a settings button when the device is not registered for notifications. Which option is
 * selected is never kept in a field; each tap handler and SendUpdateToServer read it back from the
 * check images' Source strings. Every accepted tap sends all five flags to the server at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Microsoft.AppCenter;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.UserProfile
{
    /// <summary>
    /// Allows users to change push notification settings like receiving questions, activities etc
    /// Opening system settings if user have problems with push notifications
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushNotificationsView : ContentView
    {
        readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Selection is detected by testing whether an image Source string contains
        /// filenameSelected, so the not-selected name must never contain the selected name as a
        /// substring; "iconcheckmarkempty.png" does not contain "iconcheckmark.png".
        /// </summary>
        const string filenameSelected = "iconcheckmark.png";
        const string filenameNotSelected = "iconcheckmarkempty.png";

        // The elements that InitializeComponent builds in code.
        StackLayout NoPushAllowed;
        Button OpenSystemSettings;
        /// <summary>
        /// Each group's images act as one radio group: the handlers set them together so one row
        /// per group is ticked, and their Source values are the on-screen selection state.
        /// </summary>
        CachedImage pushQuestionInfoEnabled, pushQuestionInfoDisabled;
        CachedImage pushDailySummaryEnabled, pushDailySummaryDisabled;
        CachedImage pushRepliesFromAllEnabled, pushRepliesFromFriendsEnabled, pushRepliesDisabled;
        CachedImage pushNewFollowerEnabled, pushNewFollowerDisabled;

        public PushNotificationsView()
        {
            this.InitializeComponent();
            // SetData must run after InitializeComponent, because it dereferences NoPushAllowed
            // and every check image that InitializeComponent assigns.
            this.SetData();
        }

        /// <summary>
        /// Builds the whole screen in code. Every check image starts with the not-selected source
        /// and stays visible; SetData then ticks the stored choice of each group.
        /// </summary>
        private void InitializeComponent()
        {
            Label CreateTitleLabel(string text)
            {
                var label = new Label
                {
                    Margin = new Thickness(20, 10),
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    Text = text
                };
                label.SetDynamicResource(Label.TextColorProperty, "ProfilePageTitleTextColor");
                return label;
            }

            Label CreateExampleLabel(string example)
            {
                var prefixSpan = new Span { FontSize = 14, Text = "Beispiel: " };
                prefixSpan.SetDynamicResource(Span.TextColorProperty, "ProfilePageTextColor");

                var exampleSpan = new Span { FontAttributes = FontAttributes.Italic, FontSize = 14, Text = example };
                exampleSpan.SetDynamicResource(Span.TextColorProperty, "ProfilePageTextColor");

                var formattedText = new FormattedString();
                formattedText.Spans.Add(prefixSpan);
                formattedText.Spans.Add(exampleSpan);

                return new Label { Margin = new Thickness(20, 0), FormattedText = formattedText };
            }

            StackLayout CreateSeparator(bool indented)
            {
                var separator = new StackLayout { HeightRequest = 1 };
                if (indented)
                {
                    separator.Margin = new Thickness(20, 0, 0, 0);
                }
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "ProfilePageHorizontalRuleColor");
                return separator;
            }

            CachedImage CreateCheckImage()
            {
                return new CachedImage
                {
                    HeightRequest = 20,
                    Source = filenameNotSelected,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
            }

            StackLayout CreateOptionRow(string text, string commandParameter, EventHandler tapped, CachedImage image, bool fixedHeight)
            {
                var row = new StackLayout
                {
                    Margin = new Thickness(20, 5),
                    Orientation = StackOrientation.Horizontal
                };
                if (fixedHeight)
                {
                    row.HeightRequest = 20;
                }

                var tapGesture = new TapGestureRecognizer { CommandParameter = commandParameter };
                tapGesture.Tapped += tapped;
                row.GestureRecognizers.Add(tapGesture);

                var label = new Label { FontSize = 14, Text = text };
                label.SetDynamicResource(Label.TextColorProperty, "ProfilePageTextColor");
                row.Children.Add(label);
                row.Children.Add(image);

                return row;
            }

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var mainLayout = new StackLayout { Margin = new Thickness(0) };

            // Hint shown when push notifications are disabled in the system settings
            NoPushAllowed = new StackLayout { Margin = new Thickness(20) };

            var noPushTitle = new Label
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Du hast Push-Benachrichtigungen in Deinen Einstellungen deaktiviert!"
            };
            noPushTitle.SetDynamicResource(Label.TextColorProperty, "ProfilePageTitleTextColor");
            NoPushAllowed.Children.Add(noPushTitle);

            var noPushInfo = new Label
            {
                FontSize = 16,
                Text = "Du kannst hier zwar Einstellungen vornehmen, allerdings haben diese keine Auswirkung solange du in den System-Einstellungen die Push-Benachrichtungen für LanneVia deaktiviert hast."
            };
            noPushInfo.SetDynamicResource(Label.TextColorProperty, "ProfilePageTextColor");
            NoPushAllowed.Children.Add(noPushInfo);

            var noPushRequest = new Label
            {
                FontSize = 16,
                Text = "Bitte öffne die System-Einstellungen und aktiviere Push-Benachrichtigungen für LanneVia wenn du Nachrichten empfangen möchtest!"
            };
            noPushRequest.SetDynamicResource(Label.TextColorProperty, "ProfilePageTextColor");
            NoPushAllowed.Children.Add(noPushRequest);

            OpenSystemSettings = new Button { Text = "System-Einstellungen" };
            OpenSystemSettings.Clicked += OpenSystemSettings_Clicked;
            NoPushAllowed.Children.Add(OpenSystemSettings);

            mainLayout.Children.Add(NoPushAllowed);

            // Daily question reminder
            mainLayout.Children.Add(CreateTitleLabel("Tägliche Fragen-Erinnerung"));
            mainLayout.Children.Add(CreateExampleLabel("\"Neue LanneVia-Fragen sind online!\""));
            pushQuestionInfoEnabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Ein", "true", OnToggleQuestionInfoTapped, pushQuestionInfoEnabled, true));
            mainLayout.Children.Add(CreateSeparator(true));
            pushQuestionInfoDisabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Aus", "false", OnToggleQuestionInfoTapped, pushQuestionInfoDisabled, true));
            mainLayout.Children.Add(CreateSeparator(false));

            // Daily summary
            mainLayout.Children.Add(CreateTitleLabel("Tägliche Zusammenfassung"));
            mainLayout.Children.Add(CreateExampleLabel("\"Du hast heute eine neue Antwort auf deinen Kommentar erhalten. 6 Fans haben auf deine 3 Kommentare reagiert. Du hast 5 neue Follower.\""));
            pushDailySummaryEnabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Ein", "true", OnToggleDailySummaryTapped, pushDailySummaryEnabled, true));
            mainLayout.Children.Add(CreateSeparator(true));
            pushDailySummaryDisabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Aus", "false", OnToggleDailySummaryTapped, pushDailySummaryDisabled, true));
            mainLayout.Children.Add(CreateSeparator(false));

            // Replies to comments
            mainLayout.Children.Add(CreateTitleLabel("Antworten auf deine Kommentare"));
            mainLayout.Children.Add(CreateExampleLabel("\"Paul Panther hat auf deinen Kommentar geantwortet.\""));
            pushRepliesFromAllEnabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Von allen", "All", OnToggleRepliesFromFriendsTapped, pushRepliesFromAllEnabled, false));
            mainLayout.Children.Add(CreateSeparator(true));
            pushRepliesFromFriendsEnabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Von Freunden und Fans, denen ich folge", "Friends", OnToggleRepliesFromFriendsTapped, pushRepliesFromFriendsEnabled, false));
            mainLayout.Children.Add(CreateSeparator(true));
            pushRepliesDisabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Aus", "None", OnToggleRepliesFromFriendsTapped, pushRepliesDisabled, false));
            mainLayout.Children.Add(CreateSeparator(false));

            // New followers
            mainLayout.Children.Add(CreateTitleLabel("Neue Follower bei LanneVia"));
            mainLayout.Children.Add(CreateExampleLabel("\"Paul Panther folgt dir jetzt.\""));
            pushNewFollowerEnabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Ein", "true", OnToggleNewFollowerTapped, pushNewFollowerEnabled, true));
            mainLayout.Children.Add(CreateSeparator(true));
            pushNewFollowerDisabled = CreateCheckImage();
            mainLayout.Children.Add(CreateOptionRow("Aus", "false", OnToggleNewFollowerTapped, pushNewFollowerDisabled, true));

            Content = mainLayout;
        }

        private void SetData()
        {
            bool registeredForPush;
            try
            {
                // If no INotificationsService is registered, the Get call yields null and the call
                // throws a NullReferenceException, which lands in the catch below.
                registeredForPush = DependencyService.Get<LanneVia.Helpers.INotificationsService>().registeredForNotifications();
                Logger.Debug("Push enabled on current device: " + registeredForPush + ".");
            }
            catch (Exception ex)
            {
                Logger.Debug("Error checking whether push is allowed: " + ex.Message);
                // On any failure the device is assumed to be registered, so the settings hint
                // stays hidden rather than warning without cause.
                registeredForPush = true;
            }
            NoPushAllowed.IsVisible = !registeredForPush;

            bool pushQuestionInfo = Data.ConfigValues.PushQuestionInfo();
            bool pushDailySummary = Data.ConfigValues.PushDailySummary();
            bool pushRepliesFromFriends = Data.ConfigValues.PushRepliesFromFriends();
            bool pushRepliesFromAll = Data.ConfigValues.PushRepliesFromAll();
            bool pushNewFollower = Data.ConfigValues.PushNewFollower();

            pushQuestionInfoEnabled.Source = pushQuestionInfo ? filenameSelected : filenameNotSelected;
            pushQuestionInfoDisabled.Source = !pushQuestionInfo ? filenameSelected : filenameNotSelected;

            pushDailySummaryEnabled.Source = pushDailySummary ? filenameSelected : filenameNotSelected;
            pushDailySummaryDisabled.Source = !pushDailySummary ? filenameSelected : filenameNotSelected;

            // Replies from friends and from all are two independent stored flags; "Aus" is ticked
            // only when both are false. If both are true, both "Von allen" and "Von Freunden…" are
            // ticked until the user picks one row.
            pushRepliesFromFriendsEnabled.Source = pushRepliesFromFriends ? filenameSelected : filenameNotSelected;
            pushRepliesFromAllEnabled.Source = pushRepliesFromAll ? filenameSelected : filenameNotSelected;
            pushRepliesDisabled.Source = !pushRepliesFromAll && !pushRepliesFromFriends ? filenameSelected : filenameNotSelected;

            pushNewFollowerEnabled.Source = pushNewFollower ? filenameSelected : filenameNotSelected;
            pushNewFollowerDisabled.Source = !pushNewFollower ? filenameSelected : filenameNotSelected;
        }

        async void OnToggleQuestionInfoTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnToggleQuestionInfoTapped tapped.");
            try
            {
                // The row's CommandParameter is the string "true" or "false"; a null parameter
                // converts to false.
                var toggleValue = Convert.ToBoolean((e as TappedEventArgs)?.Parameter);
                var pushQuestionInfoOnFrontend = pushQuestionInfoEnabled.Source.ToString().Contains(filenameSelected) ? true : false;
                // The AppCenter property is set before the already-selected check, so it is sent
                // on every tap of either row, even one that changes nothing. Of the four handlers,
                // only this one sets such a property.
                Microsoft.AppCenter.CustomProperties customProperties = new Microsoft.AppCenter.CustomProperties();
                customProperties.Set("questioninfo", toggleValue);
                AppCenter.SetCustomProperties(customProperties);
                Logger.Debug("Set AppCenter property 'questioninfo' to '" + toggleValue + "'");

                // The tapped value is compared only with the "Ein" image. Tapping the row that is
                // already ticked returns here without a server call.
                if (toggleValue == pushQuestionInfoOnFrontend)
                {
                    Logger.Debug("Nothing to do. Question Info is already set to '" + toggleValue + "'.");
                    return;
                }

                Logger.Debug("Update Question Info to '" + toggleValue + "'.");
                // The images change before the server call and stay changed whatever
                // SendUpdateToServer returns; exceptions from it reach the catch below and are
                // only logged.
                pushQuestionInfoEnabled.Source = toggleValue ? filenameSelected : filenameNotSelected;
                pushQuestionInfoDisabled.Source = !toggleValue ? filenameSelected : filenameNotSelected;
                await SendUpdateToServer();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }

        async void OnToggleDailySummaryTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnToggleDailySummaryTapped tapped.");
            try
            {
                // Same flow as the question reminder, without the AppCenter property: parse
                // "true"/"false", leave early if unchanged, swap both images, then send the full
                // config.
                var toggleValue = Convert.ToBoolean((e as TappedEventArgs)?.Parameter);
                var pushDailySummaryOnFrontend = pushDailySummaryEnabled.Source.ToString().Contains(filenameSelected) ? true : false;

                if (toggleValue == pushDailySummaryOnFrontend)
                {
                    Logger.Debug("Nothing to do. Daily Summary is already set to '" + toggleValue + "'.");
                    return;
                }

                Logger.Debug("Update Daily Summary to '" + toggleValue + "'.");
                pushDailySummaryEnabled.Source = toggleValue ? filenameSelected : filenameNotSelected;
                pushDailySummaryDisabled.Source = !toggleValue ? filenameSelected : filenameNotSelected;
                await SendUpdateToServer();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }

        async void OnToggleRepliesFromFriendsTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnToggleRepliesFromFriendsTapped tapped.");
            try
            {
                // The parameter is "All", "Friends" or "None" from CreateOptionRow. Any other
                // string matches no case and changes nothing. A null Parameter throws here and is
                // logged by the catch.
                switch ((e as TappedEventArgs)?.Parameter.ToString())
                {
                    case "Friends":
                        bool pushRepliesFromFriendsOnFrontend = pushRepliesFromFriendsEnabled.Source.ToString().Contains(filenameSelected) ? true : false;
                        if (pushRepliesFromFriendsOnFrontend == true)
                        {
                            Logger.Debug("Nothing to do. Reply Information is already set to 'Friends'.");
                            return;
                        }
                        // All three images are set explicitly so exactly one stays ticked, which
                        // also clears the case where SetData ticked both "All" and "Friends".
                        pushRepliesFromFriendsEnabled.Source = filenameSelected;
                        pushRepliesFromAllEnabled.Source = filenameNotSelected;
                        pushRepliesDisabled.Source = filenameNotSelected;
                        await SendUpdateToServer();
                        break;
                    case "All":
                        bool pushRepliesFromAllOnFrontend = pushRepliesFromAllEnabled.Source.ToString().Contains(filenameSelected) ? true : false;
                        if (pushRepliesFromAllOnFrontend == true)
                        {
                            Logger.Debug("Nothing to do. Reply Information is already set to 'All'.");
                            return;
                        }
                        // "All" clears the friends image, so the server receives
                        // pushRepliesFromAll true and pushRepliesFromFriends false.
                        pushRepliesFromFriendsEnabled.Source = filenameNotSelected;
                        pushRepliesFromAllEnabled.Source = filenameSelected;
                        pushRepliesDisabled.Source = filenameNotSelected;
                        await SendUpdateToServer();
                        break;
                    case "None":
                        bool pushRepliesDisabledOnFrontend = pushRepliesDisabled.Source.ToString().Contains(filenameSelected) ? true : false;
                        if (pushRepliesDisabledOnFrontend == true)
                        {
                            Logger.Debug("Nothing to do. Reply Information is already set to 'None'.");
                            return;
                        }
                        // Choosing "None" clears both reply flags; SendUpdateToServer then sends
                        // false for friends and for all.
                        pushRepliesFromFriendsEnabled.Source = filenameNotSelected;
                        pushRepliesFromAllEnabled.Source = filenameNotSelected;
                        pushRepliesDisabled.Source = filenameSelected;
                        await SendUpdateToServer();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }

        async void OnToggleNewFollowerTapped(object sender, EventArgs e)
        {
            Logger.Debug("OnToggleNewFollowerTapped tapped.");
            try
            {
                // Same pattern as the daily summary: only a change from the currently ticked state
                // triggers a server update.
                var toggleValue = Convert.ToBoolean((e as TappedEventArgs)?.Parameter);
                var pushNewFollowerOnFrontend = pushNewFollowerEnabled.Source.ToString().Contains(filenameSelected) ? true : false;

                if (toggleValue == pushNewFollowerOnFrontend)
                {
                    Logger.Debug("Nothing to do. New Follower is already set to '" + toggleValue + "'.");
                    return;
                }

                Logger.Debug("Update New Follower to '" + toggleValue + "'.");
                pushNewFollowerEnabled.Source = toggleValue ? filenameSelected : filenameNotSelected;
                pushNewFollowerDisabled.Source = !toggleValue ? filenameSelected : filenameNotSelected;
                await SendUpdateToServer();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }


        /// <summary>
        /// Rebuilds all five flags from the images instead of the tapped value, so every update
        /// carries the complete on-screen configuration. Example: question reminder on, summary
        /// off, then "Von Freunden" tapped, new follower on sends (true, false, true, false, true).
        /// Returns whether the database manager reported success.
        /// </summary>
        private async Task<bool> SendUpdateToServer()
        {
            Logger.Debug("Send Push Notification Config update to server.");

            var pushQuestionInfo = pushQuestionInfoEnabled.Source.ToString().Contains(filenameSelected) ? true : false;
            var pushDailySummary = pushDailySummaryEnabled.Source.ToString().Contains(filenameSelected) ? true : false;
            var pushRepliesFromFriends = pushRepliesFromFriendsEnabled.Source.ToString().Contains(filenameSelected) ? true : false;
            var pushRepliesFromAll = pushRepliesFromAllEnabled.Source.ToString().Contains(filenameSelected) ? true : false;
            var pushNewFollower = pushNewFollowerEnabled.Source.ToString().Contains(filenameSelected) ? true : false;

            bool updated = await App.dbConnectionManager.UpdatePushNotificationSettingsAsync(pushQuestionInfo, pushDailySummary, pushRepliesFromFriends, pushRepliesFromAll, pushNewFollower);
            if (updated == true)
            {
                Logger.Debug("Sent Push Notification Config update to server successfully.");
                // On success the last retrieval time of the config values is set to
                // Helpers.Settings.MinDate.
                Helpers.Settings.LastRetrievalConfigValues = Helpers.Settings.MinDate;
            }
            else
            {
                Logger.Debug("Error sending Push Notification Config to server!");
                // Awaiting the alert keeps the calling tap handler from finishing until the user
                // dismisses the dialog. The images are not changed back here.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Die Änderung konnte leider nicht gespeichert werden. Bitte prüfe deine Internetverbindung.",
                                                                       "Speichern nicht erfolgreich",
                                                                       "OK");
            }
            return updated;
        }

        void OpenSystemSettings_Clicked(object sender, EventArgs e)
        {
            // Lets the user enable push notifications outside the app, since the preferences on
            // this screen have no effect while the system setting is off.
            Helpers.General.OpenAppSettings();
        }
    }
}
