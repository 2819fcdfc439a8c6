/*
 * Builds the visual tree for one item of a data template: a rounded, shadowed frame holding a
 * fixed-size grid where a cached image fills the single row and a bold white caption is laid over
 * its bottom edge. The method first creates every object, then sets the properties on each one,
 * then nests the image and label in the grid and the grid in the frame. Both bindings carry only a
 * path, so they resolve against the binding context each item gives the returned frame.
 */
namespace LanneVia.Views.Inbox {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class InboxNewView : ContentView {
        private sealed partial class CommunityNewsTemplateLoader {
            /// <summary>
            /// Each call builds and returns a new frame, so every item gets its own set of controls
            /// and bindings.
            /// </summary>
            internal object LoadDataTemplate() {
                Xamarin.Forms.RowDefinition __rowdefinition0 = new Xamarin.Forms.RowDefinition();
                Xamarin.Forms.Xaml.BindingExtension bindingExtension = new Xamarin.Forms.Xaml.BindingExtension();
                FFImageLoading.Forms.CachedImage __cachedimage0 = new FFImageLoading.Forms.CachedImage();
                Xamarin.Forms.Xaml.BindingExtension bindingExtension0 = new Xamarin.Forms.Xaml.BindingExtension();
                Xamarin.Forms.Label __label0 = new Xamarin.Forms.Label();
                Xamarin.Forms.Grid __grid0 = new Xamarin.Forms.Grid();
                Xamarin.Forms.Frame __frame0 = new Xamarin.Forms.Frame();
                __frame0.SetValue(Xamarin.Forms.Frame.CornerRadiusProperty, 30f);
                // Thickness(5, 10) means 5 units on the left and right and 10 on the top and
                // bottom.
                __frame0.SetValue(Xamarin.Forms.Frame.PaddingProperty, new Xamarin.Forms.Thickness(5d, 10d));
                __frame0.SetValue(Xamarin.Forms.Frame.HasShadowProperty, true);
                __frame0.SetValue(Xamarin.Forms.Frame.BackgroundColorProperty, Xamarin.Forms.Color.Transparent);
                // Turning on clipping keeps the grid's image from drawing outside the frame's
                // bounds.
                __frame0.SetValue(Xamarin.Forms.Frame.IsClippedToBoundsProperty, true);
                __grid0.SetValue(Xamarin.Forms.Grid.WidthRequestProperty, 165d);
                // With the 165 width set above, the content is 165 by 215. Adding the padding
                // gives 175 by 235.
                __rowdefinition0.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("215"));
                __grid0.RowDefinitions.Add(__rowdefinition0);
                __cachedimage0.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                __cachedimage0.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Xamarin.Forms.Aspect.AspectFill);
                // The same image is used for the error and loading placeholders. A failed or
                // pending source therefore shows that image instead of an empty cell.
                __cachedimage0.SetValue(FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("question_skeleton.png"));
                __cachedimage0.SetValue(FFImageLoading.Forms.CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("question_skeleton.png"));
                bindingExtension.Path = "UserImageFilename";
                // A path with no source makes the image read UserImageFilename from the item's
                // binding context.
                Xamarin.Forms.BindingBase bindingBase = ((Xamarin.Forms.Xaml.IMarkupExtension<Xamarin.Forms.BindingBase>)bindingExtension).ProvideValue(default(global::System.IServiceProvider));
                __cachedimage0.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, bindingBase);
                __cachedimage0.SetValue(FFImageLoading.Forms.CachedImage.FadeAnimationEnabledProperty, new global::System.Nullable<global::System.Boolean>(false));
                __grid0.Children.Add(__cachedimage0);
                // The label shares row 0 with the image. It is added after the image, so it draws
                // on top, and End vertical options pin it to the bottom of the row.
                __label0.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                __label0.SetValue(Xamarin.Forms.Label.PaddingProperty, new Xamarin.Forms.Thickness(5d));
                __label0.SetValue(Xamarin.Forms.Label.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
                bindingExtension0.Path = "Text";
                Xamarin.Forms.BindingBase bindingBase0 = ((Xamarin.Forms.Xaml.IMarkupExtension<Xamarin.Forms.BindingBase>)bindingExtension0).ProvideValue(default(global::System.IServiceProvider));
                __label0.SetBinding(Xamarin.Forms.Label.TextProperty, bindingBase0);
                __label0.SetValue(Xamarin.Forms.Label.FontAttributesProperty, new Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                __label0.SetValue(Xamarin.Forms.Label.TextColorProperty, Xamarin.Forms.Color.White);
                __label0.SetValue(Xamarin.Forms.Label.LineBreakModeProperty, Xamarin.Forms.LineBreakMode.WordWrap);
                __grid0.Children.Add(__label0);
                // The grid becomes the frame's content only after it is fully built. The frame is
                // the template's root.
                __frame0.SetValue(Xamarin.Forms.ContentView.ContentProperty, __grid0);
                return __frame0;
            }
        }
    }
}
