/*
 * Drives scheduled logging from a one-second timer. On each tick the signal time is compared with
 * NextStart and then with NextStop, and the matching event is raised. Each due time is then moved
 * on according to Repeat. StartTimer must run before StopTimer, since the timer is only created
 * there. The timer is not serialized, so it is rebuilt after deserialization. Handlers run on a
 * timer thread, not on the caller's thread.
 */
using System;
using Microsoft.Practices.CompositeUI.Utility;
using System.Timers;

namespace GalnoNex.Infrastructure.Interface
{
    [Serializable]
    public class LogSchedule
    {
        public event EventHandler<DataEventArgs<ElapsedEventArgs>> StartLogging;
        public event EventHandler<DataEventArgs<ElapsedEventArgs>> StopLogging;

        [NonSerialized]
        private System.Timers.Timer _timer;
        private DateTime _nextStart;
        public DateTime NextStart
        {
            get { return _nextStart; }
            set { _nextStart = value; }
        }
        private DateTime _nextStop;
        public DateTime NextStop
        {
            get { return _nextStop; }
            set { _nextStop = value; }
        }

        private SchedRepeat _repeat;
        public SchedRepeat Repeat
        {
            get { return _repeat; }
            set { _repeat = value; }
        }

        private bool _runLate;
        public bool RunLate
        {
            get { return _runLate; }
            set { _runLate = value; }
        }

        public bool dateModified = false;

        public LogSchedule() { }

        /// <summary>
        /// With RunLate off, a start more than 30 seconds late is skipped: NextStart still
        /// advances, but no event is raised. For example, with NextStart at 08:00:00, a tick at
        /// 08:00:45 skips the start. Start is checked before stop, so if both are due on one tick,
        /// StartLogging is raised before StopLogging.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (e.SignalTime >= _nextStart)
            {
                if (!_runLate && e.SignalTime >= _nextStart.AddSeconds(30))
                    UpdateStart();
                else
                {
                    if (StartLogging != null)
                        StartLogging(this, new DataEventArgs<ElapsedEventArgs>(e));

                    UpdateStart();
                }
            }

            if (e.SignalTime >= _nextStop)
            {
                if (StopLogging != null)
                    StopLogging(this, new DataEventArgs<ElapsedEventArgs>(e));

                UpdateStop();
            }
        }

        public void StartTimer()
        {
            if (_timer == null)
            {
                // Ticks every 1000 ms, so due times are hit within about a second.
                _timer = new Timer(1000); //one second
                _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            }
            _timer.Start();
        }

        public void StopTimer()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Monthly uses AddMonths, which clamps to the month's last day. For example, 31 January
        /// becomes 28 or 29 February and stays on that day afterwards. With no repeat, the start
        /// moves ten minutes earlier and dateModified is set.
        /// </summary>
        public void UpdateStart()
        {
            if (_repeat == SchedRepeat.None)
            {
                _nextStart = _nextStart.Subtract(new TimeSpan(0, 10,0));
                dateModified = true;
            }
            else if (_repeat == SchedRepeat.Daily)
                _nextStart = _nextStart.AddDays(1);
            else if (_repeat == SchedRepeat.Weekly)
                _nextStart = _nextStart.AddDays(7);
            else if (_repeat == SchedRepeat.Monthly)
                _nextStart = _nextStart.AddMonths(1);
        }

        /// <summary>
        /// With no repeat, stopping the timer ends all further start and stop checks.
        /// </summary>
        public void UpdateStop()
        {
            if (_repeat == SchedRepeat.None) //stop logging all together
                _timer.Stop();
            else if (_repeat == SchedRepeat.Daily)
                _nextStop = _nextStop.AddDays(1);
            else if (_repeat == SchedRepeat.Weekly)
                _nextStop = _nextStop.AddDays(7);
            else if (_repeat == SchedRepeat.Monthly)
                _nextStop = _nextStop.AddMonths(1);
        }
    }
}
