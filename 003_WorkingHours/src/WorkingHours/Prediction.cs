/*
 * Holds a prediction's description text and the ID of its place.
 */
namespace WorkingHours;

sealed class Prediction
{
    public string description { get; set; }

    public string place_id { get; set; }
}
