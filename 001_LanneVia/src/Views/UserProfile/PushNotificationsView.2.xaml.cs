using System;
using Acr.UserDialogs;
using FFImageLoading.Forms;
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
        /// <summary>
        /// Builds the whole screen in code. Every check image starts with the not-selected source
        /// and stays visible, so until a handler runs, all options in a group show the same state.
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

        /// <summary>
        /// Handles both rows of the question reminder. The tapped row is read from the recognizer's
        /// CommandParameter, so the "true"/"false" strings set in CreateOptionRow must match these
        /// comparisons.
        /// </summary>
        private async void OnToggleQuestionInfoTapped(object sender, EventArgs e)
        {
            // When push is not allowed, the tap only shows an alert and leaves the current
            // selection untouched.
            if (!await App.CheckIfAllowedToUsePush())
            {
                UserDialogs.Instance.Alert("Um Push-Benachrichtigungen nutzen zu können, musst du diese in deinen Systemeinstellungen aktivieren und deinem Gerät den Empfang erlauben!", "Push-Benachrichtigungen deaktiviert", "OK");
                return;
            }

            // The sender is always the TapGestureRecognizer attached in CreateOptionRow; a
            // different sender would make this cast throw.
            var toggle = (TapGestureRecognizer)sender;

            // Any parameter other than "true" counts as off.
            if (((string)toggle.CommandParameter) == "true")
            {
                pushQuestionInfoEnabled.IsVisible = true;
                pushQuestionInfoDisabled.IsVisible = false;
            }
            else
            {
                pushQuestionInfoEnabled.IsVisible = false;
                pushQuestionInfoDisabled.IsVisible = true;
            }
        }

        private async void OnToggleDailySummaryTapped(object sender, EventArgs e)
        {
            if (!await App.CheckIfAllowedToUsePush())
            {
                UserDialogs.Instance.Alert("Um Push-Benachrichtigungen nutzen zu können, musst du diese in deinen Systemeinstellungen aktivieren und deinem Gerät den Empfang erlauben!", "Push-Benachrichtigungen deaktiviert", "OK");
                return;
            }

            var toggle = (TapGestureRecognizer)sender;

            if (((string)toggle.CommandParameter) == "true")
            {
                pushDailySummaryEnabled.IsVisible = true;
                pushDailySummaryDisabled.IsVisible = false;
            }
            else
            {
                pushDailySummaryEnabled.IsVisible = false;
                pushDailySummaryDisabled.IsVisible = true;
            }
        }

        /// <summary>
        /// Three-way choice for replies: "All", "Friends" or "None". Exactly one of the three
        /// images is made visible.
        /// </summary>
        private async void OnToggleRepliesFromFriendsTapped(object sender, EventArgs e)
        {
            if (!await App.CheckIfAllowedToUsePush())
            {
                UserDialogs.Instance.Alert("Um Push-Benachrichtigungen nutzen zu können, musst du diese in deinen Systemeinstellungen aktivieren und deinem Gerät den Empfang erlauben!", "Push-Benachrichtigungen deaktiviert", "OK");
                return;
            }

            var toggle = (TapGestureRecognizer)sender;
            var commandParameter = (string)toggle.CommandParameter;

            // A parameter outside the three cases matches nothing and leaves every image
            // unchanged.
            switch (commandParameter)
            {
                case "All":
                    {
                        pushRepliesFromAllEnabled.IsVisible = true;
                        pushRepliesFromFriendsEnabled.IsVisible = false;
                        pushRepliesDisabled.IsVisible = false;
                        break;
                    }
                case "Friends":
                    {
                        pushRepliesFromAllEnabled.IsVisible = false;
                        pushRepliesFromFriendsEnabled.IsVisible = true;
                        pushRepliesDisabled.IsVisible = false;
                        break;
                    }
                case "None":
                    {
                        pushRepliesFromAllEnabled.IsVisible = false;
                        pushRepliesFromFriendsEnabled.IsVisible = false;
                        pushRepliesDisabled.IsVisible = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Same on/off pattern as the question reminder, using the new-follower images.
        /// </summary>
        private async void OnToggleNewFollowerTapped(object sender, EventArgs e)
        {
            if (!await App.CheckIfAllowedToUsePush())
            {
                UserDialogs.Instance.Alert("Um Push-Benachrichtigungen nutzen zu können, musst du diese in deinen Systemeinstellungen aktivieren und deinem Gerät den Empfang erlauben!", "Push-Benachrichtigungen deaktiviert", "OK");
                return;
            }

            var toggle = (TapGestureRecognizer)sender;

            if (((string)toggle.CommandParameter) == "true")
            {
                pushNewFollowerEnabled.IsVisible = true;
                pushNewFollowerDisabled.IsVisible = false;
            }
            else
            {
                pushNewFollowerEnabled.IsVisible = false;
                pushNewFollowerDisabled.IsVisible = true;
            }
        }
    }
}
