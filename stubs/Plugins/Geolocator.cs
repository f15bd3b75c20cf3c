// Stand-in for Plugin.Geolocator: the stand-in device's GPS fix (Android.StandIn.DeviceState), absent while the GPS is off.
using System;
using System.Threading.Tasks;
using Android.StandIn;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Device();

        class Device : IGeolocator
        {
            public bool IsGeolocationEnabled => DeviceState.Latitude != null && DeviceState.Longitude != null;

            /// <summary>
            /// The timeout is ignored and the answer comes at once, whereas Plugin.Geolocator waits
            /// up to the timeout for a fix.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
            {
                double? lat = DeviceState.Latitude, lng = DeviceState.Longitude;
                if (lat == null || lng == null) throw new InvalidOperationException("The GPS is off.");
                return Task.FromResult(new Position { Latitude = lat.Value, Longitude = lng.Value });
            }
        }
    }
}
