using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// Object-Oriented Wrapper around the WACP Stack, along with transport factories.
	/// </summary>
	/// <remarks>
	/// The WACPStack is an object-oriented wrapper around DDS_WACP.DLL (or the other
	/// parts of this library project).  There may be multiple WACP Devices connected to
	/// a stack.  The actual transport is selected by the application.
	/// 
	/// Note that all events resulting from the stack are marshalled via the standard 
	/// .NET methods, and the application will receive events through its standard 
	/// SynchronizationContext.
	/// </remarks>
	/// <c:code>
	/// using(WACPStack s = new WACPStack()) {
	///    s.AddTransport(new TCPTransport());
	///    ... do
	/// }
	/// </c:code>
	[Serializable]
	[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
	public class WACPStack : IDeviceStack, IDisposable
	{
		private readonly List<Transport> transports = new List<Transport>();

		public Transport[] Transports
		{
			get
			{
				Transport[] r;
				Monitor.Enter(transports);
				try
				{
					// The array is a snapshot copied under the lock, so callers can iterate it
					// while transports are added or removed.
					r = transports.ToArray();
				}
				finally
				{
					Monitor.Exit(transports);
				}
				return r;
			}
		}

		private const int WACPStackMemorySize = 500000;

		internal IntPtr hStack = IntPtr.Zero;
		internal Dictionary<IntPtr, Device> devices = new Dictionary<IntPtr, Device>();

		/// <summary>
		/// Creates a new WACPStack Object.
		/// </summary>
		/// <exception cref="System.IO.IOException">Thrown when the stack can not be initilized because the native library was not found.</exception>
		public WACPStack()
		{
			// Both callbacks are kept in fields so the delegates stay reachable for as long as the
			// native stack may call them. Otherwise the garbage collector could reclaim them while
			// native code still holds their pointers.
			RecvMsgDelegate = new Externs.cbRecvMsg(ReceiveMessage);
			RecvErrorDelegate = new Externs.cbRecvError(ReceiveError);
			hStack = Externs.Initialize(RecvMsgDelegate, RecvErrorDelegate);
			if (hStack == IntPtr.Zero)
				throw new IOException("Stack Failed to Initialize.");

			// This tells the GC how much native memory the stack holds. It is balanced by
			// RemoveMemoryPressure in Dispose, which runs only while hStack is non-zero.
			GC.AddMemoryPressure(WACPStackMemorySize);
		}

		/// <summary>
		/// Returns the version of the untmanaged stack
		/// </summary>
		public string Version { get { return Externs.GetStackVersion(); } }

		/// <summary>
		/// Disposes the object.  This method implements the disposable pattern.
		/// </summary>
		public void Dispose()
		{
			// Shutdown Transports
			Stop();

			// Close All Devices
            foreach (IMedicalDevice m in Devices)
			{
                Device d = (Device)m;
                d.Close();
			}

			// Shutdown Stack
			if (hStack != IntPtr.Zero)
			{
				Externs.Terminate(hStack);
				GC.RemoveMemoryPressure(WACPStackMemorySize);
			}
			GC.SuppressFinalize(this);
			// Clearing the handle makes a second Dispose skip Terminate and the matching
			// RemoveMemoryPressure.
			hStack = IntPtr.Zero;
		}

		delegate void OpenDeviceDelegate(IntPtr hDevice);

		/// <summary>
		/// Holds all of the devices currently connected to this stack
		/// </summary>
		public IMedicalDevice[] Devices
		{
			get
			{
                IMedicalDevice[] r;
				Monitor.Enter(devices);
				try
				{
                    // The array is sized and filled under the same lock, so its length always
                    // matches the dictionary at that moment.
                    r = new IMedicalDevice[devices.Count];
                    int i = 0;
                    foreach (IMedicalDevice d in devices.Values)
                        r[i++] = d;
				}
				finally
				{
					Monitor.Exit(devices);
				}
				return r;
			}
		}

		/// <summary>
		/// Adds a transport to the stack and starts it
		/// </summary>
		/// <param name="transport"></param>
		public void AddTransport(Transport transport)
		{
			Monitor.Enter(transports);
			try
			{
				// The transport is listed before Start and taken out again if Start throws. The
				// list then only keeps transports that started, and the exception still reaches
				// the caller.
				transports.Add(transport);
				try
				{
					transport.Start(this);
				}
				catch
				{
					transports.Remove(transport);
					throw;
				}
			}
			finally
			{
				Monitor.Exit(transports);
			}
		}

		/// <summary>
		/// Stops a transport and removes it from the stacks list of transports.
		/// </summary>
		/// <param name="transport"></param>
		public void RemoveTransport(Transport transport)
		{
			Monitor.Enter(transports);
			try
			{
				// Removing a transport this stack does not hold is an error, not a silent no-op.
				if (!transports.Contains(transport))
					throw new ArgumentException("Can not remove transport; transport is not in use on this stack.");
				try
				{
					transport.Stop();
				}
				finally
				{
					// The transport leaves the list even when Stop throws.
					transports.Remove(transport);
				}
			}
			finally
			{
				Monitor.Exit(transports);
			}
		}

		/// <summary>
		/// Override this to automatically start build-in transport objects.
		/// </summary>
		public virtual void Start()
		{
			AddTransport(new USBTransport());
			AddTransport(new TCPTransport());
		}

		/// <summary>
		/// Stop this stack.
		/// </summary>
		public virtual void Stop()
		{
			// This loops over a snapshot, because RemoveTransport changes the underlying list.
			foreach (Transport t in Transports)
				RemoveTransport(t);
		}

		ConnectEvent _ConnectedEvent;

		/// <summary>
        /// Raised When an IMedicalDevice has been established from an event handler in this class.
		/// </summary>
		public event ConnectEvent Connected
		{
			add
			{
				ConnectEvent oldhandler;
				ConnectEvent newhandler;
				oldhandler = _ConnectedEvent;
				// This is a lock-free add. If another thread changed the field between the read
				// and the CompareExchange, the loop retries with the new value. This repeats until
				// the swap sees the value it started from.
				do
				{
					newhandler = oldhandler;
					ConnectEvent combinedhandler = (ConnectEvent)Delegate.Combine(newhandler, value);
					oldhandler = Interlocked.CompareExchange<ConnectEvent>(ref _ConnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
			remove
			{
				ConnectEvent oldhandler;
				ConnectEvent newhandler;
				oldhandler = _ConnectedEvent;
				do
				{
					newhandler = oldhandler;
					ConnectEvent combinedhandler = (ConnectEvent)Delegate.Remove(newhandler, value);
					oldhandler = Interlocked.CompareExchange<ConnectEvent>(ref _ConnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
		}

		DisconnectEvent _DisconnectedEvent;

		/// <summary>
        /// Raised When an MedicalDevice has been disconnected.
		/// </summary>
		public event DisconnectEvent Disconnected
		{
			add
			{
				DisconnectEvent oldhandler;
				DisconnectEvent newhandler;
				oldhandler = _DisconnectedEvent;
				do
				{
					newhandler = oldhandler;
					DisconnectEvent combinedhandler = (DisconnectEvent)Delegate.Combine(newhandler, value);
					oldhandler = Interlocked.CompareExchange<DisconnectEvent>(ref _DisconnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
			remove
			{
				DisconnectEvent oldhandler;
				DisconnectEvent newhandler;
				oldhandler = _DisconnectedEvent;
				do
				{
					newhandler = oldhandler;
					DisconnectEvent combinedhandler = (DisconnectEvent)Delegate.Remove(newhandler, value);
					oldhandler = Interlocked.CompareExchange<DisconnectEvent>(ref _DisconnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
		}

		WACPConnectEvent _DeviceConnectedEvent;

		/// <summary>
		/// Raised When an IMedicalDevice has been established.
		/// </summary>
		public event WACPConnectEvent DeviceConnected
		{
			add
			{
                WACPConnectEvent oldhandler;
                WACPConnectEvent newhandler;
				oldhandler = _DeviceConnectedEvent;
				do
				{
					newhandler = oldhandler;
                    WACPConnectEvent combinedhandler = (WACPConnectEvent)Delegate.Combine(newhandler, value);
                    oldhandler = Interlocked.CompareExchange<WACPConnectEvent>(ref _DeviceConnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
			remove
			{
                WACPConnectEvent oldhandler;
                WACPConnectEvent newhandler;
				oldhandler = _DeviceConnectedEvent;
				do
				{
					newhandler = oldhandler;
                    WACPConnectEvent combinedhandler = (WACPConnectEvent)Delegate.Remove(newhandler, value);
                    oldhandler = Interlocked.CompareExchange<WACPConnectEvent>(ref _DeviceConnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
		}

		WACPDisconnectEvent _DeviceDisconnectedEvent;

		/// <summary>
        /// Raised When an IMedicalDevice has been disconnected.
		/// </summary>
		public event WACPDisconnectEvent DeviceDisconnected
		{
			add
			{
                WACPDisconnectEvent oldhandler;
                WACPDisconnectEvent newhandler;
				oldhandler = _DeviceDisconnectedEvent;
				do
				{
					newhandler = oldhandler;
                    WACPDisconnectEvent combinedhandler = (WACPDisconnectEvent)Delegate.Combine(newhandler, value);
                    oldhandler = Interlocked.CompareExchange<WACPDisconnectEvent>(ref _DeviceDisconnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
			remove
			{
                WACPDisconnectEvent oldhandler;
                WACPDisconnectEvent newhandler;
				oldhandler = _DeviceDisconnectedEvent;
				do
				{
					newhandler = oldhandler;
                    WACPDisconnectEvent combinedhandler = (WACPDisconnectEvent)Delegate.Remove(newhandler, value);
                    oldhandler = Interlocked.CompareExchange<WACPDisconnectEvent>(ref _DeviceDisconnectedEvent, combinedhandler, newhandler);
				}
				while (oldhandler != newhandler);
			}
		}

		/// <summary>
		/// These are message class ids the native stack uses to signal a connect and a disconnect.
		/// All other ids are passed on to the device as ordinary messages.
		/// </summary>
		private static uint RECV_MSG_CONN = 0x1E00001;
		private static uint RECV_MSG_DISCONN = 0x1E00100;

		private uint ReceiveMessage(IntPtr hDevice, uint MsgClassId, IntPtr pBuffer)
		{
			if (MsgClassId == RECV_MSG_CONN)
			{
                // The Device is built outside the lock. If the handle is already registered, the
                // new instance is discarded and 0 is returned.
                Device NewDevice = new Device(this, hDevice);
				Monitor.Enter(devices);
				try
				{
					if (devices.ContainsKey(hDevice))
						return 0;

					devices.Add(hDevice, NewDevice);
				}
				finally
				{
					Monitor.Exit(devices);
				}

				// Connect handlers run on a thread-pool thread while this native callback thread
				// waits below. ConnectLockRelease is set in finally, so the callback returns even
				// when a handler throws.
				ThreadPool.QueueUserWorkItem(delegate(object a)
					{
						try
						{
							InvokeConnected(NewDevice);
						}
						finally
						{
							NewDevice.ConnectLockRelease.Set();
						}
					});

				// This blocks the native callback until every connect handler has finished, and
				// only then reports the connect as handled.
				NewDevice.ConnectLockRelease.WaitOne();
				return 1;
			}

			Device d;
			bool found;
			Monitor.Enter(devices);
			try
			{
				found = devices.TryGetValue(hDevice, out d);
			}
			finally
			{
				Monitor.Exit(devices);
			}

			// A message for an unknown handle returns 0. A disconnect for such a handle is still
			// passed back to the native stack.
			if (!found)
			{
				if (MsgClassId == RECV_MSG_DISCONN)
					Externs.Disconnect(hStack, hDevice);
				return 0;
			}

			if (MsgClassId == RECV_MSG_DISCONN)
			{
				// The reason stays null when there is no buffer or it cannot be parsed. Shutdown
				// runs in either case.
				DDS_WACP_CDLL.FmCONNECTION.CConDDescriptor reason = null;
				if (pBuffer != IntPtr.Zero)
				{
					try
					{
						reason = (DDS_WACP_CDLL.FmCONNECTION.CConDDescriptor)
							MOIB.CreateFromPointer(pBuffer, false);
					}
					catch
					{
						// Do nothing
					}
				}

				d.Shutdown(reason);
				return 1;
			}

			// Any other class id is forwarded as a message to the device it belongs to.
			d.HandleIncomingMessage((WACPClassId)MsgClassId, pBuffer);

			return 1;
		}

		private void InvokeConnected(Device NewDevice)
		{
			// The handlers are copied to locals so that an unsubscribe on another thread cannot
			// null the field between the check and the call.
			ConnectEvent c = _ConnectedEvent;
			WACPConnectEvent dc = _DeviceConnectedEvent;
			if (c != null)
				c(NewDevice);
			if (dc != null)
				dc(this, NewDevice);
		}

		private uint ReceiveError(IntPtr hDevice, Byte ErrorType, uint MsgClassId, IntPtr pBuffer)
		{
			Device d;
			Monitor.Enter(devices);
			try
			{
				// Errors for handles not in the dictionary return 0 and are not forwarded.
				if (!devices.TryGetValue(hDevice, out d))
					return 0;
			}
			finally
			{
				Monitor.Exit(devices);
			}

			d.HandleIncomingError(ErrorType, (WACPClassId)MsgClassId, pBuffer);

			return 1;
		}

		internal void BypassConnectInvoke(Device bypassEndpoint)
		{
			InvokeConnected(bypassEndpoint);
		}

		private Externs.cbRecvMsg RecvMsgDelegate;
		private Externs.cbRecvError RecvErrorDelegate;

		/// <summary>
		/// Destructor
		/// </summary>
		~WACPStack()
		{
			Dispose();
		}

        internal void InvokeDisconnected(Device device)
		{
			// Handlers are copied to locals for the same reason as in InvokeConnected.
			DisconnectEvent c = _DisconnectedEvent;
			WACPDisconnectEvent dc = _DeviceDisconnectedEvent;
			if (c != null)
				c(device);
			if (dc != null)
				dc(this, device);
		}
	}

	/// <summary>
	/// A WACPStack that contains a UDP Transport
	/// </summary>
	[Obsolete("UDPStack is obsolete.  Create a WACPStack instead, and use .AddTransport(new UDPTransport(...)) instead of .Start()")]
	public class UDPStack : WACPStack
	{
		/// <summary>
		/// This initializer is replaced in every constructor, so t always holds the transport built
		/// by the chosen constructor.
		/// </summary>
		private Transport t = new UDPTransport();
		/// <summary>
		/// Create a UDPStack
		/// </summary>
		public UDPStack() : base() { t = new UDPTransport(); }

		/// <summary>
		/// Creates A UDP Stack that listens on the given adapter.
		/// </summary>
		/// <remarks>
		/// If the UDPStack is created with default constructor, it will 
		/// listen using the 0.0.0.0 address.
		/// </remarks>
		/// <param name="listenAddress">The existing address to listen for UDP packets.</param>
		public UDPStack(System.Net.IPAddress listenAddress) : base() { t = new UDPTransport(listenAddress); }


		/// <summary>
		/// Creates A UDP Stack that listens on the given address and port.
		/// </summary>
		/// <remarks>
		/// If the UDPStack is created with default constructor, it will 
		/// listen using the 0.0.0.0 address on the standard port.
		/// </remarks>
		/// <param name="listenAddress"></param>
		public UDPStack(System.Net.IPEndPoint listenAddress) : base() { t = new UDPTransport(listenAddress); }

		/// <summary>
		/// Starts the UDP listener
		/// </summary>
		public override void Start() { AddTransport(t); }
	}

	/// <summary>
	/// Base class for all of the Transports supported by this library.
	/// </summary>
	public abstract class Transport
	{
		private WACPStack stack;
		/// <summary>
		/// Returns the WACPStack this transport is running on
		/// </summary>
		public WACPStack Stack { get { return stack; } }

		/// <summary>
		/// Called when the transport is to start listening.
		/// </summary>
		/// <param name="stack">WACPStack this transport has been added to.</param>
		internal virtual void Start(WACPStack stack)
		{
			// A transport must be bound to a stack; Stop clears the binding again.
			if (stack == null)
				throw new NullReferenceException();
			this.stack = stack;
		}

		/// <summary>
		/// Called when the transport is to stop listening
		/// </summary>
		internal virtual void Stop()
		{
			this.stack = null;
		}

		internal static IntPtr StartTransport(IntPtr hStack, 
			Externs.STACK_TYPE type, TimeSpan timeout, string ConnectionString)
		{
			// The timeout is truncated to whole milliseconds, for example 1.5 seconds becomes
			// 1500. A zero handle from Listen means the transport did not start.
			IntPtr h = Externs.Listen(hStack, (uint)timeout.TotalMilliseconds,
				type, ConnectionString);
			if (h == IntPtr.Zero)
				throw new IOException("Unable to start WACP transport: " + type + ", " + ConnectionString);
			return h;
		}

		/// <summary>
		/// Protected constructor, only classes in this library should ever need to subclass a Transport.
		/// </summary>
		protected Transport() { }
	}

	/// <summary>
	/// A stack connecting to a single serial port.
	/// </summary>
	/// <remarks>
	/// Because a serial cable only handles one connection at a time, we need some sort of polling
	/// state rather than just listening for connections.
	/// </remarks>
	public class SerialTransport : Transport
	{
        /// <summary>
        /// Polling tries to open the port. ConnectWait means a handle exists but no connect event
        /// has arrived yet. Connected means the device is up. Shutdown ends the poll thread.
        /// </summary>
        private enum ConnectStates
        {
            Polling,
            ConnectWait,
            Connected,
            Shutdown
        }

        private volatile Thread ComPollThread = null;
        private ConnectStates state = ConnectStates.Polling;
        private AutoResetEvent PollBreakEvent = new AutoResetEvent(false);
        private object StateLockObject = new object();
        private string connString;
        private IntPtr connectedDevicePtr = IntPtr.Zero;
        private IntPtr hStack;

        /// <summary>
        /// Initializes a SerialTransport using the given connection string
        /// </summary>
        /// <param name="connectionString">
        /// A string composed of Com Port number (COM1-COM256) and Was BaudRates (eg. "COM3:38400").
        /// </param>
        public SerialTransport(string connectionString)
        {
            connString = connectionString;
        }

        /// <summary>
        /// Initializes a SerialTransport using the given comm port and baud rate.
        /// </summary>
        /// <param name="ComPort"></param>
        /// <param name="BaudRate"></param>
        public SerialTransport(int ComPort, int BaudRate) :
            this(string.Format("COM{0}:{1}", ComPort, BaudRate)) { }


		internal override void Start(WACPStack stack)
		{
			base.Start(stack);
			// The poller keeps this handle, since Stop clears Stack while it may still run.
			hStack = stack.hStack;

            // The transport watches the stack's connect events to learn when its own handle has
            // become a device.
            stack.Connected += new ConnectEvent(stack_Connected);

			// The state is reset before the thread check, so a poll thread that is still running
			// picks up Polling again instead of being replaced. Both happen under the lock that the
			// poller holds while it ends, so it either goes on polling or is replaced.
			lock (StateLockObject)
			{
				state = ConnectStates.Polling;

				if(ComPollThread != null)
					return;

				ComPollThread = new Thread(new ThreadStart(ComPoller)); ;
				ComPollThread.IsBackground = true;
				ComPollThread.Start();
			}
		}

		private void stack_Connected(IMedicalDevice sender)
		{
			Device e = sender as Device;

            lock (StateLockObject)
            {
                // is this our device? The poller stores its handle under this lock.
                if (e == null || e.hDevice != connectedDevicePtr)
                    return;

                state = ConnectStates.Connected;
                e.Disconnected += new DisconnectEvent(dev_Disconnected);
                // This wakes the poller at once so it sees the new state instead of waiting out
                // its timeout.
                PollBreakEvent.Set();
            }
		}

		private void dev_Disconnected(IMedicalDevice sender)
		{
            lock (StateLockObject)
            {
                // A stopped transport stays stopped when its device goes afterwards.
                if (state != ConnectStates.Shutdown)
                    state = ConnectStates.Polling;
                // Clearing the handle means a later connect event for the old handle no longer
                // matches.
                connectedDevicePtr = IntPtr.Zero;
                PollBreakEvent.Set();
            }
		}

		internal override void Stop()
		{
			// A new delegate with the same target and method compares equal, so this removes the
			// handler added in Start.
			Stack.Connected -= new ConnectEvent(stack_Connected);

            lock (StateLockObject)
            {
                state = ConnectStates.Shutdown;
            }
            PollBreakEvent.Set();

			base.Stop();
		}

		private void ComPoller()
        {
			while(true)
			{
                // If we are willing to wait for a device, wait shortly...
                // If not, just wait during the polls.
                int waitTime;
                // After a handle is opened, the device gets 2000 ms to complete its connect before
                // the handle is dropped. Otherwise the loop polls every 500 ms.
                if (state == ConnectStates.ConnectWait)
                    waitTime = 2000;
                else
                    waitTime = 500;

                PollBreakEvent.WaitOne(waitTime, true);
                
                lock (StateLockObject)
				{
                    switch (state)
                    {
                        case ConnectStates.Polling:
                            connectedDevicePtr = Externs.Connect(hStack, 2000, Externs.STACK_TYPE.SERIAL, connString);
                            if (connectedDevicePtr != IntPtr.Zero)
                                state = ConnectStates.ConnectWait;
                            break;

                        // The timeout passed while still waiting, so the pending handle is
                        // disconnected and polling starts again.
                        case ConnectStates.ConnectWait:
                            Externs.Disconnect(hStack, connectedDevicePtr);
                            state = ConnectStates.Polling;
                            break;

                        case ConnectStates.Shutdown:
                            // The field is cleared so a later Start creates a fresh thread.
                            ComPollThread = null;
                            return;
                    }
				}
			}
		}

		/// <summary>
		/// Simple wrapper to connect to a specific device.
		/// </summary>
		/// <param name="stack">Stack to use when attempting to connect.</param>
		/// <param name="connectionString">The serial connection string of the device to connect to.</param>
		/// <returns>True if the device connected, otherwise false</returns>
        public static bool Connect(WACPStack stack, string connectionString)
		{
			IntPtr r = IntPtr.Zero;
			ManualResetEvent ev = new ManualResetEvent(false);
			List<IntPtr> connected = new List<IntPtr>();
			// The handler only signals for the handle this call opened. A connect event can come
			// before Connect returns, so the handles it saw are kept and checked once r is known.
			ConnectEvent c = new ConnectEvent(delegate(IMedicalDevice sender) {
				Device d = sender as Device;
				lock (connected)
				{
					if (d != null) connected.Add(d.hDevice);
					if (d != null && d.hDevice == r)
						ev.Set();
				}
			});
			// The handler is subscribed before Connect is called, so a connect event that arrives
			// quickly is not missed.
			stack.Connected += c;
			try
			{
				IntPtr h = Externs.Connect(stack.hStack, 3000, Externs.STACK_TYPE.SERIAL, connectionString);
				lock (connected)
				{
					r = h;
					if (connected.Contains(r))
						ev.Set();
				}
				if (r == IntPtr.Zero)
					return false;
				// The device has 3000 ms to raise Connected. Otherwise the handle is disconnected
				// and false is returned.
				if (ev.WaitOne(3000, true))
					return true;
				else
				{
					Externs.Disconnect(stack.hStack, r);
					return false;
				}
			}
			finally
			{
				// The temporary handler is always removed, whatever the outcome.
				stack.Connected -= c;
			}
		}
	}

	/// <summary>
	/// A WACPStack that contains a TCP Transport
	/// </summary>
	[Obsolete("TCPStack is obsolete.  Create a WACPStack instead, and use .AddTransport(new TCPTransport(...)) instead of .Start()")]
	public class TCPStack : WACPStack
	{
		/// <summary>
		/// This initializer is replaced in every constructor; t ends up as the transport that
		/// constructor builds.
		/// </summary>
		private Transport t = new TCPTransport();

		/// <summary>
		/// Create a TCPStack
		/// </summary>
		public TCPStack() : base() { t = new TCPTransport(); }

		/// <summary>
		/// Creates A TCP Stack that listens on the given adapter.
		/// </summary>
		/// <remarks>
		/// If the TCPStack is created with default constructor, it will 
		/// listen using the 0.0.0.0 address.
		/// </remarks>
		/// <param name="listenAddress">The existing address to listen for TCP packets.</param>
		public TCPStack(System.Net.IPAddress listenAddress) : base() { t = new TCPTransport(listenAddress); }


		/// <summary>
		/// Creates A TCP Stack that listens on the given address and port.
		/// </summary>
		/// <remarks>
		/// If the TCPStack is created with default constructor, it will 
		/// listen using the 0.0.0.0 address on the standard port.
		/// </remarks>
		/// <param name="listenAddress"></param>
		public TCPStack(System.Net.IPEndPoint listenAddress) : base() { t = new TCPTransport(listenAddress); }

		/// <summary>
		/// Starts the TCP listener
		/// </summary>
		public override void Start() { AddTransport(t); }
	}
}
