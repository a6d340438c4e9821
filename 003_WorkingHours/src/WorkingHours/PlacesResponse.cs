/*
 * Holds a place details result and a list of predictions.
 */
using System.Collections.Generic;

namespace WorkingHours;

sealed class PlacesResponse
{
    public DetailsResult result { get; set; }

    public List<Prediction> predictions { get; set; }
}
