using System;

namespace RenbeTor.IO.WACP
{
    /// <summary>
    /// VirtualChannelStack is a special-purpose WACPStack which uses a virtual channel transport for accessing an asset monitor which is connected to the Management PC through a Spot Monitor's virtual channel.
    /// </summary>
    [Obsolete("VirtualChannelStack is obsolete.  Create a WACPStack instead, and use .AddTransport(new VirtualChannelTransport()) instead of .Start()")]
    public class VirtualChannelStack : WACPStack
    {
		/// <summary>
		/// The transport is created once in the constructor and reused by every call to Start.
		/// </summary>
		Transport t;

        /// <summary>
        /// Creates a VirtualChannelStack object and its virtual channel transport.
        /// </summary>
        public VirtualChannelStack()
        {
			t = new VirtualChannelTransport();
        }

        /// <summary>
        /// Starts WACP communications by adding the virtual channel transport to the stack.
        /// </summary>
        public override void Start()
        {
			// Start only adds the transport; calling it twice adds the same transport object
			// again.
			AddTransport(t);
        }
    }
}
