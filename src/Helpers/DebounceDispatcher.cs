/*
 * Delays an action until calls stop arriving for the interval, then runs it once with the last
 * parameter passed.
 */
using System;
using System.Threading;

namespace alraBex.Helpers
{
    public class DebounceDispatcher
    {
        private Timer _timer;
        private object _params;

        public void Debounce(int interval, Action<object> action, object param = null)
        {
            if (_timer == null)
            {
                _params = param;
                _timer = new Timer(p =>
                   {
                       // Parks the one-shot timer so it stays idle until the next Debounce
                       // restarts it.
                       _timer.Change(Timeout.Infinite, Timeout.Infinite);
                       action.Invoke(_params);
                   }, null, interval, Timeout.Infinite);
            }
            else
            {
                _params = param;
                // Restarting pushes the deadline back. The action passed on this call is not used,
                // because the timer keeps the action from the first call.
                _timer.Change(interval, Timeout.Infinite);
            }
        }
    }
}
