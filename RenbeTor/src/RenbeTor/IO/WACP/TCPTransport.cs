using System;
using System.Net;
using System.IO;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// WACP running over TCP/IP
	/// </summary>
	public class TCPTransport : Transport
	{
		/// <summary>
		/// Default TCP port to listen on, 281.
		/// </summary>
		public const int DefaultPort = 281;

		IntPtr hTransport = IntPtr.Zero;
		string connString;

		/// <summary>
		/// Creates a new TCPTransport object that listens on all available adapters.
		/// </summary>
		public TCPTransport() : this(IPAddress.Any) { }

		/// <summary>
		/// Creates a new TCPTransport object that listens on a specific address interface.
		/// </summary>
		/// <param name="addr">Address to listen on.</param>
		public TCPTransport(IPAddress addr) : this(new IPEndPoint(addr, DefaultPort)) { }

		/// <summary>
		/// Creates a new TCPTransport object that listens on a specific port on a specific interface.
		/// </summary>
		/// <param name="listenAddress">Address and port to listen on.</param>
		public TCPTransport(IPEndPoint listenAddress)
		{
			connString = "TCP:" + listenAddress.Address.ToString() + ":" + listenAddress.Port.ToString();
		}

		internal override void Start(WACPStack stack)
		{
			base.Start(stack);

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
			if (!Externs.Disconnect(Stack.hStack, hTransport))
				throw new IOException("Unable to stop transport.");
			hTransport = IntPtr.Zero;

			base.Stop();
		}
	}
}
