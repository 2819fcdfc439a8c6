// Stand-in for the package Xamarin.FFImageLoading (no registry serves it): the app imports the namespaces
// FFImageLoading and FFImageLoading.Work and uses none of their types; each holds one type so they exist.
namespace FFImageLoading
{
    public static class ImageService
    {
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
    }
}
