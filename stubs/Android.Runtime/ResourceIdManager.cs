// Stand-in for Android.Runtime.ResourceIdManager (part of Mono.Android, which only the Android SDK serves), for
// the head's generated LanneVia.Droid.Resource class: on a phone UpdateIdValues renumbers the resource ids of the
// libraries the app uses; here there are no such libraries and the generated ids stand as they are.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
