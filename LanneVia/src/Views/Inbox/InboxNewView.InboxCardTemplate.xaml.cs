/*
 * Builds the item template for inbox cards: each card is a rounded, shadowed frame holding a
 * one-row grid, and a cached image and a text stack both sit in row 0, so the text is drawn over
 * the picture. Each element binds to properties of the item it shows, and the tag colours come
 * from dynamic resources.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;


namespace LanneVia.Views.Inbox
{
    public partial class InboxNewView : ContentView
    {
        DataTemplate CreateInboxCardTemplate()
        {
            // The factory lambda runs for each item the template creates, so every card gets its
            // own set of controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    WidthRequest = 340d
                };
                // A single fixed 170-unit row means the image and the text overlap inside it
                // rather than stacking.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(170d) });

                // The same skeleton file is used for loading and for errors, so a failed load
                // looks like one still in progress.
                var image = new CachedImage
                {
                    ErrorPlaceholder = ImageSource.FromFile("question_skeleton.png"),
                    LoadingPlaceholder = ImageSource.FromFile("question_skeleton.png"),
                    FadeAnimationEnabled = false
                };
                Grid.SetRow(image, 0);
                image.SetBinding(CachedImage.AspectProperty, "ListViewAspect");
                image.SetBinding(CachedImage.SourceProperty, "ImageUrlInboxBreaking");
                grid.Children.Add(image);

                // End alignment pins the text to the bottom of the 170-unit row, over the lower
                // part of the image.
                var textStack = new StackLayout
                {
                    Padding = new Thickness(5d),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(textStack, 0);

                var tagLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(5d),
                    HorizontalOptions = LayoutOptions.Start
                };
                tagLabel.SetBinding(Label.TextProperty, "LabelText");
                tagLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "LabelBackgroundColor");
                tagLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                // Visibility is bound to the same LabelText value, passed through the converter
                // that FindConverter returns.
                tagLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LabelText", converter: FindConverter("HideIfEmptyCvt")));
                textStack.Children.Add(tagLabel);

                var questionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                questionLabel.SetBinding(Label.TextProperty, "QuestionInbox");
                textStack.Children.Add(questionLabel);

                // The stack is added after the image, so it is drawn on top of it.
                grid.Children.Add(textStack);

                // Clipping keeps the grid's content inside the frame's bounds.
                return new Frame
                {
                    CornerRadius = 30f,
                    Padding = new Thickness(5d, 10d),
                    HasShadow = true,
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true,
                    Content = grid
                };
            });
        }
    }
}
