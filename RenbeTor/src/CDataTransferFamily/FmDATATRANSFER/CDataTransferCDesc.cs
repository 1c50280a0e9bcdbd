using System;
using RenbeTor.IO.WACP;

namespace CDataTransferFamily.FmDATATRANSFER
{
	/// <summary>
	/// Defines and implements the Basic Configuration Descriptor type to WACP data transfer object
	/// </summary>
	[ClassId(ClassFamily.FmDATATRANSFER, ClassGenus.GnCONFIG, (byte)CDataTransferCDesc.Species.SpDESCRIPTION, 201)]
	public class CDataTransferCDesc : MOIB
	{
		/// <summary>
		/// Read once at type load from the first ClassId attribute; a wrong attribute order changes
		/// the default identifier.
		/// </summary>
		public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CDataTransferCDesc))[0].Class;

		public enum Species : byte
		{
			SpDESCRIPTION = 1
		};

		/// <summary>
		/// The values are 0, 1 and 2 by declaration order and are sent as one byte, so inserting a
		/// member shifts every later code.
		/// </summary>
		public enum RoleEnum
		{
			NONE,
			DATA_RECIPIENT,
			DATA_SOURCE,
		};

		public CDataTransferCDesc()
			: this(Species.SpDESCRIPTION)
		{ 
			return; 
		}

		/// <summary>
		/// Private, so a DMOIB is only wrapped through the implicit conversion below.
		/// </summary>
		private CDataTransferCDesc(DMOIB wrap)
			: base(wrap)
		{ 
			return; 
		}

		public CDataTransferCDesc(Species Species)
			: base(new WACPClassId(ClassFamily.FmDATATRANSFER, ClassGenus.GnCONFIG, Species), 201)
		{ 
			return; 
		}

		/// <summary>
		/// A Species given here must convert to a byte, since it becomes the low byte of the class
		/// identifier.
		/// </summary>
		public CDataTransferCDesc(System.IConvertible Species, ushort Version) :
			base(new DMOIB(new WACPClassId(ClassFamily.FmDATATRANSFER, ClassGenus.GnCONFIG, Species), Version))
		{ 
			return; 
		}

		public static implicit operator CDataTransferCDesc(DMOIB item)
		{
			// A null item converts to null rather than to an empty wrapper.
			if (item != null)
				return new CDataTransferCDesc(item);
			return null;
		}

		public static implicit operator DMOIB(CDataTransferCDesc item)
		{
			if (item != null)
				return new DMOIB(item);
			return null;
		}

		/// <summary>
		/// Name of this class of object.
		/// </summary>
		public override string ObjectClassName
		{
			get { return "CDataTransferCDesc"; }
		}

		/// <summary>
		/// InitSeqNumber field of this class
		/// </summary>
		[MemberIndex(0)]
		public uint InitSeqNumber
		{
			get { return (uint)this[0]; }
			set { this[0] = value; }
		}

		/// <summary>
		/// TotalDataSize field of this class
		/// </summary>
		[MemberIndex(1)]
		public uint TotalDataSize
		{
			get { return (uint)this[1]; }
			set { this[1] = value; }
		}

		/// <summary>
		/// DataPacketSize field of this class
		/// </summary>
		[MemberIndex(2)]
		public ushort DataPacketSize
		{
			// The slot must hold a boxed ushort, since unboxing to a different integer type
			// throws.
			get { return (ushort)this[2]; }
			set { this[2] = value; }
		}

		/// <summary>
		/// Role field of this class
		/// </summary>
		[MemberIndex(3)]
		public RoleEnum Role
		{
			// The slot holds a byte, so it is unboxed as a byte first and then widened to the
			// enum.
			get { return (RoleEnum)(byte)this[3]; }
			set { this[3] = (byte)value; }
		}

		/// <summary>
		/// Identifier field of this class
		/// </summary>
		[MemberIndex(4)]
		public uint Identifier
		{
			get { return (uint)this[4]; }
			set { this[4] = value; }
		}

		/// <summary>
		/// Descriptor field of this class
		/// </summary>
		[MemberIndex(5)]
		public DMOIB[] Descriptor
		{
			// Using as means a missing or differently typed slot reads as null instead of
			// throwing.
			get { return this[5] as DMOIB[]; }
			// The stored value is passed through ToDMOIBArray, so the slot holds what that call
			// returns for the array.
			set { this[5] = RenbeTor.IO.WACP.MOIB.ToDMOIBArray(value); }
		}

		/// <summary>
		/// WindowSize field of this class
		/// </summary>
		[MemberIndex(6)]
		public ushort WindowSize
		{
			get { return (ushort)this[6]; }
			set { this[6] = value; }
		}
	}
}
