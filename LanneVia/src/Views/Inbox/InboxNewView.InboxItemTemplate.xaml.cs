/*
 * Builds the list template for inbox cards: each card stacks a bound question picture, an author
 * bar at the top and a tag plus question text at the bottom, all in one grid cell inside a rounded
 * frame. Every value comes from bindings against the item's binding context, and the tag's
 * visibility depends on a converter looked up from resources.
 */
using LanneVia.Converters;
using LanneVia.ViewModels;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace LanneVia.Views.Inbox
{
    public partial class InboxNewView : ContentView
    {
        // Card shown for each inbox entry: question picture, author line and question text.
        private DataTemplate CreateInboxItemTemplate ()
        {
            // The factory runs once for each realized item, so every card gets its own controls
            // and bindings.
            return new DataTemplate (() =>
            {
                var questionImage = new CachedImage
                {
                    ErrorPlaceholder = "question_skeleton.png",
                    LoadingPlaceholder = "question_skeleton.png",
                    FadeAnimationEnabled = false
                };
                // The grid has a single row, so the picture, author bar and bottom stack all share
                // one cell and draw in the order they are added, with the picture at the back.
                Grid.SetRow (questionImage, 0);
                questionImage.SetBinding (CachedImage.AspectProperty, "ListViewAspect");
                questionImage.SetBinding (CachedImage.SourceProperty, "ImageUrlInbox");

                var authorImage = new CachedImage
                {
                    HeightRequest = 25d,
                    WidthRequest = 25d,
                    FadeAnimationEnabled = false
                };
                authorImage.SetBinding (CachedImage.SourceProperty, "DraftCreatedByImage");

                var authorName = new Label
                {
                    FontAttributes = FontAttributes.None,
                    FontSize = Device.GetNamedSize (NamedSize.Micro, typeof (Label)),
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                authorName.SetBinding (Label.TextProperty, "DraftCreatedByName");

                // Start keeps this bar at the top of the shared cell, over the picture.
                var authorLayout = new StackLayout
                {
                    Padding = new Thickness (5d, 5d, 0d, 0d),
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start
                };
                authorLayout.Children.Add (authorImage);
                authorLayout.Children.Add (authorName);

                // Looks in this view's resources first and then in the application's resources; if
                // neither holds the key, hideIfEmpty stays null and the visibility binding gets no
                // converter.
                object hideIfEmpty;
                if (!Resources.TryGetValue ("HideIfEmptyCvt", out hideIfEmpty) && Application.Current != null)
                    Application.Current.Resources.TryGetValue ("HideIfEmptyCvt", out hideIfEmpty);

                var tagLabel = new Label
                {
                    FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness (5d),
                    HorizontalOptions = LayoutOptions.Start
                };
                tagLabel.SetBinding (Label.TextProperty, "LabelText");
                // Dynamic resources let the tag colours follow later changes to the resource
                // dictionaries without rebuilding the card.
                tagLabel.SetDynamicResource (VisualElement.BackgroundColorProperty, "LabelBackgroundColor");
                tagLabel.SetDynamicResource (Label.TextColorProperty, "LabelTextColor");
                tagLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("LabelText", converter: hideIfEmpty as IValueConverter));

                var questionLabel = new Label
                {
                    FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                questionLabel.SetBinding (Label.TextProperty, "QuestionInbox");

                // End pins the tag and question text to the bottom of the shared cell, across the
                // picture.
                var bottomLayout = new StackLayout
                {
                    Padding = new Thickness (5d),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow (bottomLayout, 0);
                bottomLayout.Children.Add (tagLabel);
                bottomLayout.Children.Add (questionLabel);

                var grid = new Grid
                {
                    HeightRequest = 325d,
                    WidthRequest = 200d
                };
                // One default row of star height fills the fixed 325 by 200 grid.
                grid.RowDefinitions.Add (new RowDefinition ());
                grid.Children.Add (questionImage);
                grid.Children.Add (authorLayout);
                grid.Children.Add (bottomLayout);

                // Clipping to bounds makes the picture follow the rounded corners.
                return new Frame
                {
                    CornerRadius = 30f,
                    Padding = new Thickness (5d, 10d),
                    HasShadow = true,
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true,
                    Content = grid
                };
            });
        }
    }
}
