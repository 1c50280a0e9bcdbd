using System;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace System.Threading {

    /// <summary>
    /// Wait handle that a timer signals on expiry; waiters then read Triggered to tell timeout from
    /// an ordinary Set().
    /// </summary>
    public class WatchDog : EventWaitHandle {
        /// <summary>
        /// Volatile because it is written on the timer's thread-pool thread and read by waiting
        /// threads.
        /// </summary>
        private volatile bool triggered;

        /// <summary>  Whether the event has triggered (the watchdog has barked).
        /// This can be set by anyone, in the event that something separate from this watchdog
        /// class has a reason to make people aware that an event has occurred and that event
        /// can be converted into a watchdog status.
        /// 
        /// For example, if a protocol message comes in that says a particular file transfer aborted
        /// with an error, and a thread is waiting on that file transfer to complete, you can then
        /// notify the WatchDog that it triggered an alert condition. If that thread was not notified,
        /// it would sit around until its watchdog time expired even though everybody else already knew
        /// that the process was aborted. By exposing this Triggered property and allowing it to be
        /// set, it becomes possible for the WatchDog to serve this purpose.
        /// 
        /// This differs from the Set() method, which will anonymously signal a waiting thread that
        /// an event has occurred. Therefore the waiting thread should still check Triggered to find
        /// out why they were notified.
        /// </summary>
        public bool Triggered {
            get { return triggered; }
            set { triggered = value; }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so Bark
        /// handlers must marshal any UI work themselves.
        /// </summary>
        private readonly System.Timers.Timer woofTimer = new System.Timers.Timer();

        public event MethodInvoker Bark;

        public WatchDog() : this(false, EventResetMode.ManualReset) {}

        /// <summary> Constructor for a WatchDog. The default event type will be ManualReset
        /// so that multiple people can await notification of the watchdog status.
        /// </summary>
        public WatchDog(bool initialState) : this(initialState, EventResetMode.ManualReset) {}

        /// <summary>Constructor for a watchdog.</summary>
        public WatchDog(bool initialState, EventResetMode mode) : base(initialState, mode) {
            // One-shot: the timer fires once per Start unless restarted.
            woofTimer.AutoReset = false;
            woofTimer.Elapsed += WoofTimerElapsed;
        }

        private void WoofTimerElapsed(object sender, ElapsedEventArgs e) {
            // Triggered is set before Set() so a thread woken by the signal already sees the
            // timeout flag.
            Triggered = true;
            Set();
            // A local copy of the delegate, so unsubscribing between the null check and the call
            // cannot cause a NullReferenceException.
            MethodInvoker bark = Bark;
            if (bark != null) {
                bark();
            }
        }

        /// <summary>
        /// Cause the watchdog to being waiting for the specified timespan. If the handle is to
        /// be reused, Set() should be called before Start() is called, or otherwise two threads
        /// might wind up competing for the same Reset() call and one of them runs a risk of blocking
        /// forever.
        /// </summary>
        /// <param name="timespan"></param>
        public void Start(TimeSpan timespan) {
            // Cleared before starting so a prior timeout is not misread by this round's waiters;
            // the handle itself is not reset here.
            Triggered = false;
            woofTimer.AutoReset = true;
            // Interval must be greater than zero; a zero or negative timespan makes the setter
            // throw ArgumentException.
            woofTimer.Interval = timespan.TotalMilliseconds;
            woofTimer.AutoReset = false;
            woofTimer.Start();
        }

        /// <summary>
        /// Cancel the watchdog by stopping the timer.
        /// </summary>
        public void Stop() {
            woofTimer.Stop();
        }

        /// <summary>
        /// Let the watchdog know that a method is alive and the expected completion time should be
        /// delayed.
        /// </summary>
        public void Pet() {
            // Only an already running timer is restarted, so Pet() after expiry or Stop() never
            // re-arms it.
            if (!woofTimer.Enabled)
                return;

            // Stop then Start restarts the full interval from now, for example, 5 s after this
            // call.
            woofTimer.Stop();
            woofTimer.Start();
        }

        /// <summary>
        /// The timer goes with the handle, so it can no longer signal a closed handle.
        /// </summary>
        protected override void Dispose(bool explicitDisposing) {
            if (explicitDisposing)
                woofTimer.Dispose();
            base.Dispose(explicitDisposing);
        }
    }
}
