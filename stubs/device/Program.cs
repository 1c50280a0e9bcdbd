// STAND-IN for a device, which cannot be had here: a console program on the RenbeTor library
// itself (WACPStack, Device and the message classes) that answers a PC as a device does.
//
// Usage: mono Device.exe (--connect | --listen) TYPE CONNECTION [options]
//   --connect TYPE CONNECTION   where the PC is, e.g. ETHERNET TCP:127.0.0.1:2810, or USB "" (tried for 30 s)
//   --listen TYPE CONNECTION    where to wait for the PC, e.g. ETHERNET UDP:127.0.0.1:2811, SERIAL COM3
//                               (TYPE is an Externs.STACK_TYPE name; folder sockets need WACP_DEVICE_DIR)
//   --guid GUID                 this device's rendezvous GUID
//   --files DIR                 the folder that holds its files (default: the current folder)
//   --sub NAME=GUID             a sub-device, reached by bypass; its files are in DIR/NAME (repeatable)
//   --packet N                  packet size when the PC asks for none (default 512)
//   --close-after MS            close the connection after MS milliseconds
//   --terminate-bypass-after MS end a bypass itself, with BYPASSTERMINATED, MS milliseconds after it starts
// It prints "ready" once it connects or listens, answers DATATRANSFER, FILESYS and CONNECTION
// messages, leaves anything else to the library's automatic capability error, and exits when the
// connection ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using CDataTransferFamily.FmDATATRANSFER;
using CFileSysFamily.FmFILESYS;
using DDS_WACP_CDLL.FmCONNECTION;
using DDS_WACP_CDLL.FmERROR;
using RenbeTor.IO.WACP;
using DataMessages = CDataTransferFamily.WACPMessages;
using FileMessages = CFileSysFamily.WACPMessages;
using ConnMessages = DDS_WACP_CDLL.WACPMessages;

static class Program
{
    [DllImport("WACP.dll")]
    static extern IntPtr Connect(IntPtr hStack, uint timeout, int type, string connection);

    [DllImport("WACP.dll")]
    static extern IntPtr Listen(IntPtr hStack, uint timeout, int type, string connection);

    class Transfer
    {
        public string Path;
        public byte[] Data;
        public bool Write;
        public int Received;
        public ushort Packet;
    }

    static string files = ".";
    static ushort defaultPacket = 512;
    static int terminateBypassAfter = -1;
    static readonly Dictionary<string, Guid> subs = new Dictionary<string, Guid>();
    static readonly Dictionary<uint, Transfer> transfers = new Dictionary<uint, Transfer>();
    static string bypassed;
    static readonly ManualResetEvent finished = new ManualResetEvent(false);
    static readonly List<Timer> timers = new List<Timer>();
    static Timer bypassTimer;

    static int Main(string[] args)
    {
        string mode = null, type = null, connection = null;
        Guid guid = Guid.NewGuid();
        int closeAfter = -1;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--connect": case "--listen": mode = args[i]; type = args[++i]; connection = args[++i]; break;
                case "--guid": guid = new Guid(args[++i]); break;
                case "--files": files = args[++i]; break;
                case "--sub": string[] s = args[++i].Split('='); subs[s[0]] = new Guid(s[1]); break;
                case "--packet": defaultPacket = ushort.Parse(args[++i]); break;
                case "--close-after": closeAfter = int.Parse(args[++i]); break;
                case "--terminate-bypass-after": terminateBypassAfter = int.Parse(args[++i]); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        if (mode == null)
        {
            Console.Error.WriteLine("usage: Device.exe (--connect | --listen) TYPE CONNECTION [options]");
            return 2;
        }

        Support.SetGuid(guid);
        WACPStack stack = new WACPStack();
        stack.DeviceConnected += delegate(WACPStack st, RenbeTor.IO.WACP.Device pc)
        {
            pc.Message += OnMessage;
            if (closeAfter >= 0)
                timers.Add(new Timer(delegate { pc.Close(); }, null, closeAfter, Timeout.Infinite));
        };
        stack.DeviceDisconnected += delegate { finished.Set(); };

        IntPtr hStack = (IntPtr)typeof(WACPStack).GetField("hStack", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stack);
        int stackType = (int)Enum.Parse(typeof(Externs_STACK_TYPE), type);
        IntPtr h = mode == "--connect" ? Connect(hStack, 5000, stackType, connection) : Listen(hStack, 5000, stackType, connection);
        // A device keeps trying to reach its PC for a while, as a PC may start after it.
        for (int tries = 0; h == IntPtr.Zero && mode == "--connect" && tries < 60; tries++)
        {
            Thread.Sleep(500);
            h = Connect(hStack, 5000, stackType, connection);
        }
        if (h == IntPtr.Zero)
        {
            Console.Error.WriteLine("unable to " + mode.Substring(2) + " on " + type + " " + connection);
            return 1;
        }
        Console.WriteLine("ready");
        finished.WaitOne();
        stack.Dispose();
        return 0;
    }

    /// <summary>The stack types, as Externs.STACK_TYPE numbers them.</summary>
    enum Externs_STACK_TYPE { SERIAL = 1, ETHERNET = 2, USB = 3, BLUETOOTH = 4, ZIGBEE = 5, VIRTUAL_CHANNEL = 6, LOCAL_DEVICE = 7 }

    static string Root { get { return bypassed == null ? files : Path.Combine(files, bypassed); } }

    static string Local(string devicePath)
    {
        return Path.Combine(Root, (devicePath ?? "").Replace('\\', '/').TrimStart('/'));
    }

    static void Refuse(RenbeTor.IO.WACP.Device pc, WACPClassId msg, DMOIB obj, CErrEStd.DeviceErrorEnum code, string text)
    {
        var err = new CErrEStd { ErrorCode = (ushort)code, Description = text };
        pc.SendError(CErrEStd.Species.EsgCAPABILITY, msg, obj.ObjectClassId, err, (ushort)code);
    }

    static bool Is(WACPClassId msg, Enum id) { return msg == (WACPClassId)id; }

    static bool OnMessage(RenbeTor.IO.WACP.Device pc, WACPClassId msg, DMOIB obj)
    {
        lock (transfers)
        {
            if (Is(msg, ConnMessages.CONNECTION_Request_GETCONNLIST))
            {
                var list = new CConDExtLst();
                list.ConnectionList = subs.Select(s => (DMOIB)new CConDStd { DeviceGUID = s.Value.ToByteArray(), SourceID = s.Key }).ToArray();
                pc.Send(ConnMessages.CONNECTION_Response_PUTCONNLIST, list);
                return true;
            }
            if (Is(msg, ConnMessages.CONNECTION_Command_STARTBYPASS) && obj != null)
            {
                Guid target = new Guid(((CConDStd)obj).DeviceGUID);
                string name = subs.Where(s => s.Value == target).Select(s => s.Key).FirstOrDefault();
                if (name == null)
                    return false;
                pc.Ack(msg, obj);
                bypassed = name;
                if (terminateBypassAfter >= 0)
                    bypassTimer = new Timer(delegate
                    {
                        lock (transfers) bypassed = null;
                        pc.Send(ConnMessages.CONNECTION_Command_BYPASSTERMINATED, null);
                    }, null, terminateBypassAfter, Timeout.Infinite);
                return true;
            }
            if (Is(msg, ConnMessages.CONNECTION_Command_ENDBYPASS))
            {
                bypassed = null;
                if (bypassTimer != null)
                    bypassTimer.Dispose();
                return true;
            }
            if (obj == null)
                return false;
            if (Is(msg, DataMessages.DATATRANSFER_Request_GET_CONFIG))
                return Configure(pc, msg, obj);
            if (obj.ObjectClassId == CDataTransferDExtStd.DefaultClassId)
                return Data(pc, msg, obj);
            if (Is(msg, FileMessages.FILESYS_Request_GET_FILE_LIST))
                return List(pc, msg, obj);
            if (Is(msg, FileMessages.FILESYS_Command_DELETE))
            {
                string path = Local(((CFileSysPSelector)obj).PathName);
                if (File.Exists(path)) File.Delete(path);
                else if (Directory.Exists(path)) Directory.Delete(path, true);
                else { Refuse(pc, msg, obj, CErrEStd.DeviceErrorEnum.EcaFILE_NOT_FOUND, "No such file."); return true; }
                pc.Ack(msg, obj);
                return true;
            }
            if (Is(msg, FileMessages.FILESYS_Command_RENAME))
            {
                var req = (CFileSysDExtStd)obj;
                string from = Local(req.PathName);
                string to = Path.Combine(Path.GetDirectoryName(from), ((CFileSysPSelector)req.Container[0]).PathName);
                if (File.Exists(from)) File.Move(from, to);
                else if (Directory.Exists(from)) Directory.Move(from, to);
                else { Refuse(pc, msg, obj, CErrEStd.DeviceErrorEnum.EcaFILE_NOT_FOUND, "No such file."); return true; }
                pc.Ack(msg, obj);
                return true;
            }
            return false;
        }
    }

    /// <summary>GET_CONFIG: a file to read (its size, or a refusal) or to write (accepted).</summary>
    static bool Configure(RenbeTor.IO.WACP.Device pc, WACPClassId msg, CDataTransferCDesc desc)
    {
        string path = Local(((CFileSysPSelector)desc.Descriptor[0]).PathName);
        var t = new Transfer { Path = path, Packet = desc.DataPacketSize == 0 ? defaultPacket : desc.DataPacketSize };
        if (desc.Role == CDataTransferCDesc.RoleEnum.DATA_SOURCE)
        {
            t.Write = true;
            t.Data = new byte[desc.TotalDataSize];
        }
        else if (!File.Exists(path))
        {
            Refuse(pc, msg, desc, CErrEStd.DeviceErrorEnum.EcaFILE_NOT_FOUND, "File not found: " + path);
            return true;
        }
        else
        {
            t.Data = File.ReadAllBytes(path);
            desc.TotalDataSize = (uint)t.Data.Length;
        }
        if (desc.Identifier == 0)
            desc.Identifier = (uint)Environment.TickCount;
        desc.DataPacketSize = t.Packet;
        transfers[desc.Identifier] = t;
        pc.Send(DataMessages.DATATRANSFER_Response_PUT_CONFIG, desc);
        return true;
    }

    /// <summary>REPORT_DTR, GET_DATA, PUT_DATA and REPORT_DTC of a transfer.</summary>
    static bool Data(RenbeTor.IO.WACP.Device pc, WACPClassId msg, CDataTransferDExtStd ext)
    {
        Transfer t;
        if (!transfers.TryGetValue(ext.Identifier, out t))
            return false;
        if (Is(msg, DataMessages.DATATRANSFER_Status_REPORT_DTR))
        {
            pc.Ack(msg, ext);
            if (t.Write && t.Data.Length == 0)
                Complete(pc, ext, t);
            else if (t.Write)
                AskForData(pc, ext, t);
            return true;
        }
        if (Is(msg, DataMessages.DATATRANSFER_Request_GET_DATA) && !t.Write)
        {
            int pos = Math.Min((int)ext.SeqNumber - 1, t.Data.Length);
            ext.Data = t.Data.Skip(pos).Take(t.Packet).ToArray();
            pc.Send(DataMessages.DATATRANSFER_Response_PUT_DATA, ext);
            return true;
        }
        if (Is(msg, DataMessages.DATATRANSFER_Response_PUT_DATA) && t.Write)
        {
            byte[] data = ext.Data;
            Array.Copy(data, 0, t.Data, (int)ext.SeqNumber - 1, Math.Min(data.Length, t.Data.Length - ((int)ext.SeqNumber - 1)));
            t.Received = (int)ext.SeqNumber - 1 + data.Length;
            if (t.Received < t.Data.Length && data.Length > 0)
                AskForData(pc, ext, t);
            else
                Complete(pc, ext, t);
            return true;
        }
        if (Is(msg, DataMessages.DATATRANSFER_Status_REPORT_DTC))
        {
            transfers.Remove(ext.Identifier);
            pc.Ack(msg, ext);
            return true;
        }
        return false;
    }

    /// <summary>Stores a written file and reports the transfer complete.</summary>
    static void Complete(RenbeTor.IO.WACP.Device pc, CDataTransferDExtStd ext, Transfer t)
    {
        File.WriteAllBytes(t.Path, t.Data);
        ext.Data = new byte[0];
        pc.Send(DataMessages.DATATRANSFER_Status_REPORT_DTC, ext);
    }

    static void AskForData(RenbeTor.IO.WACP.Device pc, CDataTransferDExtStd ext, Transfer t)
    {
        var ask = new CDataTransferDExtStd { Identifier = ext.Identifier, SeqNumber = (uint)t.Received + 1, Data = new byte[0] };
        pc.Send(DataMessages.DATATRANSFER_Request_GET_DATA, ask);
    }

    /// <summary>GET_FILE_LIST: a description per file, then per folder.</summary>
    static bool List(RenbeTor.IO.WACP.Device pc, WACPClassId msg, CFileSysPSelector sel)
    {
        string dir = Local(sel.PathName);
        if (!Directory.Exists(dir))
        {
            Refuse(pc, msg, sel, CErrEStd.DeviceErrorEnum.EcaFILE_NOT_FOUND, "No such folder.");
            return true;
        }
        var entries = new List<DMOIB>();
        foreach (FileInfo f in new DirectoryInfo(dir).GetFiles().OrderBy(f => f.Name))
            entries.Add(new CFileSysDFileDesc(CFileSysDFileDesc.Species.SpFILEDESCRIPTION)
            {
                FileName = f.Name, Size = (uint)f.Length, DateTime = f.LastWriteTime,
                StorageMedium = CFileSysDFileDesc.StorageMediumEnum.FLASH, Attributes = (uint)f.Attributes,
            });
        foreach (DirectoryInfo d in new DirectoryInfo(dir).GetDirectories().OrderBy(d => d.Name))
            entries.Add(new CFileSysDFileDesc(CFileSysDFileDesc.Species.SpFOLDERDESCRIPTION)
            {
                FileName = d.Name, DateTime = d.LastWriteTime,
                StorageMedium = CFileSysDFileDesc.StorageMediumEnum.FLASH, Attributes = (uint)d.Attributes,
            });
        pc.Send(FileMessages.FILESYS_Response_PUT_FILE_LIST, new CFileSysDExtStd { PathName = sel.PathName, Container = entries.ToArray() });
        return true;
    }
}
