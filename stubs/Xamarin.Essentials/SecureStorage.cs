// Stand-in for Xamarin.Essentials.SecureStorage: the phone's keystore is a file in the stand-in phone's storage
// (the device's --data folder), so the values outlive a restart of the device.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.StandIn;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static string File => Path.Combine(DeviceState.Storage, "securestorage.json");

        static Dictionary<string, string> Read() => System.IO.File.Exists(File)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();

        /// <summary>The value stored under the key, or null.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Read();
            values[key] = value;
            System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(values));
            return Task.CompletedTask;
        }

        public static void RemoveAll() => System.IO.File.Delete(File);
    }
}
