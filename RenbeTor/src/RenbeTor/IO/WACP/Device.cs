using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.IO;
using System.Security;
using System.Net;

namespace RenbeTor.IO.WACP
{

    /// <summary>
    /// Represents a device on a WACP network.
    /// </summary>
    public sealed
    class Device
        : IDisposable
        , IMedicalDevice
    {

        public readonly DDS_WACP_CDLL.FmRENDEZVOUS.CRNDZDStd CRNDZDStd;

        #region Deserialization Event

        /// <summary>
        /// Delegate used in the CustomDeserializer event.
        /// </summary>
        /// <param name="device">The device that the message originated from.</param>
        /// <param name="payload">A PTR to the payload of the data (header not included).</param>
        /// <param name="classId">The classId of the payload as determined from the header.</param>
        /// <returns></returns>
        public delegate DMOIB DeserializeEvent(Device device, IntPtr payload, WACPClassId classId);

        /// <summary>
        /// Event fired to give you advanced control over how a device's
        /// proxies are deserialized from raw data. If you don't handle this event,
        /// the standard deserialize function is used. If more than one event is 
        /// registered, each will be called until one succeeds (does not return null).
        /// </summary>
        public event DeserializeEvent CustomDeserializer;

        #endregion Deserialization Event

        #region Internal Specialized Members

        private WACPStack baseStack;

        internal Device(WACPStack source, IntPtr hDevice)
        {
            this.baseStack = source;
            this.hDevice = hDevice;

            // Check for a GUID and parse it
            IntPtr p = Externs.GetGUIDHandle(this.baseStack.hStack, hDevice);
            if (p != IntPtr.Zero)
            {
                this.CRNDZDStd = (DDS_WACP_CDLL.FmRENDEZVOUS.CRNDZDStd)new DMOIB(p);
                Externs.CloseDataHandle(p);
            }
        }

        #endregion Internal Specialized Members

        #region ObjectPromotion

        /// <summary>
        /// Enable this before any received messages if you want incoming
        /// messages to be supported by runtime-generated C# object promotions.
        /// <seealso cref="RenbeTor.IO.WACP.DDS.ObjectPromotionFactory"/>
        /// </summary>
        public bool EnableObjectPromotion;

        #endregion ObjectPromotion

        #region Props

        /// <summary>
        /// A collection of all adapters that have been attached to this device.
        /// </summary>
        /// <seealso cref="RenbeTor.IO.WACP.DeviceAdapterBase"/>
        public List<Object> DeviceAdapters
        {
            get {return this.deviceAdapters; }
        }

        private List<Object> deviceAdapters = new List<Object>();

        /// <summary>
        /// The stack that this device belongs to.
        /// </summary>
        public IDeviceStack Stack
        {
            get { return this.baseStack; }
        }

        /// <summary>
        /// Determines if the device is currently connected.
        /// </summary>
        public bool Connected
        {
            get { return this.hDevice != IntPtr.Zero; }
        }

        #endregion Props

        #region Message Events

        /// <summary>
        /// Delegate used for incoming and outgoing messages.
        /// </summary>
        /// <returns>True if the message was handled.</returns>
        public delegate bool MessageEvent(Device sender, WACPClassId MsgClassId, DMOIB Object);

        /// <summary>
        /// Delegate used for incoming and outgoing errors.
        /// </summary>
        /// <returns>True if the error was handled.</returns>
        public delegate bool ErrorEvent(Device sender, DDS_WACP_CDLL.FmERROR.CErrEStd.Species Error, WACPClassId MsgClassId, DMOIB Object);

        private MessageEvent Message_;

        /// <summary>
        /// Event fired for every message received from the device.
        /// </summary>
        public event MessageEvent Message
        {
            add { System.Threading.Interlocked.Exchange<MessageEvent>(ref this.Message_, (MessageEvent)(Delegate.Combine(this.Message_, value))); }
            remove { System.Threading.Interlocked.Exchange<MessageEvent>(ref this.Message_, (MessageEvent)(Delegate.Remove(this.Message_, value))); }
        }

        private ErrorEvent Error_;

        /// <summary>
        /// Event fired for every error or acknowledgement received from the device.
        /// </summary>
        public event ErrorEvent Error
        {
            add { System.Threading.Interlocked.Exchange<ErrorEvent>(ref this.Error_, (ErrorEvent)(Delegate.Combine(this.Error_, value))); }
            remove { System.Threading.Interlocked.Exchange<ErrorEvent>(ref this.Error_, (ErrorEvent)(Delegate.Remove(this.Error_, value))); }
        }

        private MessageEvent OutgoingMessage_;

        /// <summary>
        /// Event fired for every message sent to the device.
        /// </summary>
        public event MessageEvent OutgoingMessage
        {
            add { System.Threading.Interlocked.Exchange<MessageEvent>(ref this.OutgoingMessage_, (MessageEvent)(Delegate.Combine(this.OutgoingMessage_, value))); }
            remove { System.Threading.Interlocked.Exchange<MessageEvent>(ref this.OutgoingMessage_, (MessageEvent)(Delegate.Remove(this.OutgoingMessage_, value))); }
        }

        private ErrorEvent OutgoingError_;

        /// <summary>
        /// Event fired for every error or acknowledgement sent to the device.
        /// </summary>
        public event ErrorEvent OutgoingError
        {
            add { System.Threading.Interlocked.Exchange<ErrorEvent>(ref this.OutgoingError_, (ErrorEvent)(Delegate.Combine(this.OutgoingError_, value))); }
            remove { System.Threading.Interlocked.Exchange<ErrorEvent>(ref this.OutgoingError_, (ErrorEvent)(Delegate.Remove(this.OutgoingError_, value))); }
        }

        #endregion Message Events

        #region Disconnect Event (IMedicalDevice)

        private DisconnectEvent Disconnected_;

        /// <summary>
        /// Event fired when a device disconnects. This may be the result of closing
        /// your socket, or the remote side closing their socket. You can use the 
        /// Device.DisconnectReason object to determine why the device was disconnected.
        /// </summary>
        public event DisconnectEvent Disconnected
        {
            add { System.Threading.Interlocked.Exchange<DisconnectEvent>(ref this.Disconnected_, (DisconnectEvent)(Delegate.Combine(this.Disconnected_, value))); }
            remove { System.Threading.Interlocked.Exchange<DisconnectEvent>(ref this.Disconnected_, (DisconnectEvent)(Delegate.Remove(this.Disconnected_, value))); }
        }

        private WACPDisconnectEvent DeviceDisconnected_;

        /// <summary>
        /// Event fired when a device disconnects. This may be the result of closing
        /// your socket, or the remote side closing their socket. You can use the 
        /// Device.DisconnectReason object to determine why the device was disconnected.
        /// </summary>
        public event WACPDisconnectEvent DeviceDisconnected
        {
            add { System.Threading.Interlocked.Exchange<WACPDisconnectEvent>(ref this.DeviceDisconnected_, (WACPDisconnectEvent)(Delegate.Combine(this.DeviceDisconnected_, value))); }
            remove { System.Threading.Interlocked.Exchange<WACPDisconnectEvent>(ref this.DeviceDisconnected_, (WACPDisconnectEvent)(Delegate.Remove(this.DeviceDisconnected_, value))); }
        }

        /// <summary>
        /// If the device was disconnected voluntarily, this is the WACP reason code
        /// that was sent in the connection request causing the disconnect. If the device
        /// was disconnected for a network error or lost connection, Reason will always be
        /// Unknown.
        /// </summary>
        public DDS_WACP_CDLL.FmCONNECTION.CConDDescriptor.DescriptorEnum DisconnectReason
        {
            get;
            private set;
        }

        #endregion Disconnect Event (IMedicalDevice)

        #region Bypass Events

        /// <summary>
        /// Event that informs when a bypass connection has been made on Router.
        /// </summary>
        /// <param name="Router">
        /// The device that started the bypass.
        /// </param>
        /// <param name="Endpoint">
        /// The sub-device that now responds to network traffic.
        /// </param>
        public delegate void BypassEvent(Device Router, Device Endpoint);

        /// <summary>
        /// Event that informs when a bypass has started on this device.
        /// </summary>
        public event BypassEvent BypassStarted;

        private BypassEvent BypassEnded_;

        /// <summary>
        /// Event that informs when a bypass has been ended on this device.
        /// </summary>
        public event BypassEvent BypassEnded
        {
            add { System.Threading.Interlocked.Exchange<BypassEvent>(ref this.BypassEnded_, (BypassEvent)(Delegate.Combine(this.BypassEnded_, value))); }
            remove { System.Threading.Interlocked.Exchange<BypassEvent>(ref this.BypassEnded_, (BypassEvent)(Delegate.Remove(this.BypassEnded_, value))); }
        }

        #endregion Bypass Events

        #region Message/Error Internal Processing

        internal IntPtr hDevice= IntPtr.Zero;

        internal void Shutdown(DDS_WACP_CDLL.FmCONNECTION.CConDDescriptor obj)
        {
            // If we get called when already closed, return
            if (this.hDevice == IntPtr.Zero)
                return;

            // Set our device reason if we have one
            if (obj != null)
                DisconnectReason = obj.Descriptor;

            // See if we're connected to a bypass device
            Device e = this.bypassEndpoint;
            if (e != null)
            {
                // Pass on the device and shutdown
                if (obj != null) e.DisconnectReason = obj.Descriptor;
                e.Close();
            }

            IntPtr lp_hDevice = this.hDevice;
            this.hDevice = IntPtr.Zero;
            Externs.Disconnect(this.baseStack.hStack, lp_hDevice);

            lock (this.baseStack.devices)
            {
                if (this.baseStack.devices.ContainsKey(lp_hDevice))
                    this.baseStack.devices.Remove(lp_hDevice);
            }

            this.InvokeDisconnected();

            if (this.SubscriptionThread != null)
            {
                SubscriptionThread = null;
                lock (this.Subscriptions)
                {
                    this.Subscriptions.Clear();
                    this.RecalculateSubscriptionsEvent.Set();
                }
            }
        }

        private bool disconnectEventFiredOnce;

        private void InvokeDisconnected()
        {
            if (this.disconnectEventFiredOnce)
                return;

            this.disconnectEventFiredOnce = true;
            DisconnectEvent handler = this.Disconnected_;
            WACPDisconnectEvent deviceHandler = this.DeviceDisconnected_;

            if (handler != null)
                handler(this);

            if (deviceHandler != null)
                deviceHandler(this.baseStack, this);

            this.baseStack.InvokeDisconnected(this);
        }

        internal Device(Device RouterDevice, DDS_WACP_CDLL.FmRENDEZVOUS.CRNDZDStd DeviceInfo)
        {
            this.hDevice = RouterDevice.hDevice;
            this.bypassRouter = RouterDevice;
            this.CRNDZDStd = DeviceInfo;
            this.baseStack = RouterDevice.baseStack;
        }

        internal readonly ManualResetEvent ConnectLockRelease = new ManualResetEvent(false);

        internal void HandleIncomingError(byte ErrorType, WACPClassId MsgClassId, IntPtr pBuffer)
        {
            Device e = this.BypassEndpoint;
            if (e != null)
            {
                e.HandleIncomingError(ErrorType, MsgClassId, pBuffer);
                return;
            }

            DMOIB Object = null;
            if (pBuffer != IntPtr.Zero)
            {
                LastObjectCRC = MOIB.PtrSerializedCRC(pBuffer);
                Object = MOIB.CreateFromPointer(pBuffer, this.EnableObjectPromotion);
            }
            else
                LastObjectCRC = 0;

            // One read of the field, so a handler removed meanwhile on another thread cannot
            // leave it null between the check and the call.
            ErrorEvent errors = this.Error_;
            if (errors != null)
            {
                foreach (Delegate d in errors.GetInvocationList().Clone() as Delegate[])
                {
                    ErrorEvent callback = (ErrorEvent) d;
                    try
                    {
                        callback(this, (DDS_WACP_CDLL.FmERROR.CErrEStd.Species)ErrorType, MsgClassId, Object);
                    }
                    catch (ObjectDisposedException)
                    {
                        this.Error -= callback;
                    }
                }
            }
        }

        /// <summary>
        /// The last calculated CRC for an incoming message. Every single 
        /// message received will update this value. This is to support 
        /// applications that wish to acknowledge or otherwise validate incoming
        /// messages, whether they are managed in the SDK or not. Note that this is
        /// only meaningful if the Message Definition has CRCs enabled, and after
        /// receiving a request or command; it makes no sense to query it after a
        /// status/response, etc. The value will not be updated until the next command
        /// is received, so that it can be queried at any point in the process.
        /// </summary>
        public short LastObjectCRC
        {
            get;
            private set;
        }

        internal void HandleIncomingMessage(WACPClassId MsgClassId, IntPtr pBuffer)
        {
            Device e = this.BypassEndpoint;
            if (e != null)
            {
                e.HandleIncomingMessage(MsgClassId, pBuffer);
                return;
            }

            DMOIB Object = null;
            if (pBuffer != IntPtr.Zero)
            {
                LastObjectCRC = MOIB.PtrSerializedCRC(pBuffer);

                DeserializeEvent handlers = this.CustomDeserializer;
                if (handlers != null)
                {
                    // Get class id from payload header data
                    WACPClassId payloadClassId = (WACPClassId)IPAddress.NetworkToHostOrder(Marshal.ReadInt32(pBuffer));
                    foreach (DeserializeEvent handler in handlers.GetInvocationList())
                        if ((Object = handler(this, pBuffer, payloadClassId)) != null)
                            break;
                }
                if (Object == null)
                {
                    try
                    {
                        Object = MOIB.CreateFromPointer(pBuffer, this.EnableObjectPromotion);
                    }
                    catch
                    { }
                }
            }
            else
                LastObjectCRC = 0;

            // Handle this bypass termination, if any
            Device router = this.bypassRouter;
            if (MsgClassId == (WACPClassId)(DDS_WACP_CDLL.WACPMessages.CONNECTION_Command_BYPASSTERMINATED)
             && router != null)
            {
                router.bypassEndpoint = null;
                if (router.BypassEnded_ != null)
                    router.BypassEnded_(router, this);
                // Clean up any existing subscription thread.
                if (this.SubscriptionThread != null)
                {
                    lock (this.Subscriptions)
                    {
                        this.Subscriptions.Clear();
                        this.RecalculateSubscriptionsEvent.Set();
                    }
                }
                this.bypassRouter = null;

                // So we don't hit the disconnect event
                this.hDevice = IntPtr.Zero;

                this.InvokeDisconnected();

                return;
            }

            bool handled = false;

            // One read of the field, as for errors above.
            MessageEvent messages = this.Message_;
            if (messages != null)
            {
                foreach (Delegate d in messages.GetInvocationList().Clone() as Delegate[])
                {
                    MessageEvent callback = (MessageEvent) d;
                    try
                    {
                        if (callback(this, MsgClassId, Object))
                            handled = true;
                    }
                    catch (ObjectDisposedException)
                    {
                        this.Message -= callback;
                    }
                }
            }

            if (!handled)
            {
                // Errors and other messages need no reply
                switch (MsgClassId.Genus)
                {
                    case ClassGenus.GnCOMMAND:
                    case ClassGenus.GnEVENT:
                    case ClassGenus.GnSTATUS:
                    case ClassGenus.GnREQUEST:
                        if(Object == null)
                            this.SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species.EsgCAPABILITY, MsgClassId, MsgClassId, null, 0);
                        else
                            this.SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species.EsgCAPABILITY, MsgClassId, Object.ObjectClassId, null, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Send a proper error message back to the device in response to an Incoming message.
        /// </summary>
        /// <param name="ErrorType">
        /// A positive number indicates an ACK, negative indicates an error condition.
        /// </param>
        /// <param name="MessageClassId">
        /// The message class id that corresponds to this error, either incoming or one that the library attempted to send.
        /// </param>
        /// <param name="ObjectClassId">
        /// The object class id that corresponds to this error, either incoming or one that the library attempted to send. This should always follow your SendError in code, when possible.
        /// </param>
        /// <param name="ErrorObject">
        /// A negative error should be reported and specified by type here. If your ErrorType parameter is 0 (an ack), this should be null. Hint: Use one of the enumerations in the SDK to populate this easily.
        /// </param>
        /// <param name="ErrorCode">
        /// An appropriate error code that corresponds to the object specified. Set to zero unless there is a specific error code for a negative acknowledgement.
        /// </param>
        public void SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species ErrorType, WACPClassId MessageClassId, WACPClassId ObjectClassId, DDS_WACP_CDLL.FmERROR.CErrEStd ErrorObject, ushort ErrorCode)
        {
            if (this.BypassEndpoint != null)
                return;

            if (this.hDevice == IntPtr.Zero)
                return;

            // Raise the event in addition
            if (this.OutgoingError_ != null)
                this.OutgoingError_(this, ErrorType, MessageClassId, ErrorObject);

            if (ErrorObject == null)
                Externs.SendError(this.baseStack.hStack, this.hDevice, (UInt32)MessageClassId, (UInt32)ObjectClassId, (Byte)ErrorType, ErrorCode, IntPtr.Zero);
            else
            {
                IntPtr p = ErrorObject.CreateHandle();
                try
                {
                    Externs.SendError(this.baseStack.hStack, this.hDevice, (UInt32)MessageClassId, (UInt32)ObjectClassId, (Byte)ErrorType, ErrorCode, p);
                }
                finally
                {
                    Externs.CloseDataHandle(p);
                }
            }
        }

        /// <summary>
        /// Send a proper error message back to the device in response to an Incoming message.
        /// </summary>
        /// <param name="ErrorType">
        /// A positive number indicates an ACK, negative indicates an error condition.
        /// </param>
        /// <param name="MessageClassId">
        /// The message class id that corresponds to this error, either incoming or one that the library attempted to send.
        /// </param>
        /// <param name="ObjectClassId">
        /// The object class id that corresponds to this error, either incoming or one that the library attempted to send. This should always follow your SendError in code, when possible.
        /// </param>
        /// <param name="ErrorObject">
        /// A negative error should be reported and specified by type here. If your ErrorType parameter is 0 (an ack), this should be null. Hint: Use one of the enumerations in the SDK to populate this easily.
        /// </param>
        /// <param name="ErrorCode">
        /// An appropriate error code that corresponds to the object specified. Set to zero unless there is a specific error code for a negative acknowledgement.
        /// </param>
        /// <param name="errorData">Byte array containing any data to be sent with the error.
        /// NOTE: The errorData is not built into the device object (such as CErrEStd) and transmitted raw, therefore only raw byte arrays should be used for the actual errorData.
        /// </param>
        public void SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species ErrorType, WACPClassId MessageClassId, WACPClassId ObjectClassId, UInt16 ErrorCode, Byte[] errorData)
        {
            if (this.BypassEndpoint != null)
                return;

            if (this.hDevice == IntPtr.Zero)
                return;

            // Raise the event in addition
            if (this.OutgoingError_ != null)
                this.OutgoingError_(this, ErrorType, MessageClassId, null);

            Externs.SendErrorExt(this.baseStack.hStack,
                                this.hDevice,
                                (UInt32)MessageClassId, 
                                (UInt32)ObjectClassId, 
                                (Byte)ErrorType, 
                                ErrorCode, 
                                errorData, 
                                (Int16)errorData.Length);

        }

        /// <summary>
        /// Send a proper error message back to the device in response to an Incoming message.
        /// </summary>
        /// <param name="ErrorType">
        /// A positive number indicates an ACK, negative indicates an error condition.
        /// </param>
        /// <param name="MessageClassId">
        /// The message class id that corresponds to this error, either incoming or one that the library attempted to send.
        /// </param>
        /// <param name="ObjectClassId">
        /// The object class id that corresponds to this error, either incoming or one that the library attempted to send. This should always follow your SendError in code, when possible.
        /// </param>
        /// <param name="ErrorObject">
        /// A negative error should be reported and specified by type here. If your ErrorType parameter is 0 (an ack), this should be null. Hint: Use one of the enumerations in the SDK to populate this easily.
        /// </param>
        /// <param name="ErrorCode">
        /// An appropriate error code that corresponds to the object specified. Set to zero unless there is a specific error code for a negative acknowledgement.
        /// </param>
        /// <param name="crcData">Array of bytes containing 16-bit CRC value to be sent with error.
        ///  NOTE: This byte array will indicate that the sender recognized the specific object that was sent, but was unable to decode it or understand the message completely.
        /// </param>
        public void SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species ErrorType, WACPClassId MessageClassId, WACPClassId ObjectClassId, UInt16 ErrorCode, Int16 crcData)
        {
            // Get Bytes and present to network in network order
            byte[] crcBytes = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(crcData));
            SendError(ErrorType, MessageClassId, ObjectClassId, ErrorCode, crcBytes);
        }

        /// <summary>
        /// Send a message to the device.
        /// Note that some versions of WACP Source Control may crash when passing
        /// DMOIB objects as parameters when running in an STA (ie, inside a W/Win app).
        /// The workaround is to create the object earlier outside the Send call and refer
        /// to that object when invoking Send.
        /// </summary>
        /// <param name="MsgClassId">
        /// The class id of the message to send.
        /// </param>
        /// <param name="Object">
        /// The object you want to send with that message.
        /// </param>
        public void Send(ClassFamily Family, ClassGenus Genus, IConvertible Species, DMOIB Object)
        {
            Send(new WACPClassId(Family, Genus, Species), Object);
        }

        /// <summary>
        /// Send a message to the device.
        /// Note that some versions of WACP Source Control may crash when passing
        /// DMOIB objects as parameters when running in an STA (ie, inside a W/Win app).
        /// The workaround is to create the object earlier outside the Send call and refer
        /// to that object when invoking Send.
        /// </summary>
        /// <param name="MsgClassId">
        /// The class id of the message to send.
        /// </param>
        /// <param name="Object">
        /// The object you want to send with that message.
        /// </param>
        public void Send(WACPClassId MsgClassId, DMOIB Object)
        {
            Int16 dummy;
            Send(MsgClassId, Object, out dummy);
        }

        /// <summary>
        /// Send a message to the device.
        /// Note that some versions of WACP Source Control may crash when passing
        /// DMOIB objects as parameters when running in an STA (ie, inside a W/Win app).
        /// The workaround is to create the object earlier outside the Send call and refer
        /// to that object when invoking Send.
        /// </summary>
        /// <param name="MsgClassId">
        /// The class id of the message to send.
        /// </param>
        /// <param name="Object">
        /// The object you want to send with that message.
        /// </param>
        /// <param name="sentCrc">
        /// The computed CRC for the sent object, if there is one. Object messages without CRCs will result in a
        /// value of 0 in this parameter.
        /// </param>
        public void Send(WACPClassId MsgClassId, DMOIB Object, out Int16 sentCrc)
        {
            sentCrc = 0;

            this.ConnectLockRelease.Set();

            if (this.BypassEndpoint != null)
                return;

            if (this.hDevice == IntPtr.Zero)
                return;

            try
            {
                if (Object == null)
                    Externs.Execute(this.baseStack.hStack, this.hDevice, (UInt32)MsgClassId, IntPtr.Zero);
                else
                {
                    IntPtr p = Object.CreateHandle();
                    try
                    {
                        Externs.ExecuteExt(this.baseStack.hStack, this.hDevice, (UInt32)MsgClassId, p, out sentCrc);
                    }
                    finally
                    {
                        Externs.CloseDataHandle(p);
                    }
                }

                if (this.OutgoingMessage_ != null)
                    this.OutgoingMessage_(this, MsgClassId, Object);
            }
            catch (AccessViolationException)
            {
                try
                {
                    Externs.Disconnect(this.baseStack.hStack, this.hDevice);
                }
                catch
                { }
                this.Shutdown(null);
            }
        }
        #endregion Message/Error Internal Processing

        #region ACK

        /// <summary>
        /// Send a proper ACK in response to an incoming command.
        /// </summary>
        /// <param name="Message">
        /// The class id of the incoming command.
        /// </param>
        /// <param name="Object">
        /// The object that you received in that command (never null).
        /// </param>
        public void Ack(WACPClassId Message, MOIB Object)
        {
            if(Object == null)
                this.SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species.EsgACK, Message, Message, null, 0);
            else
                this.SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species.EsgACK, Message, Object.ObjectClassId, null, 0);
        }

        /// <summary>
        /// Send a proper ACK in response to an incoming command.
        /// </summary>
        /// <param name="Message">
        /// The class id of the incoming command.
        /// </param>
        /// <param name="Object">
        /// The object that you received in that command (never null).
        /// </param>
        /// <param name="objectCrc">Calculated CRC of the object sent along with the command.</param>
        public void Ack(WACPClassId Message, MOIB Object, Int16 objectCrc)
        {
            if (Object == null)
                this.SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species.EsgACK, Message, Message, 0, objectCrc);
            else
                this.SendError(DDS_WACP_CDLL.FmERROR.CErrEStd.Species.EsgACK, Message, Object.ObjectClassId, 0, objectCrc);
        }

        #endregion

        #region Threaded Subscriptions

        private Thread SubscriptionThread;
        private List<SubscriptionInfo> Subscriptions = new List<SubscriptionInfo>();
        private System.Threading.ManualResetEvent RecalculateSubscriptionsEvent = new ManualResetEvent(false);

        /// <summary>
        /// Sets whether subscribed object updates will be sent to the device.
        /// </summary>
        /// <remarks>
        /// This value only influences the behavior of subscriptions; if a subscription
        /// is already active, it will continue to send object updates even if
        /// this property is set to true.
        /// </remarks>
        public bool SubscriptionsDisabled;

        /// <summary>
        /// Represents an active object subscription.
        /// </summary>
        public class SubscriptionInfo : IDisposable
        {
            private WeakReference WeakDevice;
            private WACPClassId OutgoingMessage;
            private IList<ClassIdDescription> IncomingMessages;
            private MessageEvent Message_;
            private Device Device
            {
                get { return (Device)WeakDevice.Target; }
                set { this.WeakDevice = new WeakReference(value); }
            }

            /// <summary>
            /// Event that's fired for incoming object updates when subscribed.
            /// </summary>
            /// <remarks>
            /// Any messages received that you do not wish to process
            /// should return false from this event so it can be processed
            /// by other handling.
            /// </remarks>
            public event MessageEvent Message
            {
                add { System.Threading.Interlocked.Exchange<MessageEvent>(ref this.Message_, (MessageEvent)(Delegate.Combine(this.Message_, value))); }
                remove { System.Threading.Interlocked.Exchange<MessageEvent>(ref this.Message_, (MessageEvent)(Delegate.Remove(this.Message_, value))); }
            }

            /// <summary>
            /// The object that is being sent in the subscription.
            /// </summary>
            public DMOIB Object;
            private TimeSpan Rate;

            /// <summary>
            /// Determines if this subscription is currently idle.
            /// A disabled subscription will not send object updates,
            /// but will accept incoming ones.
            /// </summary>
            public bool Disabled = true;

            internal SubscriptionInfo(Device Device, WACPClassId OutgoingMessage, IList<ClassIdDescription> IncomingMessages, DMOIB Object, TimeSpan Rate)
            {
                this.Device = Device;
                this.OutgoingMessage = OutgoingMessage;
                this.IncomingMessages = IncomingMessages;
                this.Object = Object;
                this.Rate = Rate;

                Device.Message += new MessageEvent(Device_Message);
            }

            private bool Device_Message(Device sender, WACPClassId MsgClassId, DMOIB Object)
            {
                if (this.Disabled)
                    return false;

                foreach (ClassIdDescription cid in this.IncomingMessages)
                {
                    if (cid.Matches(MsgClassId))
                    {
                        LastEpoch = DateTime.Now;
                        if (this.Message_ != null)
                            this.Message_(sender, MsgClassId, Object);
                        return true;
                    }
                }

                return false;
            }

            private DateTime LastEpoch;

            /// <summary>
            /// The time remaining until the next object update is sent.
            /// </summary>
            /// <remarks>
            /// This value may be negative. A negative value means that
            /// an update for a different subscription is overdue.
            /// </remarks>
            public TimeSpan TimeUntilNext
            {
                get { lock (this.Device.Subscriptions) { return (LastEpoch + Rate) - DateTime.Now; } }
            }

            /// <summary>
            /// Internal stub to send object updates.
            /// </summary>
            /// <returns>Time until next object update.</returns>
            protected internal TimeSpan Touch()
            {
                TimeSpan t = this.TimeUntilNext;
                if (t <= TimeSpan.Zero)
                {
                    if (!this.Disabled)
                    {
                        Device device = this.Device;
                        if (device == null)
                            return t;

                        lock (device.Subscriptions)
                        {
                            if (device.BypassEndpoint == null && !device.SubscriptionsDisabled)
                                device.Send(this.OutgoingMessage, this.Object);

                            // Bump the epoch of all subscriptions with the same outgoing class id (otherwise useless updates can flood the CMD channel)
                            foreach (SubscriptionInfo si in device.Subscriptions)
                            {
                                if (si.OutgoingMessage == this.OutgoingMessage)
                                    si.LastEpoch = DateTime.Now;
                            }
                        }
                    }
                    t = Rate;
                }

                return t;
            }

            private bool Disposed;

            /// <summary>
            /// Ends the subscription.
            /// </summary>
            public virtual void Dispose()
            {
                if (this.Disposed == true)
                    return;

                Device device = this.Device;
                if (device != null)
                {
                    lock (device.Subscriptions)
                    {
                        device.Subscriptions.Remove(this);
                        device.Message -= new MessageEvent(Device_Message);
                        device.RecalculateSubscriptionsEvent.Set();
                        this.Disposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts (or updates) an outgoing object subscription.
        /// </summary>
        /// <param name="OutgoingMessage">
        /// The class id of the outgoing message.
        /// </param>
        /// <param name="IncomingMessage">
        /// The class id of the response.
        /// </param>
        /// <param name="Object">
        /// The object to send periodically.
        /// </param>
        /// <param name="Rate">
        /// The rate at which to send said object.
        /// </param>
        /// <returns>
        /// A subscription token.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The returned subscription object represents the particular
        /// subscription combination of object and associated outgoing message
        /// and incoming acknowledgement. The returned token should be disposed
        /// to end the subscription.
        /// </para>
        /// <para>
        /// Note that timeliness of subscription updates is best-effort. There
        /// are no guarantees that updates will be sent at precisely the specified
        /// timespan.
        /// </para>
        /// </remarks>
        public SubscriptionInfo Subscribe(WACPClassId OutgoingMessage, WACPClassId IncomingMessage, DMOIB Object, TimeSpan Rate)
        {
            return Subscribe(OutgoingMessage, IncomingMessage, Object, Rate, false);
        }

        /// <summary>
        /// Starts (or updates) an outgoing object subscription.
        /// </summary>
        /// <param name="OutgoingMessage">
        /// The class id of the outgoing message.
        /// </param>
        /// <param name="IncomingMessage">
        /// The class id of the response.
        /// </param>
        /// <param name="Object">
        /// The object to send periodically.
        /// </param>
        /// <param name="Rate">
        /// The rate at which to send said object.
        /// </param>
        /// <param name="StartDisabled">Determines if the subscription will begin sending periodic updates immediately,
        /// or if it will be idle until enabled later.</param>
        /// <returns>
        /// A subscription token.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The returned subscription object represents the particular
        /// subscription combination of object and associated outgoing message
        /// and incoming acknowledgement. The returned token should be disposed
        /// to end the subscription.
        /// </para>
        /// <para>
        /// Note that timeliness of subscription updates is best-effort. There
        /// are no guarantees that updates will be sent at precisely the specified
        /// timespan.
        /// </para>
        /// </remarks>
        public SubscriptionInfo Subscribe(WACPClassId OutgoingMessage, WACPClassId IncomingMessage, DMOIB Object, TimeSpan Rate, bool StartDisabled)
        {
            return Subscribe(OutgoingMessage, new ClassIdDescription[] { new ClassIdDescription(IncomingMessage, ClassIdDescription.MatchMode.All) }, Object, Rate, StartDisabled);
        }

        /// <summary>
        /// Starts (or updates) an outgoing object subscription.
        /// </summary>
        /// <param name="OutgoingMessage">The class id of the outgoing message.</param>
        /// <param name="IncomingMessages">
        /// The class id of the response.
        /// </param>
        /// <param name="Object">
        /// The object to send periodically.
        /// </param>
        /// <param name="Rate">
        /// The rate at which to send said object.
        /// </param>
        /// <param name="StartDisabled">Determines if the subscription will begin sending periodic updates immediately,
        /// or if it will be idle until enabled later.</param>
        /// <returns>
        /// A subscription token.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The returned subscription object represents the particular
        /// subscription combination of object and associated outgoing message
        /// and incoming acknowledgement. The returned token should be disposed
        /// to end the subscription.
        /// </para>
        /// <para>
        /// Note that timeliness of subscription updates is best-effort. There
        /// are no guarantees that updates will be sent at precisely the specified
        /// timespan.
        /// </para>
        /// </remarks>
        public SubscriptionInfo Subscribe(WACPClassId OutgoingMessage, IList<ClassIdDescription> IncomingMessages, DMOIB Object, TimeSpan Rate, bool StartDisabled)
        {
            SubscriptionInfo Subscription = new SubscriptionInfo(this, OutgoingMessage, IncomingMessages, Object, Rate);
            lock (this.Subscriptions)
            {
                Subscription.Disabled = StartDisabled;
                this.Subscriptions.Add(Subscription);
                if (this.SubscriptionThread == null)
                {
                    this.SubscriptionThread = new Thread(WatchSubscriptions);
                    this.SubscriptionThread.Start();
                }
                else
                    this.RecalculateSubscriptionsEvent.Set();
            }
            return Subscription;
        }

        /// <summary>
        /// Convenience function to end an active subscription.
        /// </summary>
        /// <param name="Subscription">
        /// The token returned by Subscribe.
        /// </param>
        public void Unsubscribe(SubscriptionInfo Subscription)
        {
            Subscription.Dispose();
        }

        private void WatchSubscriptions()
        {
            while (true)
            {
                TimeSpan Next = TimeSpan.MaxValue;
                TimeSpan t;
                lock (this.Subscriptions)
                {
                    // Touch all the subscriptions, find the one that expires soonest
                    // Also touch any those that are <= 0
                    foreach (SubscriptionInfo si in this.Subscriptions)
                    {
                        t = si.Touch();
                        if (t < Next)
                            Next = t;
                    }
                    if (this.Subscriptions.Count == 0)
                    {
                        this.SubscriptionThread = null;
                        break;
                    }
                }
                // This will return if a new subscription is added, which will
                // reset the thread so it doesn't take as long as other subscriptions
                this.RecalculateSubscriptionsEvent.WaitOne(Next, true);
                this.RecalculateSubscriptionsEvent.Reset();
            }
        }

        #endregion Threaded Subscriptions

        #region Synchronous Request/Reply

        /// <summary>
        /// Represents the result of a synchronous message transaction.
        /// </summary>
        public class RequestResult
        {
            /// <summary>
            /// Constants that indicate the results of a synchronous message transaction.
            /// </summary>
            public enum ResponseType
            {
                /// <summary>
                /// A valid response message was received.
                /// </summary>
                Message,
                /// <summary>
                /// The target device reported a successful command receipt.
                /// </summary>
                Ack,
                /// <summary>
                /// The target device reported an error in response to the message.
                /// </summary>
                Nack,
                /// <summary>
                /// A correct response was not received within the specified time.
                /// </summary>
                Timeout,
                /// <summary>
                /// A connection error terminated the message transaction.
                /// </summary>
                Aborted
            }

            private ResponseType type;
            private DMOIB obj;
            private WACPClassId reply;

            /// <summary>
            /// The results of the transaction.
            /// </summary>
            public ResponseType Type { get { return this.type; } internal set { this.type = value; } }

            /// <summary>
            /// The object attached with the response, if any.
            /// </summary>
            public DMOIB Object { get { return this.obj; } internal set { this.obj = value; } }

            /// <summary>
            /// The actual response message class id.
            /// </summary>
            public WACPClassId Reply { get { return this.reply; } internal set { this.reply = value; } }

            internal RequestResult()
            {
            }
        }

        /// <summary>
        /// Executes a synchronous message transaction.
        /// </summary>
        /// <param name="Message">
        /// The class id of the message to send.
        /// </param>
        /// <param name="ValidResponse">
        /// The class id of the response message to receive. If the specified
        /// message is successful but a different response is received instead,
        /// the provided result is set to Aborted.
        /// </param>
        /// <param name="TimeoutMs">
        /// The amount of time to wait for a valid response.
        /// </param>
        /// <returns>
        /// A RequestResult object representing the result of the message transaction.
        /// </returns>
        /// <remarks>
        /// The device cannot invoke any synchronous operation on the dispatch
        /// thread. In all other cases, the device can be considered thread-safe.
        /// </remarks>
        public RequestResult Request(WACPClassId Message, WACPClassId ValidResponse)
        {
            return Request(Message, null, new ClassIdDescription[] { new ClassIdDescription(ValidResponse, ClassIdDescription.MatchMode.All) }, new TimeSpan(0, 0, 3), null);
        }

        /// <summary>
        /// Executes a synchronous message transaction.
        /// </summary>
        /// <param name="Message">
        /// The class id of the message to send.
        /// </param>
        /// <param name="SendObject">
        /// The object to send with the message.
        /// </param>
        /// <param name="ValidResponse">
        /// The class id of the response message to receive. If the specified
        /// message is successful but a different response is received instead,
        /// the provided result is set to Aborted.
        /// </param>
        /// <param name="TimeoutMs">
        /// The amount of time to wait for a valid response.
        /// </param>
        /// <returns>
        /// A RequestResult object representing the result of the message transaction.
        /// </returns>
        /// <remarks>
        /// The device cannot invoke any synchronous operation on the dispatch
        /// thread. In all other cases, the device can be considered thread-safe.
        /// </remarks>
        public RequestResult Request(WACPClassId Message, DMOIB SendObject, WACPClassId ValidResponse)
        {
            return Request(Message, SendObject, new ClassIdDescription[] { new ClassIdDescription(ValidResponse, ClassIdDescription.MatchMode.All) }, new TimeSpan(0, 0, 3), null);
        }

        /// <summary>
        /// Executes a synchronous message transaction.
        /// </summary>
        /// <param name="Message">
        /// The class id of the message to send.
        /// </param>
        /// <param name="SendObject">
        /// The object to send with the message.
        /// </param>
        /// <param name="ValidResponse">
        /// The class id of the response message to receive. If the specified
        /// message is successful but a different response is received instead,
        /// the provided result is set to Aborted.
        /// </param>
        /// <param name="TimeoutMs">
        /// The amount of time to wait for a valid response.
        /// </param>
        /// <returns>
        /// A RequestResult object representing the result of the message transaction.
        /// </returns>
        /// <remarks>
        /// The device cannot invoke any synchronous operation on the dispatch
        /// thread. In all other cases, the device can be considered thread-safe.
        /// </remarks>
        public RequestResult Request(WACPClassId Message, DMOIB SendObject, WACPClassId ValidResponse, TimeSpan Timeout)
        {
            return Request(Message, SendObject, new ClassIdDescription[] { new ClassIdDescription(ValidResponse, ClassIdDescription.MatchMode.All) }, Timeout, null);
        }

        /// <summary>
        /// Executes a synchronous message transaction.
        /// </summary>
        /// <param name="Message">
        /// The class id of the message to send.
        /// </param>
        /// <param name="SendObject">
        /// The object to send with the message.
        /// </param>
        /// <param name="ValidResponse">
        /// The class id of the response message to receive. If the specified
        /// message is successful but a different response is received instead,
        /// the provided result is set to Aborted.
        /// </param>
        /// <param name="TimeoutMs">
        /// The amount of time to wait for a valid response.
        /// </param>
        /// <param name="AbortEvent">
        /// A ManualResetEvent, which when signaled, causes the fuction to
        /// return immediately with an Aborted response.
        /// </param>
        /// <returns>
        /// A RequestResult object representing the result of the message transaction.
        /// </returns>
        /// <remarks>
        /// The device cannot invoke any synchronous operation on the dispatch
        /// thread. In all other cases, the device can be considered thread-safe.
        /// </remarks>
        public RequestResult Request(WACPClassId Message, DMOIB SendObject, WACPClassId ValidResponse, TimeSpan Timeout, AutoResetEvent AbortEvent)
        {
            return Request(Message, SendObject, new ClassIdDescription[] { new ClassIdDescription(ValidResponse, ClassIdDescription.MatchMode.All) }, Timeout, AbortEvent);
        }

        /// <summary>
        /// Executes a synchronous message transaction.
        /// </summary>
        /// <param name="Message">
        /// The class id of the message to send.
        /// </param>
        /// <param name="SendObject">
        /// The object to send with the message.
        /// </param>
        /// <param name="ValidResponses">
        /// A list of possible class ids for the response sent by the device.
        /// </param>
        /// <param name="TimeoutMs">
        /// The amount of time to wait for a valid response.
        /// </param>
        /// <param name="AbortEvent">
        /// A ManualResetEvent, which when signaled, causes the fuction to
        /// return immediately with an Aborted response.
        /// </param>
        /// <returns>
        /// A RequestResult object representing the result of the message transaction.
        /// </returns>
        /// <remarks>
        /// The device cannot invoke any synchronous operation on the dispatch
        /// thread. In all other cases, the device can be considered thread-safe.
        /// </remarks>
        public RequestResult Request(WACPClassId Message, DMOIB SendObject, IList<ClassIdDescription> ValidResponses, TimeSpan Timeout, AutoResetEvent AbortEvent)
        {
            if (AbortEvent == null)
                AbortEvent = new AutoResetEvent(false);

            // Only spawn a thread if we're inside WinForms; otherwise the system might
            // not process pending messages correctly.
            if (System.Windows.Forms.Application.MessageLoop)
            {
                RequestResult Result = null;
                Thread request = new Thread(delegate()
                {
                    Result = this.RequestInternal(Message, SendObject, ValidResponses, Timeout, AbortEvent);
                });
                request.Start();
                request.Join();
                return Result;
            }
            else
                return this.RequestInternal(Message, SendObject, ValidResponses, Timeout, AbortEvent);
        }

        private RequestResult RequestInternal(WACPClassId Message, DMOIB SendObject, IList<ClassIdDescription> ValidResponses, TimeSpan Timeout, AutoResetEvent AbortEvent)
        {
            RequestResult Result = new RequestResult();

            ClassIdDescription[] watchFor = new ClassIdDescription[ValidResponses.Count];
            ValidResponses.CopyTo(watchFor, 0);

            Device.MessageEvent msgHandler = delegate(Device sender, WACPClassId MsgClassId, DMOIB RecvObject)
            {
                foreach (ClassIdDescription cid in watchFor)
                {
                    if (cid.Matches(MsgClassId))
                    {
                        Result.Object = RecvObject;
                        Result.Reply = MsgClassId;
                        Result.Type = Device.RequestResult.ResponseType.Message;
                        AbortEvent.Set();
                        return true;
                    }
                }
                return false;
            };
            Device.ErrorEvent errHandler = delegate(Device sender, DDS_WACP_CDLL.FmERROR.CErrEStd.Species type, WACPClassId ErrorMsg, DMOIB RecvObject)
            {
                // Check to see if this corresponds to our request
                // Or if it corresponded to our object
                if (ErrorMsg == Message ||
                    (SendObject != null && ErrorMsg == SendObject.ObjectClassId))
                {
                    Result.Reply = ErrorMsg;
                    Result.Object = RecvObject;
                    if (type == DDS_WACP_CDLL.FmERROR.CErrEStd.Species.EsgACK)
                        Result.Type = Device.RequestResult.ResponseType.Ack;
                    else
                        Result.Type = Device.RequestResult.ResponseType.Nack;
                    AbortEvent.Set();
                    return true;
                }
                return false;
            };
            DisconnectEvent disconnectHandler = delegate(IMedicalDevice dev)
            {
                Result.Type = Device.RequestResult.ResponseType.Aborted;
                AbortEvent.Set();
            };

            Result.Type = Device.RequestResult.ResponseType.Aborted;
                
            try
            {
                this.Message += msgHandler;
                this.Error += errHandler;
                this.Disconnected += disconnectHandler;

                Send(Message, SendObject);
                if (!Connected)
                {
                    Result.Type = RequestResult.ResponseType.Aborted;
                }
                else if (!AbortEvent.WaitOne(Timeout, true))
                {
                    Result.Type = Device.RequestResult.ResponseType.Timeout;
                }
            }
            finally
            {
                this.Message -= msgHandler;
                this.Error -= errHandler;
                this.Disconnected -= disconnectHandler;
            }

            return Result;
        }

        #endregion Synchronous Request/Reply

        #region Keep-Alives

        /// <summary>
        /// State enum for explicit keep-alives with WACPv2.
        /// </summary>
        public enum KeepAliveState : byte
        {
            KeepAliveOn = 0,
            KeepAliveOff = 1,
            KeepAliveCheck = 2
        }
        
        /// <summary>
        /// Gets or sets a value that determines if the library periodically checks the device
        /// connection state through the use of implicit keep-alive messages.
        /// </summary>
        public bool KeepAliveEnabled
        {
            get
            {
                System.Boolean result;
                if (Externs.GetKeepAlive(this.baseStack.hStack, this.hDevice, out result))
                    return result;
                else
                    throw new Exception("Unable to get Keepalive status.");
            }
            set
            {
                if (!Externs.SetKeepAlive(this.baseStack.hStack, this.hDevice, value))
                {
                    throw new Exception("Unable to set Keepalive status.");
                }
            }
        }

        /// <summary>
        ///  Sets the keep-alive state using the explicit keep alive protocol defined
        /// in WACP Version 2.
        /// </summary>
        /// <param name="state">KeepAliveOn, KeepAliveOff or KeepAliveCheck</param>
        /// <param name="synchronize">With a setting of "On", this determines if both sides
        /// agree on the keep alive settings.</param>
        /// <param name="interval">Send interval.</param>
        /// <param name="timeout">Whether both devices should agree on their settings (On only).</param>
        /// <remarks>Dev libraries that do not implement WACPv2 will report success even if
        /// KeepAliveOn is set, but implicit keep-alive will be used.</remarks>
        public Boolean SetKeepAlive(KeepAliveState state, Boolean synchronize, TimeSpan interval, TimeSpan timeout)
        {
            if (interval > timeout)
                throw new ArgumentException("Interval must be smaller than timeout.");

            return Externs.SetKeepAliveExt(this.baseStack.hStack, this.hDevice, state, synchronize, (Int32)Math.Round(interval.TotalSeconds), (Int32)Math.Round(timeout.TotalSeconds));
        }

        /// <summary>
        /// Gets the current state of explicit keep-alive.
        /// </summary>
        /// <param name="state">Out parameter indicates keep alive state.</param>
        /// <param name="interval">The interval at which keep-alives are sent.</param>
        /// <param name="timeout">The time between received messages at which the device is disconnected.</param>
        /// <returns>Success or failure.</returns>
        public Boolean GetKeepAlive(out KeepAliveState state, out TimeSpan interval, out TimeSpan timeout)
        {
            Int32 s, t;
            Boolean ret = Externs.GetKeepAliveExt(this.baseStack.hStack, this.hDevice, out state, out s, out t);

            interval = TimeSpan.FromSeconds(s);
            timeout = TimeSpan.FromSeconds(t);

            return ret;
        }

        #endregion Keep-Alives

        #region Device Files
    
        /// <summary>
        /// Transfers a file from the local machine to the device.
        /// </summary>
        /// <param name="path">
        /// A path on the device to which to write the file; if it exists, it will be overwritten.
        /// </param>
        /// <param name="file">
        /// An array of bytes containing the raw data to write.
        /// </param>
        /// <exception cref="FileNotFoundException">Device could not find or create the file.</exception>
        /// <exception cref="TimeoutException">Operation timed out.</exception>
        /// <exception cref="OperationCanceledException">Device cancelled the transfer.</exception>
        /// <exception cref="NotSupportedException">Operation not supported by device.</exception>
        [Obsolete("This method is untested; use at risk.")]
        public void PutFile(string path, byte[] file)
        {
            TimeSpan timeout = new TimeSpan(0, 0, 5);

            WatchDog doggie = new WatchDog();
            bool success = false;
            CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc CDesc = GetPutFileConfiguration(path, file);
            doggie.Start(timeout);

            Device.RequestResult response;

            Device.MessageEvent replyHandler = delegate(Device sender, WACPClassId MsgClassId, DMOIB Object)
            {
                if (Object != null && Object.ObjectClassId == new WACPClassId(ClassFamily.FmDATATRANSFER, ClassGenus.GnDATAEXT, CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd.Species.SpSTANDARD))
                {
                    CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd data = (CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd)Object;
                    if (data.Identifier != CDesc.Identifier)
                    {
                        return false;
                    }
                    else if (MsgClassId == (WACPClassId)CDataTransferFamily.WACPMessages.DATATRANSFER_Request_GET_DATA)
                    {
                        // Write data to device file.
                        int chunkPos = (int)data.SeqNumber - 1;
                        // Bounds check
                        if (chunkPos >= file.Length)
                            return false;

                        data.Data = new byte[Math.Min(CDesc.DataPacketSize, file.Length - chunkPos)];

                        for (int i = 0; i < data.Data.Length; i++)
                        {
                            data.Data[i] = file[chunkPos + i];
                        }

                        Send(CDataTransferFamily.WACPMessages.DATATRANSFER_Response_PUT_DATA, data);
                        doggie.Pet();
                        return true;
                    }
                    else if (MsgClassId == CDataTransferFamily.WACPMessages.DATATRANSFER_Command_EXECUTE_DTT)
                    {
                        // Abort -- no success
                        success = false;
                        Ack(MsgClassId, Object);
                        doggie.Set();
                        return true;
                    }
                    else if (MsgClassId == CDataTransferFamily.WACPMessages.DATATRANSFER_Status_REPORT_DTC)
                    {
                        // End Transmission
                        success = true;
                        Ack(MsgClassId, Object);
                        doggie.Set();
                        return true;
                    }
                }
                return false;
            };

            try
            {
                this.Message += replyHandler;

                // set up current position start
                CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd result = new CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd();
                result.Identifier = CDesc.Identifier;
                result.SeqNumber = 1; //Beginning

                response = Request(CDataTransferFamily.WACPMessages.DATATRANSFER_Status_REPORT_DTR,
                     result,
                     null,
                     timeout);
                doggie.Pet();

                //Make sure we got an initial ACK Response, otherwise we do not have support
                if (response.Type != Device.RequestResult.ResponseType.Ack)
                {
                    throw new NotSupportedException("Error sending file to device.");
                }

                doggie.WaitOne();

                if (doggie.Triggered == true)
                {
                    throw new TimeoutException("Timeout waiting to write file.");
                }

                if (success == false)
                {
                    throw new OperationCanceledException("Device cancelled the transfer.");
                }

                // Everything worked!
            }
            finally
            {
                this.Message -= replyHandler;
            }
        }

        private CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc GetPutFileConfiguration(string path, byte[] file)
        {
            DDS_WACP_CDLL.FmERROR.CErrEStd pErr;
            Device.RequestResult response;
            CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc CDesc = new CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc();
            TimeSpan timeout = new TimeSpan(0, 0, 5);

            CFileSysFamily.FmFILESYS.CFileSysPSelector Selector = new CFileSysFamily.FmFILESYS.CFileSysPSelector();
            Selector.PathName = path;

            CDesc.Role = CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc.RoleEnum.DATA_SOURCE;
            CDesc.InitSeqNumber = 1;
            CDesc.TotalDataSize = (uint)file.Length;
            CDesc.DataPacketSize = 2048;
            CDesc.Descriptor = new DMOIB[] { Selector };
            CDesc.WindowSize = 4;
            CDesc.Identifier = (uint)(DateTime.Now.GetHashCode());

            response = Request(CDataTransferFamily.WACPMessages.DATATRANSFER_Request_GET_CONFIG,
                    CDesc,
                    CDataTransferFamily.WACPMessages.DATATRANSFER_Response_PUT_CONFIG,
                    timeout);

            if (response.Type != Device.RequestResult.ResponseType.Message)
            {

                try
                {
                    pErr = (DDS_WACP_CDLL.FmERROR.CErrEStd)response.Object;

                    if (pErr.ErrorCode == (ushort)DDS_WACP_CDLL.FmERROR.CErrEStd.DeviceErrorEnum.EjmSECURITY_VIOLATION)
                    {
                        throw new SecurityException(pErr.Description);
                    }
                    else if (pErr.ErrorCode == (ushort)DDS_WACP_CDLL.FmERROR.CErrEStd.DeviceErrorEnum.EcaFILE_NOT_FOUND)
                    {
                        throw new FileNotFoundException(pErr.Description);
                    }
                    else if (pErr.ErrorCode == (ushort)DDS_WACP_CDLL.FmERROR.CErrEStd.DeviceErrorEnum.EcaINVALID_PARAMETER)
                    {
                        throw new ArgumentException(pErr.Description);
                    }
                }
                catch (NullReferenceException)
                {
                }

                throw new NotSupportedException("Error retrieving file from device.");
            }

            if (response.Object != null)
            {
                CDesc = (CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc)response.Object;
            }
            else
            {
                throw new NotSupportedException("Error retrieving file from device.");
            }

            return CDesc;
        }

        /// <summary>
        /// Obtains a remote file from the device.
        /// </summary>
        /// <param name="path">The device path that should be retrieved.</param>
        /// <returns>Raw byte array of the file's contents.</returns>
        /// <exception cref="FileNotFoundException">File did not exist on the device.</exception>
        /// <exception cref="NotSupportedException">Feature not supported by device.</exception>
        /// <exception cref="SecurityException">File was protected by the device.</exception>
        public byte[] GetFile(string path)
        {
            byte[] file;
            TimeSpan timeout = new TimeSpan(0, 0, 5);

            DDS_WACP_CDLL.FmERROR.CErrEStd pErr;
            Device.RequestResult response;
            CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc CDesc = new CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc();

            CFileSysFamily.FmFILESYS.CFileSysPSelector Selector = new CFileSysFamily.FmFILESYS.CFileSysPSelector();
            Selector.PathName = path;

            CDesc.InitSeqNumber = 1;
            CDesc.Role = CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc.RoleEnum.DATA_RECIPIENT;
            CDesc.Descriptor = new DMOIB[] { Selector };

            response = Request(CDataTransferFamily.WACPMessages.DATATRANSFER_Request_GET_CONFIG,
                CDesc,
                CDataTransferFamily.WACPMessages.DATATRANSFER_Response_PUT_CONFIG,
                timeout);

            if (response.Type != Device.RequestResult.ResponseType.Message)
            {
                try
                {
                    pErr = (DDS_WACP_CDLL.FmERROR.CErrEStd)response.Object;

                    if (pErr.ErrorCode == (ushort)DDS_WACP_CDLL.FmERROR.CErrEStd.DeviceErrorEnum.EjmSECURITY_VIOLATION)
                    {
                        throw new SecurityException(pErr.Description);
                    }
                    else if (pErr.ErrorCode == (ushort)DDS_WACP_CDLL.FmERROR.CErrEStd.DeviceErrorEnum.EcaFILE_NOT_FOUND)
                    {
                        throw new FileNotFoundException(pErr.Description);
                    }
                    else if (pErr.ErrorCode == (ushort)DDS_WACP_CDLL.FmERROR.CErrEStd.DeviceErrorEnum.EcaINVALID_PARAMETER)
                    {
                        throw new ArgumentException(pErr.Description);
                    }
                }
                catch (NullReferenceException)
                {
                }

                throw new NotSupportedException("Error retrieving file from device.");
            }

            if (response.Object != null)
            {
                CDesc = (CDataTransferFamily.FmDATATRANSFER.CDataTransferCDesc)response.Object;
            }
            else
            {
                throw new NotSupportedException("Error retrieving file from device.");
            }

            file = new byte[CDesc.TotalDataSize];

            // Send the REPORT_DTR status to start the transfer.
            CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd param = new CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd();
            param.Identifier = CDesc.Identifier;
            param.SeqNumber = 1;

            response = Request(CDataTransferFamily.WACPMessages.DATATRANSFER_Status_REPORT_DTR,
                param,
                null,
                timeout);

            //Make sure we got an initial ACK Response, otherwise we do not have support
            if (response.Type != Device.RequestResult.ResponseType.Ack)
            {
                throw new NotSupportedException("Error retrieving file from device.");
            }

            // Request the data with an empty buffer each time
            do
            {
                param.Data = new byte[] { };

                response = Request(CDataTransferFamily.WACPMessages.DATATRANSFER_Request_GET_DATA,
                    param,
                    CDataTransferFamily.WACPMessages.DATATRANSFER_Response_PUT_DATA,
                    timeout);

                // A timeout or NACK carries no data.
                if (response.Type != Device.RequestResult.ResponseType.Message)
                {
                    throw new NotSupportedException("Error retrieving file from device.");
                }

                param = (CDataTransferFamily.FmDATATRANSFER.CDataTransferDExtStd) response.Object;

                if (param.Data.Length > 0)
                {
                    param.Data.CopyTo(file, (param.SeqNumber - 1));
                    param.SeqNumber = (uint)(param.SeqNumber + param.Data.Length);
                }
                else
                {
                    break;
                }

            } while (param.SeqNumber <= CDesc.TotalDataSize);

            param.Data = new byte[] { };

            response = Request(CDataTransferFamily.WACPMessages.DATATRANSFER_Status_REPORT_DTC,
                    param,
                    null,
                    timeout);

            //Make sure we got an ACK Response, otherwise we do not have support
            if (response.Type != Device.RequestResult.ResponseType.Ack)
            {
                throw new NotSupportedException("Error retrieving file from device.");
            }

            // The next sequence number tells how much came: an empty packet before the end
            // leaves the file short.
            if (param.SeqNumber - 1 != CDesc.TotalDataSize)
            {
                throw new NotSupportedException("Error retrieving file from device.");
            }

            return file;
        }

        /// <summary>
        /// Obtain and load the BDDS definuition from the device.
        /// </summary>
        /// <returns>True if successful.</returns>
        public Boolean LoadDefinitionFromDevice()
        {
            Byte[] bdds;
            try
            {
                bdds = GetFile("\\Device.bdds");
            }
            catch { return false; }

            if (bdds == null)
                return false;

            return Support.LoadDictionaries(bdds);

        }

        #endregion Device Files

        #region Bypass (fcConnection)

        /// <summary>
        /// Returns a list of all devices that can be bypassed.
        /// </summary>
        /// <returns>An array of device addresses.</returns>
        /// <exception cref="NotSupportedException">The device did not respond to the request, a valid response was not received, or the local device is already bypassed.</exception>
        /// <remarks>Some messages may not be permitted through the router and return this exception.</remarks>
        public DDS_WACP_CDLL.FmCONNECTION.CConDStd[] BypassList()
        {

            if (this.BypassRouter != null)
                throw new NotSupportedException("A bypass endpoint cannot be bypassed.");

            RequestResult r = Request(DDS_WACP_CDLL.WACPMessages.CONNECTION_Request_GETCONNLIST,
              null,
              DDS_WACP_CDLL.WACPMessages.CONNECTION_Response_PUTCONNLIST,
              new TimeSpan(0, 0, 3));

            if (r.Type != RequestResult.ResponseType.Message)
                throw new NotSupportedException("The device did not understand the request.");

            // Parse the list in to an array
            DDS_WACP_CDLL.FmCONNECTION.CConDExtLst connections = (DDS_WACP_CDLL.FmCONNECTION.CConDExtLst)r.Object;
            List<DDS_WACP_CDLL.FmCONNECTION.CConDStd> entries = new List<DDS_WACP_CDLL.FmCONNECTION.CConDStd>();

            foreach (DMOIB o in connections.ConnectionList)
            {
                DDS_WACP_CDLL.FmCONNECTION.CConDStd entry = (DDS_WACP_CDLL.FmCONNECTION.CConDStd)o;
                entries.Add(entry);
            }

            return entries.ToArray();
        }

        private Device bypassEndpoint;
        private Device bypassRouter;
        
        /// <summary>
        /// Returns the bypassed device when the current device is a bypass router.
        /// </summary>
        /// <remarks>
        /// When the current device is bypassed to another, all messages sent and
        /// received are with the bypassed device; this property returns said
        /// device when the current device is a router.
        /// </remarks>
        public Device BypassEndpoint
        {
            get { return this.bypassEndpoint; }
        }

        /// <summary>
        /// Returns the router device when the current device is a bypass endpoint.
        /// </summary>
        /// <remarks>
        /// When the current device is bypassed to another, all messages sent and
        /// received are with the bypassed device; this property returns the router
        /// to the bypassed device, which is what must be used to close the
        /// bypass connection (via Device.Close()).
        /// </remarks>
        public Device BypassRouter
        {
            get { return this.bypassRouter; }
        }

        /// <summary>
        /// Starts a bypass connection to another device over this receptor.
        /// </summary>
        /// <param name="Target">An element of a device address returned by BypassList or containing a well-known address.</param>
        /// <returns>A new Device object representing the bypassed device.</returns>
        public Device Bypass(DDS_WACP_CDLL.FmCONNECTION.CConDStd Target)
        {
            if (this.BypassRouter != null)
                throw new NotSupportedException("A bypass endpoint cannot be bypassed.");
            if (this.BypassEndpoint != null)
                throw new InvalidOperationException("This device is already bypassed; close the connection to the BypassEndpoint.");
            if (this.hDevice == IntPtr.Zero)
                throw new InvalidOperationException("This device cannot be bypassed; it is not connected.");

            RequestResult r = Request(DDS_WACP_CDLL.WACPMessages.CONNECTION_Command_STARTBYPASS,
                Target,
                null,
                new TimeSpan(0, 0, 3));

            if (r.Type != Device.RequestResult.ResponseType.Ack)
                throw new InvalidOperationException("Unable to receive a bypass response from the device.");

            DDS_WACP_CDLL.FmRENDEZVOUS.CRNDZDStd rnd = new DDS_WACP_CDLL.FmRENDEZVOUS.CRNDZDStd();

            rnd.DeviceGUID = Target.DeviceGUID;

            this.bypassEndpoint = new Device(this, rnd);

            BypassEvent callback; if((callback = this.BypassStarted) != null) callback(this, this.bypassEndpoint);
            ((WACPStack)this.Stack).BypassConnectInvoke(this.bypassEndpoint);
            return this.bypassEndpoint;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Close any open connection to this device and release all resources.
        /// All further operations on this device object will yield exceptions.
        /// </summary>
        public void Close()
        {
            IntPtr lp_hDevice = this.hDevice;

            // Could be unconnected or gone
            if (lp_hDevice == IntPtr.Zero)
                return;

            // End any active subscription
            if (this.SubscriptionThread != null)
            {
                lock (this.Subscriptions)
                {
                    this.Subscriptions.Clear();
                    this.RecalculateSubscriptionsEvent.Set();
                }
            }

            Device router = this.bypassRouter;
            // Close any active bypass
            if (router != null)
            {
                this.Send(DDS_WACP_CDLL.WACPMessages.CONNECTION_Command_ENDBYPASS, null);
                this.hDevice = IntPtr.Zero;
                router.bypassEndpoint = null;
                this.bypassRouter = null;
                if (router.BypassEnded_ != null)
                    router.BypassEnded_(router, this);
            }
            else
            {
                Externs.Disconnect(this.baseStack.hStack, lp_hDevice);

                lock (this.baseStack.devices)
                {
                    if (this.baseStack.devices.ContainsKey(lp_hDevice))
                        this.baseStack.devices.Remove(lp_hDevice);
                }

                this.hDevice = IntPtr.Zero;
            }
            this.InvokeDisconnected();
        }

        /// <summary>
        /// Close any open connection to this device and release all resources.
        /// All further operations on this device object will yield exceptions.
        /// </summary>
        /// <remarks>Functionally equivalent to Close().</remarks>
        public void Dispose()
        {
            // A bypass endpoint shares its router's handle: as in Close(), only the bypass ends.
            if (this.bypassRouter != null)
                this.Close();
            this.Shutdown(null);

            // Shut down our bypass device; we have to go through the bypassEndpoint
            // object because the hDevice values may not be currect.
            if (this.BypassEndpoint != null)
                this.BypassEndpoint.Close();
        }
        #endregion
    }
}
