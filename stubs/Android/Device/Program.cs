// Stand-in for the phone: starts the app's launcher activity and takes typed user actions.
namespace Android.Device
{
    public static class Program
    {
        public static int Main(string[] args) => 0;
    }
}
