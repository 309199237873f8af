// Stand-in for Xam.Plugin.Geolocator (CrossGeolocator.Current : IGeolocator): the stand-in device's
// position is the setting DALVINOR_DEVICE_POSITION, "latitude,longitude" (e.g. "41.97,-87.90");
// while it is unset the device has no fix, and GetPositionAsync fails with PositionUnavailable.
// Starting to listen reports the current position at once, when there is one.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;

        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error) => Error = error;

        public GeolocationError Error { get; }
    }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new DeviceGeolocator();
    }

    class DeviceGeolocator : IGeolocator
    {
        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening { get; private set; }
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;
        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var position = DevicePosition();
            if (position == null)
                throw new GeolocationException(GeolocationError.PositionUnavailable);
            return Task.FromResult(position);
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            IsListening = true;
            var position = DevicePosition();
            if (position != null)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        static Position DevicePosition()
        {
            var setting = Environment.GetEnvironmentVariable("DALVINOR_DEVICE_POSITION");
            if (string.IsNullOrWhiteSpace(setting))
                return null;
            var parts = setting.Split(',');
            return new Position(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }
}
