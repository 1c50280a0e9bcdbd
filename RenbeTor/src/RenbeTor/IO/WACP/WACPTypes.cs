/*
 * Defines the numeric building blocks of the WACP layer. It declares a byte-wide type code built
 * from flag bits over a three-bit base field, and the family numbers that form the top of every
 * message code. It also declares the genus numbers that form the second byte of those codes, and
 * the delegate shapes for connect and disconnect notifications. DDS_WACP.cs combines family and
 * genus as family << 16 | genus << 8 | index, so changing any number here changes every message
 * code built from it.
 */
using System;
using System.Net.Sockets;
using System.Runtime;
using System.Timers;
using Timer = System.Timers.Timer;

using DDS_WACP_CDLL;

#pragma warning disable 1591

#pragma warning disable 0169
#pragma warning disable 0067

namespace RenbeTor.IO.WACP
{
	//---------------------------------------------------------------------------

	internal enum WACP_TYPE : byte
	{
		/// <summary>
		/// The upper flag bits are TXT 0x08, UNS 0x10, FP 0x20, PTR 0x40 and ARR 0x80. Each type
		/// below ORs one or more flags onto a base value.
		/// </summary>
		DMOIB_TYPE_FLAG_TXT			= 0x08,
		DMOIB_TYPE_FLAG_UNS			= 0x10,
		DMOIB_TYPE_FLAG_FP			= 0x20,
		DMOIB_TYPE_FLAG_PTR			= 0x40,
		DMOIB_TYPE_FLAG_ARR			= 0x80,
		/// <summary>
		/// OBJ (0x06) and TIME (0x02) lie inside DMOIB_TYPE_MASK_BW (0x07), so they share the low
		/// three bits with the base codes instead of adding a bit of their own.
		/// </summary>
		DMOIB_TYPE_FLAG_OBJ			= 0x06,
		DMOIB_TYPE_FLAG_TIME		= 0x02,
		DMOIB_TYPE_MASK_BW			= 0x07,

		/// <summary>
		/// UNKNOWN (0xF8) sets all five upper flag bits and leaves the low bits at zero. No other
		/// member uses this combination.
		/// </summary>
		DMOIB_TYPE_UNKNOWN			= 0xF8,

		// INT8
		DMOIB_TYPE_INT8				= 0x00,
		/// <summary>
		/// The base codes are INT8 0, INT16 1 and INT32 3. Masking any member with
		/// DMOIB_TYPE_MASK_BW yields one of these, or 7 for FLOAT64, 2 for TIME, or 6 for OBJECT.
		/// </summary>
		DMOIB_TYPE_INT16			= 0x01,
		DMOIB_TYPE_INT32			= 0x03,
		// UINT8
		DMOIB_TYPE_UINT8			= (DMOIB_TYPE_FLAG_UNS|DMOIB_TYPE_INT8),
		/// <summary>
		/// Unsigned types add 0x10; for example, UINT16 is 0x10 | 0x01 = 0x11.
		/// </summary>
		DMOIB_TYPE_UINT16			= (DMOIB_TYPE_FLAG_UNS|DMOIB_TYPE_INT16),
		DMOIB_TYPE_UINT32			= (DMOIB_TYPE_FLAG_UNS|DMOIB_TYPE_INT32),
		// FLOAT32
		DMOIB_TYPE_FLOAT32			= (DMOIB_TYPE_FLAG_FP|DMOIB_TYPE_INT32),
		/// <summary>
		/// FLOAT64 uses 7 in the low bits instead of a named base, which gives 0x27, while FLOAT32
		/// is 0x23.
		/// </summary>
		DMOIB_TYPE_FLOAT64			= (DMOIB_TYPE_FLAG_FP|0x07),
		// ANSIC/WIDE
		DMOIB_TYPE_ANSICHAR			= (DMOIB_TYPE_FLAG_TXT|DMOIB_TYPE_INT8),
		DMOIB_TYPE_WIDECHAR			= (DMOIB_TYPE_FLAG_TXT|DMOIB_TYPE_INT16),

		// Pointer: INT8
		DMOIB_TYPE_INT8_PTR			= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_INT8),
		/// <summary>
		/// Pointer types add 0x40 to the full scalar code, flags included. For example, UINT8_PTR
		/// is 0x50 and WIDECHAR_PTR is 0x40 | 0x08 | 0x01 = 0x49.
		/// </summary>
		DMOIB_TYPE_INT16_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_INT16),
		DMOIB_TYPE_INT32_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_INT32),
		// Pointer: UINT8
		DMOIB_TYPE_UINT8_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_UINT8),
		DMOIB_TYPE_UINT16_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_UINT16),
		DMOIB_TYPE_UINT32_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_UINT32),
		// Pointer: FLOAT32
		DMOIB_TYPE_FLOAT32_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_FLOAT32),
		DMOIB_TYPE_FLOAT64_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_FLOAT64),
		// Pointer: ANSIC/WIDE
		DMOIB_TYPE_ANSICHAR_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_ANSICHAR),
		DMOIB_TYPE_WIDECHAR_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_WIDECHAR),

		// Array: INT8
		DMOIB_TYPE_INT8_ARR			= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_INT8),
		/// <summary>
		/// Array types add 0x80 in the same way; for example, FLOAT32_ARR is 0x80 | 0x20 | 0x03 =
		/// 0xA3. No member sets both PTR and ARR.
		/// </summary>
		DMOIB_TYPE_INT16_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_INT16),
		DMOIB_TYPE_INT32_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_INT32),
		// Array: UINT8
		DMOIB_TYPE_UINT8_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_UINT8),
		DMOIB_TYPE_UINT16_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_UINT16),
		DMOIB_TYPE_UINT32_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_UINT32),
		// Array: FLOAT32
		DMOIB_TYPE_FLOAT32_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_FLOAT32),
		DMOIB_TYPE_FLOAT64_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_FLOAT64),
		// Array: ANSIC/WIDE
		DMOIB_TYPE_ANSICHAR_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_ANSICHAR),
		DMOIB_TYPE_WIDECHAR_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_WIDECHAR),

		// Time: INT8
		DMOIB_TYPE_TIME				= (DMOIB_TYPE_INT8|DMOIB_TYPE_FLAG_TIME),
		/// <summary>
		/// TIME is 0x00 | 0x02 = 0x02, which gives 0x42 for TIME_PTR and 0x82 for TIME_ARR.
		/// </summary>
		DMOIB_TYPE_TIME_PTR			= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_TIME),
		DMOIB_TYPE_TIME_ARR			= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_TIME),

		// object
		DMOIB_TYPE_OBJECT			= DMOIB_TYPE_FLAG_OBJ,
		/// <summary>
		/// OBJECT is 0x06, so VECTOR_PTR is 0x46 and VECTOR_ARR is 0x86.
		/// </summary>
		DMOIB_TYPE_VECTOR_PTR		= (DMOIB_TYPE_FLAG_PTR|DMOIB_TYPE_OBJECT),
		DMOIB_TYPE_VECTOR_ARR		= (DMOIB_TYPE_FLAG_ARR|DMOIB_TYPE_OBJECT),
	};

	//---------------------------------------------------------------------------

	public enum ClassFamily : ushort
	{
		/// <summary>
		/// Family numbers run from 0 to 131 with no gaps. Each is shifted left 16 bits into message
		/// codes, so FmDEVICE 24 yields codes of the form 0x18xxxx.
		/// </summary>
		FmARCH = 0,
		FmECG = 1,
		FmIP = 2,
		FmTEMP = 3,
		FmSPO2 = 4,
		FmNIBP = 5,
		FmICG = 6,
		FmHEMODYNAMICS = 7,
		FmCO2 = 8,
		FmIBP = 9,
		FmCARDIACOUTPUT = 10,
		FmUI = 11,
		FmBARCODE = 12,
		FmCTRL = 13,
		FmPATIENT = 14,
		FmUSER = 15,
		FmGLUCOSE = 16,
		FmBODYMASSINDEX = 17,
		FmRESPIRATION = 18,
		FmWEIGHT = 19,
		FmINSURANCE = 20,
		FmPHYSICIAN = 21,
		FmSITE = 22,
		FmSESSION = 23,
		FmDEVICE = 24,
		FmINTERPRETATION = 25,
		FmHEIGHT = 26,
		FmSPIRO = 27,
		FmTRAP = 28,
		FmRENDEZVOUS = 29,
		FmCONNECTION = 30,
		FmWAVESAMPLE = 31,
		FmWAVE = 32,
		FmDEV01 = 33,
		FmDEV02 = 34,
		FmDEV03 = 35,
		FmDEV04 = 36,
		FmDEV05 = 37,
		FmDEV06 = 38,
		FmDEV07 = 39,
		FmDEV08 = 40,
		FmDEV09 = 41,
		FmDEV10 = 42,
		FmDEV11 = 43,
		FmDEV12 = 44,
		FmDEV13 = 45,
		FmDEV14 = 46,
		FmDEV15 = 47,
		FmDEV16 = 48,
		FmDEV17 = 49,
		FmDEV18 = 50,
		FmDEV19 = 51,
		FmDEV20 = 52,
		FmDEV21 = 53,
		FmDEV22 = 54,
		FmDEV23 = 55,
		FmDEV24 = 56,
		FmDEV25 = 57,
		FmDEV26 = 58,
		FmDEV27 = 59,
		FmDEV28 = 60,
		FmDEV29 = 61,
		FmDEV30 = 62,
		FmDEV31 = 63,
		FmDEV32 = 64,
		FmDEV33 = 65,
		FmDEV34 = 66,
		FmDEV35 = 67,
		FmDEV36 = 68,
		FmDEV37 = 69,
		FmDEV38 = 70,
		FmDEV39 = 71,
		FmDEV40 = 72,
		FmDEV41 = 73,
		FmDEV42 = 74,
		FmDEV43 = 75,
		FmDEV44 = 76,
		FmDEV45 = 77,
		FmDEV46 = 78,
		FmDEV47 = 79,
		FmDEV48 = 80,
		FmDEV49 = 81,
		FmDEV50 = 82,
		FmGLOBALMEASUREMENTS = 83,
		FmLEADIMPEDANCEARRAY = 84,
		FmLEADIMPEDANCE = 85,
		FmMEASUREMENTMATRIX = 86,
		FmLEADMEASUREMENT = 87,
		FmQRSANNOTARRAY = 88,
		FmQRSCOMPLEX = 89,
		FmPACERARRAY = 90,
		FmPACERINFO = 91,
		FmDTCOLLECTION = 92,
		FmWACP = 93,
		FmFLASH = 94,
		FmVERSION = 95,
		FmPRINTER = 96,
		FmRECORD = 97,
		FmTCPIP = 98,
		FmLOCATIONID = 99,
		FmPAIN = 100,
		FmCLINICIAN = 101,
		FmCALIBRATION = 102,
		FmPATIENTLIST = 103,
		FmFAX = 104,
		FmMODULE = 105,
		FmMODEM = 106,
		FmNETWORK = 107,
		FmTEST = 108,
		FmENCRYPTION = 109,
		FmTOC = 110,
		FmBATTERY = 111,
		FmFILESYS = 112,
		FmMOIBSTRING = 113,
		FmERROR = 114,
		FmCOMMAND_LINE = 115,
		FmDICTIONARY = 116,
		FmNUMERIC = 117,
		FmCHANNEL = 118,
		FmORDER = 119,
		FmQUERY = 120,
		FmTYMP = 121,
		FmDATATRANSFER = 122,
		FmLIST = 123,
		FmHR = 124,
		FmSPHB = 125,
		FmHIM = 126,
		FmSPOC = 127,
		FmSPCO = 128,
		FmSPMET = 129,
		FmPATIENTMOTION = 130,
		FmCUSTOM = 131,
		/// <summary>
		/// FmMAX (132) is one past FmCUSTOM, the last named family, and equals the number of
		/// families before it.
		/// </summary>
		FmMAX = 132
	}

	//---------------------------------------------------------------------------

	public enum ClassGenus : byte
	{
		/// <summary>
		/// Genus numbers go into bits 8 to 15 of a message code. The byte backing keeps every value
		/// within that byte.
		/// </summary>
		GnDATA		= 0,
		GnCOMMAND	= 1,
		GnEVENT		= 2,
		GnERROR		= 3,
		/// <summary>
		/// The RESERVE members fill 4, 7, 9, 10 and 12 to 14, so every value from 0 to 19 has a
		/// name.
		/// </summary>
		GnRESERVE_A	= 4,

		GnSTATUS	= 5,
		GnNUMERIC	= 6,
		GnRESERVE_B	= 7,

		GnCONFIG	= 8,
		GnRESERVE_C	= 9,
		GnRESERVE_D	= 10,

		GnREQUEST	= 11,
		GnRESERVE_E	= 12,
		GnRESERVE_F	= 13,
		GnRESERVE_G	= 14,
		GnRESPONSE	= 15,
		GnPARAMETER	= 16,
		GnSTREAM	= 17,
		GnDATAEXT	= 18,
		GnANNOTATION	= 19,

		/// <summary>
		/// GnMAX has no explicit value, so it takes 20, one past GnANNOTATION.
		/// </summary>
		GnMAX
	}

	//---------------------------------------------------------------------------

	public delegate void WACPConnectEvent(WACPStack stack, Device device);
	/// <summary>
	/// Both delegate types take the stack and the device, unlike ConnectEvent and DisconnectEvent
	/// in RenbeTor.IO, which take only the device.
	/// </summary>
	public delegate void WACPDisconnectEvent(WACPStack stack, Device device);
}

#pragma warning disable 0169
#pragma warning restore 0067
#pragma warning restore 0169

#pragma warning restore 1591
