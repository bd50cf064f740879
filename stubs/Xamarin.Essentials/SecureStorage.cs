// Stand-in for Xamarin.Essentials SecureStorage: a JSON file in the device folder (HOME), kept across restarts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object sync = new object();

        internal static string Home => Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        static string FilePath => Path.Combine(Home, ".local", "share", "securestorage.json");

        static Dictionary<string, string> Read()
        {
            var path = FilePath;
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Values are written as plain JSON text, unlike Xamarin.Essentials, which encrypts
            // them with the platform key store.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static Task<string> GetAsync(string key)
        {
            lock (sync)
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (sync)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (sync)
            {
                var values = Read();
                if (!values.Remove(key)) return false;
                Write(values);
                return true;
            }
        }

        public static void RemoveAll()
        {
            lock (sync) Write(new Dictionary<string, string>());
        }
    }
}
