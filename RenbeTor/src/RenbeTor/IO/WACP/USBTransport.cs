/*
 * Attaches a native USB transport to a WACP stack on Start, keeping its handle, and disconnects it
 * on Stop.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// WACP stack transport over USB link.
	/// </summary>
	public class USBTransport : Transport
	{
		IntPtr hTransport = IntPtr.Zero;
		
		internal override void Start(WACPStack stack)
		{
			base.Start(stack);

            hTransport = StartTransport(stack.hStack, Externs.STACK_TYPE.USB, TimeSpan.FromSeconds(1), "");
		}

		internal override void Stop()
		{
			// A zero handle means the transport was never started or was already stopped, so a
			// second Stop throws.
			if (hTransport == IntPtr.Zero)
				throw new InvalidOperationException("Transport is already stopped.");
			if (!Externs.Disconnect(Stack.hStack, hTransport))
				throw new IOException("Unable to stop transport.");
			hTransport = IntPtr.Zero;

			base.Stop();
		}
	}
}
