using System;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// SerialStack is a special-purpose WACPStack which simplfies the process of connecting to a asset monitor running it's built-in serial cable protocol.  
	/// </summary>
	[Obsolete("SerialStack is obsolete.  Create a WACPStack instead, and use .AddTransport(new SerialTransport(...)) instead of .Start()")]
	public class SerialStack : WACPStack
	{
		/// <summary>
		/// Built eagerly in either constructor, so bad serial parameters surface at construction
		/// time, not at Start.
		/// </summary>
		Transport t;

		/// <summary>
		/// Creates a SerialStack with the given connection string.
		/// </summary>
		/// <param name="ConnString">The connection string for the serial transport.</param>
		public SerialStack(string ConnString)
		{
			t = new SerialTransport(ConnString);
		}

		/// <summary>
		/// Creates a SerialStack with given parameters.
		/// </summary>
		/// <param name="ComPort">The COM/serial port to be used for the connection. '1' = COM1, '2' = COM2, etc.</param>
		/// <param name="BaudRate">The baud rate to use for the connection.</param>
		public SerialStack(int ComPort, int BaudRate)
		{
			t = new SerialTransport(ComPort, BaudRate);
		}

		/// <summary>
		/// Adds the serial transport to the stack.
		/// </summary>
		public override void Start()
		{
			// Start only attaches the prebuilt transport, which is the same step the obsolete
			// message tells callers to do themselves.
			AddTransport(t);
		}
	}
}
