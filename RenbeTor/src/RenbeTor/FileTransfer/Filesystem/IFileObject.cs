using System;

namespace RenbeTor.FileTransfer.Filesystem {
	/// <summary>
	/// A file or a folder of a device's file system.
	/// </summary>
	public interface IFileObject {
		/// <summary>
		/// Setting the name renames the object on the device.
		/// </summary>
		string Name { get; set; }
		DateTime DateTime { get; }
		string[] Attributes { get; }
		int StorageMedium { get; }
		/// <summary>
		/// The folder holding this object; null for the root.
		/// </summary>
		IFolder Parent { get; }
		/// <summary>
		/// The names from the root (blank) down to this object.
		/// </summary>
		string[] GetPath();
		void Delete();
	}

	/// <summary>
	/// A folder of a device's file system.
	/// </summary>
	public interface IFolder : IFileObject {
	}

	/// <summary>
	/// A file of a device's file system, read and written as a stream.
	/// </summary>
	public interface IFile : IFileObject {
		int Size { get; }
		System.IO.Stream GetReadStream();
		System.IO.Stream GetReadStream(UInt16 packetSize);
		System.IO.Stream GetWriteStream(int size);
		System.IO.Stream GetWriteStream(int size, UInt16 packetSize);
	}
}
