// Stand-in for Plugin.FirebasePushNotification: the stand-in phone's registration token, made once per phone and
// kept in its storage beside the secure storage.
using System;
using System.IO;
using Android.StandIn;

namespace Plugin.FirebasePushNotification
{
    public interface IFirebasePushNotification { string Token { get; } }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new Device();

        class Device : IFirebasePushNotification
        {
            public string Token
            {
                get
                {
                    var file = Path.Combine(DeviceState.Storage, "firebase-token");
                    if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                    return File.ReadAllText(file);
                }
            }
        }
    }
}
