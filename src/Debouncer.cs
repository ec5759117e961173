using System;

namespace solrarel
{
    /// <summary>
    /// Throttles a repeated action: IsReady is true only when at least the interval has passed
    /// since the previous call, or once after a delay set by EnableAfter.
    /// </summary>
    class Debouncer
    {
        private TimeSpan _interval;

        private DateTime _lastCheck = DateTime.MinValue;

        private DateTime? _delayOkTime = null;

        public Debouncer(TimeSpan interval)
        {

            this._interval = interval;
        }

        public bool IsReady()
        {
            lock (this)
            {
                DateTime now = DateTime.Now;

                // If the debouncer is delayed until some time in the future, return true
                // if the current time has passed the delay time.Also clear the delay so
                // that future calls return to normal operation.
                if (_delayOkTime != null)
                {
                    Boolean retval = (now >= _delayOkTime.Value);
                    // The delay is one-shot: once it has passed, later calls go back to interval
                    // checks, measured from the last non-delayed call.
                    if (retval)
                    {
                        this._delayOkTime = null;
                    }

                    return retval;
                }
                else
                {
                    TimeSpan diff = now - this._lastCheck;
                    // Every call resets the clock, so calls spaced closer than the interval keep
                    // returning false.
                    this._lastCheck = now;
                    return diff >= _interval;
                }
            }
        }

        public void EnableAfter(TimeSpan delay)
        {
            // A zero or negative delay is ignored and leaves any pending delay in place.
            if(delay.TotalSeconds > 0)
            {
                this._delayOkTime = DateTime.Now + delay;
            }
        }
    }
}
