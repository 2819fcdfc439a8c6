/*
 * Builds, in code, a read-only result screen for one question: a header with a back tap, the
 * question image, the end date, an info-text overlay, a comments footer, and a results block. The
 * results block is chosen by question type and is either a five-star rating, a two-option split
 * bar, or a list of options with vote bars. The constructor calls CreatePage, which builds the
 * grid template first and then places the results view in row 1, tagged with the StyleId
 * "Options". Views carry StyleId strings that SwitchOptionsInfoText later matches to swap the
 * results for the info text. Friend avatars come from comma-separated Guid lists in each answer,
 * resolved through the local user store, with a "more" icon once a per-view limit is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanneVia.Data;
using LanneVia.Effects;
using LanneVia.Helpers;
using LanneVia.Interfaces;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using NLog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace LanneVia.Views
{
    public partial class QuestionSinglePopupPage : ContentPage
    {

        /// <summary>
        /// Id of the question this page shows; set at the end of CreateReadonlyGridTemplate and
        /// compared in OnInfoTextShowPressed to decide whether to track the info event.
        /// </summary>
        Guid _currentQuestionId;

        static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the grid built by CreateReadonlyGridTemplate; the info buttons do not use this
        /// field but reach their grid through their frame's Parent at tap time.
        /// </summary>
        Grid pageGrid;

        /// <summary>
        /// Standard parameter to format percent-double values to single decimal.
        /// </summary>
        const string PercentToStringFormat = "##0.0";

        /// <summary>
        /// Set on the first back tap so later taps don't call PopAsync again; it is never reset, so
        /// this page pops itself at most once that way.
        /// </summary>
        bool backButtonClicked = false;

        /// <summary>
        /// Question id for which the "Show Infotext" event was already tracked; it starts as
        /// Guid.Empty, so the first show for any real question id is tracked.
        /// </summary>
        Guid HasShowInfoTextForThisQuestion = Guid.Empty;

        /// <summary>
        /// the main constructor
        /// </summary>
        /// <param name="question"></param>
        /// <param name="options"></param>
        /// <param name="answers"></param>
        public QuestionSinglePopupPage(Questions question, List<QuestionOptions> options, List<QuestionAnswers> answers)
        {
            // InitializeComponent runs before CreatePage; if CreatePage returns null, Content is
            // not replaced and whatever the XAML part set stays in place.
            InitializeComponent();

            var page = CreatePage(question, options, answers);

            if (page != null)
            {
                Logger.Debug("Page created.");
                Content = page;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The status bar is hidden while the page is shown and restored in OnDisappearing, so
            // the two overrides must stay paired.
            DependencyService.Get<IStatusBar>().HideStatusBar();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DependencyService.Get<IStatusBar>().ShowStatusBar();
        }

        /// <summary>
        /// Creates the Page with the 3 sections, Question, Answers, Actions
        /// </summary>
        /// <param name="currentQuestion"></param>
        /// <param name="allOptions"></param>
        /// <param name="allAnswers"></param>
        /// <returns></returns>
        ScrollView CreatePage(Questions currentQuestion, List<QuestionOptions> allOptions, List<QuestionAnswers> allAnswers)
        {

            // Stays null when either list is null, which the constructor reads as its signal not
            // to replace Content.
            ScrollView MainScrollView = null;


            if (allOptions == null)
            {

                Logger.Debug("No options supplied. Could not create view.");
            }
            else if(allAnswers == null)
            {
                Logger.Debug("No answers supplied. Could not create view.");
            }
            else
            {
                MainScrollView = new ScrollView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                //Create Grid full layout with image background
                var newGrid = CreateReadonlyGridTemplate(currentQuestion); //new grid now

                // Errors while building a results view are reported through General.TrackException
                // and swallowed; the scroll view is still returned, but without content if the
                // failure came before the assignment below.
                try {

                    View options;

                    // The exact string "Rating5" selects the star view; any other type is laid out
                    // by option count, exactly two options giving the split bar and every other
                    // count the stacked list.
                    if (currentQuestion.QuestionType == "Rating5")
                    {
                        Logger.Debug("Show Page as 5 star rating.");
                        // CreateReadonlyRatingView returns null when there are no answers, hence
                        // the null check before its layout options are set.
                        options = CreateReadonlyRatingView(currentQuestion, allOptions, allAnswers);
                        if (options != null)
                        {
                            options.VerticalOptions = LayoutOptions.CenterAndExpand;
                        }
                    }
                    else
                    {
                        Logger.Debug($"Show page with {allOptions?.Count} options.");
                        // The two-option view reads allOptions[0] and places columns at OptionID -
                        // 1, so it relies on the two options having the ids 1 and 2.
                        if (allOptions.Count == 2)
                        {
                            options = CreateReadonly2OptionsView(currentQuestion, allOptions, allAnswers);
                            options.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        else
                        {
                            options = CreateReadonlyMultipleOptionsView(currentQuestion, allOptions, allAnswers);
                            options.VerticalOptions = LayoutOptions.CenterAndExpand;
                        }
                    }

                    if (options != null)
                    {
                        // The "Options" StyleId is what SwitchOptionsInfoText hides, shows and
                        // measures to size the info text.
                        options.StyleId = "Options";
                        // Row 1 is the star-sized image row; because the results are added after
                        // the template's children, they are drawn above them in that row.
                        newGrid.Children.Add(options, 0, 1);
                    }

                    MainScrollView.Content = newGrid;
                }
                catch (Exception ex)
                {
                    General.TrackException("Error creating single readonly options view. ", ex);
                }

            }

            // Null only when options or answers are missing; otherwise a scroll view, with the
            // grid as its content unless building the results threw first.
            return MainScrollView;
        }

        /// <summary>
        /// Creates the page grid with the question image, header, end date, info text and comments footer
        /// 
        /// </summary>
        /// <param name="currentQuestion"></param>
        /// <returns></returns>
        Grid CreateReadonlyGridTemplate(Questions currentQuestion)
        {
            // The info buttons hand this grid to SwitchOptionsInfoText, which finds the views to
            // toggle by walking its children.
            pageGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            //Create Grid layout
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   //header
            // Rows are 0 header, 1 image and results (taking the remaining height), 2 end date, 3
            // comments footer; a single star column spans the whole width.
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  //Image
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });    //end date
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });  //footer
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            #region Add Image to Grid

            // ImageURLResult is loaded through FFImageLoading with bundled placeholders for
            // loading and error; AspectFill crops the picture to fill its area.
            CachedImage imgMain = new CachedImage
            {
                Source = currentQuestion.ImageURLResult,
                ErrorPlaceholder = "imageerrorlarge.jpg",
                LoadingPlaceholder = "imageloadinglarge.jpg",
                DownsampleToViewSize = false,
                Aspect = Aspect.AspectFill
            };

            StackLayout stkGradient = new StackLayout { HeightRequest = 50 };

            //Add a mask with a gradient (fading) to the image
            Image imgGradient = new Image
            {
                Source = "imagegradient.png",
                Aspect = Aspect.Fill,
                HeightRequest = 50
            };
            stkGradient.Children.Add(imgGradient);

            // Add(view, left, right, top, bottom) uses exclusive ends, so the image and the
            // gradient both cover column 0 and rows 1 to 3, lying behind the end date and footer;
            // the gradient is added second and therefore sits on top of the image.
            pageGrid.Children.Add(imgMain, 0, 1, 1, 4);
            pageGrid.Children.Add(stkGradient, 0, 1, 1, 4);
            #endregion

            #region Add ActionBar to header
            // The header's tap is routed to OnHeaderBackImageTapped, which pops this page; the
            // returned row carries the same recognizer on the back image and on the whole row.
            StackLayout results = CreateHeaderRow(currentQuestion, async (sender, e) => { await OnHeaderBackImageTapped(sender, e); });
            results.Margin = new Thickness(0, 0, 0, -6);
            pageGrid.Children.Add(results, 0, 0);
            #endregion

            #region Row 4
            // The StyleId "Actions" lets SwitchOptionsInfoText hide this end-date block while the
            // info text is shown.
            StackLayout endDateStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10),
                StyleId = "Actions"
            };

            // The one-unit silver lines above and below the date use a -10 side margin to cancel
            // the stack's own 10-unit margin, so they reach the edges of the row.
            endDateStack.Children.Add(new StackLayout
            {
                BackgroundColor = Color.Silver,
                HeightRequest = 1,
                Margin = new Thickness(-10, 0)
            });

            // EndDate is converted to local time before General.CreateUserFriendlyDate formats it
            // for display.
            endDateStack.Children.Add(new Label
            {
                Text = General.CreateUserFriendlyDate(currentQuestion.EndDate.ToLocalTime(), false, false),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });

                        endDateStack.Children.Add(new StackLayout
            {
                BackgroundColor = Color.Silver,
                HeightRequest = 1,
                Margin = new Thickness(-10, 0)
            });

            pageGrid.Children.Add(endDateStack, 0, 2);

            #endregion

            // The info overlay is built only when InfoText has non-whitespace content; without it
            // this page has no ShowInfo button, so the switch is never reached from here.
            if (!string.IsNullOrWhiteSpace(currentQuestion.InfoText))
            {
                Logger.Debug("Add hidden Infotext");

                var ScrollView = CreateInfoScroller(currentQuestion.InfoText);
                ScrollView.Margin = new Thickness(0, 0, 0, -18);
                // Scroller, show button and hide button all share row 1 with the results; only the
                // show button starts visible, the scroller and the hide button start hidden.
                pageGrid.Children.Add(ScrollView, 0, 1);
                pageGrid.Children.Add(CreateShowInfotextFrame(OnInfoTextShowPressed), 0, 1);
                pageGrid.Children.Add(CreateHideInfotextFrame(), 0, 1);
            }

            // FOOTER
            var footerGrid = new Grid();
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The "Comments" StyleId marks the footer so SwitchOptionsInfoText hides it while the
            // info text is shown.
            footerGrid.StyleId = "Comments";

            var pagination = new Label
            {
                Text = "",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // Add(view, 0, 2, 0, 1) spans both footer columns in row 0; the comment button is
            // later placed in column 1 of the same row, over it.
            footerGrid.Children.Add(pagination, 0, 2, 0, 1);

            var stackCommentButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 5, 0)
            };

            var commentButton = new CachedImage
            {
                Source = "iconcomments.png",
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End
            };

            // The singular "Kommentar" is used only when TotalComments is exactly 1, so 0 gives "0
            // Kommentare" and 3 gives "3 Kommentare".
            var commentText = new Label
            {
                Text = $"{currentQuestion.TotalComments} {(currentQuestion.TotalComments == 1 ? "Kommentar" : "Kommentare")}",
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };

            var commentTap = new TapGestureRecognizer();
            // The tap opens the comments page for this question; the page itself is passed so it
            // can be disabled during the navigation.
            commentTap.Tapped += async (sender, e) => { await OnCommentsIconTapped(this, currentQuestion.ID); };

            stackCommentButton.Children.Add(commentButton);
            stackCommentButton.Children.Add(commentText);
            // The recognizer sits on the whole horizontal stack, so tapping the icon or the count
            // both open the comments.
            stackCommentButton.GestureRecognizers.Add(commentTap);



            footerGrid.Children.Add(stackCommentButton, 1, 0);

            pageGrid.Children.Add(footerGrid, 0, 3);

            //save the currentquestion id
            _currentQuestionId = currentQuestion.ID;

            return pageGrid;
        }

        /// <summary>
        /// Builds the info overlay: an 80% opaque black scroll view tagged "InfoTextScrollView"
        /// holding white text, returned hidden so the switch can reveal it. The label's top padding
        /// of 50 keeps the text below the 40-unit info buttons that share its cell in this page's
        /// grid.
        /// </summary>
        internal static ScrollView CreateInfoScroller(string textToShow)
        {

            Logger.Debug("Add hidden Infotext");

            var ScrollView = new ScrollView();
            ScrollView.BackgroundColor = new Color(0, 0, 0, 0.8);
            ScrollView.StyleId = "InfoTextScrollView";
            var Label = new Label
            {
                Text = textToShow,
                TextColor = Color.White,
                Margin = new Thickness(20, 10),
                FontSize = Globals.Text.InfoBoxText,
                Padding = new Thickness(0, 50, 0, 0)
            };
            ScrollView.Content = Label;
            ScrollView.IsVisible = false;
            return ScrollView;
        }

        /// <summary>
        /// The tap hands the grid the frame sits in to the page's show handler. QuestionCarouselPage
        /// shares this and the hide frame, the info scroller and the switch below.
        /// </summary>
        internal static Frame CreateShowInfotextFrame(Action<Grid> onInfoTextShowPressed)
        {

            // The frame is a 40 by 40 round button with a white outline; its StyleId "ShowInfo"
            // lets the switch hide it while the info text is shown.
            var img = new Image
            {
                Source = "btnshowinfotext.png",
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = new Thickness(10)
            };

            var frm = new Frame
            {
                CornerRadius = 20,
                BorderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                StyleId = "ShowInfo",
                Padding = new Thickness(0),
                WidthRequest = 40,
                HeightRequest = 40
            };

            var infoButtonTap = new TapGestureRecognizer();
            // The handler casts frm.Parent to Grid at tap time, so the frame must be added
            // directly to a Grid before it is tapped, or the cast throws.
            infoButtonTap.Tapped += (sender, e) => { onInfoTextShowPressed((Grid)frm.Parent); };

            frm.GestureRecognizers.Add(infoButtonTap);
            frm.Content = img;

            return frm;
        }

        /// <summary>
        /// Mirror of the show button, tagged "HideInfo" and created hidden; its tap always calls
        /// the static OnInfoTextHidePressed instead of taking a callback.
        /// </summary>
        internal static Frame CreateHideInfotextFrame()
        {

            var img = new Image
            {
                Source = "btnhideinfotext.png",
                HeightRequest = 30,
                WidthRequest = 30,
                Margin = new Thickness(12)
            };

            var frm = new Frame
            {
                CornerRadius = 20,
                BorderColor = Color.White,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 40,
                WidthRequest = 40,
                IsVisible = false,
                StyleId = "HideInfo"
            };

            var infoButtonTap = new TapGestureRecognizer();
            // Same requirement as the show button: the frame's direct parent must be a Grid when
            // it is tapped.
            infoButtonTap.Tapped += (sender, e) => { OnInfoTextHidePressed((Grid)frm.Parent); };

            frm.GestureRecognizers.Add(infoButtonTap);

            frm.Content = img;

            return frm;
        }

        /// <summary>
        /// Executes when tapping on question icon
        /// </summary>
        void OnInfoTextShowPressed(Grid grid)
        {
            Logger.Debug("OnInfoTextShowPressed -> Start");
            // Tracks "Show Infotext" only when the stored id differs from the current question, so
            // repeated shows of one question log a single event, while a different question id is
            // tracked again.
            if (HasShowInfoTextForThisQuestion != _currentQuestionId)
            {
                //track only the first time the user shows the infotext of this question
                Logger.Debug($"Show Infotext for current question {_currentQuestionId} for first time.");

                General.TrackEvent("Show Infotext");

                HasShowInfoTextForThisQuestion = _currentQuestionId;
            }
            else
            {
                Logger.Debug($"Do not track action because user has already shown infotext for current question {_currentQuestionId}.");
            }

            // Passing false hides the options, the end date and the footer and reveals the info
            // text and the hide button.
            SwitchOptionsInfoText(grid, false);

            Logger.Debug("OnInfoTextShowPressed -> End");
        }

        /// <summary>
        /// Executes when tapping on question icon
        /// </summary>
        static void OnInfoTextHidePressed(Grid grid)
        {
            Logger.Debug("OnInfoTextHidePressed -> Start");
            // Passing true restores the options, the end date and the footer and hides the info
            // text again.
            SwitchOptionsInfoText(grid, true);
            Logger.Debug("OnInfoTextHidePressed -> End");
        }

        /// <summary>
        /// Switches showing the info text and the options
        /// </summary>
        /// <param name="grid">the grid holding the options, the info text and both buttons</param>
        /// <param name="showOptions"></param>
        internal static void SwitchOptionsInfoText(Grid grid, bool showOptions)
        {
            //we need to search through the grid and set the visibility
            try

            {
                // Any exception during the walk is only logged, so children handled before it keep
                // their new visibility and later ones keep their old.
                Logger.Debug($"Show Info Text: {showOptions}.");

                // -1 marks the height as unknown; VisualElement.Height is also -1 before layout,
                // so only a positive value is used as the scroller's height request.
                var outerGridheight = (double)-1;

                foreach (var item in grid.Children)
                {
                    // Only children with the StyleIds below are touched: showOptions true shows
                    // ShowInfo, Options, Actions and Comments and hides HideInfo and the scroller,
                    // false does the reverse.
                    switch (item.StyleId)
                    {
                        case "ShowInfo":
                            item.IsVisible = showOptions;
                            break;

                        case "HideInfo":
                            item.IsVisible = !showOptions;
                            break;

                        case "Options":
                            //save the height of the grid to use it later to set height of infotext
                            outerGridheight = item.Height;
                            item.IsVisible = showOptions;

                            Logger.Debug($"Set visibility of Options to {item.IsVisible}.");
                            break;

                        case "InfoTextScrollView":

                            var InfoTextScrollView = (ScrollView)item;
                            InfoTextScrollView.IsVisible = !showOptions;

                            Logger.Debug($"Set visibility of InfoText to {InfoTextScrollView.IsVisible}.");

                            // The scroller can come before the options in Children, as in this
                            // page, where CreateReadonlyGridTemplate adds it before CreatePage
                            // adds the results; the nested loop then looks ahead for the options'
                            // height.
                            if (!showOptions && outerGridheight < 0)
                            {
                                Logger.Debug("Gridheight is not set yet. See whether we find it somewhere...");
                                foreach (var item2 in grid.Children)
                                {
                                    if (item2.StyleId == "Options")
                                    {
                                        outerGridheight = item2.Height;
                                        Logger.Debug($"Found gridheight {outerGridheight}.");
                                        break;
                                    }
                                }
                            }

                            if (!showOptions && outerGridheight > 0)
                            {
                                // Matching the results' height lets the overlay fill the space the
                                // results used; for example, options laid out 420 units high give
                                // the scroller a HeightRequest of 420.
                                InfoTextScrollView.HeightRequest = outerGridheight;
                                Logger.Debug($"Set HeightRequest of InfoScroller to {outerGridheight}.");
                            }
                            else
                            {
                                // This branch also runs when showOptions is true, in which case
                                // any HeightRequest set earlier stays as it is.
                                Logger.Debug("GridHeight is unknown so autosize InfoScroller.");
                            }

                            break;


                        case "PaginationLabel":
                            // set visibility of pagination text
                            ((Label)item).TextColor = showOptions ? Color.White : Color.Transparent;
                            break;

                        case "Actions":
                            item.IsVisible = showOptions;
                            break;

                        case "Comments":
                            item.IsVisible = showOptions;
                            break;
                    }

                }

            }
            catch (Exception e)
            {
                Logger.Debug($"Error getting grid: {e.Message}");
            }

        }

        /// <summary>
        /// Creates Header Row that show top-most row of the question result with back-button, author and heading
        /// </summary>
        /// <param name="currentQuestion"></param>
        /// <param name="onBackTapped">what the back button and the whole row do when tapped</param>
        /// <returns></returns>
        internal static StackLayout CreateHeaderRow(Questions currentQuestion, EventHandler onBackTapped)
        {

            //Add back button on the left
            var backButton = new Image
            {
                Source = "iconbackwhite.png",
                HeightRequest = 40,
                WidthRequest = 40,

                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };

            // One recognizer carrying onBackTapped is attached both to the back image and to the
            // whole row, so a tap anywhere on the header runs the back handler.
            TapGestureRecognizer backButtonTap = new TapGestureRecognizer();
            backButtonTap.Tapped += onBackTapped;
            backButton.GestureRecognizers.Add(backButtonTap);

            // The 40-unit right margin balances the 40-unit back image on the left, so the
            // centered title sits in the middle of the row.
            var labelTitle = new Label
            {
                FontSize = Globals.Text.QuestionTitleSinglePage,
                Text = currentQuestion.Question,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 40, 0)
            };

            var authorInfoStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            // The author's image and name form a small row above the title, both taken from the
            // question's draft-creator fields.
            var authorImage = new CachedImage
            {
                Source = currentQuestion.DraftCreatedByImage,
                WidthRequest = 25,
                HeightRequest = 25,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var authorName = new Label
            {
                Text = currentQuestion.DraftCreatedByName,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 10
            };

            authorInfoStack.Children.Add(authorImage);
            authorInfoStack.Children.Add(authorName);

            var questionInfoStack = new StackLayout();
            questionInfoStack.Children.Add(authorInfoStack);
            questionInfoStack.Children.Add(labelTitle);

            //create the header row
            var headerRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = new Color(0.074, 0.074, 0.074)
            };

            //add gesture recognizer also to the whole row's stack
            headerRow.GestureRecognizers.Add(backButtonTap);

            //this is important to respect the bottom-menu on newer iphones
            headerRow.Effects.Add(new SafeAreaPaddingEffect());

            //add the back button
            headerRow.Children.Add(backButton);
            // The back image goes on the left and the author-and-title stack to its right, in that
            // order.
            headerRow.Children.Add(questionInfoStack);

            return headerRow;

        }

        /// <summary>
        /// Creates the readonly result view for a question with two options
        /// </summary>
        /// <param name="currentQuestion"></param>
        /// <returns></returns>
        View CreateReadonly2OptionsView(Questions currentQuestion, IReadOnlyList<QuestionOptions> allOptions, IReadOnlyCollection<QuestionAnswers> AllAnswers)
        {

            // Only the first option's answer drives the split; the second option's share is
            // derived as 100 minus the first.
            var firstOption = allOptions[0];

            //create a templates grid of 2 columns each 50% with width*height
            var answer = AllAnswers.FirstOrDefault(q => q.QuestionID == currentQuestion.ID && q.OptionID == firstOption.OptionID);
            // One auto column is used when there is no answer or the first option holds 0 or 100
            // percent; otherwise two star columns are sized by the two percentages.
            int barColumnCount = answer == null || answer.VotesPercent == 0 || answer.VotesPercent == 100 ? 1 : 2;
            // Convert.ToInt32 rounds to the nearest whole number with ties to even, so 62.5 gives
            // 62 and 63.5 gives 64, making ptsOption2 38 or 36.
            int ptsOption1 = answer == null ? 0 : System.Convert.ToInt32(answer.VotesPercent);
            int ptsOption2 = 100 - ptsOption1;

            var outerGrid = new Grid { ColumnSpacing = 0 };

            if (barColumnCount == 2)
            {
                // Star widths such as 70 and 30 split the colored background 70:30 across the full
                // width.
                outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ptsOption1, GridUnitType.Star) });
                outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ptsOption2, GridUnitType.Star) });
            }
            else
            {
                outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            //draw colored full bar for the "empty" side
            if (ptsOption1 == 0)
            {
                // With no answer record ptsOption1 is 0, so this branch applies as well and the
                // lone column gets OptionsBarFullScreenLeft.
                outerGrid.Children.Add(new Label { BackgroundColor = Globals.Colors.OptionsBarFullScreenLeft }, 0, 0);
            }
            else if (ptsOption2 == 0)
            {
                outerGrid.Children.Add(new Label { BackgroundColor = Globals.Colors.OptionsBarFullScreenRight }, 0, 0);
            }
            else
            {
                outerGrid.Children.Add(new Label { BackgroundColor = Globals.Colors.OptionsBarFullScreenLeft }, 0, 0);
                outerGrid.Children.Add(new Label { BackgroundColor = Globals.Colors.OptionsBarFullScreenRight }, 1, 0);
            }


            Logger.Debug("Width of Column 1: " + ptsOption1.ToString() + "%. Width of Column 2: " + ptsOption2.ToString() + "%.");
            Logger.Debug("Now show result for both options.");

            //Create the content of the cell i.e. the image and the text
            var stk = new StackLayout();

            // A second two-column grid, placed in stk over the background, holds the avatars and
            // percentages; its column widths are clamped so neither drops below 38.
            var options = new Grid();
            options.VerticalOptions = LayoutOptions.FillAndExpand;
            options.ColumnSpacing = 10;

            //enforce boundary of 38% (=max 3 icons per row)
            if (ptsOption1 < 38)
            {
                Logger.Debug("Set width of column 1 to min width " + 38 + "% because it's actually smaller (" + ptsOption1 + "%).");
                // The clamp changes only the overlay columns, not the background: 20/80 becomes
                // 38/62 here while the background still shows 20:80, and 85/15 becomes 62/38.
                ptsOption1 = 38;
                ptsOption2 = 62;
                Logger.Debug("Width of Column 1: " + ptsOption1.ToString() + "%. Width of Column 2: " + ptsOption2.ToString() + "%.");
            }
            else if (ptsOption2 < 38)
            {
                Logger.Debug("Set width of column 2 to min width " + 38 + "% because it's actually smaller (" + ptsOption2 + "%).");
                ptsOption1 = 62;
                ptsOption2 = 38;
                Logger.Debug("Width of Column 1: " + ptsOption1.ToString() + "%. Width of Column 2: " + ptsOption2.ToString() + "%.");
            }


            options.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ptsOption1, GridUnitType.Star) });
            options.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ptsOption2, GridUnitType.Star) });

            //process the options for the question which contain the ID of the option and the text to display 
            foreach (var oneOption in allOptions)
            {
                var optionId = oneOption.OptionID;

                var innerStack = new StackLayout { Padding = new Thickness(10, 0) };

                // stk's alignment is overwritten on each pass, so the last option processed
                // decides it.
                stk.HorizontalOptions = optionId == 1 ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand;
                // An option without its answer record gets no avatars or percentage in the
                // overlay, though its text label is still added further down.
                answer = AllAnswers.FirstOrDefault(q => q.QuestionID == currentQuestion.ID && q.OptionID == oneOption.OptionID);
                if (answer == null)
                {
                    Logger.Debug($"No answer record for option {oneOption.OptionID} ({oneOption.OptionText}).");
                    continue;
                }
                StackLayout InnerStk;
                Label lbl;

                if (string.IsNullOrEmpty(answer.Buddies))
                {
                    Logger.Debug($"Option {oneOption.OptionID} ({oneOption.OptionText}) was not selected by any friend of current user.");
                }
                else
                {
                    Logger.Debug($"Option {oneOption.OptionID} ({oneOption.OptionText}) was selected by some friends of current user.");

                    // -------------------------------------------
                    // 1. Add friends to the option - how many fit?
                    // -------------------------------------------
                    var buddiesWrapLayout = new WrapLayout
                    {
                        HorizontalOptions = optionId == 1 ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0, 0, 0, 0) //l,o,r,u
                    };

                    // Buddies is a comma-separated list of user Guids; entries that fail to parse
                    // are skipped, and users missing from the local store add no icon and do not
                    // count toward the limit.
                    var buddies = answer.Buddies.Split(",".ToCharArray());

                    // The limit comes from the column's clamped percentage; with a limit of 3 and
                    // five resolvable buddies, three avatars are shown and the fourth valid Guid
                    // adds the more icon and ends the loop, while exactly three buddies show no
                    // more icon.
                    int iconNumber = 0;

                    //the Max number of icons (= showIcons - 1 since we need to display "More"-icon!)
                    int MaxIconsOnOptions = Globals.MaxUserIconsPerOptionOn2Options(optionId == 1 ? ptsOption1 : ptsOption2);

                    //add icons of the first x friends who each selected the option to the wraplayout
                    for (int j = 0; j < buddies.Count(); j++)
                    {
                        var guid = buddies[j];

                        if (Guid.TryParse(guid, out var tmpFriendId))
                        {
                            if (iconNumber == MaxIconsOnOptions)
                            {
                                Logger.Debug("Maximum friends (" + iconNumber + ") per Option reached. Show more-icon.");
                                var moreImg = General.CreateCircleImage("imgmore.png");
                                moreImg.HorizontalOptions = optionId == 1 ? LayoutOptions.Start : LayoutOptions.End;
                                buddiesWrapLayout.Children.Add(moreImg);
                                break;
                            }
                            else
                            {
                                var tmpFriend = App.dbConnectionManager.GetUser(tmpFriendId, false);

                                if (tmpFriend == null)
                                {
                                    Logger.Debug("Could not find user '" + tmpFriendId + "' in internal db....?");
                                }
                                else
                                {
                                    //create a friend icon (circle-image)
                                    var imgFriendIcon = General.CreateCircleImage(tmpFriend, true);
                                    // On the right option only the first icon expands toward the
                                    // end, which pushes the group to the right edge.
                                    imgFriendIcon.HorizontalOptions = optionId == 1 ? LayoutOptions.Start : iconNumber == 0 ? LayoutOptions.EndAndExpand : LayoutOptions.End;
                                    imgFriendIcon.VerticalOptions = LayoutOptions.Start;
                                    buddiesWrapLayout.Children.Add(imgFriendIcon);
                                    iconNumber += 1;

                                    //on the right option with few friends, limit the width of the wraplayout to the icon width
                                    if (optionId == 2 && buddies.Length < 5)
                                    {
                                        // With fewer than five buddies the right option's wrap
                                        // layout is narrowed to one icon's width.
                                        buddiesWrapLayout.WidthRequest = Convert.ToInt32(imgFriendIcon.WidthRequest);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Logger.Debug("Could not parse '" + guid + "' into valid Guid. Skipped.");
                        }

                    }

                    innerStack.Children.Add(buddiesWrapLayout);
                }

                // -------------------------------------------
                // Add Current User's Choice (User Answers)
                // -------------------------------------------
                InnerStk = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = optionId == 1 ? LayoutOptions.StartAndExpand : LayoutOptions.EndAndExpand
                };

                // AnsweredByCurrentUser is compared with the option id; on a match the current
                // user's avatar is added above this option's percentage.
                if (answer.OptionID == currentQuestion.AnsweredByCurrentUser)
                {
                    Logger.Debug("Option " + answer.OptionID + " was also selected by current user.");
                    var currentUser = App.dbConnectionManager.GetCurrentUser();
                    InnerStk.Children.Add(General.CreateCircleImage(currentUser, false));
                }

                // PercentToStringFormat gives one decimal place, so 45 becomes "45.0%" and 100
                // becomes "100.0%".
                lbl = new Label
                {
                    Text = answer.VotesPercent.ToString(PercentToStringFormat) + "%",
                    TextColor = Color.White
                };

                if (optionId == 1)
                {
                    InnerStk.Children.Add(lbl);
                }

                if (optionId != 1)
                {
                    InnerStk.Children.Add(lbl);
                }

                // innerStack then goes into column OptionID - 1, so option 1 lands on the left and
                // option 2 on the right.
                innerStack.Children.Add(InnerStk);


                //Add final content to the view mesh - outer grid containing two columns
                options.Children.Add(innerStack, oneOption.OptionID - 1, 0);

            }

            stk.Children.Add(options);

            //now add the other grid with the text for the options
            var textMesh = new Grid();
            // The option texts go into a separate grid of two equal columns under the avatars,
            // left-aligned for option 1 and right-aligned for any other id.
            textMesh.Padding = new Thickness(10, 0);
            textMesh.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            textMesh.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            foreach (var oneOption in allOptions)
            {
                var optionLabel = new Label
                {
                    Text = oneOption.OptionText,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = oneOption.OptionID == 1 ? TextAlignment.Start : TextAlignment.End
                };

                textMesh.Children.Add(optionLabel, oneOption.OptionID - 1, 0);
            }

            stk.Children.Add(textMesh);

            //enter the selection stk into the grid spanning both columns
            outerGrid.Children.Add(stk, 0, 2, 0, 1);

            // stk spans both background columns, so the overlay covers the whole colored bar
            // whatever the split.
            return outerGrid;
        }

        View CreateReadonlyMultipleOptionsView(Questions currentQuestion, IReadOnlyCollection<QuestionOptions> allOptions, IReadOnlyCollection<QuestionAnswers> allAnswers)
        {

            //vertical stack that takes one block of rows per option
            StackLayout outerStk = new StackLayout();

            // The list starts as a copy of allAnswers in their given order; with
            // SortResultsByVotes it is rebuilt by descending VotesPercent, ties keeping their
            // input order.
            List<QuestionAnswers> SortedAnswers = new List<QuestionAnswers>(allAnswers);

            //question shall be sorted by votes or by the order entered in the database ("default")
            if (currentQuestion.SortResultsByVotes == true)
            {
                SortedAnswers.Clear();

                Logger.Debug("Show options of question '" + currentQuestion.Question + "' sorted by received votes.");
                foreach (var answer in allAnswers.OrderByDescending(a => a.VotesPercent))
                {
                    SortedAnswers.Add(answer);
                }
            }

            // now get the answers of the current Answer
            foreach (QuestionAnswers answer in SortedAnswers)
            {
                // we need to use the option-id to filter the selected option from the question options list containing the text
                var selectedOption = allOptions.FirstOrDefault(o => o.QuestionID == currentQuestion.ID && o.OptionID == answer.OptionID);
                // Each answer is matched to the option with the same question and option id; the
                // option supplies the text, the answer the votes and buddies.
                int selectedOptionId = selectedOption.OptionID;
                Logger.Debug("Processing option " + selectedOptionId + ": '" + selectedOption.OptionText + "'.");

                // Each option produces three stacked rows in outerStk: avatars in stk, the text
                // with its percentage, and a 10-unit vote bar.
                var stk = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 5, 10, -10),
                    HeightRequest = 45
                };

                var VotesGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 0, 10, 5),
                    Margin = 0,
                    ColumnSpacing = 0
                };

                // draw one full row with text (left side) and votes (right side)
                var descAndVoteGrid = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 0)
                };

                //left label
                descAndVoteGrid.Children.Add(new Label
                {
                    Text = selectedOption.OptionText,
                    TextColor = Globals.Colors.OptionsBarLeft,
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                });

                //right label
                var optionAnswer = allAnswers.FirstOrDefault(q => q.QuestionID == currentQuestion.ID && q.OptionID == selectedOption.OptionID);

                // The answer record is looked up again by question and option id; when none
                // matches, the else branch below empties the result.
                if (optionAnswer != null)
                {
                    descAndVoteGrid.Children.Add(new Label
                    {
                        Text = optionAnswer.VotesPercent.ToString(PercentToStringFormat) + "% ",
                        TextColor = Globals.Colors.OptionsBarLeft,
                        LineBreakMode = LineBreakMode.NoWrap,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.End,
                        MinimumWidthRequest = 50
                    });

                    // n counts only avatars actually added, so unparseable or unknown buddies
                    // don't use up MaxUserIconsPerOptionOnMultipleOptions.
                    int n = 0;

                    if (!string.IsNullOrEmpty(optionAnswer.Buddies))
                    {
                        var buddies = optionAnswer.Buddies.Split(",".ToCharArray());

                        Logger.Debug("Option '" + optionAnswer.OptionID + "' was selected by " + buddies.Length + " friends.");

                        for (int j = 0; j < buddies.Count(); j++)
                        {
                            var guid = buddies[j];

                            if (Guid.TryParse(guid, out var tmpFriendId))
                            {
                                //this tmpFriendId is a Guid of the friend - get friend from local db based on his ID
                                if (n == Globals.MaxUserIconsPerOptionOnMultipleOptions)
                                {
                                    Logger.Debug("Maximum friends (" + n + ") per option reached. Show more-icon.");
                                    // When n reaches the limit, a more icon stands in for the
                                    // remaining buddies; during onboarding it has no tap,
                                    // otherwise it opens QuestionFriendsAnswersPage modally.
                                    var moreImg = General.CreateCircleImage("imgmore.png");

                                    if (!Settings.IsInOnboardingProcess)
                                    {
                                        var moreGesture = new TapGestureRecognizer();

                                        moreGesture.Tapped += async (s, e) =>
                                        {
                                            await Navigation.PushModalAsync(new QuestionFriendsAnswersPage(currentQuestion));
                                        };

                                        moreImg.GestureRecognizers.Add(moreGesture);
                                    }

                                    stk.Children.Add(moreImg);
                                    break;
                                }
                                else
                                {

                                    var tmpFriend = App.dbConnectionManager.GetUser(tmpFriendId, false);

                                    if (tmpFriend == null)
                                    {
                                        Logger.Debug("Could not find user '" + tmpFriendId + "' in internal db....?");
                                    }
                                    else
                                    {
                                        //create a friend icon (circle-image)
                                        Logger.Debug("Add friend '" + tmpFriendId + "'.");
                                        // The onboarding state is passed as CreateCircleImage's
                                        // second argument, so friend icons are built differently
                                        // while onboarding is running.
                                        var icon = General.CreateCircleImage(tmpFriend, !Settings.IsInOnboardingProcess);
                                        stk.Children.Add(icon);
                                        n += 1;
                                    }
                                }

                            }
                            else
                            {
                                Logger.Debug("Could not parse '" + guid + "' into valid Guid. Skipped.");
                            }


                        }
                    }
                    else
                    {
                        Logger.Debug("No friends selected option " + optionAnswer.OptionID + " '" + selectedOption.OptionText + "'");
                    }

                    //add users answer
                    if (!string.IsNullOrEmpty(currentQuestion.AnsweredByCurrentUserMulti))
                    {
                        // AnsweredByCurrentUserMulti is a semicolon-separated list of option ids
                        // compared as strings, so "2;5" puts the user's avatar, pushed to the
                        // row's end, on options 2 and 5.
                        var userAnswers = currentQuestion.AnsweredByCurrentUserMulti.Split(";".ToCharArray());

                        if (userAnswers.Contains(optionAnswer.OptionID.ToString()))
                        {
                            Logger.Debug("Option '" + optionAnswer.OptionID + "' was selected by current user.");

                            var icon = General.CreateCircleImage(App.dbConnectionManager.GetCurrentUser(), false);
                            icon.HorizontalOptions = LayoutOptions.EndAndExpand;

                            stk.Children.Add(icon);
                        }
                    }

                    //HORIZONTAL SPLIT VIEW REPRESENTING THE PERCENTAGES
                    int votes = System.Convert.ToInt32(optionAnswer.VotesPercent);
                    // A column is added only for a nonzero share, so 0 percent gives a single
                    // right-colored bar, 100 percent a single left-colored bar, and 25 gives 25:75
                    // columns.
                    int votesInverted = 100 - votes;

                    // define and perform the split according to percentage defined in the votes
                    if (votes > 0)
                    {
                        VotesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(votes, GridUnitType.Star) });
                    }

                    if (votesInverted > 0)
                    {
                        VotesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(votesInverted, GridUnitType.Star) });
                    }
                    VotesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                    if (votes > 0)
                    {
                        var lblColour = new Label { Margin = 0, BackgroundColor = Globals.Colors.OptionsBarLeft };
                        VotesGrid.Children.Add(lblColour, 0, 0);
                    }

                    if (votesInverted > 0)
                    {
                        var lblColour = new Label { Margin = 0, BackgroundColor = Globals.Colors.OptionsBarRight };
                        // When votes is 0, the right-colored label must go to column 0, the only
                        // column that exists then.
                        VotesGrid.Children.Add(lblColour, votes > 0 ? 1 : 0, 0);
                    }

                    //assemble the banch of elements into a vertical grid
                    if (outerStk != null)
                    {
                        outerStk.Children.Add(stk);
                        outerStk.Children.Add(descAndVoteGrid);
                        outerStk.Children.Add(VotesGrid);
                    }
                }
                else
                {
                    Logger.Debug("Question-Answers Table contains no record for option '" + selectedOption.OptionID + "' for question '" + currentQuestion.ID + "'....?");
                    // From here on, the null check below skips every later option and the method
                    // returns null.
                    outerStk = null;
                }
            }

            Logger.Debug("Showing all " + allOptions.Count + " readonly options for current question '" + currentQuestion.ID + "'");

            // Returns the stack of rows, or null when an answer had no matching record.
            return outerStk;
        }

        /// <summary>
        /// Shows a rating across columns 0 to 4: row 0 holds the user's own pick, row 1 the average
        /// as text, row 2 five partly filled stars, and row 3 up to three friend avatars per star
        /// count.
        /// </summary>
        View CreateReadonlyRatingView(Questions currentQuestion, IReadOnlyCollection<QuestionOptions> allOptions, IReadOnlyCollection<QuestionAnswers> allAnswers)
        {
            Logger.Debug("Create Readonly Rating View -> Start.");
            //prepare an options mesh that can resize elements dynamically
            var ratingsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 0)
            };

            //prepare mesh for rating view containing of 4 rows
            ratingsGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)50 });   // User (= user answer)
            ratingsGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)20 });   // text / label
            ratingsGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)50 }); // stars
            ratingsGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)150 });    // buddies

            Logger.Debug("Show Rating5 Grid in Read Mode");
            Logger.Debug("Question '" + currentQuestion.Question + "' currently has " + allAnswers.Count() + " answers.");

            // No answers means no view at all; CreatePage checks for this null before using the
            // result.
            if (allAnswers.Count == 0)
            {
                Logger.Debug($"No answers found for question '{currentQuestion.ID}' ({currentQuestion.Question}).");
                ratingsGrid = null;
            }
            else
            {
                var averageRating = (decimal)0;

                //calculate the average of the given answers (because 1 (star) till X (star) are given)
                foreach (var x in allAnswers)
                {
                    // Option 0 is the no-opinion choice and is left out of the sum; options 1 to 5
                    // weight their percentage by their star count.
                    if (x.OptionID > 0)
                    {
                        averageRating += x.OptionID * x.VotesPercent;
                    }
                    else
                    {
                        Logger.Debug($"Skipping rating {x.OptionID} with {x.VotesPercent} percent.");
                    }
                }

                Logger.Debug("Average rating is " + averageRating.ToString(System.Globalization.CultureInfo.CurrentCulture));

                // Compute the rating as 1.0-5.0 star slider 
                averageRating = Math.Round(averageRating / 100, 1);

                // Dividing the weighted sum by 100 turns it into stars, rounded to one decimal:
                // 50% at 4 stars and 50% at 5 stars give 450, so 4.5.
                Logger.Debug("This is " + averageRating.ToString(System.Globalization.CultureInfo.CurrentCulture) + " stars");

                //First show the stars as you would select it (if you would be the user on the survey) because it looks better

                //first show the user's choice
                if (currentQuestion.AnsweredByCurrentUser == null)
                {
                    Logger.Debug("Current User did not answer the question yet.");
                }
                else
                {
                    Logger.Debug("User selected option '" + currentQuestion.AnsweredByCurrentUser.ToString() + "' for current question.");

                    //check if user selected filter-0 = no opinion or any number between 1..5
                    if (currentQuestion.AnsweredByCurrentUser == 0) //Keine Meinung
                    {
                        Logger.Debug("User selected 0 stars (Keine Meinung) so do not show user image.");
                    }
                    else
                    {
                        // Stars 1 to 5 map to columns 0 to 4, so the user's avatar sits in the
                        // chosen star's column, resting on the bottom of its row.
                        var userChoice = (int)currentQuestion.AnsweredByCurrentUser - 1;
                        var currentUser = App.dbConnectionManager.GetCurrentUser();

                        var userImg = General.CreateCircleImage(currentUser, false);
                        userImg.VerticalOptions = LayoutOptions.End;
                        ratingsGrid.Children.Add(userImg, userChoice, 0);
                    }
                }

                // next show the ratingslider with the number of stars
                int row;
                // Averages below 1 get no numeric label.
                if (averageRating >= 1)
                {
                    int i = 1;
                    // The label goes in the column of the star holding the fraction, or of the
                    // last full star for whole values: 3.4 gives column 3 (the fourth star) and
                    // 3.0 gives column 2 (the third star).
                    int sliderIndex = (int)Math.Floor(averageRating);
                    if ((averageRating - sliderIndex) == 0)
                    {
                        sliderIndex -= 1;
                    }
                    var sliderLabel = new Label
                    {
                        Text = averageRating.ToString(System.Globalization.CultureInfo.CurrentCulture),
                        TextColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    ratingsGrid.Children.Add(sliderLabel, sliderIndex, i);
                }

                row = 2;

                //this will then be the same for display and option-selection
                for (int i = 1; i <= 5; i++)
                {
                    string imageFilename;
                    // Star i is full when the average reaches i, empty when the average is below i
                    // - 1, and partial otherwise, which covers averages from i - 1 up to just
                    // below i.
                    if (averageRating >= i)
                    {
                        imageFilename = "star10.png";
                    }
                    else if (averageRating < (i - 1))
                    {
                        imageFilename = "star00.png";
                    }
                    else
                    {
                        // The partial file name carries the filled tenths: for 3.4, star 4
                        // computes (3.4 + 1 - 4) * 10 = 4 and uses "star04.png", and an average of
                        // exactly 3.0 gives "star00.png" for star 4.
                        imageFilename = "star0" + (int)(((averageRating + 1 - i) * 10)) + ".png";
                    }

                    Logger.Debug("Image Filename for column '" + (i - 1) + "' is '" + imageFilename + "'.");
                    var fiveStarImage = new Image { Source = imageFilename };
                    ratingsGrid.Children.Add(fiveStarImage, i - 1, row);
                }

                //next show the ratings that the friends have selected
                row = 3;

                foreach (var singleAnswer in allAnswers)
                {
                    // Only star counts 1 to 5 with non-blank buddies get a friends column, placed
                    // at OptionID - 1 like the user's avatar.
                    if (singleAnswer.OptionID > 0 && !string.IsNullOrWhiteSpace(singleAnswer.Buddies))
                    {
                        var column = singleAnswer.OptionID - 1;
                        var buddies = singleAnswer.Buddies.Split(",".ToCharArray());
                        Logger.Debug("Option '" + singleAnswer.OptionID + "' was selected by " + buddies.Length + " friends.");

                        var friendsColumn = new StackLayout { Orientation = StackOrientation.Vertical };

                        int j = 0;

                        foreach (var guid in buddies)
                        {
                            if (Guid.TryParse(guid, out var tmpFriendId))
                            {
                                // j counts avatars actually added; once three are shown, the next
                                // resolvable buddy becomes a more icon that always opens
                                // QuestionFriendsAnswersPage modally.
                                if (j == 3)
                                {
                                    Logger.Debug("Maximum friends (" + j + ") per option reached. Show more-icon.");
                                    var moreImg = General.CreateCircleImage("imgmore.png");

                                    var moreGesture = new TapGestureRecognizer();

                                    moreGesture.Tapped += async (s, e) =>
                                    {
                                        await Navigation.PushModalAsync(new QuestionFriendsAnswersPage(currentQuestion));
                                    };

                                    moreImg.GestureRecognizers.Add(moreGesture);

                                    friendsColumn.Children.Add(moreImg);

                                    break;
                                }
                                else
                                {
                                    var tmpFriend = App.dbConnectionManager.GetUser(tmpFriendId, false);

                                    if (tmpFriend == null)
                                    {
                                        Logger.Debug("Could not find user '" + tmpFriendId + "' in internal db.");
                                    }
                                    else
                                    {
                                        Logger.Debug("Add friend '" + tmpFriendId + "' to column '" + column + "'.");
                                        friendsColumn.Children.Add(General.CreateCircleImage(tmpFriend, true));
                                        j += 1;
                                    }
                                }
                            }
                            else
                            {
                                Logger.Debug("Could not parse '" + guid + "' into valid Guid. Skipped.");
                            }

                        }

                        ratingsGrid.Children.Add(friendsColumn, column, row);
                    }
                }
            }

            Logger.Debug("Create Readonly Options View -> End.");

            return ratingsGrid;
        }

        public async Task OnHeaderBackImageTapped(object sender, EventArgs e)
        {
            // With an empty NavigationStack the page pops the modal stack; otherwise it pops once,
            // and backButtonClicked makes every later tap do nothing.
            if (Navigation.NavigationStack.Count == 0)
            {
                await Navigation.PopModalAsync();
            }
            else if (!backButtonClicked)
            {
                backButtonClicked = true;
                await Navigation.PopAsync();
            }
        }

        internal static async Task<bool> OnCommentsIconTapped(Page page, Guid questionId)
        {
            //if called User pressed on comment icon (bottom right)
            General.TrackEvent("User opens commentpage from icon on single result page");
            // Tracks the event, then awaits ShowCommentPage, whose result is always true.
            return await ShowCommentPage(page, questionId);
        }

        /// <summary>
        /// Go to comment page of current question
        /// </summary>
        /// <returns></returns>
        static async Task<bool> ShowCommentPage(Page page, Guid questionId)
        {
            // The page is disabled while the modal push is awaited and enabled again afterwards;
            // new Guid() hands the comments page the empty Guid as its answer id.
            Logger.Debug("OnCommentsIconTapped -> Start.");
            // Stop user input
            page.IsEnabled = false;
            // do not pass any answer ids since singlepopup does not support selection of options
            await page.Navigation.PushModalAsync(new QuestionCommentsPage(questionId, new Guid()));
            //Allow UI to interact with the user
            page.IsEnabled = true;
            Logger.Debug("OnCommentsIconTapped -> End.");
            return true;
        }
    }
}
