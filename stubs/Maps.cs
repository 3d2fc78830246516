// Stand-in for Xamarin.Forms.Maps (not served by any registry here): a map view that keeps its
// pins and the region it was last moved to, so a text screen can show them. Called members only.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public sealed class MapSpan
    {
        public MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        public Map()
        {
            Pins = new ObservableCollection<Pin>();
        }

        public bool IsShowingUser { get; set; }

        public ObservableCollection<Pin> Pins { get; }

        /// <summary>The region the map was last moved to; null until MoveToRegion is called.</summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }
}
