using System;
using RenbeTor.IO.WACP;

namespace CDataTransferFamily.FmDATATRANSFER
{
	/// <summary>
	/// Defines and implements the Standard data extension type to WACP data transfer object
	/// </summary>
	[ClassId(ClassFamily.FmDATATRANSFER, ClassGenus.GnDATAEXT, (byte)CDataTransferDExtStd.Species.SpSTANDARD, 200)]
	public class CDataTransferDExtStd : MOIB
	{
		/// <summary>
		/// This takes the first ClassId attribute on the type; the attribute allows several, so
		/// their order decides the default.
		/// </summary>
		public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CDataTransferDExtStd))[0].Class;

		/// <summary>
		/// Enumeration of available variants of this object class.
		/// </summary>
		public enum Species : byte
		{
			SpSTANDARD = 0
		};

		public CDataTransferDExtStd()
			: this(Species.SpSTANDARD)
		{
			return;
		}

		/// <summary>
		/// Private, so a DMOIB is only wrapped through the implicit conversion below.
		/// </summary>
		private CDataTransferDExtStd(DMOIB wrap) : base(wrap) { return; }

		public CDataTransferDExtStd(Species Species) : base(new WACPClassId(ClassFamily.FmDATATRANSFER, ClassGenus.GnDATAEXT, Species), 200) { return; }

		/// <summary>
		/// A Species given here must convert to a byte, since it becomes the low byte of the class
		/// identifier.
		/// </summary>
		public CDataTransferDExtStd(System.IConvertible Species, ushort Version) : base(new DMOIB(new WACPClassId(ClassFamily.FmDATATRANSFER, ClassGenus.GnDATAEXT, Species), Version)){ return; }

		public static implicit operator CDataTransferDExtStd(DMOIB item)
		{
			// A null item converts to null rather than to an empty wrapper.
			if(item != null)
				return new CDataTransferDExtStd(item);
			return null;
		}

		public static implicit operator DMOIB(CDataTransferDExtStd item)
		{
			if(item != null)
				return new DMOIB(item);
			return null;
		}

		/// <summary>
		/// Name of this class of object.
		/// </summary>
		public override string ObjectClassName
		{
			get { return "CDataTransferDExtStd"; }
		}

		/// <summary>
		/// SeqNumber
		/// </summary>
		[MemberIndex(0)]
		public uint SeqNumber
		{
			// The getter casts directly, so this member must hold a boxed uint; it throws if the
			// slot holds another type.
			get { return (uint)this[0]; }
			set { this[0] = value; }
		}

		/// <summary>
		/// Identifier
		/// </summary>
		[MemberIndex(1)]
		public uint Identifier
		{
			get { return (uint)this[1]; }
			set { this[1] = value; }
		}

		/// <summary>
		/// DataBlob
		/// </summary>
		[MemberIndex(2)]
		public byte[] Data
		{
			// The array is stored and returned as it is, with no copy here.
			get { return (byte[])this[2]; }
			set { this[2] = value; }
		}
	}
}
