/*
 * Latitude and longitude of a place, stored as two doubles.
 */
namespace WorkingHours;

sealed class PlacesLocation
{
    public double lat { get; set; }

    public double lng { get; set; }
}
