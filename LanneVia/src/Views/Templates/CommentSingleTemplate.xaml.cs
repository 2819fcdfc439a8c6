/*
 * Builds a list cell for one comment entirely in code: an indented grid with the author's picture
 * and relative date on the left, the name, verified mark, text and edit note on the right, then a
 * row of four reaction counters and a row of reply, report and edit icons. Every binding reads
 * property names such as UserID, CommentID, Comment and MyReaction from the cell's binding
 * context, so the bound comment item must expose them. Taps on the picture, the reactions and the
 * action icons go through tap recognizers whose parameter carries UserID or CommentID, and the
 * async handlers cast that parameter to a Guid. Reactions are saved locally and then remotely,
 * with a refresh_comments message after each step. Profile, reply and edit taps open modal pages,
 * and a report goes through an action sheet.
 */
using FFImageLoading.Forms;
using LanneVia.Converters;
using LanneVia.Helpers;
using LanneVia.Views.UserProfile;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentSingleTemplate : ViewCell
    {
        private readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private CommentSingleTemplate commentSingleTemplate;
        /// <summary>
        /// Hidden label bound to MyReaction. Its Text is what the reaction icons' data triggers
        /// compare against, so it must be created before any call to CreateReactionColumn.
        /// </summary>
        private Label myReaction;
        /// <summary>
        /// The icon and counter fields are filled through the out parameters of
        /// CreateReactionColumn and stay null until InitializeComponent has run.
        /// </summary>
        private CachedImage iconLike;
        private Label LikesCounter;
        private CachedImage iconDislike;
        private Label DislikesCounter;
        private CachedImage iconBored;
        private Label BoredCounter;
        private CachedImage iconLaughing;
        private Label LaughingCounter;
        /// <summary>
        /// Holds the reply, report and edit icons, which are hidden as a group when
        /// ShowReplyAndReportIcons is false; report and edit also have their own visibility flags.
        /// </summary>
        private StackLayout ReplyReportStackLayout;

        /// <summary>
        /// InitializeComponent must come first, because SetMyReactionIcon writes to the icon fields
        /// it creates.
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
            // Without SetMyReactionIcon, the icons depend only on their dynamic resources and the
            // data triggers bound to MyReaction.
            InitializeComponent();
        }

        /// <summary>
        /// Called by both constructors. Builds the whole view tree in code and assigns the finished
        /// grid to View as its last step.
        /// </summary>
        private void InitializeComponent()
        {
            commentSingleTemplate = this;

            var cellResources = new ResourceDictionary
            {
                { "DateRelativeCvt", new DateRelativeConverter() },
                { "CommentBackgroundColorCvt", new CommentBackgroundColorConverter() },
                { "CommentIndentCvt", new CommentIndentConverter() },
                { "CommentCvt", new CommentHTMLConverter() },
                { "VerifiedCvt", new VerifiedConverter() },
                { "HideIfEmptyCvt", new HideIfEmptyConverter() }
            };
            BindingContext = cellResources;

            var backgroundColorConverter = new CommentBackgroundColorConverter();
            var indentConverter = new CommentIndentConverter();
            var hideIfEmptyConverter = new HideIfEmptyConverter();

            var mainGrid = new Grid
            {
                Padding = new Thickness(0, 5, 0, 10),
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Resources = new ResourceDictionary
                {
                    { "CommentBackgroundColorCvt", backgroundColorConverter },
                    { "CommentIndentCvt", indentConverter },
                    { "HideIfEmptyCvt", hideIfEmptyConverter }
                }
            };
            mainGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("UserID", converter: backgroundColorConverter));

            var indentColumn = new ColumnDefinition();
            indentColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("ParentCommentID", converter: indentConverter));
            mainGrid.ColumnDefinitions.Add(indentColumn);
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Author picture and date
            var dateRelativeConverter = new DateRelativeConverter();
            var userStack = new StackLayout
            {
                Margin = new Thickness(5),
                Resources = new ResourceDictionary
                {
                    { "DateRelativeCvt", dateRelativeConverter }
                }
            };
            var userTap = new TapGestureRecognizer();
            userTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("UserID"));
            userTap.Tapped += OnShowUserProfileTapped;
            userStack.GestureRecognizers.Add(userTap);

            var userImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FadeAnimationEnabled = false,
                WidthRequest = 40
            };
            userImage.SetBinding(CachedImage.SourceProperty, new Binding("UserImageUrlDisplay"));
            userStack.Children.Add(userImage);

            var dateLabel = new Label
            {
                FontSize = 8,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("CreationDate", converter: dateRelativeConverter));
            dateLabel.SetDynamicResource(Label.TextColorProperty, "CommentsPageTextColor");
            userStack.Children.Add(dateLabel);

            Grid.SetRow(userStack, 0);
            Grid.SetRowSpan(userStack, 3);
            Grid.SetColumn(userStack, 1);
            mainGrid.Children.Add(userStack);

            // Author name and comment text
            var verifiedConverter = new VerifiedConverter();
            var commentStack = new StackLayout
            {
                Padding = new Thickness(5, 5, 5, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Resources = new ResourceDictionary
                {
                    { "CommentCvt", new CommentHTMLConverter() },
                    { "VerifiedCvt", verifiedConverter }
                }
            };

            var commentText = new FormattedString();

            var userNameSpan = new Span { FontAttributes = FontAttributes.Bold };
            userNameSpan.SetBinding(Span.TextProperty, new Binding("UserName"));
            userNameSpan.SetDynamicResource(Span.TextColorProperty, "CommentsPageTextColor");
            commentText.Spans.Add(userNameSpan);

            var verifiedSpan = new Span { FontFamily = "CI", FontAttributes = FontAttributes.Bold };
            verifiedSpan.SetBinding(Span.TextProperty, new Binding("Verified", converter: verifiedConverter));
            verifiedSpan.SetDynamicResource(Span.TextColorProperty, "AppAccentColor");
            commentText.Spans.Add(verifiedSpan);

            var separatorSpan = new Span { FontAttributes = FontAttributes.Bold, Text = ": " };
            separatorSpan.SetDynamicResource(Span.TextColorProperty, "CommentsPageTextColor");
            commentText.Spans.Add(separatorSpan);

            var commentSpan = new Span();
            commentSpan.SetBinding(Span.TextProperty, new Binding("Comment"));
            commentSpan.SetDynamicResource(Span.TextColorProperty, "CommentsPageTextColor");
            commentText.Spans.Add(commentSpan);

            commentText.Spans.Add(new Span { Text = " ", FontSize = 10 });

            var editedSpan = new Span
            {
                TextColor = new Color(0.800000011920929, 0.800000011920929, 0.800000011920929, 1d),
                FontSize = 10
            };
            editedSpan.SetBinding(Span.TextProperty, new Binding("EditedText"));
            commentText.Spans.Add(editedSpan);

            commentStack.Children.Add(new Label { FormattedText = commentText });

            Grid.SetRow(commentStack, 0);
            Grid.SetColumn(commentStack, 2);
            mainGrid.Children.Add(commentStack);

            // Reactions
            var reactionsStack = new StackLayout { Margin = new Thickness(5) };
            reactionsStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("Comment", converter: hideIfEmptyConverter));

            var reactionsGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            reactionsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("NotWrittenByABlockedUser"));
            for (int i = 0; i < 4; i++)
            {
                reactionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            }

            myReaction = new Label { IsVisible = false };
            myReaction.SetBinding(Label.TextProperty, new Binding("MyReaction"));
            reactionsGrid.Children.Add(myReaction);

            reactionsGrid.Children.Add(CreateReactionColumn(0, OnLikeTapped, "IconLike", "IconLikeSelected", "Like", "Likes", out iconLike, out LikesCounter));
            reactionsGrid.Children.Add(CreateReactionColumn(1, OnDislikeTapped, "IconDislike", "IconDislikeSelected", "Dislike", "Dislikes", out iconDislike, out DislikesCounter));
            reactionsGrid.Children.Add(CreateReactionColumn(2, OnBoredTapped, "IconBored", "IconBoredSelected", "Bored", "Bored", out iconBored, out BoredCounter));
            reactionsGrid.Children.Add(CreateReactionColumn(3, OnLaughingTapped, "IconLaughing", "IconLaughingSelected", "Laughing", "Laughing", out iconLaughing, out LaughingCounter));

            reactionsStack.Children.Add(reactionsGrid);
            Grid.SetRow(reactionsStack, 1);
            Grid.SetColumn(reactionsStack, 2);
            mainGrid.Children.Add(reactionsStack);

            // Reply, report and edit
            var actionsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5, 10, 5, 0)
            };
            actionsStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("Comment", converter: hideIfEmptyConverter));

            ReplyReportStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            ReplyReportStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowReplyAndReportIcons"));

            var replyIcon = new CachedImage
            {
                HeightRequest = 16,
                HorizontalOptions = LayoutOptions.Start,
                Source = "iconreply.png"
            };
            replyIcon.GestureRecognizers.Add(CreateCommentTap(OnReplyTapped));
            ReplyReportStackLayout.Children.Add(replyIcon);

            var reportIcon = new CachedImage
            {
                HeightRequest = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "iconreport.png"
            };
            reportIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowReport"));
            reportIcon.GestureRecognizers.Add(CreateCommentTap(OnReportTapped));
            ReplyReportStackLayout.Children.Add(reportIcon);

            var editIcon = new CachedImage();
            editIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowEdit"));
            editIcon.HeightRequest = 16;
            editIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
            editIcon.Source = "iconcommentedit.png";
            editIcon.GestureRecognizers.Add(CreateCommentTap(OnEditTapped));
            ReplyReportStackLayout.Children.Add(editIcon);

            actionsStack.Children.Add(ReplyReportStackLayout);
            Grid.SetRow(actionsStack, 2);
            Grid.SetColumn(actionsStack, 2);
            mainGrid.Children.Add(actionsStack);

            View = mainGrid;
        }

        private TapGestureRecognizer CreateCommentTap(EventHandler tapped)
        {
            var tap = new TapGestureRecognizer();
            // CommandParameter carries the comment ID, which the handlers read from the tap's
            // Parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("CommentID"));
            // The same factory serves the reaction columns and the action icons; each recognizer
            // gets only the handler passed in.
            tap.Tapped += tapped;
            return tap;
        }

        /// <summary>
        /// The reaction name must match both the MyReaction values and the string the tap handler
        /// passes to StoreReaction. counterPath names the count property bound beside the icon.
        /// </summary>
        private StackLayout CreateReactionColumn(int column, EventHandler tapped, string icon, string selectedIcon, string reaction, string counterPath, out CachedImage iconImage, out Label counter)
        {
            var columnStack = new StackLayout { Orientation = StackOrientation.Vertical };
            // Places the column in row 0 and the given column of the four equal star columns (20*
            // each, so 25% apiece). The whole column, icon and counter together, is the tap
            // target.
            Grid.SetRow(columnStack, 0);
            Grid.SetColumn(columnStack, column);
            columnStack.GestureRecognizers.Add(CreateCommentTap(tapped));

            var innerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            iconImage = new CachedImage
            {
                HeightRequest = 22,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 22
            };
            // The unselected icon comes from a dynamic resource, so changing that resource key
            // updates the icon.
            iconImage.SetDynamicResource(CachedImage.SourceProperty, icon);

            // When the hidden myReaction label's Text equals this column's reaction name, the
            // trigger swaps Source to the selected icon resource. For example, MyReaction
            // "Dislike" selects only column 1. When the text changes to something else, the setter
            // is undone and the unselected source applies again.
            var selectedTrigger = new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("Text", source: myReaction),
                Value = reaction
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new DynamicResource(selectedIcon)
            });
            iconImage.Triggers.Add(selectedTrigger);
            innerStack.Children.Add(iconImage);

            counter = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };
            // Text comes from the item property named by counterPath, which is why Bored and
            // Laughing pass the same string as both reaction and counter.
            counter.SetBinding(Label.TextProperty, new Binding(counterPath));
            counter.SetDynamicResource(Label.TextColorProperty, "CommentsPageEmoticonTextColor");
            innerStack.Children.Add(counter);

            columnStack.Children.Add(innerStack);
            return columnStack;
        }

        /// <summary>
        /// Sets the icon for the current user's reaction
        /// </summary>
        /// <param name="myReaction">User's reaction</param>
        private void SetMyReactionIcon(string myReaction)
        {
            // Null, empty or whitespace resets all four icons to the default icon names read from
            // the application resources and cast to string.
            if (string.IsNullOrWhiteSpace(myReaction))
            {
                iconLike.Source = (string)Application.Current.Resources["IconLike"];
                iconDislike.Source = (string)Application.Current.Resources["IconDislike"];
                iconLaughing.Source = (string)Application.Current.Resources["IconLaughing"];
                iconBored.Source = (string)Application.Current.Resources["IconBored"];
                return;
            }

            // A known reaction name sets only that one icon to a fixed selected file name. Any
            // other name leaves the icons as InitializeComponent set them.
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

                // Disabling the cell blocks further taps while the page opens. The finally block
                // re-enables it on every path, including the early return and the catch.
                IsEnabled = false;

                // The tap parameter must be a boxed Guid, or this cast throws and the catch logs
                // it.
                Guid userID = (Guid)((TappedEventArgs)e).Parameter;

                // Guid.Empty means no author ID reached the tap parameter.
                if (userID == Guid.Empty)
                {
                    Logger.Debug("Could not find user id. Nothing to do.");
                    return;
                }

                // The signed-in user's own ID opens UserPage with the current user record loaded
                // from the database. Any other ID opens OtherUserPage, which is built from the ID
                // alone.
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
            catch (Exception ex)
            {
                Logger.Error(ex, "Error opening user profile");
            }
            finally
            {
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Each reaction handler casts the tap parameter, bound to CommentID, to a Guid and passes
        /// a fixed reaction name. A failed cast or save is only logged.
        /// </summary>
        private async void OnLikeTapped(object sender, EventArgs e)
        {
            try
            {
                Logger.Debug("Like tapped.");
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
            // The cell stays disabled across both awaits, so a second tap cannot start an
            // overlapping save.
            IsEnabled = false;

            // The local save and its "local" refresh message come first, so listeners can redraw
            // from stored data before the network post finishes; the "global" message follows the
            // post. An exception from either call propagates to the calling tap handler.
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
                // The cell is disabled while the modal reply page is pushed, so a quick second tap
                // does not open two pages.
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

                // These are constants so they can serve both as action sheet buttons and as case
                // labels in the switch below.
                const string cancelText = "Abbrechen";
                const string spamText = "Spam oder Betrug";
                const string abusiveText = "Missbräuchlicher Inhalt";
                const string inappropriateText = "Unangemessener Inhalt";

                // Passes the cancel text and no destructive button. The returned string is the
                // text of the button that was chosen.
                string respose = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync("Warum meldest du diesen Kommentar?", cancelText, null, null, spamText, abusiveText, inappropriateText);
                Logger.Debug("Selected reason: '" + respose + "'.");

                string IssueType = string.Empty;
                // Maps the displayed reason to the issue code sent to the server. Cancel or any
                // other answer leaves IssueType empty, and the next line ends the handler.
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

                if (IssueType == string.Empty) { Logger.Debug("Nothing to do."); return; }

                // The report is filed against the comment ID with the type Comment. A returned
                // Guid.Empty is treated as failure and shows an error alert instead of the thanks.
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
                // As with reply, the cell is disabled while the edit page is pushed, so repeated
                // taps cannot open it twice.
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
