using System.Collections.Generic;
using System.Windows.Forms;


namespace System.Threading
{
    public class Worker : IDisposable
    {
        readonly Thread workerThread;
        readonly Queue<Task> pending = new Queue<Task>();
        readonly ManualResetEvent wakeFlag = new ManualResetEvent(false);
        bool disposed;

        public Worker()
        {
            workerThread = new Thread(DoWork);
            
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        void DoWork()
        {
            while (!disposed)
            {
                wakeFlag.WaitOne();
                while (true)
                {
                    Task task;
                    lock (pending)
                    {
                        // Checking disposed here stops the loop even with jobs still queued; they
                        // never run, and their handles are set as the thread ends.
                        if (pending.Count == 0 || disposed)
                        {
                            // Reset happens under the same lock that Queue uses for Set, so a job
                            // added after this point always wakes the thread again.
                            wakeFlag.Reset();
                            break;
                        }
                        task = pending.Dequeue();
                    }
                    // An exception from a job ends only that job: its handle is still set and
                    // the later jobs run.
                    try
                    {
                        task.Action();
                    }
                    catch (Exception)
                    {
                    }
                    task.WaitHandle.Set();
                }
            }
            lock (pending)
            {
                foreach (var task in pending)
                    task.WaitHandle.Set();
                pending.Clear();
                wakeFlag.Close();
            }
        }

        ~Worker()
        {
            Dispose();
        }

        public WaitHandle Queue(MethodInvoker task)
        {
            var job = new Task {WaitHandle = new ManualResetEvent(false), Action = task};
            lock (pending)
            {
                pending.Enqueue(job);
                wakeFlag.Set();
            }
            return job.WaitHandle;
        }

        public WaitHandle Queue(MethodInvoker task, object key)
        {
            var job = new Task {WaitHandle = new ManualResetEvent(false), Action = task, Key = key};
            lock (pending)
            {
                var existing = pending.ToArray();
                pending.Clear();
                foreach (var item in existing)
                {
                    // Keys are compared by equality, so an equal key, boxed value or string replaces
                    // a waiting job. Replaced jobs never run; their handles are set at once.
                    if (!Equals(item.Key, key))
                        pending.Enqueue(item);
                    else
                        item.WaitHandle.Set();
                }
                pending.Enqueue(job);
                wakeFlag.Set();
            }

            return job.WaitHandle;
        }

        public WaitHandle Queue(Delegate task, params object[] args)
        {
            // DynamicInvoke wraps exceptions from the delegate in TargetInvocationException.
            return Queue(() => task.DynamicInvoke(args));
        }

        struct Task
        {
            public object Key;
            public MethodInvoker Action;
            public ManualResetEvent WaitHandle;
        }

        public void Dispose()
        {
            // The worker thread closes the wake event as it ends; a second Dispose finds it ended.
            lock (pending)
            {
                if (disposed)
                    return;
                disposed = true;
                wakeFlag.Set();
            }
            GC.SuppressFinalize(this);
        }
    }
}
