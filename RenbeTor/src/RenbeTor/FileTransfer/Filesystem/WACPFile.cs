/*
 * Exposes a file on a WACP device as an IFile, reporting its size and opening read or write
 * streams on its path, optionally with a chosen packet size.
 */
using System;
using System.IO;
using System.Linq;

using RenbeTor.IO.WACP;

namespace RenbeTor.FileTransfer.Filesystem {
	public sealed class WACPFile : WACPFileObject, IFile {
		/// <summary>
		/// Seeded once, when the class is first initialised, from the bitwise complement of the
		/// current time's hash code.
		/// </summary>
		internal static UInt32 GlobalTransferIdent = (UInt32)~DateTime.Now.GetHashCode();

		internal WACPFile(CFileSysFamily.FmFILESYS.CFileSysDFileDesc fileInfo, IFolder parent, Device device)
			: base(fileInfo, parent, device) { }

		#region IFile Members

		public int Size {
			get { return (int)FileInfo.Size; }
		}

		public Stream GetReadStream() {
			// Path segments are joined with backslashes, so segments "a" and "b.txt" give a\b.txt.
			return new WACPReadStream(String.Join("\\", GetPath()), Device);
		}

		public Stream GetReadStream(UInt16 packetSize) {
			return new WACPReadStream(String.Join("\\", GetPath()), Device, packetSize);
		}

		public Stream GetWriteStream(int size) {
			return new WACPWriteStream(String.Join("\\", GetPath()), Device, size);
		}

		public Stream GetWriteStream(int size, UInt16 packetSize) {
			return new WACPWriteStream(String.Join("\\", GetPath()), Device, size, packetSize);
		}

		#endregion
	}
}
