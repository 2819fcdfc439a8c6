/*
 * Builds one question card in code: an image filling a fixed 200 by 325 grid, with an author row
 * laid over its top and a tag and question text laid over its bottom, all wrapped in a rounded,
 * shadowed frame. Every shown value comes from bindings or dynamic resources. The card stays blank
 * until it has a BindingContext with those properties, which it inherits from the view it is added
 * to unless set directly. Each call returns a new, separate view tree.
 */
using Lottie.Forms;
using LanneVia.Converters;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace LanneVia.Views.Inbox
{
    public partial class InboxNewView : ContentView
    {
        private View CreateQuestionCard()
        {
            var grid = new Grid
            {
                HeightRequest = 325,
                WidthRequest = 200
            };
            // With a single row, every child shares one cell, and later-added children draw above
            // earlier ones, so the image stays beneath the text layers.
            grid.RowDefinitions.Add(new RowDefinition());

            var questionImage = new CachedImage
            {
                ErrorPlaceholder = "question_skeleton.png",
                LoadingPlaceholder = "question_skeleton.png",
                FadeAnimationEnabled = false
            };
            Grid.SetRow(questionImage, 0);
            questionImage.SetBinding(CachedImage.AspectProperty, "ListViewAspect");
            questionImage.SetBinding(CachedImage.SourceProperty, "ImageUrlInbox");
            grid.Children.Add(questionImage);

            var authorLayout = new StackLayout
            {
                Padding = new Thickness(5, 5, 0, 0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };

            var authorImage = new CachedImage
            {
                HeightRequest = 25,
                WidthRequest = 25,
                FadeAnimationEnabled = false
            };
            authorImage.SetBinding(CachedImage.SourceProperty, "DraftCreatedByImage");
            authorLayout.Children.Add(authorImage);

            var authorName = new Label
            {
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            authorName.SetBinding(Label.TextProperty, "DraftCreatedByName");
            authorLayout.Children.Add(authorName);

            // No row is set, so this layout falls into row 0 by default, and VerticalOptions Start
            // pins it to the top of the image.
            grid.Children.Add(authorLayout);

            var bottomLayout = new StackLayout
            {
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.End
            };
            // End keeps this stack at the bottom of the cell, so it grows upward as the wrapped
            // question text gets longer.
            Grid.SetRow(bottomLayout, 0);

            var tagLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Start
            };
            tagLabel.SetBinding(Label.TextProperty, "LabelText");
            // Unlike a one-time lookup, a dynamic resource recolours the tag whenever that
            // resource entry changes at run time.
            tagLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "LabelBackgroundColor");
            tagLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
            // Visibility follows the same LabelText path as the text, through the converter
            // FindConverter returns for that key.
            tagLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LabelText", converter: FindConverter("HideIfEmptyCvt")));
            bottomLayout.Children.Add(tagLabel);

            var questionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.WordWrap
            };
            questionLabel.SetBinding(Label.TextProperty, "QuestionInbox");
            bottomLayout.Children.Add(questionLabel);

            grid.Children.Add(bottomLayout);

            return new Frame
            {
                CornerRadius = 30,
                Padding = new Thickness(5, 10),
                HasShadow = true,
                BackgroundColor = Color.Transparent,
                IsClippedToBounds = true,
                Content = grid
            };
        }
    }
}
