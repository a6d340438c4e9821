/*
 * Holds one chart data point as an immutable float value.
 */
namespace WorkingHours;

sealed class ChartEntry
{
    public ChartEntry(float value)
    {
        Value = value;
    }

    public float Value { get; }
}
