// Stand-in for the package Xam.Plugin.Media (no registry serves it): taking or picking a photo asks the user,
// on the page the host shows, for the path of an image file on this machine, and hands on that file.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using LanneViaStubs;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new FileMedia();
    }

    internal class FileMedia : IMedia
    {
        /// <summary>
        /// This is reported as present, though no camera on this machine is ever used: both actions
        /// ask for a file path.
        /// </summary>
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// The options are ignored: the chosen file is handed on as it is, not resized, compressed,
        /// cropped or saved to an album as the plugin does on request.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => AskForFile("Foto aufnehmen");

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => AskForFile("Foto auswählen");

        // The path the user gives, or null when they cancel or the file isn't there.
        private static Task<MediaFile> AskForFile(string title) =>
            Device.InvokeOnMainThreadAsync(async () =>
            {
                Page page = CurrentPage.Get();
                if (page == null)
                    return null;
                string path = (await page.DisplayPromptAsync(title, "Pfad einer Bilddatei auf diesem Rechner:", "OK", "Abbrechen"))?.Trim();
                if (string.IsNullOrEmpty(path))
                    return null;
                if (!File.Exists(path))
                {
                    Console.Out.WriteLine($"[media] Datei nicht gefunden: {path}");
                    return null;
                }
                Console.Out.WriteLine($"[media] {title}: {path}");
                return new MediaFile(Path.GetFullPath(path));
            });
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public class MediaFile
    {
        private readonly string path;

        public MediaFile(string path) => this.path = path;

        public Stream GetStream() => File.OpenRead(path);
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public bool SaveToAlbum { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public bool AllowCropping { get; set; }
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; } = true;

        public PhotoSize PhotoSize { get; set; }

        public int? MaxWidthHeight { get; set; }
    }
}
