using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanneVia.Views.Inbox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxNewView : ContentView
    {
        private DataTemplate CreateBreakingQuestionTemplate()
        {
            // Builds a fresh frame, image and labels for each item the template is applied to.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    CornerRadius = 30f,
                    Padding = new Thickness(5, 10),
                    HasShadow = true,
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true
                };

                var grid = new Grid
                {
                    WidthRequest = 340
                };
                // One fixed row of 170 sets the card height, so long question text wraps inside
                // that area.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(170) });

                var image = new CachedImage
                {
                    ErrorPlaceholder = "question_skeleton.png",
                    LoadingPlaceholder = "question_skeleton.png",
                    FadeAnimationEnabled = false
                };
                Grid.SetRow(image, 0);
                image.SetBinding(CachedImage.AspectProperty, "ListViewAspect");
                image.SetBinding(CachedImage.SourceProperty, "ImageUrlInboxBreaking");
                grid.Children.Add(image);

                var textStack = new StackLayout
                {
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.End
                };
                // The text stack shares row 0 with the image and is added after it, so it draws on
                // top. Bottom alignment keeps the tag and question over the lower edge of the
                // picture.
                Grid.SetRow(textStack, 0);

                var tagLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(5),
                    HorizontalOptions = LayoutOptions.Start
                };
                tagLabel.SetBinding(Label.TextProperty, "LabelText");
                // Dynamic resources let the tag colours follow theme changes at runtime.
                tagLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "LabelBackgroundColor");
                tagLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
                // Visibility follows the same LabelText binding as the text, so the tag disappears
                // when the converter hides empty text. If no converter is found, the binding
                // passes the string itself, which does not convert to a bool.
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

                grid.Children.Add(textStack);
                frame.Content = grid;
                return frame;
            });
        }

        /// <summary>
        /// Looks up a converter by key, first in this view's own resources, then in the
        /// application's. Returns null when neither has the key or the value is not an
        /// IValueConverter.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
