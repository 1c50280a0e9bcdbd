/*
 * Test fixtures that start Device.exe under mono as a child process and connect WACPStack
 * instances to it, or to each other, over loopback. A temp folder named by WACP_DEVICE_DIR is
 * created once per test process and handed to each child, and each instance also gets a files
 * folder of its own. StackEvents turns stack events into blocking queues that tests drain with a
 * 15-second timeout. Connection and Pair hook those queues before any transport exists, then block
 * until the connect event arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using RenbeTor.IO;
using RenbeTor.IO.WACP;
using Xunit;

namespace RenbeTor.Tests
{
    /// <summary>Runs the device stand-in (stubs/device) as its own process.</summary>
    sealed class DeviceStandIn : IDisposable
    {
        /// <summary>The device folder (WACP_DEVICE_DIR) that this process and the stand-ins share.</summary>
        public static readonly string PortDir = CreatePortDir();

        public readonly Process Process;
        /// <summary>
        /// Each instance gets its own folder under PortDir, named by its Guid and passed to the
        /// child as --files.
        /// </summary>
        public readonly string Files;
        public readonly Guid Guid = Guid.NewGuid();

        static string CreatePortDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wacp-ports-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            // Setting the variable here makes the folder visible to this process and to any
            // process it starts later.
            Environment.SetEnvironmentVariable("WACP_DEVICE_DIR", dir);
            return dir;
        }

        public DeviceStandIn(string args)
        {
            Files = Path.Combine(PortDir, "files-" + Guid.ToString("N"));
            Directory.CreateDirectory(Files);
            // mono runs Device.exe from the test assembly's folder. The Guid and the files folder
            // are appended after the caller's arguments.
            var info = new ProcessStartInfo("mono", Path.Combine(Path.GetDirectoryName(typeof(DeviceStandIn).Assembly.Location), "Device.exe")
                + " " + args + " --guid " + Guid + " --files " + Files)
            {
                // UseShellExecute must be false for standard output to be redirected, and the
                // redirect lets the constructor read the ready line.
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["WACP_DEVICE_DIR"] = PortDir;
            Process = Process.Start(info);
            // Blocks until the child writes its first line. If the child exits first, ReadLine
            // returns null and the assertion fails, so no test starts before the device is up.
            Assert.Equal("ready", Process.StandardOutput.ReadLine());
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. The listener is stopped again so
            // the caller can bind that port number.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Signal(string signal)
        {
            // Runs kill with the signal name, such as CONT, against the child's pid. Standard
            // error is read to the end before waiting, so kill's messages stay out of the test
            // output and the wait cannot block on a full pipe.
            var kill = new ProcessStartInfo("kill", "-" + signal + " " + Process.Id) { UseShellExecute = false, RedirectStandardError = true };
            using (Process p = Process.Start(kill))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }

        public void Dispose()
        {
            try
            {
                // CONT resumes the child in case a test stopped it, before it is killed.
                Signal("CONT");
                Process.Kill();
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
                // it has exited already (Mono says so either way)
            }
            // Waiting makes sure the child is gone before Dispose returns.
            Process.WaitForExit();
        }
    }

    /// <summary>Collects what a stack reports, for a test to wait on.</summary>
    sealed class StackEvents
    {
        public readonly BlockingCollection<Device> Connected = new BlockingCollection<Device>();
        public readonly BlockingCollection<Device> Disconnected = new BlockingCollection<Device>();
        public readonly BlockingCollection<IMedicalDevice> PlainConnected = new BlockingCollection<IMedicalDevice>();
        public readonly BlockingCollection<IMedicalDevice> PlainDisconnected = new BlockingCollection<IMedicalDevice>();

        public StackEvents(WACPStack stack)
        {
            // Both pairs of events are recorded: DeviceConnected and DeviceDisconnected give
            // Device objects, while Connected and Disconnected give IMedicalDevice.
            stack.DeviceConnected += (s, d) => Connected.Add(d);
            stack.DeviceDisconnected += (s, d) => Disconnected.Add(d);
            stack.Connected += d => PlainConnected.Add(d);
            stack.Disconnected += d => PlainDisconnected.Add(d);
        }

        public static T Next<T>(BlockingCollection<T> from)
        {
            T item;
            // Waits at most 15 seconds for the next item, failing the test with a message instead
            // of hanging.
            Assert.True(from.TryTake(out item, 15000), "timed out waiting for the stack");
            return item;
        }
    }
}

namespace RenbeTor.Tests
{
    /// <summary>A stack with a TCP transport on loopback and the device stand-in connected to it.</summary>
    sealed class Connection : IDisposable
    {
        public readonly WACPStack Stack = new WACPStack();
        public readonly StackEvents Events;
        public readonly DeviceStandIn Stand;
        public readonly Device Device;

        public Connection(string deviceArgs)
        {
            int port = DeviceStandIn.FreePort();
            // Events are hooked before the transport is added and the child is started, so the
            // connect event cannot be missed.
            Events = new StackEvents(Stack);
            Stack.AddTransport(new TCPTransport(new IPEndPoint(IPAddress.Loopback, port)));
            // The child connects to the stack's TCP listener on that port, and any extra device
            // arguments follow.
            Stand = new DeviceStandIn("--connect ETHERNET TCP:127.0.0.1:" + port + " " + deviceArgs);
            Device = StackEvents.Next(Events.Connected);
        }

        public void Dispose()
        {
            // The stack is disposed before the child is killed.
            Stack.Dispose();
            Stand.Dispose();
        }
    }

    /// <summary>Two stacks of this process connected over UDP on loopback: A's device is B, B's is A.</summary>
    sealed class Pair : IDisposable
    {
        public readonly WACPStack A = new WACPStack(), B = new WACPStack();
        public readonly Device AtA, AtB;

        public Pair()
        {
            int port = DeviceStandIn.FreePort();
            var a = new StackEvents(A);
            var b = new StackEvents(B);
            A.AddTransport(new UDPTransport(new IPEndPoint(IPAddress.Loopback, port)));
            // A listens on the port and B connects to it; Connect returns true when it succeeded.
            // Each stack then reports one connected device, which is the other stack.
            Assert.True(UDPTransport.Connect(B, new IPEndPoint(IPAddress.Loopback, port)));
            AtA = StackEvents.Next(a.Connected);
            AtB = StackEvents.Next(b.Connected);
        }

        public void Dispose()
        {
            B.Dispose();
            A.Dispose();
        }
    }
}
