/*
 * Each helper calls Timer.Change: Timeout.Infinite as the period means one shot, and as the due
 * time too it means stopped.
 */
using System.Threading;

namespace MeltaRo;
public static class TimerExtensions
{
    public static void StartPeriodic(this Timer t, int millis, int? due = null)
        => t.Change(due ?? millis, millis);

    public static void FireOnce(this Timer t, int dueMillis)
        => t.Change(dueMillis, Timeout.Infinite);

    public static void Stop(this Timer t) => t.Change(Timeout.Infinite, Timeout.Infinite);
}
