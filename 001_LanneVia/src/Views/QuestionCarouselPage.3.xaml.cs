using FFImageLoading.Forms;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Xamarin.Forms;

namespace LanneVia.Views
{
    /// <summary>
    /// This page displays one or more questions in a row.
    /// </summary>
    public partial class QuestionCarouselPage : ContentPage
    {
        List<Guid> _allQuestionsWithNewComments;
        float progress;
        readonly ILogger _logger;

        /// <summary>
        /// Create a read-only grid with question background image and top-bar.
        /// </summary>
        Grid CreateReadonlyGridTemplate(Data.Questions currentQuestion, int currentPos, int totalQuestions, int totalComments, int newComments)
        {
            // Create main layout grid.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Top frame to hide image header bar.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Question image header bar.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Grid content with StyleId = Data.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Question Actions grid.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Final frame to hide partial display at end of scrolling.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // CachedImage (FFImageLoading).
            CachedImage background = new CachedImage
            {
                Source = currentQuestion.ImageURLResult,
                ErrorPlaceholder = "imageerrorlarge.jpg",
                LoadingPlaceholder = "imageloadinglarge.jpg",
                DownsampleToViewSize = false,
                Aspect = Aspect.AspectFill
            };
            StackLayout stackLayout = new StackLayout
            {
                HeightRequest = 50
            };
            Image imageGradient = new Image
            {
                Source = "imagegradient.png",
                HeightRequest = 50,
                Aspect = Aspect.Fill
            };
            stackLayout.Children.Add(imageGradient);
            // The background and gradient span rows 1–4, so the image sits under the header bar,
            // content, actions and bottom frame. Row 0 (the top bar) stays uncovered.
            grid.Children.Add(background, 0, 1, 1, 5);
            // The fixed-height gradient is added after the background, so it is drawn on top of
            // the image's upper edge.
            grid.Children.Add(stackLayout, 0, 1, 1, 5);   // Die Überschrift mit Frage wird im Verlauf enden.

            // Top bar (back buttons, trending and fan images) (or empty in onboarding process).
            StackLayout headerRow = CreateHeaderRow(currentQuestion);
            // A negative bottom margin pulls the header 6 units down so it overlaps the image and
            // leaves no gap.
            headerRow.Margin = new Thickness(0, 0, 0, -6);
            grid.Children.Add(headerRow, 0, 0);   // Oben positionierte Überschrift bzw. Pfeil um Frage/Seite zu schliessen.

            // Question Actions and infotext are not shown while the user is in the onboarding process.
            if (!Helpers.Settings.IsInOnboardingProcess)
            {

                // Question Actions (Start) ----------------------------------------------------
                StackLayout questionActions = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(10),
                    StyleId = "Actions"
                };

                // Top border.
                questionActions.Children.Add(new StackLayout
                {
                    BackgroundColor = Color.Silver,
                    HeightRequest = 1, // Damit es fully nach links und rechts ausgedehnt werden kann.
                    Margin = new Thickness(-10, 0)
                });

                // First Row: Ending date of question.
                Label endingDate = new Label
                {
                    Text = Helpers.General.CreateUserFriendlyDate(currentQuestion.EndDate.ToLocalTime(), false, false),
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                questionActions.Children.Add(endingDate);

                // Second Row: Comment, Share.
                StackLayout actions = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                TapGestureRecognizer tapShare = new TapGestureRecognizer();
                tapShare.Tapped += async (object sender, EventArgs e) =>
                {
                    await OnShareIconTapped();
                };
                // The same recognizer is also attached to the comment-count row below, so both
                // open the comments.
                TapGestureRecognizer tapComment = new TapGestureRecognizer();
                tapComment.Tapped += async (object sender, EventArgs e) =>
                {
                    await OnCommentsIconTapped(currentQuestion.ID);
                };
                CachedImage imageShare = new CachedImage
                {
                    Source = "btnshare.png",
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Margin = new Thickness(20, 0)
                };
                imageShare.GestureRecognizers.Add(tapShare);
                string btnCommentsImageFilename;
                switch (newComments)
                {
                    case 0:
                        btnCommentsImageFilename = "btncomment.png";
                        break;
                    // Counts of 10 or more share one image, so only the images btncomment1.png
                    // through btncomment9.png plus btncomment10.png must exist. A negative count
                    // would build a name such as "btncomment-1.png".
                    case var some when some >= 10:
                        btnCommentsImageFilename = "btncomment10.png";
                        break;
                    default:
                        btnCommentsImageFilename = "btncomment" + newComments + ".png";
                        break;
                }
                CachedImage imageComments = new CachedImage
                {
                    Source = btnCommentsImageFilename,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Margin = new Thickness(20, 0)
                };
                imageComments.GestureRecognizers.Add(tapComment);
                actions.Children.Add(imageShare);   // Teilen
                actions.Children.Add(imageComments);                 // Kommentieren
                questionActions.Children.Add(actions);

                // Bottom Border.
                questionActions.Children.Add(new StackLayout
                {
                    BackgroundColor = Color.Silver,
                    HeightRequest = 1, // Damit es fully nach links und rechts ausgedehnt werden kann.
                    Margin = new Thickness(-10, 0)
                });
                grid.Children.Add(questionActions, 0, 3);
                // Question Actions (End) ----------------------------------------------------

                // Comment and newBadges +
                Grid stackComments = new Grid();
                stackComments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                stackComments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                stackComments.StyleId = "Comments";
                var localPos = new Label
                {
                    Text = currentPos.ToString() + "/" + totalQuestions.ToString(),   // Gesamtanzahl wird als Parameter übergeben.
                    TextColor = Color.Transparent,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 0, 20)
                };
                // This spans both columns so the position text is centred across the full width.
                // Its text colour is transparent, so it takes up space but is not visible.
                stackComments.Children.Add(localPos, 0, 2, 0, 1);

                var stackCommentsNumber = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                stackCommentsNumber.GestureRecognizers.Add(tapComment);
                var imageCommentsNumber = new CachedImage
                {
                    Source = "iconcomments.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.End
                };
                Label totalCommentsNumber = new Label
                {
                    Text = (totalComments > 0 ? totalComments.ToString() : string.Empty) + " " + (totalComments == 1 ? "Kommentar" : "Kommentare"),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White
                };
                stackCommentsNumber.Children.Add(imageCommentsNumber);
                stackCommentsNumber.Children.Add(totalCommentsNumber);
                stackComments.Children.Add(stackCommentsNumber, 1, 0);
                grid.Children.Add(stackComments, 0, 4);

                // ProgressBar.
                ProgressBar progressBar = new ProgressBar
                {
                    Progress = progress,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    ProgressColor = (Color)Application.Current.Resources["AppAccentColor"]
                };
                // The bar shares row 4 with the comment row, and is only added when some progress
                // exists. Otherwise the empty bar would still take up room.
                if (progress > 0)
                {
                    grid.Children.Add(progressBar, 0, 4);
                }

                // Extra Infotext.
                if (!string.IsNullOrEmpty(currentQuestion.InfoText))
                {
                    _logger.Debug("Add Infotext Icons to Multioptions readonly view.");
                    var infotextRow = CreateInfoScroller(currentQuestion.InfoText);
                    // These negative margins pull the info scroller up into the header area. They
                    // are set per platform, and any other platform keeps the scroller's own
                    // margin.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        infotextRow.Margin = new Thickness(0, -58, 0, -18);
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        infotextRow.Margin = new Thickness(0, -56, 0, -28);
                    }
                    grid.Children.Add(infotextRow, 0, 2);

                    // Add frames to show and hide infotext on tap.
                    grid.Children.Add(CreateShowInfotextFrame(), 0, 1);
                    grid.Children.Add(CreateHideInfotextFrame(), 0, 1);
                }
                else
                {
                    // Workaround for too low question text on click if no infotext is available.
                    grid.Children.Add(new StackLayout{
                        Margin = new Thickness(0, 50, 0, 0) // Reduce margin 20 for question area.
                    }, 0, 1); 
                }
            }

            // Return full grid.
            return grid;
        }
        View CreateFinalEmptyPageView()
        {
            _logger.Debug("Create Final Empty Page View -> Start.");

            // Create main layout grid.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // ClickHandler
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                // A tap anywhere on the empty final page acts like the header back button.
                OnHeaderBackImagePressed();
            };
            grid.GestureRecognizers.Add(tapGestureRecognizer);

            // The fixed 20-unit top row replaces the Auto header row used on normal question
            // pages.
            grid.RowDefinitions.Add(new RowDefinition { Height = 20 }); // Top frame to hide image header bar.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Grid content with StyleId = Data.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Return full grid.
            return grid;
        }

        /// <summary>
        /// Create the read-only version of the rating view.
        /// </summary>
        /// <returns>The readonly rating view.</returns>
        View CreateReadonlyRatingView(Data.Questions currentQuestion, int currentPos, int totalQuestions)
        {
            _logger.Debug("Create Readonly Rating View -> Start.");
            var readOnlyRatingView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            int totalComments = currentQuestion.TotalComments;
            _logger.Debug(string.Format("Question '{0}' currently has {1} comments.", currentQuestion.ID, totalComments));

            // This is read before building the template because the count picks the comment-button
            // image there.
            int newComments = App.dbConnectionManager.GetNumberOfNewComments(currentQuestion);

            _logger.Debug(string.Format("Question has {0} new comments for current user.", newComments));
            if (newComments > 0)
            {
                // This records which questions have unread comments. It runs on every build of the
                // view, so a rebuild can add the same ID again.
                _allQuestionsWithNewComments.Add(currentQuestion.ID);
            }

            // Create main layout grid.
            Grid grid = CreateReadonlyGridTemplate(currentQuestion, currentPos, totalQuestions, totalComments, newComments);
            // -------------------------------------------

            // Add some other top rows to be displayed on grid.
            Grid gridRating5 = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 0),
                StyleId = "Options"
            };
            // There are five star columns, but no ColumnDefinitions are added. Columns 0–4 come
            // into being as children are placed in them, and each is sized by its content.
            gridRating5.RowDefinitions.Add(new RowDefinition { Height = 50 }); // Image Row.
            gridRating5.RowDefinitions.Add(new RowDefinition { Height = 20 }); // Star Label Row.
            gridRating5.RowDefinitions.Add(new RowDefinition { Height = 50 }); // Star Row.
            gridRating5.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Friend Row.

            {
                _logger.Debug("Show Rating5 Grid in Read Mode");

                // Display user image if already answered before, otherwise show nothing.
                var answersFromDB = App.dbConnectionManager.GetAllQuestionAnswers(currentQuestion.ID);
                _logger.Debug(string.Format("Found {0} answers for current Question '{1}'.", answersFromDB.Count, currentQuestion.Question));
                if (answersFromDB.Count == 0)
                {
                    _logger.Debug(string.Format("No answers found for question '{0}' ({1}).", currentQuestion.ID, currentQuestion.Question));
                    _logger.Debug("Create Readonly Rating View -> End.");
                    // With no answers stored, no view is returned. Callers must handle null.
                    return null;
                }

                // Calculate rating average and total number of votes.
                double avgRating = 0;  // Gesamtwertung abgeben (z.B. 1*100 + 2*200 + 4*400 = 2500, dann 2500 / 100 = 25, dann 25/5 = 5 Sterne).
                double sumOfValidAnswers = 0; // Between 0 and 100%. 100% means all voted for a valid vote between 1 and 5, WITHOUT rating 0 (no opinion).
                // Options with OptionID 0 are "no opinion". They are left out of both the weighted
                // sum and the divisor, so they do not pull the average down.
                foreach (var answer in answersFromDB)
                {
                    // Summarize all votes - omit no opinion votes.
                    if (answer.OptionID > 0)
                    {
                        // Menge am Teilnehmern, die für mit dieser StarQty gewählt haben x Wert dieser Star.
                        avgRating += (double)(answer.OptionID * answer.VotesPercent);
                        sumOfValidAnswers += (double)answer.VotesPercent;
                        _logger.Debug(string.Format("Added {0} percents voted {1} stars. New total: {2}.", answer.VotesPercent, answer.OptionID, avgRating));
                    }
                    else
                    {
                        _logger.Debug(string.Format("Skipping rating {0} with {1} percent.", answer.OptionID, answer.VotesPercent));
                    }
                }

                // Nobody voted before? (Does not include 'No Opinion'-Answers).
                _logger.Debug("Average rating is " + avgRating.ToString());
                double ratingAverage;
                // With at least one valid vote the weighted sum is at least 1 × percent, so a sum
                // below 1 means no star votes, or only votes under 1 percent. That case is shown
                // as "no average".
                if (avgRating < 1)
                {
                    _logger.Debug("Nobody voted yet so do not display average on stars.");
                    ratingAverage = 0; // Means: Do not show average.
                }
                else
                {
                    _logger.Debug(string.Format("{0}% of all votes are valid. Others = No opinion.", sumOfValidAnswers));
                    _logger.Debug(string.Format("Computing average stars by dividing {0} by {1}.", avgRating, sumOfValidAnswers));
                    // Because VotesPercent shares need not sum to 100, the sum is divided by the
                    // valid percentage rather than by 100. Example: 40% at 2 stars, 40% at 4 stars
                    // and 20% "no opinion" give 240 / 80 = 3.0.
                    ratingAverage = Math.Round(avgRating / sumOfValidAnswers, digits: 1);
                    _logger.Debug("This is " + ratingAverage.ToString() + " stars");
                    // Out-of-range averages are only logged. The label and star code below check
                    // the range themselves.
                    if (ratingAverage > 5 || ratingAverage < 1)
                    {
                        _logger.Warn(string.Format("Wrong number of average stars ({0}) has been computed.", ratingAverage));
                        _logger.Info(string.Format("Valid votings: {0} percent.", sumOfValidAnswers));
                        _logger.Info(string.Format("Average Counting: {0}.", avgRating));
                        _logger.Info(string.Format("Average computed: {0} stars.", ratingAverage));
                        _logger.Info(string.Format("Current Question: '{0}' ({1}).", currentQuestion.Question, currentQuestion.ID));
                    }
                }

                // Display current user selection (if any) above stars on respective column.
                if (currentQuestion.AnsweredByCurrentUser is null)
                {
                    _logger.Debug("Current User did not answer the question yet.");
                }
                else
                {
                    _logger.Debug("User selected option '" + currentQuestion.AnsweredByCurrentUser + "' for current question.");
                    if (currentQuestion.AnsweredByCurrentUser == 0)
                    {
                        _logger.Debug("User selected 0 stars (Keine Meinung) so do not show user image.");
                    }
                    else
                    {
                        // A star rating 1..5 maps to column 0..4, the column of that star, and the
                        // user image sits in row 0 above it. A value of 0 is handled above, so it
                        // never reaches this line.
                        int column = currentQuestion.AnsweredByCurrentUser.Value - 1; // Column number.
                        var user = App.dbConnectionManager.GetCurrentUser();
                        CachedImage userImage = Helpers.General.CreateCircleImage(user, false);
                        userImage.VerticalOptions = LayoutOptions.End;
                        gridRating5.Children.Add(userImage, column, 0); // Row number is one, stars are always 2.
                    }
                }

                // Add first average number above the correct stars column.
                int rowNumber = 1; // This is the second row.
                if ((ratingAverage >= 1) && (ratingAverage <= 5))
                {
                    // The average label goes in the column of its whole-star part, so 3.6 lands in
                    // column 3 (the fourth star). A value within 0.1 of a whole number, such as
                    // 4.0, moves one column left, over the star it fills, and 5.0 lands in column
                    // 4 rather than 5. The ratingAverage <= 5 guard means column is at most 5
                    // before this step.
                    int column = (int)Math.Floor(ratingAverage); // Last Star does not have a differentiator between 4,8 and 5,2 stars, only 4 or 5.
                    if (column > 5)
                    {
                        column = 5;
                    }
                    else if (Math.Abs(ratingAverage - column) < 0.1)
                    {
                        column = column - 1;
                    }
                    Label averageValue = new Label
                    {
                        Text = ratingAverage.ToString(),
                        TextColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    gridRating5.Children.Add(averageValue, column, rowNumber);
                }

                // Star images as second row.
                rowNumber = 2; // This is the third row.
                for (int starQty = 1; starQty <= 5; starQty++)
                {
                    string currentImage;
                    // A star is full when the average reaches it, and empty when the average is
                    // below the previous whole star.
                    if (ratingAverage >= starQty)
                    {
                        currentImage = "star10.png";
                    }
                    else if (ratingAverage < (starQty - 1))
                    {
                        currentImage = "star00.png";
                    }
                    else
                    {
                        // Star images are picked in tenths: an average of 3.4 gives star10 for
                        // columns 1–3, "star04.png" for column 4 and star00 for column 5. The cast
                        // truncates, so 3.46 also gives star04.
                        currentImage = "star0" + (int)((ratingAverage + 1 - starQty) * 10) + ".png";
                    }
                    _logger.Debug("Image Filename for column '" + (starQty - 1) + "' is '" + currentImage + "'.");
                    Image starImage = new Image
                    {
                        Source = currentImage
                    };
                    gridRating5.Children.Add(starImage, starQty - 1, rowNumber);
                }

                // Display CircleImage above star, when other user has selected this option.
                rowNumber = 3;
                foreach (var qa in answersFromDB)
                {
                    if (!string.IsNullOrWhiteSpace(qa.Buddies))
                    {
                        // OptionID 1..5 maps to grid columns 0..4. An OptionID of 0 ("no opinion")
                        // with buddies would give column -1.
                        int column = qa.OptionID - 1; // starQty between 1 and 5, gridColumn between 0 and 4.
                        // Buddies is a comma-separated list of user GUIDs. Entries that do not
                        // parse are skipped below.
                        var buddiesArray = qa.Buddies.Split(",".ToCharArray());
                        _logger.Debug("Option '" + qa.OptionID + "' was selected by " + buddiesArray.Length + " friends.");
                        StackLayout imageColumn = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical
                        };
                        int totalFriends = 0;
                        foreach (var buddyId in buddiesArray)
                        {
                            if (Guid.TryParse(buddyId, out Guid guid))
                            {
                                Data.User buddy;
                                // Only the first three friends that resolve to a known user are
                                // shown. The fourth valid id adds a "more" icon that opens the
                                // full friends list, and then stops the loop. Ids that fail to
                                // parse or are not in the local db do not count toward the three.
                                if (totalFriends == 3) // Max 3 friends for this column.
                                {
                                    _logger.Debug("Maximum friends (" + totalFriends + ") per option reached. Show more-icon.");
                                    CachedImage image = Helpers.General.CreateCircleImage("imgmore.png");
                                    var tapGestureRecognizer = new TapGestureRecognizer();
                                    // The handler captures qa and currentQuestion. Because qa is a
                                    // foreach variable, each handler refers to its own option.
                                    tapGestureRecognizer.Tapped += async (sender, e) =>
                                    {
                                        _logger.Debug(string.Format("Show QuestionFriendsAnswerPage for current rating option {0}.", qa.OptionID));
                                        await Navigation.PushModalAsync(new QuestionFriendsAnswersPage(currentQuestion));
                                    };
                                    image.GestureRecognizers.Add(tapGestureRecognizer);

                                    imageColumn.Children.Add(image);
                                    break; // No more images in this cell.
                                }
                                else
                                {
                                    buddy = App.dbConnectionManager.GetUser(guid, false);

                                    if (buddy == null)
                                    {
                                        _logger.Debug("Could not find user '" + guid + "' in internal db.");
                                    }
                                    else
                                    {
                                        _logger.Debug("Add friend '" + guid + "' to column '" + column + "'.");
                                        imageColumn.Children.Add(Helpers.General.CreateCircleImage(buddy, true));
                                        totalFriends++;
                                    }
                                }
                            }
                            else
                            {
                                _logger.Debug("Could not parse '" + buddyId + "' into valid Guid. Skipped.");
                            }
                        }
                        gridRating5.Children.Add(imageColumn, column, rowNumber);
                    }
                }

            }
            // The rating grid fills the star-sized content row of the template.
            grid.Children.Add(gridRating5, 0, 2);

            readOnlyRatingView.Content = grid;
            _logger.Debug("Create Readonly Rating View -> End.");
            return readOnlyRatingView;
        }

    }
}
