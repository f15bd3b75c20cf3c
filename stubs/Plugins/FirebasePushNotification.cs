// Stand-in for Plugin.FirebasePushNotification: the stand-in device has no Firebase registration, so no token.
namespace Plugin.FirebasePushNotification
{
    public interface IFirebasePushNotification { string Token { get; } }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new Device();
        class Device : IFirebasePushNotification { public string Token => null; }
    }
}
