// Stand-in for the Xamarin.Essentials package (1.8.1): SecureStorage, as a plain JSON file
// $HOME/.local/share/securestorage.json (not encrypted: this machine has no key store).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "securestorage.json");

        /// <summary>The stored value, or null when the key has none.</summary>
        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                // An empty or blank key is stored and read like any other here; Xamarin.Essentials
                // rejects such keys with ArgumentNullException.
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var values = Read();
                values[key] = value ?? throw new ArgumentNullException(nameof(value));
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Read();
                var removed = values.Remove(key);
                Write(values);
                return removed;
            }
        }

        private static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        private static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
