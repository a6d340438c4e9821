/*
 * Debounces an action: each Reset restarts a one-shot countdown, so the action runs once, delay
 * milliseconds after the last Reset, unless Stop or Dispose comes first. Enabled is cleared when
 * the timer fires, so it reports whether a run is pending.
 */
using System;
using System.Threading;

namespace MeltaRo;
internal sealed class Delayer : IDisposable
{
    #region fields

    private static readonly TimerCallback _cb = s => ((Delayer)s)._OnTick();
    private readonly Action _action;
    private readonly SynchronizationContext _uiContext;
    private readonly int _delay;
    private readonly Timer _timer;
    private bool _enabled = false;

    #endregion
    #region construction

    public Delayer(int delayMillis, Action action, bool callInUiThread = true)
    {
        _delay = delayMillis;
        _action = action;
        // Captured on the constructing thread. If that thread has no context, or callInUiThread is
        // false, the action runs on the timer's thread-pool thread.
        _uiContext = callInUiThread
            ? SynchronizationContext.Current
            : null;
        _timer = new(_cb, this,
            Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
    }

    #endregion
    #region properties

    /// <returns>whether the timer has not fired and not stopped yet</returns>
    public bool Enabled => _enabled;

    #endregion
    #region methods

    public void Reset()
    {
        _enabled = true;
        _timer.FireOnce(_delay);
    }

    public void Stop()
    {
        _enabled = false;
        _timer.Stop();
    }

    public void Dispose()
    {
        _enabled = false;
        _timer.Dispose();
    }

    private void _OnTick()
    {
        _enabled = false;
        if (_uiContext == null)
            _action();
        else
            _uiContext.Post(s => ((Delayer)s)._action(), this);
    }

    #endregion
}
