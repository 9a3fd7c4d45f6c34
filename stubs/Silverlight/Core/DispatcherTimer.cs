// Stands in for the Silverlight 5 runtime (System.Windows.Threading.DispatcherTimer): each time the
// host pumps the dispatcher queue, a running timer whose interval has passed queues its Tick.
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> Running = new List<DispatcherTimer>();
        private DateTime _due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            _due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            lock (Running) if (!Running.Contains(this)) Running.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            lock (Running) Running.Remove(this);
        }

        /// <summary>Queues the Tick of each running timer that is due (the dispatcher calls it as it pumps).</summary>
        internal static void QueueDueTicks(Dispatcher dispatcher)
        {
            DateTime now = DateTime.UtcNow;
            lock (Running)
            {
                foreach (var timer in Running)
                {
                    if (timer._due > now) continue;
                    timer._due = now + timer.Interval;
                    dispatcher.BeginInvoke(new Action(timer.RaiseTick));
                }
            }
        }

        private void RaiseTick()
        {
            var handler = Tick;
            if (IsEnabled && handler != null) handler(this, EventArgs.Empty);
        }
    }
}
