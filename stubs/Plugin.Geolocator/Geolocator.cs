// Stand-in for Xam.Plugin.Geolocator (no registry here serves it): the phone's GPS, to which the platform reports.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }

    public class Geolocator
    {
        public bool IsListening { get; private set; }
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// All four arguments are ignored and listening always starts; the real plugin starts the
        /// device's location updates according to them, and that can fail.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading, ListenerSettings listenerSettings) =>
            Task.FromResult(IsListening = true);

        public Task<bool> StopListeningAsync() => Task.FromResult(!(IsListening = false));

        public void ReportPosition(double latitude, double longitude)
        {
            if (IsListening) PositionChanged?.Invoke(this, new PositionEventArgs { Position = new Position { Latitude = latitude, Longitude = longitude } });
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public enum ActivityType { AutomotiveNavigation }

    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }
        public bool AllowBackgroundUpdates { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
        public bool ListenForSignificantChanges { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public Position Position { get; set; }
    }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
