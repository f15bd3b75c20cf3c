// Stand-in for the phone: starts the app's launcher activity and takes typed user actions (Android.Device.DeviceHost).
namespace Android.Device
{
    public static class Program
    {
        public static int Main(string[] args) => DeviceHost.Run(args, System.Console.In, System.Console.Out);
    }
}
