/*
 * Drives WACPStack against device processes started through DeviceStandIn, whose arguments make
 * the device either connect to a host endpoint or listen on one. Tests attach TCP, UDP, serial,
 * USB, virtual channel and local data transports. They also use the static Connect helpers and the
 * older single-transport stack classes. Each test waits on StackEvents for connect and disconnect
 * notifications, then checks the device GUID, the Devices and Transports lists, keep-alive
 * settings and the disconnect reason. After each close the test takes the matching Disconnected
 * event, so the event queues stay in step with the devices it starts.
 */
using System;
using System.Net;
using RenbeTor.IO;
using RenbeTor.IO.WACP;
using Xunit;
using Reason = DDS_WACP_CDLL.FmCONNECTION.CConDDescriptor.DescriptorEnum;

#pragma warning disable 618

namespace RenbeTor.Tests
{
    /// <summary>Stack, transports, device identity and keep-alive with the device stand-in.</summary>
    public class StackTests
    {
        /// <summary>
        /// Runs one connect-close cycle: waits for the device, checks its GUID and closes it from
        /// the host side. It then expects the same Device in Disconnected and the device process to
        /// exit within ten seconds.
        /// </summary>
        static void SeesDevice(WACPStack stack, StackEvents events, string deviceArgs)
        {
            using (var dev = new DeviceStandIn(deviceArgs))
            {
                Device d = StackEvents.Next(events.Connected);
                Assert.Equal(dev.Guid, new Guid(d.CRNDZDStd.DeviceGUID));
                Assert.True(d.Connected);
                d.Close();
                Assert.Same(d, StackEvents.Next(events.Disconnected));
                Assert.True(dev.Process.WaitForExit(10000));
            }
        }

        [Fact]
        public void StackSeesDevicesComeAndGo()
        {
            // The stack's TCP transport listens on this free port and the device connects to it.
            int port = DeviceStandIn.FreePort();
            using (var stack = new WACPStack())
            {
                var events = new StackEvents(stack);
                Assert.Equal("WACP stand-in 1.0", stack.Version);
                var tcp = new TCPTransport(new IPEndPoint(IPAddress.Loopback, port));
                stack.AddTransport(tcp);
                Assert.Equal(new Transport[] { tcp }, stack.Transports);
                // Removing a transport that was never added throws ArgumentException.
                Assert.Throws<ArgumentException>(() => stack.RemoveTransport(new UDPTransport()));

                // The device ends the session on its own, so Disconnected arrives without Close
                // being called, with reason NORMAL.
                using (var dev = new DeviceStandIn("--connect ETHERNET TCP:127.0.0.1:" + port + " --close-after 1500"))
                {
                    Device d = StackEvents.Next(events.Connected);
                    // Each connection raises both Connected and PlainConnected with the same
                    // Device, and likewise for the two disconnect events.
                    Assert.Same(d, StackEvents.Next(events.PlainConnected));
                    Assert.Equal(new IMedicalDevice[] { d }, stack.Devices);
                    Assert.Same(stack, d.Stack);
                    Assert.Equal(dev.Guid, new Guid(d.CRNDZDStd.DeviceGUID));
                    Assert.Same(d, StackEvents.Next(events.Disconnected));
                    Assert.Same(d, StackEvents.Next(events.PlainDisconnected));
                    Assert.Equal(Reason.NORMAL, d.DisconnectReason);
                    Assert.False(d.Connected);
                    Assert.Empty(stack.Devices);
                }

                // This device is outside a using block, so it stays open while the stack is
                // disposed. Disposing the stack disconnects it and empties Transports, and the
                // outer using then disposes the stack a second time.
                var second = new DeviceStandIn("--connect ETHERNET TCP:127.0.0.1:" + port);
                Device d2 = StackEvents.Next(events.Connected);
                stack.Dispose();
                Assert.Same(d2, StackEvents.Next(events.Disconnected));
                Assert.Empty(stack.Transports);
                Assert.True(second.Process.WaitForExit(10000));
                second.Dispose();
            }
        }

        [Fact]
        public void EveryTransportConnects()
        {
            int port = DeviceStandIn.FreePort();
            using (var stack = new WACPStack())
            {
                var events = new StackEvents(stack);
                var udp = new UDPTransport(new IPEndPoint(IPAddress.Loopback, port));
                stack.AddTransport(udp);
                SeesDevice(stack, events, "--connect ETHERNET UDP:127.0.0.1:" + port);
                stack.RemoveTransport(udp);
                // Once removed, a transport is stopped, so stopping it again throws
                // InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => udp.Stop());

                int devicePort = DeviceStandIn.FreePort();
                using (var dev = new DeviceStandIn("--listen ETHERNET UDP:127.0.0.1:" + devicePort))
                {
                    // The static Connect dials a listening device over UDP without adding a
                    // transport to the stack.
                    Assert.True(UDPTransport.Connect(stack, new IPEndPoint(IPAddress.Loopback, devicePort)));
                    Device d = StackEvents.Next(events.Connected);
                    Assert.Equal(dev.Guid, new Guid(d.CRNDZDStd.DeviceGUID));
                    d.Close();
                    StackEvents.Next(events.Disconnected);
                }

                // Serial port 3 at 38400 baud; the device listens on COM3.
                var serial = new SerialTransport(3, 38400);
                stack.AddTransport(serial);
                using (var dev = new DeviceStandIn("--listen SERIAL COM3"))
                {
                    Device d = StackEvents.Next(events.Connected);
                    Assert.Equal(dev.Guid, new Guid(d.CRNDZDStd.DeviceGUID));
                    // Removing the transport does not stop Close from producing Disconnected for a
                    // device it connected.
                    stack.RemoveTransport(serial);
                    d.Close();
                    StackEvents.Next(events.Disconnected);
                }
                // Connect fails while nothing listens on COM4 and succeeds once a device does; the
                // string carries port and baud.
                Assert.False(SerialTransport.Connect(stack, "COM4:9600"));
                using (var dev = new DeviceStandIn("--listen SERIAL COM4"))
                {
                    Assert.True(SerialTransport.Connect(stack, "COM4:9600"));
                    StackEvents.Next(events.Connected).Close();
                    StackEvents.Next(events.Disconnected);
                }

                // USB, virtual channel and local data transports share the helper; the local data
                // transport is given the USB arguments.
                foreach (Transport t in new Transport[] { new USBTransport(), new VirtualChannelTransport(), new LocalDataTransport() })
                {
                    stack.AddTransport(t);
                    SeesDevice(stack, events, t is VirtualChannelTransport ? "--connect VIRTUAL_CHANNEL \"\"" : "--connect USB \"\"");
                    stack.RemoveTransport(t);
                    Assert.Throws<InvalidOperationException>(() => t.Stop());
                }
            }

            // On the local host the local device transport connects to the local device; it
            // stays on that path for the rest of the process, so this comes last.
            Environment.SetEnvironmentVariable("HOST_NAME", "CVSM6000");
            try
            {
                // With HOST_NAME set, LocalDataTransport reaches the device listening on
                // LOCAL_DEVICE.
                using (var dev = new DeviceStandIn("--listen LOCAL_DEVICE Local"))
                using (var stack = new WACPStack())
                {
                    var events = new StackEvents(stack);
                    Assert.Equal("WACP stand-in 1.0", stack.Version);
                    var local = new LocalDataTransport();
                    stack.AddTransport(local);
                    Assert.Equal(dev.Guid, new Guid(StackEvents.Next(events.Connected).CRNDZDStd.DeviceGUID));
                    // Only one local data transport may be attached at a time.
                    Assert.Throws<InvalidOperationException>(() => stack.AddTransport(new LocalDataTransport()));
                    stack.RemoveTransport(local);
                    // Removing the local transport ends the session and the device process exits.
                    Assert.True(dev.Process.WaitForExit(10000));
                    Assert.Throws<InvalidOperationException>(() => local.Stop());
                }
            }
            finally
            {
                // Clearing the variable restores the process environment even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("HOST_NAME", null);
            }
        }

        [Fact]
        public void LegacyStacksStartTheirTransports()
        {
            int port = DeviceStandIn.FreePort();
            // Each older stack class takes its endpoint or port string in the constructor, and its
            // transport starts when Start is called; each is paired with device arguments that
            // reach that transport.
            var stacks = new Tuple<WACPStack, string>[]
            {
                Tuple.Create<WACPStack, string>(new TCPStack(new IPEndPoint(IPAddress.Loopback, port)), "--connect ETHERNET TCP:127.0.0.1:" + port),
                Tuple.Create<WACPStack, string>(new UDPStack(new IPEndPoint(IPAddress.Loopback, port)), "--connect ETHERNET UDP:127.0.0.1:" + port),
                Tuple.Create<WACPStack, string>(new SerialStack("COM7:9600"), "--listen SERIAL COM7"),
                Tuple.Create<WACPStack, string>(new USBStack(), "--connect USB \"\""),
                Tuple.Create<WACPStack, string>(new VirtualChannelStack(), "--connect VIRTUAL_CHANNEL \"\""),
            };
            foreach (var s in stacks)
                using (WACPStack stack = s.Item1)
                {
                    var events = new StackEvents(stack);
                    stack.Start();
                    SeesDevice(stack, events, s.Item2);
                }
        }

        [Fact]
        public void KeepAliveSettingsAndDisconnectReasons()
        {
            int port = DeviceStandIn.FreePort();
            using (var stack = new WACPStack())
            {
                var events = new StackEvents(stack);
                stack.AddTransport(new TCPTransport(new IPEndPoint(IPAddress.Loopback, port)));
                using (var dev = new DeviceStandIn("--connect ETHERNET TCP:127.0.0.1:" + port))
                {
                    Device d = StackEvents.Next(events.Connected);
                    // Keep-alive is off on a newly connected device.
                    Assert.False(d.KeepAliveEnabled);
                    d.KeepAliveEnabled = true;
                    Assert.True(d.KeepAliveEnabled);
                    // An interval longer than the timeout, here 3 s against 2 s, is rejected; 1 s
                    // against 2 s is accepted and reads back unchanged.
                    Assert.Throws<ArgumentException>(() => d.SetKeepAlive(Device.KeepAliveState.KeepAliveOn, true, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(2)));
                    Assert.True(d.SetKeepAlive(Device.KeepAliveState.KeepAliveOn, true, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)));
                    Device.KeepAliveState state;
                    TimeSpan interval, timeout;
                    Assert.True(d.GetKeepAlive(out state, out interval, out timeout));
                    Assert.Equal(Device.KeepAliveState.KeepAliveOn, state);
                    Assert.Equal(TimeSpan.FromSeconds(1), interval);
                    Assert.Equal(TimeSpan.FromSeconds(2), timeout);

                    // Three seconds covers several one-second keep-alive rounds, so staying
                    // connected shows the device answers them; after the STOP signal it is dropped
                    // with KEEPALIVE_TIMEOUT.
                    System.Threading.Thread.Sleep(3000);
                    Assert.True(d.Connected);
                    dev.Signal("STOP");
                    Assert.Same(d, StackEvents.Next(events.Disconnected));
                    Assert.Equal(Reason.KEEPALIVE_TIMEOUT, d.DisconnectReason);
                }

                using (var dev = new DeviceStandIn("--connect ETHERNET TCP:127.0.0.1:" + port))
                {
                    Device d = StackEvents.Next(events.Connected);
                    // Killing the device process ends the link abruptly, which is reported as
                    // TRANSPORT_REMOVAL; changing keep-alive on the disconnected device then
                    // throws.
                    dev.Process.Kill();
                    Assert.Same(d, StackEvents.Next(events.Disconnected));
                    Assert.Equal(Reason.TRANSPORT_REMOVAL, d.DisconnectReason);
                    Assert.Throws<Exception>(() => d.KeepAliveEnabled = true);
                }
            }
        }
    }
}
