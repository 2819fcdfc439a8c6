using System;
using LanneVia.Converters;
using LanneVia.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LanneVia.Views.Templates
{
    public partial class CommentSingleTemplate : ViewCell
    {
        /// <summary>
        /// This field holds a reference to the cell itself. It is set at the start of
        /// InitializeComponent.
        /// </summary>
        private CommentSingleTemplate commentSingleTemplate;
        private Label myReaction;
        private CachedImage iconLike;
        private Label LikesCounter;
        private CachedImage iconDislike;
        private Label DislikesCounter;
        private CachedImage iconBored;
        private Label BoredCounter;
        private CachedImage iconLaughing;
        private Label LaughingCounter;
        private StackLayout ReplyReportStackLayout;

        public CommentSingleTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext starts as the converter dictionary. The list replaces it with each item
        /// when the cell is bound or reused.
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
            // CommandParameter carries the comment ID, but the handlers read it from the view
            // model instead.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("CommentID"));
            tap.Tapped += tapped;
            return tap;
        }

        /// <summary>
        /// The reaction name must match both the MyReaction values and the string the tap handler
        /// passes to React. counterPath names the count property bound beside the icon.
        /// </summary>
        private StackLayout CreateReactionColumn(int column, EventHandler tapped, string icon, string selectedIcon, string reaction, string counterPath, out CachedImage iconImage, out Label counter)
        {
            var columnStack = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetRow(columnStack, 0);
            Grid.SetColumn(columnStack, column);
            // Each tap area covers the whole column, icon and counter alike.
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
            // A dynamic resource lets the icon follow theme changes. The selected-state setter
            // below also uses a dynamic resource.
            iconImage.SetDynamicResource(CachedImage.SourceProperty, icon);

            // The hidden myReaction label drives this trigger. When its text equals this column's
            // reaction name, the icon swaps to the selected resource. myReaction must already
            // exist when this method runs.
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
            counter.SetBinding(Label.TextProperty, new Binding(counterPath));
            counter.SetDynamicResource(Label.TextColorProperty, "CommentsPageEmoticonTextColor");
            innerStack.Children.Add(counter);

            columnStack.Children.Add(innerStack);
            return columnStack;
        }

        /// <summary>
        /// Every tap handler requires BindingContext to be a CommentViewModel. The 'as' cast gives
        /// null for any other context.
        /// </summary>
        public void OnShowUserProfileTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            ViewModel.ShowUserProfile.Execute(ViewModel.UserID);
        }

        public void OnLikeTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            // "Like" must match the reaction name given to CreateReactionColumn for column 0, or
            // the selected icon never shows.
            ViewModel.React.Execute("Like");

        }

        public void OnDislikeTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            ViewModel.React.Execute("Dislike");


        }

        public void OnBoredTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            ViewModel.React.Execute("Bored");


        }
        public void OnLaughingTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            ViewModel.React.Execute("Laughing");

        }

        public void OnReplyTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            ViewModel.Reply.Execute(ViewModel.CommentID);

        }

        public void OnEditTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            ViewModel.EditComment.Execute(ViewModel.CommentID);
        }

        public void OnReportTapped(object sender, EventArgs e)
        {
            var ViewModel = BindingContext as CommentViewModel;

            ViewModel.ReportComment.Execute(ViewModel.CommentID);
        }

    }
}
