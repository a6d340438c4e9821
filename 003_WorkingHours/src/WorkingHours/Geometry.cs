/*
 * Holds the location part of a place's geometry data.
 */
namespace WorkingHours;

sealed class Geometry
{
    public PlacesLocation location { get; set; }
}
