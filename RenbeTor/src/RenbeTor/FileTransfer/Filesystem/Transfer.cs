using System;
using System.IO;

using RenbeTor.IO.WACP;
using CDataTransferFamily;
using CDataTransferFamily.FmDATATRANSFER;
using CFileSysFamily.FmFILESYS;

namespace RenbeTor.FileTransfer.Filesystem {
	/// <summary>
	/// The requests that the file system objects and streams make of a device.
	/// </summary>
	internal static class Transfer {
		/// <summary>
		/// How often a request that timed out is sent again.
		/// </summary>
		private const int Tries = 3;

		/// <summary>
		/// How long the device has to answer one request.
		/// </summary>
		internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

		/// <summary>
		/// The packet size a stream asks for when none is given: zero lets the device choose.
		/// </summary>
		internal const UInt16 DefaultPacketSize = 0;

		/// <summary>
		/// Sends a message and waits for the device's ACK, sending it again after a timeout.
		/// </summary>
		internal static Device.RequestResult WACPRequestRetryable(Device device, WACPClassId message, DMOIB obj) {
			Device.RequestResult res = null;
			for (int i = 0; i < Tries; i++) {
				res = device.Request(message, obj, (WACPClassId)0, Timeout);
				if (res.Type != Device.RequestResult.ResponseType.Timeout)
					break;
			}
			return res;
		}

		/// <summary>
		/// Agrees a DATATRANSFER of a device file, and gives the device's description of it.
		/// </summary>
		/// <exception cref="IOException">The device refused the transfer.</exception>
		internal static CDataTransferCDesc Configure(Device device, string path,
			CDataTransferCDesc.RoleEnum role, int size, UInt16 packetSize) {
			var desc = new CDataTransferCDesc();
			desc.Role = role;
			desc.InitSeqNumber = 1;
			desc.TotalDataSize = (uint)size;
			desc.DataPacketSize = packetSize;
			desc.WindowSize = 1;
			desc.Identifier = WACPFile.GlobalTransferIdent++;
			desc.Descriptor = new DMOIB[] { new CFileSysPSelector { PathName = path } };

			var res = device.Request((WACPClassId)WACPMessages.DATATRANSFER_Request_GET_CONFIG, desc,
				(WACPClassId)WACPMessages.DATATRANSFER_Response_PUT_CONFIG, Timeout);
			if (res.Type != Device.RequestResult.ResponseType.Message || res.Object == null)
				throw new IOException("The device refused the transfer of " + path + ".");
			return res.Object;
		}
	}
}
