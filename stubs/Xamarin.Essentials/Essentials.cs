// Stand-in for the package Xamarin.Essentials (served, but off a phone its members throw): only the members
// the app calls. The display is a value the host may set; what is opened or shared is put on the host's
// console; permissions are granted.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        // A common phone display until the host sets its own.
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 2.625);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.Out.WriteLine($"[launcher] {uri}");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.Out.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }

        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.Out.WriteLine($"[share] {request.Title}: {request.Text} {request.Uri}".TrimEnd());
            return Task.CompletedTask;
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        // This machine's user grants every permission the app asks for.
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class Photos : BasePermission
        {
        }

        public class ContactsRead : BasePermission
        {
        }
    }
}
