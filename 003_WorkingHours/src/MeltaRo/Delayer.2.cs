using System.Timers;

namespace MeltaRo
{
    /// <summary>
    /// Adds no members, so Elapsed still fires on thread-pool threads.
    /// </summary>
    internal sealed class Delayer : System.Timers.Timer
    {
    }
}
