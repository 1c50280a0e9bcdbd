/*
 * Declares the message codes for the device, error, connection, data transfer and file system
 * families as three enums, each named WACPMessages in its own namespace and marked with the
 * WACPMessagesEnum attribute. Every code packs three fields into one int: the ClassFamily number
 * shifted left 16 bits, the ClassGenus number shifted left 8 bits, and an index in the low byte.
 * Request and Response members with the same index, such as GET_CONFIG and PUT_CONFIG, differ only
 * in the genus byte. The WACP alias resolves to RenbeTor.IO.WACP, where ClassFamily and ClassGenus
 * are defined, so renumbering either of those enums changes the codes here.
 */
using System.Net.Sockets;
using System.Timers;

#pragma warning disable 1591

using RenbeTor.IO.WACP;
using DDS_WACP_CDLL;
using WACP = RenbeTor.IO.WACP;


namespace DDS_WACP_CDLL
{
	/// <summary>
	/// No two members of this enum share a value: within each family no genus reuses an index, and
	/// the three families used (24, 114 and 30) differ in bits 16 and up.
	/// </summary>
	[RenbeTor.IO.WACP.WACPMessagesEnum]
	public enum WACPMessages
	{
 	 	#region CDeviceFamily - begin

		DEVICE_Request_GET_DEVICEDESCRIPTION     = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x000 << 0),  
		/// <summary>
		/// Worked example: FmDEVICE 24 &lt;&lt; 16 is 0x180000, GnREQUEST 11 &lt;&lt; 8 is 0x0B00,
		/// and the index is 1, giving 0x180B01 (1575681).
		/// </summary>
		DEVICE_Request_GET_CONFIG                = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x001 << 0),  

		/// <summary>
		/// Responses use GnRESPONSE 15, so PUT_CONFIG is 0x180F01 and differs from GET_CONFIG's
		/// 0x180B01 only in the second byte.
		/// </summary>
		DEVICE_Response_PUT_DEVICEDESCRIPTION    = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x000 << 0),  
		DEVICE_Response_PUT_CONFIG               = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x001 << 0),  

		/// <summary>
		/// Commands restart their index at zero under GnCOMMAND 1. The index has only the low byte,
		/// so an index above 0xFF would spill into the genus byte and collide with codes of another
		/// genus.
		/// </summary>
		DEVICE_Command_WRITE_CONFIG              = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x000 << 0),  
		DEVICE_Command_WRITE_DATA                = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x001 << 0),  
		DEVICE_Command_ENABLE_DISPLAY            = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x002 << 0),  
		DEVICE_Command_START_DISPLAY_TEST        = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x003 << 0),  
		DEVICE_Command_RESET                     = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x004 << 0),  
		DEVICE_Command_POWER                     = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x005 << 0),  
		DEVICE_Command_BEEP                      = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x006 << 0),  
		DEVICE_Command_SAVE_CONFIG               = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x007 << 0),  
		DEVICE_Command_RESTORE_CONFIG            = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x008 << 0),  
		DEVICE_Command_ENABLE_AUTO_POWER_DOWN    = (int)WACP.ClassFamily.FmDEVICE << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x009 << 0),  

		#endregion

 	 	#region CErrorClassDef - begin

		/// <summary>
		/// FmERROR is 114 (0x72), so GET_ERROR is 0x720B00 and PUT_ERROR is 0x720F00.
		/// </summary>
		ERROR_Request_GET_ERROR                  = (int)WACP.ClassFamily.FmERROR << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x000 << 0),  

		ERROR_Response_PUT_ERROR                 = (int)WACP.ClassFamily.FmERROR << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x000 << 0),  

		#endregion

 	 	#region CConnectionFamily - begin

		/// <summary>
		/// FmCONNECTION is 30 (0x1E), so the KEEPALIVE request is 0x1E0B00 and its response is
		/// 0x1E0F00.
		/// </summary>
		CONNECTION_Request_KEEPALIVE             = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x000 << 0),  
		CONNECTION_Request_GETCONNLIST           = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x001 << 0),  

		CONNECTION_Response_KEEPALIVE            = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x000 << 0),  
		CONNECTION_Response_PUTCONNLIST          = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x001 << 0),  

		CONNECTION_Command_SHUTDOWN              = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x000 << 0),  
		CONNECTION_Command_RESERVED              = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x001 << 0),  
		CONNECTION_Command_STARTBYPASS           = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x002 << 0),  
		CONNECTION_Command_ENDBYPASS             = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x003 << 0),  
		CONNECTION_Command_BYPASSTERMINATED      = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x004 << 0),  

		/// <summary>
		/// Events use GnEVENT 2, so CONNECTION_Event_NONE is 0x1E0200 and not zero, even though its
		/// index is zero.
		/// </summary>
		CONNECTION_Event_NONE                    = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnEVENT << 8 | (0x000 << 0),  
		CONNECTION_Event_CONNECTED               = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnEVENT << 8 | (0x001 << 0),  
		CONNECTION_Event_FAILED                  = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnEVENT << 8 | (0x002 << 0),  

		/// <summary>
		/// Config members use GnCONFIG 8: KEEPALIVEON is 0x1E0800 and KEEPALIVEOFF is 0x1E0801.
		/// </summary>
		CONNECTION_Config_KEEPALIVEON             = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnCONFIG << 8 | (0x000 << 0),  
		CONNECTION_Config_KEEPALIVEOFF            = (int)WACP.ClassFamily.FmCONNECTION << 16 | (int)WACP.ClassGenus.GnCONFIG << 8 | (0x001 << 0),  

		#endregion
	}
}

namespace CDataTransferFamily
{
	/// <summary>
	/// This type has the same name as DDS_WACP_CDLL.WACPMessages, so code that imports both
	/// namespaces must qualify it. Its values cannot clash with the other enums because
	/// FmDATATRANSFER is 122 (0x7A).
	/// </summary>
	[RenbeTor.IO.WACP.WACPMessagesEnum]
	public enum WACPMessages
	{
 	 	#region CDataTransferFamily - begin

		DATATRANSFER_Request_GET_CONFIG          = (int)WACP.ClassFamily.FmDATATRANSFER << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x000 << 0),  
		DATATRANSFER_Request_GET_DATA            = (int)WACP.ClassFamily.FmDATATRANSFER << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x001 << 0),  

		DATATRANSFER_Response_PUT_CONFIG         = (int)WACP.ClassFamily.FmDATATRANSFER << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x000 << 0),  
		DATATRANSFER_Response_PUT_DATA           = (int)WACP.ClassFamily.FmDATATRANSFER << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x001 << 0),  

		DATATRANSFER_Command_EXECUTE_DTT         = (int)WACP.ClassFamily.FmDATATRANSFER << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x000 << 0),  

		/// <summary>
		/// Status members use GnSTATUS 5, so for example REPORT_DTC is 0x7A0501.
		/// </summary>
		DATATRANSFER_Status_REPORT_DTR           = (int)WACP.ClassFamily.FmDATATRANSFER << 16 | (int)WACP.ClassGenus.GnSTATUS << 8 | (0x000 << 0),  
		DATATRANSFER_Status_REPORT_DTC           = (int)WACP.ClassFamily.FmDATATRANSFER << 16 | (int)WACP.ClassGenus.GnSTATUS << 8 | (0x001 << 0),  

		#endregion
	}
}

namespace CFileSysFamily
{
	/// <summary>
	/// This is the third enum named WACPMessages. FmFILESYS 112 (0x70) puts its codes in the
	/// 0x70xxxx range; for example, GET_FILE_LIST is 0x700B02.
	/// </summary>
	[RenbeTor.IO.WACP.WACPMessagesEnum]
	public enum WACPMessages
	{
 	 	#region CFileSysFamily - begin

		FILESYS_Request_GET_FILE                 = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x000 << 0),  
		FILESYS_Request_GET_FILE_COUNT           = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x001 << 0),  
		FILESYS_Request_GET_FILE_LIST            = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnREQUEST << 8 | (0x002 << 0),  

		FILESYS_Response_PUT_FILE                = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x000 << 0),  
		FILESYS_Response_PUT_FILE_COUNT          = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x001 << 0),  
		FILESYS_Response_PUT_FILE_LIST           = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnRESPONSE << 8 | (0x002 << 0),  

		/// <summary>
		/// WRITE_FILE shares index 0 with GET_FILE and PUT_FILE. Only the genus byte separates
		/// 0x700100 from 0x700B00 and 0x700F00.
		/// </summary>
		FILESYS_Command_WRITE_FILE               = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x000 << 0),  
		FILESYS_Command_DELETE                   = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x001 << 0),  
		FILESYS_Command_RENAME                   = (int)WACP.ClassFamily.FmFILESYS << 16 | (int)WACP.ClassGenus.GnCOMMAND << 8 | (0x002 << 0),  

		#endregion
	}
}

#pragma warning restore 1591
