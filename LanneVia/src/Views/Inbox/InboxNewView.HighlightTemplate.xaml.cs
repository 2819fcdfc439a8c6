/*
 * Builds in code the view tree for one inbox highlight card: a rounded, shadowed, clipped frame
 * around a single-cell grid that stacks an image, a gradient overlay and a bold white label. Each
 * control gets its content from bindings to properties of the item's binding context, so the card
 * shows whichever item it is bound to.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace LanneVia.Views.Inbox
{
    public partial class InboxNewView : ContentView
    {
        private sealed partial class HighlightTemplateLoader
        {
            /// <summary>
            /// Each call builds a new, unbound tree, so every item gets its own controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var card = new Frame
                {
                    CornerRadius = 30f,
                    Padding = new Thickness(5.0, 10.0),
                    HasShadow = true,
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true
                };

                // The fixed 165 width and single 215-high row set the card's size whatever the
                // image's own size.
                var grid = new Grid { WidthRequest = 165.0 };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(215) });

                // The skeleton picture shows while the image loads and again if loading fails.
                var questionImage = new CachedImage
                {
                    ErrorPlaceholder = "question_skeleton.png",
                    LoadingPlaceholder = "question_skeleton.png",
                    FadeAnimationEnabled = false
                };
                Grid.SetRow(questionImage, 0);
                questionImage.SetBinding(CachedImage.AspectProperty, "ListViewAspect");
                questionImage.SetBinding(CachedImage.SourceProperty, "ImageUrlInboxHighlight");
                grid.Children.Add(questionImage);

                var gradientImage = new CachedImage
                {
                    Source = "highlight_gradient.png",
                    FadeAnimationEnabled = false,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Aspect = Aspect.AspectFill
                };
                Grid.SetRow(gradientImage, 0);
                // The gradient shows only while the bound ShowAnswer is true.
                gradientImage.SetBinding(VisualElement.IsVisibleProperty, "ShowAnswer");
                grid.Children.Add(gradientImage);

                var questionLabel = new Label
                {
                    Padding = new Thickness(5.0),
                    VerticalOptions = LayoutOptions.End,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // All three controls share row 0, so the order they are added sets the stacking:
                // image bottom, gradient middle, label on top.
                Grid.SetRow(questionLabel, 0);
                questionLabel.SetBinding(Label.TextProperty, "QuestionInbox");
                grid.Children.Add(questionLabel);

                card.Content = grid;
                return card;
            }
        }

        private sealed partial class TemplateContext
        {
            internal object[] parentValues;
            internal InboxNewView root;
        }
    }
}
