using System;
using System.IO;
using System.Net;
using System.Threading;
using RenbeTor.FileTransfer.Filesystem;
using RenbeTor.IO.WACP;

/// <summary>
/// Waits on TCP for a device, prints its GUID, lists its root folder and reads one of its files.
/// Usage: Example.exe ADDRESS PORT FILE
/// </summary>
static class Example
{
    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: Example.exe ADDRESS PORT FILE");
            return 2;
        }

        // The stack is disposed on every return path, including the failure returns.
        using (WACPStack stack = new WACPStack())
        {
            Device device = null;
            ManualResetEvent connected = new ManualResetEvent(false);
            // Runs on the stack's thread. Device is assigned before Set(), so it is non-null once
            // WaitOne succeeds.
            stack.DeviceConnected += delegate(WACPStack s, Device d) { device = d; connected.Set(); };
            stack.AddTransport(new TCPTransport(new IPEndPoint(IPAddress.Parse(args[0]), int.Parse(args[1]))));
            Console.WriteLine("Waiting for a device on {0}:{1} ...", args[0], args[1]);
            if (!connected.WaitOne(TimeSpan.FromSeconds(30)))
            {
                Console.Error.WriteLine("No device came.");
                return 1;
            }
            // new Guid(byte[]) throws unless DeviceGUID has exactly 16 bytes.
            Console.WriteLine("Device {0}", new Guid(device.CRNDZDStd.DeviceGUID));

            foreach (IFileObject entry in new WACPFolder(device, "").GetChildren())
            {
                IFile file = entry as IFile;
                // The folder format has no {1}, so the 0 passed for folders is never printed.
                Console.WriteLine(file != null ? "  {0,-24} {1,8} bytes" : "  {0,-24}   folder", entry.Name, file != null ? file.Size : 0);
            }

            try
            {
                // FILE is taken relative to the device's root folder.
                byte[] content = device.GetFile("\\" + args[2]);
                Console.WriteLine("Read {0}: {1} bytes", args[2], content.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The device refused {0}: {1}", args[2], e.Message);
                return 1;
            }
        }
        return 0;
    }
}
