using System;
using System.Threading;
using System.Net;
using System.IO;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// WACP running over UDP/IP
	/// </summary>
	public class UDPTransport : Transport
	{
		/// <summary>
		/// Default port UDP port to listen on, 281.
		/// </summary>
		public const int DefaultPort = 281;

		IntPtr hTransport = IntPtr.Zero;
		string connString;
		static int connectionCount;

		/// <summary>
		/// Creates a new UDPTransport object that listens on all available adapters.
		/// </summary>
		public UDPTransport() : this(IPAddress.Any) { }

		/// <summary>
		/// Creates a new UDPTransport object that listens on a specific address interface.
		/// </summary>
		/// <param name="addr">Address to listen on.</param>
		public UDPTransport(IPAddress addr)	: this(new IPEndPoint(addr, DefaultPort)) { }

		/// <summary>
		/// Creates a new UDPTransport object that listens on a specific port on a specific interface.
		/// </summary>
		/// <param name="listenAddress">Address and port to listen on.</param>
		public UDPTransport(IPEndPoint listenAddress)
		{
			connString = "UDP:" + listenAddress.Address.ToString() + ":" + listenAddress.Port.ToString();
		}

		internal override void Start(WACPStack stack)
		{
			base.Start(stack);

			// A UDP transport passes a default timespan, unlike the USB transport's one second.
			hTransport = StartTransport(
				stack.hStack,
				Externs.STACK_TYPE.ETHERNET,
				default(TimeSpan),
				connString);
		}

		

		internal override void Stop()
		{
			if (hTransport == IntPtr.Zero)
				throw new InvalidOperationException("Transport is already stopped.");
			// The handle stays set when Disconnect fails, so Stop can be retried.
			if (!Externs.Disconnect(Stack.hStack, hTransport))
				throw new IOException("Unable to stop transport.");
			hTransport = IntPtr.Zero;

			base.Stop();
		}

		/// <summary>
		/// Connects to a device.
		/// </summary>
		/// <param name="stack">Fully initialized stack.  It is up to you to make sure the transport to access the device is started.</param>
		/// <param name="addr">Address of the device on the network.</param>
		/// <returns>True on success, false on failure.</returns>
		public static bool Connect(WACPStack stack, IPAddress addr)
		{
			return Connect(stack, new IPEndPoint(addr, DefaultPort));
		}

		/// <summary>
		/// Connects to a device on a non-default port.
		/// </summary>
		/// <param name="stack">Fully initialized stack.  It is up to you to make sure the transport to access the device is started.</param>
		/// <param name="addr">Address and port of the device on the network.</param>
		/// <returns>True on success, false on failure.</returns>
		public static bool Connect(WACPStack stack, IPEndPoint addr)
		{
			// Each connection gets a unique trailing counter in its connection string, so repeated
			// connects to the same endpoint still differ; Interlocked keeps the counter unique
			// across threads.
			int connections = Interlocked.Increment(ref connectionCount);
			// The 5000 is passed as the connect timeout argument; a zero handle back means the
			// connect failed.
			IntPtr hConn = Externs.Connect(stack.hStack, 5000, Externs.STACK_TYPE.ETHERNET, "UDP:" + addr.Address.ToString() + ":" + addr.Port.ToString() + ":" + connections);
			return hConn != IntPtr.Zero;
		}
	}
}
