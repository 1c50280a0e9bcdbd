/*
 * Exercises WACP Device behaviour end to end. Message, error and ack delivery are checked between
 * two in-process stacks (Pair); requests, subscriptions, file transfers and bypass are checked
 * against a Device.exe child reached over TCP (Connection). Handlers on one side record what the
 * other side sends, and each test waits through StackEvents.Next so a step has finished before it
 * is asserted. In the file refusal test, the AtA handler answers data transfer messages itself,
 * mapping each path name to a reply so that GetFile and PutFile meet every refusal. Warning 618,
 * the use of members marked obsolete, is turned off for the whole file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using CDataTransferFamily.FmDATATRANSFER;
using CFileSysFamily.FmFILESYS;
using DDS_WACP_CDLL.FmCONNECTION;
using DDS_WACP_CDLL.FmERROR;
using RenbeTor.IO.WACP;
using Xunit;
using Conn = DDS_WACP_CDLL.WACPMessages;
using Data = CDataTransferFamily.WACPMessages;
using Files = CFileSysFamily.WACPMessages;
using Result = RenbeTor.IO.WACP.Device.RequestResult.ResponseType;

#pragma warning disable 618

namespace RenbeTor.Tests
{
    /// <summary>Messages, errors, requests, subscriptions, device files and bypass.</summary>
    public class DeviceTests
    {
        /// <summary>
        /// Reads bytes 6 and 7 of the serialized object, high byte first, as a short; bytes 0x12,
        /// 0x34 give 0x1234. The first test shows this equals the CRC that Send reports.
        /// </summary>
        static short HeaderCrc(MOIB obj)
        {
            byte[] b = obj.Serialize();
            return (short)(b[6] << 8 | b[7]);
        }

        [Fact]
        public void MessagesReachThePeerWithTheirObjects()
        {
            using (var pair = new Pair())
            {
                var got = new BlockingCollection<Tuple<WACPClassId, DMOIB, short>>();
                // Returning false for DEVICE_Command_RESET means the handler does not take that
                // command, which the end of the test relies on.
                pair.AtA.Message += (s, id, o) =>
                {
                    got.Add(Tuple.Create(id, o, s.LastObjectCRC));
                    return id != (WACPClassId)Conn.DEVICE_Command_RESET;
                };
                var sent = new BlockingCollection<WACPClassId>();
                pair.AtB.OutgoingMessage += (s, id, o) => { sent.Add(id); return true; };
                var errors = new BlockingCollection<Tuple<CErrEStd.Species, WACPClassId>>();
                pair.AtB.Error += (s, type, id, o) => { errors.Add(Tuple.Create(type, id)); return true; };

                var sel = new CFileSysPSelector { PathName = "p" };
                short crc;
                // The out overload reports the CRC of the object sent. It must match both the
                // header bytes and the LastObjectCRC the receiver sees.
                pair.AtB.Send(Files.FILESYS_Request_GET_FILE_LIST, sel, out crc);
                Assert.Equal(HeaderCrc(sel), crc);
                var m = StackEvents.Next(got);
                Assert.Equal((WACPClassId)Files.FILESYS_Request_GET_FILE_LIST, m.Item1);
                Assert.Equal("p", ((CFileSysPSelector)m.Item2).PathName);
                Assert.Equal(crc, m.Item3);

                // Sending by family, genus and number with no object arrives as
                // DEVICE_Command_BEEP, with a null object and a CRC of 0.
                pair.AtB.Send(ClassFamily.FmDEVICE, ClassGenus.GnCOMMAND, 6, null);
                m = StackEvents.Next(got);
                Assert.Equal((WACPClassId)Conn.DEVICE_Command_BEEP, m.Item1);
                Assert.Null(m.Item2);
                Assert.Equal(0, m.Item3);
                // OutgoingMessage on the sender saw both sends in the order they were made.
                Assert.Equal((WACPClassId)Files.FILESYS_Request_GET_FILE_LIST, StackEvents.Next(sent));
                Assert.Equal((WACPClassId)Conn.DEVICE_Command_BEEP, StackEvents.Next(sent));

                // Two deserializers are chained: the first replaces CFileSysPSelector objects, and
                // the second always returns null. The assertion shows the non-null result is used
                // even though another handler returns null.
                pair.AtA.CustomDeserializer += (dev, payload, cls) =>
                    cls == CFileSysPSelector.DefaultClassId ? new CFileSysPSelector { PathName = "custom" } : null;
                pair.AtA.CustomDeserializer += (dev, payload, cls) => null;
                pair.AtB.Send(Files.FILESYS_Request_GET_FILE_LIST, sel);
                Assert.Equal("custom", ((CFileSysPSelector)StackEvents.Next(got).Item2).PathName);

                // A command that no handler takes is refused by the library itself.
                pair.AtB.Send(Conn.DEVICE_Command_RESET, sel);
                StackEvents.Next(got);
                // The refusal is an EsgCAPABILITY error whose id is the class id of the object
                // sent, not the message id.
                var refusal = StackEvents.Next(errors);
                Assert.Equal(CErrEStd.Species.EsgCAPABILITY, refusal.Item1);
                Assert.Equal(CFileSysPSelector.DefaultClassId, refusal.Item2);
            }
        }

        [Fact]
        public void ErrorsAndAcksReachThePeer()
        {
            using (var pair = new Pair())
            {
                var got = new BlockingCollection<Tuple<CErrEStd.Species, WACPClassId, DMOIB>>();
                pair.AtA.Error += (s, type, id, o) => { got.Add(Tuple.Create(type, id, o)); return true; };
                int outgoing = 0;
                pair.AtB.OutgoingError += (s, type, id, o) => { outgoing++; return true; };
                // msg is the request id and cls is the class id given to SendError; the receiver
                // reports cls as the id of the error.
                WACPClassId msg = Data.DATATRANSFER_Request_GET_CONFIG, cls = CDataTransferCDesc.DefaultClassId;
                var sel = new CFileSysPSelector();

                // The CErrEStd passed with code 2 reaches the receiver, Description included.
                pair.AtB.SendError(CErrEStd.Species.EsgCAPABILITY, msg, cls,
                    new CErrEStd { ErrorCode = 2, Description = "gone" }, 2);
                var e = StackEvents.Next(got);
                Assert.Equal(CErrEStd.Species.EsgCAPABILITY, e.Item1);
                Assert.Equal(cls, e.Item2);
                Assert.Equal("gone", ((CErrEStd)e.Item3).Description);

                // Five more sends follow: a capability error with a raw payload, an ack built
                // through SendError with a short, and three Ack forms. Ack with no object reports
                // msg, while Ack with an object reports the object's class id, with or without a
                // CRC.
                pair.AtB.SendError(CErrEStd.Species.EsgCAPABILITY, msg, cls, 3, new byte[] { 1, 2 });
                pair.AtB.SendError(CErrEStd.Species.EsgACK, msg, cls, 0, (short)0x1234);
                pair.AtB.Ack(msg, null);
                pair.AtB.Ack(msg, sel);
                pair.AtB.Ack(msg, sel, HeaderCrc(sel));
                var rest = Enumerable.Range(0, 5).Select(i => StackEvents.Next(got)).ToArray();
                Assert.Equal(new[] { CErrEStd.Species.EsgCAPABILITY, CErrEStd.Species.EsgACK, CErrEStd.Species.EsgACK,
                    CErrEStd.Species.EsgACK, CErrEStd.Species.EsgACK }, rest.Select(r => r.Item1).ToArray());
                Assert.Equal(new[] { cls, cls, msg, sel.ObjectClassId, sel.ObjectClassId }, rest.Select(r => r.Item2).ToArray());
                // None of these five hands the receiver an object.
                Assert.All(rest, r => Assert.Null(r.Item3));
                // All six sends, acks included, pass through OutgoingError, so acks go out as
                // errors of species EsgACK.
                Assert.Equal(6, outgoing);
            }
        }

        [Fact]
        public void RequestsEndInEveryWay()
        {
            using (var conn = new Connection(""))
            {
                Device d = conn.Device;
                File.WriteAllText(Path.Combine(conn.Stand.Files, "a.txt"), "abc");
                // A device started without --sub answers GETCONNLIST with an empty connection
                // list.
                var r = d.Request(Conn.CONNECTION_Request_GETCONNLIST, Conn.CONNECTION_Response_PUTCONNLIST);
                Assert.Equal(Result.Message, r.Type);
                Assert.Equal((WACPClassId)Conn.CONNECTION_Response_PUTCONNLIST, r.Reply);
                Assert.Empty(((CConDExtLst)r.Object).ConnectionList);

                var desc = new CDataTransferCDesc { Role = CDataTransferCDesc.RoleEnum.DATA_RECIPIENT,
                    Descriptor = new DMOIB[] { new CFileSysPSelector { PathName = "\\a.txt" } } };
                // GET_CONFIG for "\a.txt" reports TotalDataSize 3, the length of "abc". The
                // reply's Identifier then starts the transfer with a status message; the null
                // reply lets that request end on the ack.
                r = d.Request(Data.DATATRANSFER_Request_GET_CONFIG, desc, Data.DATATRANSFER_Response_PUT_CONFIG);
                Assert.Equal(Result.Message, r.Type);
                Assert.Equal(3u, ((CDataTransferCDesc)r.Object).TotalDataSize);
                var start = new CDataTransferDExtStd { Identifier = ((CDataTransferCDesc)r.Object).Identifier, SeqNumber = 1 };
                Assert.Equal(Result.Ack, d.Request(Data.DATATRANSFER_Status_REPORT_DTR, start, null).Type);

                desc.Descriptor = new DMOIB[] { new CFileSysPSelector { PathName = "\\none.txt" } };
                // A missing file is refused: the request ends as Nack, and its object is a
                // CErrEStd carrying EcaFILE_NOT_FOUND.
                r = d.Request(Data.DATATRANSFER_Request_GET_CONFIG, desc, Data.DATATRANSFER_Response_PUT_CONFIG);
                Assert.Equal(Result.Nack, r.Type);
                Assert.Equal((ushort)CErrEStd.DeviceErrorEnum.EcaFILE_NOT_FOUND, ((CErrEStd)r.Object).ErrorCode);

                // ENDBYPASS with no bypass active gets no PUTCONNLIST back, so the 300 ms limit
                // ends it as Timeout.
                Assert.Equal(Result.Timeout, d.Request(Conn.CONNECTION_Command_ENDBYPASS, null,
                    Conn.CONNECTION_Response_PUTCONNLIST, TimeSpan.FromMilliseconds(300)).Type);

                // The timer kills the child 500 ms into a 10-second wait. Losing the connection
                // ends the pending request as Aborted, and the next request on the dead device is
                // Aborted as well.
                using (new Timer(_ => conn.Stand.Process.Kill(), null, 500, Timeout.Infinite))
                    Assert.Equal(Result.Aborted, d.Request(Conn.CONNECTION_Command_ENDBYPASS, null,
                        Conn.CONNECTION_Response_PUTCONNLIST, TimeSpan.FromSeconds(10)).Type);
                Assert.Equal(Result.Aborted, d.Request(Conn.CONNECTION_Request_GETCONNLIST, Conn.CONNECTION_Response_PUTCONNLIST).Type);
            }
        }

        [Fact]
        public void SubscriptionsSendAtTheirRateUntilStopped()
        {
            using (var conn = new Connection(""))
            {
                Device d = conn.Device;
                int sends = 0;
                // Counts every message the device sends. Subscription sends come from another
                // thread, hence Interlocked.
                d.OutgoingMessage += (s, id, o) => { Interlocked.Increment(ref sends); return true; };
                var replies = new BlockingCollection<WACPClassId>();
                var responses = new ClassIdDescription(Conn.CONNECTION_Response_PUTCONNLIST,
                    ClassIdDescription.MatchMode.Family | ClassIdDescription.MatchMode.Genus);
                // Polls GETCONNLIST every 150 ms and matches replies by PUTCONNLIST's family and
                // genus; None adds nothing. The 500 ms check below shows that passing true leaves
                // the subscription disabled until Disabled is cleared.
                var sub = d.Subscribe(Conn.CONNECTION_Request_GETCONNLIST, new[] { responses, ClassIdDescription.None },
                    null, TimeSpan.FromMilliseconds(150), true);
                sub.Message += (s, id, o) => { replies.Add(id); return true; };

                Thread.Sleep(500);
                Assert.Equal(0, sends);
                sub.Disabled = false;
                Assert.Equal((WACPClassId)Conn.CONNECTION_Response_PUTCONNLIST, StackEvents.Next(replies));
                // A second reply shows the request repeats.
                StackEvents.Next(replies);

                // Disabling all subscriptions on the device stops the polling. The first sleep
                // lets a send in flight finish, then 500 ms must pass with the count unchanged.
                d.SubscriptionsDisabled = true;
                Thread.Sleep(300);
                int quiet = sends;
                Thread.Sleep(500);
                Assert.Equal(quiet, sends);
                d.SubscriptionsDisabled = false;
                StackEvents.Next(replies);

                // Unsubscribe stops the sends the same way, and replies to a direct request no
                // longer reach the removed subscription.
                d.Unsubscribe(sub);
                Thread.Sleep(300);
                int ended = sends;
                Thread.Sleep(500);
                Assert.Equal(ended, sends);
                // Drains replies left from earlier polls, so that only the direct request below
                // could add one.
                while (replies.TryTake(out _)) { }
                d.Request(Conn.CONNECTION_Request_GETCONNLIST, Conn.CONNECTION_Response_PUTCONNLIST);
                Assert.Empty(replies);
            }
        }

        [Fact]
        public void DeviceFilesComeAndGoByteForByte()
        {
            using (var conn = new Connection(""))
            {
                Device d = conn.Device;
                var big = new byte[1025];
                // A seeded Random makes the content the same on every run.
                new Random(1).NextBytes(big);
                File.WriteAllBytes(Path.Combine(conn.Stand.Files, "big.bin"), big);
                Assert.Equal(big, d.GetFile("\\big.bin"));
                Assert.Throws<FileNotFoundException>(() => d.GetFile("\\missing.bin"));

                var put = new byte[5000];
                new Random(2).NextBytes(put);
                d.PutFile("\\put.bin", put);
                Assert.Equal(put, File.ReadAllBytes(Path.Combine(conn.Stand.Files, "put.bin")));
                // An empty PutFile truncates the existing file to zero bytes.
                d.PutFile("\\put.bin", new byte[0]);
                Assert.Empty(File.ReadAllBytes(Path.Combine(conn.Stand.Files, "put.bin")));

                // Seven zero bytes are not a valid definition, so loading reports false instead of
                // throwing. The copied test data then loads and registers a class name, which a
                // new DMOIB of that id reports.
                File.WriteAllBytes(Path.Combine(conn.Stand.Files, "Device.bdds"), new byte[7]);
                Assert.False(d.LoadDefinitionFromDevice());
                File.Copy(MoibTests.Data("Device.bdds"), Path.Combine(conn.Stand.Files, "Device.bdds"), true);
                Assert.True(d.LoadDefinitionFromDevice());
                Assert.Equal("FromDevice", new DMOIB(new WACPClassId(0x6C0006)).ObjectClassName);
            }
        }

        [Fact]
        public void FileRefusalsBecomeExceptions()
        {
            using (var pair = new Pair())
            {
                // AtA answers as the device: GET_CONFIG is answered by path, and every other data
                // transfer message is treated as carrying a CDataTransferDExtStd.
                pair.AtA.Message += (s, id, o) =>
                {
                    // The transfers of "short" (an empty packet at once) and "nack" (GET_DATA refused)
                    if (id != (WACPClassId)Data.DATATRANSFER_Request_GET_CONFIG)
                    {
                        var ext = (CDataTransferDExtStd)o;
                        // Status messages are acked and GET_DATA for transfer 2 is refused. For
                        // transfer 1, an empty PUT_DATA packet comes back even though 10 bytes
                        // were announced.
                        if (id != (WACPClassId)Data.DATATRANSFER_Request_GET_DATA)
                            s.Ack(id, ext);
                        else if (ext.Identifier == 2)
                            s.SendError(CErrEStd.Species.EsgCAPABILITY, id, o.ObjectClassId, null, 0);
                        else
                            s.Send(Data.DATATRANSFER_Response_PUT_DATA, new CDataTransferDExtStd { Identifier = 1, SeqNumber = 1, Data = new byte[0] });
                        return true;
                    }
                    string path = ((CFileSysPSelector)((CDataTransferCDesc)o).Descriptor[0]).PathName;
                    // "short" and "nack" get a config announcing 10 bytes, with Identifier 1 and 2
                    // respectively, so the transfer goes on to GET_DATA.
                    if (path == "short" || path == "nack")
                    {
                        s.Send(Data.DATATRANSFER_Response_PUT_CONFIG, new CDataTransferCDesc { TotalDataSize = 10, Identifier = path == "nack" ? 2u : 1u });
                        return true;
                    }
                    // Any other path is refused. "secret" gets a security violation, "none" gets
                    // no error object, and the rest get an invalid parameter; the path travels in
                    // Description.
                    var code = path == "secret" ? CErrEStd.DeviceErrorEnum.EjmSECURITY_VIOLATION : CErrEStd.DeviceErrorEnum.EcaINVALID_PARAMETER;
                    s.SendError(CErrEStd.Species.EsgCAPABILITY, id, o.ObjectClassId,
                        path == "none" ? null : new CErrEStd { ErrorCode = (ushort)code, Description = path }, (ushort)code);
                    return true;
                };
                // Refusals map to exceptions. A security violation becomes SecurityException
                // carrying the Description, and an invalid parameter becomes ArgumentException. A
                // missing error object, a short transfer or a refused GET_DATA becomes
                // NotSupportedException, and PutFile maps its refusals the same way.
                Assert.Equal("secret", Assert.Throws<SecurityException>(() => pair.AtB.GetFile("secret")).Message);
                Assert.Throws<ArgumentException>(() => pair.AtB.GetFile("bad"));
                Assert.Throws<NotSupportedException>(() => pair.AtB.GetFile("none"));
                Assert.Throws<NotSupportedException>(() => pair.AtB.GetFile("short"));
                Assert.Throws<NotSupportedException>(() => pair.AtB.GetFile("nack"));
                Assert.Throws<SecurityException>(() => pair.AtB.PutFile("secret", new byte[1]));
                Assert.Throws<NotSupportedException>(() => pair.AtB.PutFile("none", new byte[1]));
            }
        }

        [Fact]
        public void BypassReachesSubDevicesUntilEitherSideEndsIt()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // Two sub-devices, A and B, are listed with their Guids, and the device ends any
            // bypass on its own after 1500 ms.
            using (var conn = new Connection("--sub A=" + a + " --sub B=" + b + " --terminate-bypass-after 1500"))
            {
                Device d = conn.Device;
                Directory.CreateDirectory(Path.Combine(conn.Stand.Files, "A"));
                // The file goes into the A subfolder, which the bypass to A later serves as its
                // root, so it is read as \a.txt.
                File.WriteAllText(Path.Combine(conn.Stand.Files, "A", "a.txt"), "in A");
                CConDStd[] list = d.BypassList();
                Assert.Equal(new[] { "A", "B" }, list.Select(c => c.SourceID));
                Assert.Equal(a, new Guid(list[0].DeviceGUID));

                Device started = null;
                d.BypassStarted += (r, e) => started = e;
                var ended = new BlockingCollection<Device>();
                d.BypassEnded += (r, e) => ended.Add(e);

                // Bypass returns an endpoint Device that talks to sub-device A through d. Router
                // and endpoint point at each other through BypassEndpoint and BypassRouter.
                Device ep = d.Bypass(list[0]);
                Assert.Same(ep, started);
                Assert.Same(ep, d.BypassEndpoint);
                Assert.Same(d, ep.BypassRouter);
                Assert.Equal(a, new Guid(ep.CRNDZDStd.DeviceGUID));
                Assert.Equal("in A", Encoding.ASCII.GetString(ep.GetFile("\\a.txt")));
                // Only one bypass can run at a time: a second one from the router throws
                // InvalidOperationException, and an endpoint cannot bypass further.
                Assert.Throws<InvalidOperationException>(() => d.Bypass(list[1]));
                Assert.Throws<NotSupportedException>(() => ep.Bypass(list[1]));
                // Closing the endpoint ends the bypass, raises BypassEnded with the endpoint and
                // clears BypassEndpoint.
                ep.Close();
                Assert.Same(ep, StackEvents.Next(ended));
                Assert.Null(d.BypassEndpoint);

                // Disposing an endpoint ends the bypass only; the router stays connected.
                Device ep1 = d.Bypass(list[0]);
                ep1.Dispose();
                Assert.Same(ep1, StackEvents.Next(ended));
                Assert.True(d.Connected);

                // Nothing in the test ends this bypass; the device's 1500 ms limit does, leaving
                // the endpoint disconnected.
                Device ep2 = d.Bypass(list[1]);
                Assert.Same(ep2, StackEvents.Next(ended));
                Assert.Null(d.BypassEndpoint);
                Assert.False(ep2.Connected);

                // Once the router is closed, Bypass throws InvalidOperationException.
                d.Close();
                Assert.Throws<InvalidOperationException>(() => d.Bypass(list[0]));
            }
        }
    }
}
