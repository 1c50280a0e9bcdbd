using System;
using System.Collections.Generic;
using System.IO;

using RenbeTor.IO.WACP;
using CFileSysFamily;
using CFileSysFamily.FmFILESYS;

namespace RenbeTor.FileTransfer.Filesystem {
	public sealed class WACPFolder : WACPFileObject, IFolder {
		/// <summary>
		/// The root folder of a device.
		/// </summary>
		public WACPFolder(Device device, string name)
			: base(device, name) { }

		internal WACPFolder(CFileSysDFileDesc fileInfo, IFolder parent, Device device)
			: base(fileInfo, parent, device) { }

		/// <summary>
		/// Lists the folder on the device: its files, then its sub-folders, in the device's order.
		/// </summary>
		/// <exception cref="IOException">The device did not give the list.</exception>
		public IFileObject[] GetChildren() {
			var req = new CFileSysPSelector { PathName = String.Join("\\", GetPath()) };
			var res = Device.Request((WACPClassId)WACPMessages.FILESYS_Request_GET_FILE_LIST, req,
				(WACPClassId)WACPMessages.FILESYS_Response_PUT_FILE_LIST);
			if (res.Type != Device.RequestResult.ResponseType.Message || res.Object == null)
				throw new IOException("Unable to list " + req.PathName + ".");

			var children = new List<IFileObject>();
			foreach (DMOIB o in ((CFileSysDExtStd)res.Object).Container) {
				CFileSysDFileDesc info = o;
				if (info.ObjectClassId.Species == (byte)CFileSysDFileDesc.Species.SpFOLDERDESCRIPTION)
					children.Add(new WACPFolder(info, this, Device));
				else
					children.Add(new WACPFile(info, this, Device));
			}
			return children.ToArray();
		}
	}
}
