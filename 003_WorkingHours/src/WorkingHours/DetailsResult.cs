/*
 * Wraps the geometry part of a place details result.
 */
namespace WorkingHours;

sealed class DetailsResult
{
    public Geometry geometry { get; set; }
}
