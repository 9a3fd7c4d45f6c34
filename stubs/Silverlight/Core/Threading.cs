// Stands in for the Silverlight 5 runtime (System.Windows.Threading): one UI thread whose queue the
// host program (or a test) pumps; a SynchronizationContext posts into it, as in Silverlight.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation
    {
        internal DispatcherOperation(Delegate method, object[] args) { Method = method; Args = args; }
        internal Delegate Method { get; private set; }
        internal object[] Args { get; private set; }
    }

    public sealed class Dispatcher
    {
        private static readonly Dispatcher TheDispatcher = new Dispatcher();
        private readonly Queue<DispatcherOperation> _queue = new Queue<DispatcherOperation>();
        private int _threadId;

        internal static Dispatcher Current { get { return TheDispatcher; } }

        /// <summary>True on the UI thread, or while no thread has pumped the queue yet.</summary>
        public bool CheckAccess() { return _threadId == 0 || _threadId == Environment.CurrentManagedThreadId; }

        public DispatcherOperation BeginInvoke(Action a) { return BeginInvoke((Delegate)a); }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            var operation = new DispatcherOperation(d, args);
            lock (_queue) { _queue.Enqueue(operation); Monitor.PulseAll(_queue); }
            return operation;
        }

        /// <summary>Runs what is queued, making the calling thread the UI thread (host and tests only).</summary>
        public void ProcessQueue()
        {
            _threadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            DispatcherTimer.QueueDueTicks(this);
            while (true)
            {
                DispatcherOperation next;
                lock (_queue)
                {
                    if (_queue.Count == 0) return;
                    next = _queue.Dequeue();
                }
                next.Method.DynamicInvoke(next.Args);
            }
        }

        /// <summary>Waits until something is queued or the timeout passes, then runs the queue (host and tests only).</summary>
        public bool WaitAndProcess(TimeSpan timeout)
        {
            lock (_queue)
            {
                if (_queue.Count == 0 && !Monitor.Wait(_queue, timeout)) return false;
            }
            ProcessQueue();
            return true;
        }
    }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { _dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) { _dispatcher.BeginInvoke(d, state); }
        public override void Send(SendOrPostCallback d, object state) { d(state); }
        public override SynchronizationContext CreateCopy() { return this; }
    }
}
