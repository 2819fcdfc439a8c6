// Part of the stand-ins in stubs/ (linked into several of them): the app's data folder on this machine,
// LANNEVIA_DATA or ~/.lannevia, where the stand-ins keep what a phone would keep for the app.
using System;
using System.IO;

namespace LanneViaStubs
{
    internal static class DataFolder
    {
        public static string PathOf(string fileName)
        {
            string dir = Environment.GetEnvironmentVariable("LANNEVIA_DATA");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lannevia");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, fileName);
        }

        // The text kept in fileName; made by create and kept there the first time.
        public static string ReadOrCreate(string fileName, Func<string> create)
        {
            string path = PathOf(fileName);
            if (File.Exists(path))
            {
                string kept = File.ReadAllText(path).Trim();
                if (kept.Length > 0)
                    return kept;
            }
            string value = create();
            File.WriteAllText(path, value);
            return value;
        }
    }
}
