// Stand-in for the package Xam.Plugin.DeviceInfo (no registry serves it): this machine as the app's device,
// an Android one; its id is made once and kept in the data folder (device-id.txt).
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;
using LanneViaStubs;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new MachineDeviceInfo();
    }

    internal class MachineDeviceInfo : IDeviceInfo
    {
        private readonly Lazy<string> id = new Lazy<string>(() =>
            DataFolder.ReadOrCreate("device-id.txt", () => Guid.NewGuid().ToString("N").Substring(0, 16)));

        // Stable across starts: the login password is computed from it.
        public string Id => id.Value;

        public Platform Platform => Platform.Android;

        public string Model { get; } = ReadModel();

        public string Version => VersionNumber.ToString();

        public Version VersionNumber => Environment.OSVersion.Version;

        private static string ReadModel()
        {
            foreach (string path in new[] { "/sys/class/dmi/id/product_name", "/proc/device-tree/model" })
            {
                if (File.Exists(path))
                {
                    string model = File.ReadAllText(path).Trim('\0', ' ', '\n');
                    if (model.Length > 0)
                        return model;
                }
            }
            return Environment.MachineName;
        }
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }

        Platform Platform { get; }

        string Model { get; }

        string Version { get; }

        Version VersionNumber { get; }
    }

    public enum Platform
    {
        Android,
        iOS
    }
}
