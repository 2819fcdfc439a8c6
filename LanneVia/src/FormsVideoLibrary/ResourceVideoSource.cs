using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// A video shipped with the app, named by its path in the platform's resources.
    /// </summary>
    public class ResourceVideoSource : VideoSource
    {
        public static readonly BindableProperty PathProperty =
            BindableProperty.Create(nameof(Path), typeof(string), typeof(ResourceVideoSource));

        public string Path
        {
            set { SetValue(PathProperty, value); }
            get { return (string)GetValue(PathProperty); }
        }
    }
}
