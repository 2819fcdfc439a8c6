using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// Where a VideoPlayer takes its video from; the platform renderer reads the concrete source.
    /// </summary>
    public abstract class VideoSource : Element
    {
    }
}
