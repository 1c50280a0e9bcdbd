/*
 * Declares the contracts of the device layer. A stack is started and stopped, lists its devices
 * and raises connect and disconnect events. A device knows its stack, holds a list of adapters and
 * reports its own disconnect. An object exposes its members by name or position and serializes to
 * XML or bytes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

#pragma warning disable 1591

namespace RenbeTor.IO
{
	//---------------------------------------------------------------------------

	public delegate void ConnectEvent(IMedicalDevice sender);
	public delegate void DisconnectEvent(IMedicalDevice sender);

	//---------------------------------------------------------------------------

	public interface IDeviceStack
	{
		void Start();
		void Stop();

		IMedicalDevice[] Devices { get; }

		event ConnectEvent Connected;
		event DisconnectEvent Disconnected;
	}

	//---------------------------------------------------------------------------

	public interface IMedicalDevice
	{
		event DisconnectEvent Disconnected;

		List<object> DeviceAdapters { get; }

		IDeviceStack Stack { get; }
	}

	//---------------------------------------------------------------------------

	public interface IMedicalObject : System.ComponentModel.ICustomTypeDescriptor
	{
		int MemberCount { get; }
		string ObjectClassName { get; }
		string SerializeToXML();
		byte[] Serialize();

		/// <summary>
		/// Because this member is marked Obsolete, every caller gets a compiler warning that
		/// carries this message.
		/// </summary>
		[Obsolete("This function is for troubleshooting and debugging only.")]
		void ShowDialog();

		/// <summary>
		/// Members can be read and written either by name or by position; MemberCount gives the
		/// number of positions.
		/// </summary>
		object this[string MemberName] { get; set; }
		object this[int index] { get; set; }
	}
}

#pragma warning restore 1591
