using System;

#pragma warning disable 1591

namespace RenbeTor.IO.WACP
{
    /// <summary>
    /// Implements a transport that bypasses hardware device layer and accesses the local directly (CVSM6000).
    /// </summary>
    public class LocalDataTransport : Transport
    {

        /// <summary>
        /// Zero means stopped; Stop checks this.
        /// </summary>
        private IntPtr hTransport;
        /// <summary>
        /// The connection string for a local-device connection.
        /// </summary>
        String connString = "Local";

        /// <summary>
        /// Static, so it allows only one local transport per process on the CVSM6000 path.
        /// </summary>
        static bool exists = false;

        /// <summary>
        /// Once set to true this is never reset, and it is shared by all instances.
        /// </summary>
        static bool cvsm = false;

        /// <summary>
        /// The HOST_NAME environment variable selects a local-device connection or a USB
        /// connection.
        /// </summary>
        internal override void Start(WACPStack stack)
        {
            // Read again on every Start.
            string hostName = Environment.GetEnvironmentVariable("HOST_NAME");
            
            if ((hostName != null) && (hostName == "CVSM6000" ))
            {
                // Only this host name enables the local path.
                cvsm = true;
            }

            if (cvsm)
            {
                // Only one local transport may exist in the process at a time; a second
                // instance throws before it is started.
                if (exists == true)
                {
                    throw new InvalidOperationException("Local Data Transport already created");
                }

                base.Start(stack);

                // The timeout is 5000 milliseconds.
                hTransport = Externs.Connect(stack.hStack, 5000, Externs.STACK_TYPE.LOCAL_DEVICE, this.connString);

                // Cleared again in Stop.
                exists = true;
            }
            else
            {
                // Elsewhere the transport falls back to USB.
                base.Start(stack);

                // Uses a one-second timeout and an empty connection string.
                hTransport = StartTransport(stack.hStack, Externs.STACK_TYPE.USB, new TimeSpan(0,0,1), "");
            }
        }

        /// <summary>
        /// Stop may be called only after a successful Start.
        /// </summary>
        internal override void Stop()
        {
            // Calling Stop twice throws.
            if (this.hTransport == IntPtr.Zero)
                throw new InvalidOperationException("Transport is already stopped.");

            // The local path ends its connection, whatever the result, and clears the
            // single-instance flag.
            if (cvsm)
            {
                Externs.Disconnect(Stack.hStack, this.hTransport);
                // Clearing the flag lets a new local transport be started.
                exists = false;
            }
            else
            {
                // A Disconnect failure throws before the handle is cleared, so the transport stays
                // marked as running.
                if (Externs.Disconnect(Stack.hStack, this.hTransport) == false)
                    throw new System.IO.IOException("Unable to stop transport.");
            }
            // The handle is cleared before base.Stop runs.
            this.hTransport = IntPtr.Zero;
            // Runs last, after the native side has been released.
            base.Stop();
        }
    }
}
