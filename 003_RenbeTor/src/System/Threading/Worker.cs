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
                        // Checking disposed here stops the loop even with jobs still queued; their
                        // handles then stay unset.
                        if (pending.Count == 0 || disposed)
                        {
                            // Reset happens under the same lock that Queue uses for Set, so a job
                            // added after this point always wakes the thread again.
                            wakeFlag.Reset();
                            break;
                        }
                        task = pending.Dequeue();
                    }
                    // An exception from a job ends the worker thread, and later jobs never run.
                    task.Action();
                    task.WaitHandle.Set();
                }
            }
        }

        ~Worker()
        {
            Dispose();
        }

        public WaitHandle Queue(MethodInvoker task)
        {
            var handle = new Task {WaitHandle = new ManualResetEvent(false), Action = task};
            lock (pending)
            {
                pending.Enqueue(handle);
                wakeFlag.Set();
            }
            return handle.WaitHandle;
        }

        public WaitHandle Queue(MethodInvoker task, object key)
        {
            var handle = new Task {WaitHandle = new ManualResetEvent(false), Action = task, Key = key};
            lock (pending)
            {
                var existing = pending.ToArray();
                pending.Clear();
                foreach (var item in existing)
                {
                    // Keys are compared by equality, so an equal key, boxed value or string replaces
                    // a waiting job. Replaced jobs never run and their handles are never set.
                    if (!Equals(item.Key, key))
                        pending.Enqueue(item);
                }
                pending.Enqueue(handle);
                wakeFlag.Set();
            }

            return handle.WaitHandle;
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
            disposed = true;
            wakeFlag.Set();
        }
    }
}
