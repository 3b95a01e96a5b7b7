/*
 * Wraps System.Timers.Timer to run an action repeatedly, either at a fixed interval or daily at a
 * set hour. An abort check can skip any tick. After every tick the interval is set back to the
 * repeating period.
 */
using System;
using System.Timers;

namespace APX_Service.Utils
{
    public class TimerUtil
    {
        private readonly System.Timers.Timer _timer;
        private readonly Action _action;
        private readonly Func<bool> _abort;
        private readonly DateTime _scheduledTime;
        private double _interval;

        public TimerUtil(int scheduledtime, Action actionToTrigger, Func<bool> abort = null)
        {
            _timer = new System.Timers.Timer();
            _action = actionToTrigger;
            _abort = abort;            
            // This is always the given hour of tomorrow. Built at 22:00 with 2, the first tick
            // comes after 4 hours, at 02:00; built at 10:00 with 2, it comes after 16 hours.
            _scheduledTime = DateTime.Today.AddDays(1).AddHours(scheduledtime);
            _timer.Enabled = true;
            _timer.Interval = _scheduledTime.Subtract(DateTime.Now).TotalSeconds * 1000;
            // After the first tick, ResetTimer switches the timer to this 24-hour period.
            _interval = GetInterval(1, TimeInterval.Days);
            _timer.Elapsed += Timer_Elapsed;
        }

        public TimerUtil(int interval, TimeInterval timeInterval, Action actionToTrigger, Func<bool> abort = null)
        {
            _timer = new System.Timers.Timer();
            _action = actionToTrigger;
            _abort = abort;            
            _timer.Enabled = true;
            _interval = GetInterval(interval, timeInterval);
            _timer.Interval = _interval;
            _timer.Elapsed += Timer_Elapsed;
        }

        public void Disable()
        {
            _timer.Enabled = false;
        }

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // An abort only skips this tick; the timer keeps running.
                if (_abort != null && _abort.Invoke())
                {
                    return;
                }

                _action.Invoke();
            }
            finally
            {
                ResetTimer();
            }
        }

        private void ResetTimer()
        {
            // The values differ only after the first tick of the daily constructor. Skipping an
            // unchanged assignment avoids restarting the countdown.
            if (_timer.Interval != _interval)
            {
                _timer.Interval = _interval;
            }
        }

        double GetInterval(int interval, TimeInterval timeInterval)
        {
            switch (timeInterval)
            {
                case TimeInterval.Minutes:
                    return interval * 60 * 1000;

                case TimeInterval.Hours:
                    return interval * 60 * 60 * 1000;

                // The product is computed in int before widening to double, so Days stays in range
                // only up to 24, since 24 × 86,400,000 = 2,073,600,000 ms.
                case TimeInterval.Days:
                    return interval * 24 * 60 * 60 * 1000;

                default:
                    // Any other unit yields 0, which Timer.Interval rejects with an
                    // ArgumentException.
                    return 0;
            }
        }
    }
}
