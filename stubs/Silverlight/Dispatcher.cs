// Stand-in for Silverlight 4's UI thread (System.Windows.Threading): one thread with a queue that
// BeginInvoke, DispatcherTimer and the SynchronizationContext post to. An exception thrown by work
// on that thread goes to Application.UnhandledException, as in Silverlight.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private Thread thread;
        private volatile bool stopped;
        internal int operations;

        /// <summary>The one UI thread's dispatcher.</summary>
        public static Dispatcher Main { get; private set; } = new Dispatcher();

        /// <summary>Makes a fresh UI thread's dispatcher: the calling thread becomes the UI thread.</summary>
        public static Dispatcher Reset()
        {
            Main = new Dispatcher();
            Main.thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Main));
            return Main;
        }

        internal readonly System.Collections.Generic.List<DispatcherTimer> timers = new System.Collections.Generic.List<DispatcherTimer>();

        /// <summary>The host's clock: how much time has passed for the timers.</summary>
        public TimeSpan Clock { get; private set; }

        public bool IsStopped { get { return stopped; } }

        /// <summary>Moves the clock on to the next timer due by until and runs its tick; false when none is due.</summary>
        public bool TickNext(TimeSpan until)
        {
            DispatcherTimer next = null;
            foreach (DispatcherTimer timer in timers)
            {
                if (timer.Due <= until && (next == null || timer.Due < next.Due)) next = timer;
            }
            if (next == null)
            {
                Clock = until;
                return false;
            }
            Clock = next.Due;
            next.Due += next.Step;
            Run(next.RaiseTick);
            return true;
        }

        public bool CheckAccess() { return thread == null || thread == Thread.CurrentThread; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            queue.Add(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            queue.Add(() => d.DynamicInvoke(args));
            return new DispatcherOperation();
        }

        internal void Stop()
        {
            stopped = true;
            queue.Add(() => { });
        }

        /// <summary>Runs queued work until the queue is empty (or the timeout passes with nothing to do); busy while a BackgroundWorker runs.</summary>
        public bool RunPending(TimeSpan wait)
        {
            bool ran = false;
            while (queue.TryTake(out Action action, ran ? TimeSpan.Zero : wait))
            {
                ran = true;
                Run(action);
            }
            return ran || operations > 0;
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Exception inner = ex is System.Reflection.TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(inner)) throw;
            }
        }
    }

    public class DispatcherOperation { }

    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

        public override void Post(SendOrPostCallback d, object state) { dispatcher.BeginInvoke(() => d(state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (dispatcher.CheckAccess()) d(state);
            else
            {
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    dispatcher.BeginInvoke(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }

        public override void OperationStarted() { Interlocked.Increment(ref dispatcher.operations); }

        public override void OperationCompleted() { Interlocked.Decrement(ref dispatcher.operations); }
    }

    /// <summary>Ticks on the UI thread as the host's clock passes (the launcher's wait), so timed play is repeatable.</summary>
    public class DispatcherTimer
    {
        private Dispatcher dispatcher;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return dispatcher != null; } }
        internal TimeSpan Due { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            if (dispatcher != null) return;
            dispatcher = Dispatcher.Main;
            Due = dispatcher.Clock + Step;
            dispatcher.timers.Add(this);
        }

        public void Stop()
        {
            dispatcher?.timers.Remove(this);
            dispatcher = null;
        }

        internal TimeSpan Step { get { return Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1); } }

        internal void RaiseTick() { Tick?.Invoke(this, EventArgs.Empty); }
    }
}
