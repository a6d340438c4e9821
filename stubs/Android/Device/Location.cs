// The device's place and the maps on its screen: the user goes somewhere (location LAT LON; the
// location listeners and the geofences hear of it) and taps a map at a place (maptap LAT LON); the
// screen prints a map's markers and circles, one a line.
using System.Globalization;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace Device
{
    public static partial class Device
    {
        static double Degrees(string text, double limit) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && Math.Abs(d) <= limit
            ? d : throw new CommandException($"not a {(limit == 90 ? "latitude" : "longitude")}: " + text);

        /// <summary>The user goes to a place: the device's location is there.</summary>
        static void GoTo(string latitude, string longitude)
        {
            double lat = Degrees(latitude, 90), lon = Degrees(longitude, 180);
            SetLocation(lat, lon);
            Print(FormattableString.Invariant($"location: {lat},{lon}"));
        }

        /// <summary>The user taps the map on the screen at a place.</summary>
        static void TapMap(string latitude, string longitude)
        {
            var point = new LatLng(Degrees(latitude, 90), Degrees(longitude, 180));
            OnMain(() => (FirstOf<MapView>(Top?.Window.DecorView)?.Fragment?.Map ?? throw new CommandException("no map is on the screen")).Click(point));
        }

        /// <summary>A map's markers and circles as screen lines.</summary>
        static string MapText(MapView view, string indent)
        {
            if (view.Fragment?.Map is not { } map)
                return "";
            return string.Concat(map.Markers.Select(m => FormattableString.Invariant($"{indent}-: Marker {m.Position.Latitude:0.######},{m.Position.Longitude:0.######}\n"))
                .Concat(map.Circles.Select(c => FormattableString.Invariant($"{indent}-: Circle {c.Center.Latitude:0.######},{c.Center.Longitude:0.######} {c.Radius:0.#} m\n"))));
        }
    }
}
