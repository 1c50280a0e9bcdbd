using System;

#pragma warning disable 1591

namespace RenbeTor.IO.WACP
{
    //Allow obsolete interfaces because we know they're obsolete
    #pragma warning  disable 618

    /// <summary>
    /// A WACPStack that already includes USB transport. This class is obsolete. Use WACPStack and USBTransport instead.
    /// </summary>
    [Obsolete("USBStack is obsolete.  Create a WACPStack instead, and use .AddTransport(new USBTransport()) instead of .Start()")]
    public class USBStack : WACPStack
    {
        /// <summary>
        /// Created once in the constructor and reused on every Start.
        /// </summary>
        Transport t;

        /// <summary>
        /// Creates the stack with a USB transport.
        /// </summary>
        public USBStack()
        {
            // Creating the transport here does not start it; that happens in AddTransport.
            t = new USBTransport();
        }

        /// <summary>
        /// Adds the USB transport to the stack.
        /// </summary>
        public override void Start()
        {
            // Calling Start twice adds the same transport instance a second time.
            this.AddTransport(t);
        }
    }
}
