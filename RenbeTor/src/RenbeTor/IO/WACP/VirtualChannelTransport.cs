using System;
using System.IO;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// WACP stack transport over a virtual channel.
	/// </summary>
	public class VirtualChannelTransport : Transport
	{
		IntPtr hTransport = IntPtr.Zero;

		internal override void Start(WACPStack stack)
		{
			base.Start(stack);

			// No connection string is passed here. The 1 second timeout reaches Listen as 1000 ms.
			hTransport = StartTransport(stack.hStack, Externs.STACK_TYPE.VIRTUAL_CHANNEL, TimeSpan.FromSeconds(1), "");
		}

		internal override void Stop()
		{
			if (hTransport == IntPtr.Zero)
				throw new InvalidOperationException("Transport is already stopped.");
			if (!Externs.Disconnect(Stack.hStack, hTransport))
				throw new IOException("Unable to stop transport.");
			hTransport = IntPtr.Zero;

			base.Stop();
		}
	}
}
