using System;
using System.IO;
using System.Threading;

using RenbeTor.IO.WACP;
using CDataTransferFamily;
using CDataTransferFamily.FmDATATRANSFER;

namespace RenbeTor.FileTransfer.Filesystem {
	/// <summary>
	/// Writes a device file through a DATATRANSFER: the bytes written are held until the stream
	/// is closed, then handed to the device as it asks for them with GET_DATA.
	/// </summary>
	public sealed class WACPWriteStream : Stream {
		private readonly Device device;
		private readonly CDataTransferCDesc desc;
		private readonly MemoryStream data;
		private bool closed;

		public WACPWriteStream(string path, Device device, int size) : this(path, device, size, Transfer.DefaultPacketSize) { }

		/// <exception cref="IOException">The device refused the transfer.</exception>
		public WACPWriteStream(string path, Device device, int size, UInt16 packetSize) {
			this.device = device;
			desc = Transfer.Configure(device, path, CDataTransferCDesc.RoleEnum.DATA_SOURCE, size, packetSize);
			data = new MemoryStream(size);
		}

		/// <exception cref="IOException">More bytes than the size given; the stream is then closed without writing the file.</exception>
		public override void Write(byte[] buffer, int offset, int count) {
			if (data.Length + count > desc.TotalDataSize) {
				closed = true;
				throw new IOException("Writing past the size of the file.");
			}
			data.Write(buffer, offset, count);
		}

		/// <summary>
		/// Hands the bytes to the device, and ends when it reports the transfer complete.
		/// </summary>
		/// <exception cref="IOException">Fewer bytes were written than the size given (the file is not written), or the device cancelled or did not complete the transfer.</exception>
		protected override void Dispose(bool disposing) {
			if (closed) {
				base.Dispose(disposing);
				return;
			}
			closed = true;
			byte[] file = data.ToArray();
			bool success = false;
			WatchDog doggie = new WatchDog();

			Device.MessageEvent handler = delegate(Device sender, WACPClassId msg, DMOIB obj) {
				if (obj == null || obj.ObjectClassId != CDataTransferDExtStd.DefaultClassId)
					return false;
				CDataTransferDExtStd ext = obj;
				if (ext.Identifier != desc.Identifier)
					return false;
				if (msg == (WACPClassId)WACPMessages.DATATRANSFER_Request_GET_DATA) {
					int pos = (int)ext.SeqNumber - 1;
					int n = Math.Max(0, Math.Min(desc.DataPacketSize, file.Length - pos));
					byte[] packet = new byte[n];
					Array.Copy(file, Math.Min(pos, file.Length), packet, 0, n);
					ext.Data = packet;
					device.Send((WACPClassId)WACPMessages.DATATRANSFER_Response_PUT_DATA, ext);
					doggie.Pet();
					return true;
				}
				if (msg == (WACPClassId)WACPMessages.DATATRANSFER_Status_REPORT_DTC
					|| msg == (WACPClassId)WACPMessages.DATATRANSFER_Command_EXECUTE_DTT) {
					success = msg == (WACPClassId)WACPMessages.DATATRANSFER_Status_REPORT_DTC;
					device.Ack(msg, obj);
					doggie.Set();
					return true;
				}
				return false;
			};

			device.Message += handler;
			try {
				if (file.Length < desc.TotalDataSize)
					throw new IOException("The stream was closed before the size of the file was written.");
				var start = new CDataTransferDExtStd();
				start.Identifier = desc.Identifier;
				start.SeqNumber = 1;
				start.Data = new byte[0];
				doggie.Start(Transfer.Timeout);
				if (Transfer.WACPRequestRetryable(device, (WACPClassId)WACPMessages.DATATRANSFER_Status_REPORT_DTR, start).Type
					!= Device.RequestResult.ResponseType.Ack)
					throw new IOException("The device did not start the transfer.");
				doggie.WaitOne();
				doggie.Stop();
				if (!success)
					throw new IOException(doggie.Triggered ? "Timeout writing the file." : "The device cancelled the transfer.");
			}
			finally {
				device.Message -= handler;
				base.Dispose(disposing);
			}
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return !closed; } }
		public override long Length { get { return desc.TotalDataSize; } }
		public override long Position {
			get { return data.Length; }
			set { throw new NotSupportedException(); }
		}
		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
