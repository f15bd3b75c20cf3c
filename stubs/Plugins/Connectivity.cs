// Stand-in for Plugin.Connectivity: reports the stand-in device's network (Android.StandIn.DeviceState).
using Android.StandIn;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Unlike Plugin.Connectivity, offers only IsConnected, with no change events.
    /// </summary>
    public interface IConnectivity { bool IsConnected { get; } }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.IConnectivity Current { get; } = new Device();
        class Device : Abstractions.IConnectivity { public bool IsConnected => DeviceState.NetworkOn; }
    }
}
