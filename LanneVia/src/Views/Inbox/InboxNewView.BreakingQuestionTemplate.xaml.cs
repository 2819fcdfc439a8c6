/*
 * Builds the item template for a breaking-question card: a fixed-width grid with a cached image
 * and, over it, a stack of caption and question text, wrapped in a rounded, shadowed frame. The
 * image and labels bind to properties of each item's binding context, and the caption colors come
 * from dynamic resources. FindConverter supplies the converter that sets the caption's visibility,
 * searching the view's resources before the application's.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace LanneVia.Views.Inbox
{
    public partial class InboxNewView : ContentView
    {
        private DataTemplate CreateBreakingQuestionTemplate()
        {
            // The factory runs once for each card the list creates, so cards never share controls.
            return new DataTemplate(() =>
            {
                var cardGrid = new Grid { WidthRequest = 340 };
                // The grid has a single 170-unit row; the image and text stack both go in row 0,
                // and the stack is added later with End alignment, so the text sits over the
                // bottom of the image.
                cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(170) });

                var questionImage = new CachedImage
                {
                    ErrorPlaceholder = ImageSource.FromFile("question_skeleton.png"),
                    LoadingPlaceholder = ImageSource.FromFile("question_skeleton.png"),
                    FadeAnimationEnabled = false
                };
                Grid.SetRow(questionImage, 0);
                questionImage.SetBinding(CachedImage.AspectProperty, "ListViewAspect");
                questionImage.SetBinding(CachedImage.SourceProperty, "ImageUrlInboxBreaking");
                cardGrid.Children.Add(questionImage);

                var textStack = new StackLayout
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(textStack, 0);

                var captionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(5),
                    HorizontalOptions = LayoutOptions.Start
                };
                captionLabel.SetBinding(Label.TextProperty, "LabelText");
                // Dynamic resources keep following the dictionary, so a changed color entry
                // reaches cards already on screen.
                captionLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "LabelBackgroundColor");
                captionLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                // Visibility comes from the same LabelText value, passed through the converter
                // looked up by key.
                captionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("LabelText", converter: FindConverter("HideIfEmptyCvt")));
                textStack.Children.Add(captionLabel);

                var questionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                questionLabel.SetBinding(Label.TextProperty, "QuestionInbox");
                textStack.Children.Add(questionLabel);

                cardGrid.Children.Add(textStack);

                return new Frame
                {
                    CornerRadius = 30,
                    Padding = new Thickness(5, 10),
                    HasShadow = true,
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true,
                    Content = cardGrid
                };
            });
        }

        private IValueConverter FindConverter(string key)
        {
            // A key found here stops the search: if its value is not an IValueConverter, the
            // result is null and application resources are never checked.
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
            {
                return localValue as IValueConverter;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as IValueConverter;
            }
            // Null when neither dictionary holds the key.
            return null;
        }
    }
}
