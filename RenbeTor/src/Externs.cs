using System;
using System.Runtime.InteropServices;
using RenbeTor.IO.WACP;
using static RenbeTor.IO.WACP.Device;

#pragma warning disable 1591
#pragma warning disable 1572
#pragma warning disable 1573
#pragma warning disable 1591

/// <summary>
/// Basic CDLL externs and structures, used going forward by the .NET library
/// </summary>
internal static class Externs
{
    /// <summary>
    /// Stack dll filename
    /// </summary>
    const String CDLLName = "WACP.dll";


/////////////////////////////////////////////////////Windows specific///////////////////////////////////////////////////////////////

    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr LoadLibrary(string lpFileName);

    /// <summary>
    /// FreeLibrary is declared next to LoadLibrary so a module handle from one can be released by
    /// the other; both go through kernel32 and so only resolve on Windows.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern bool FreeLibrary(IntPtr hModule);
 
/////////////////////////////////////////////////////End of Windows specific///////////////////////////////////////////////////////////////

///////////////////////////////////////////WACP Common API//////////////////////////////////////////////////
    #region delegate types

    /// <summary>
    /// Event hadler to process incoming MOIBs
    /// </summary>
    /// <param name="hDevice"></param>
    /// <param name="MsgClassId"></param>
    /// <param name="pBuffer"></param>
    /// <returns></returns>
    public delegate uint cbRecvMsg(IntPtr hDevice, UInt32 MsgClassId, IntPtr pBuffer);

    /// <summary>
    /// Event handler to process incoming Error MOIBs
    /// </summary>
    /// <param name="hDevice"></param>
    /// <param name="ErrorType"></param>
    /// <param name="ClassID"></param>
    /// <param name="pBuffer"></param>
    /// <returns></returns>
    public delegate uint cbRecvError(IntPtr hDevice, byte ErrorType, uint ClassID, IntPtr pBuffer);

    #endregion


    /// <summary>
    /// Sets up a WACP stack and try to discover a device connected of the given address
    /// </summary>
    /// <param name="pRecvMsg"></param>
    /// <param name="pRecvError"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr Initialize(cbRecvMsg pRecvMsg, cbRecvError pRecvError);

    /// <summary>
    /// Configures the stack as a Client connection.
    /// </summary>
    /// <param name="hStack">Stack handle</param>
    /// <param name="Timeout">Timeout in miliseconds</param>
    /// <param name="ConnectionType">Type of connection: 1 - Serial, 2 - Ethernet, 3 - USB, 4 - Bluetooth</param>
    /// <param name="ConnectionString">String that identifies the communication device to be used
    /// <list type="">
    /// <item>Serial</item>
    /// <item>Ethernet - IPAddress:Port</item>
    /// <item>USB - COM port name</item>
    /// <item>Bluetooth - BD_ADDR</item>
    /// </list>
    /// </param>
    /// <returns>A transport handle</returns>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr Connect(IntPtr hStack, UInt32 Timeout, STACK_TYPE ConnectionType, string ConnectionString);

    /// <summary>
    /// Configures the stack as a Server
    /// </summary>
    /// <param name="hStack">Stack handle</param>
    /// <param name="Timeout">Timeout in miliseconds</param>
    /// <param name="ConnectionType">Type of connection: 1 - Serial, 2 - Ethernet</param>
    /// <param name="ConnectionString">Windows Serial - COM port|Ethernet - Server port</param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr Listen(IntPtr hStack, UInt32 Timeout, STACK_TYPE ConnectionType, string ConnectionString);

    /// <summary>
    /// Stops existing transport
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool Disconnect(IntPtr hStack, IntPtr hDevice);

    /// <summary>
    /// Execute an API command and wait for it response (Blocking function)
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <param name="MsgClassID"></param>
    /// <param name="hData"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool Execute(IntPtr hStack, IntPtr hDevice, UInt32 MsgClassID, IntPtr hData);

    /// <summary>
    /// Executes an API command and return its CRC (Blocking function)
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <param name="MsgClassID"></param>
    /// <param name="hData"></param>
    /// <param name="crc"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool ExecuteExt(IntPtr hStack, IntPtr hDevice, UInt32 MsgClassID, IntPtr hData, out short crc);

    /// <summary>
    /// Senda an Error response to a previously received API command
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <param name="MsgClassID"></param>
    /// <param name="ErrClassID"></param>
    /// <param name="ErrorSpecies"></param>
    /// <param name="ErrorCode"></param>
    /// <param name="hData"></param>
    [DllImport(Externs.CDLLName)]
    public static extern void SendError( IntPtr hStack, IntPtr hDevice, UInt32 MsgClassID, UInt32 ErrClassID, byte ErrorSpecies, UInt16 ErrorCode, IntPtr hData );

    /// <summary>
    /// Senda an Error response to a received API command
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <param name="MsgClassID"></param>
    /// <param name="ErrClassID"></param>
    /// <param name="ErrorSpecies"></param>
    /// <param name="ErrorCode"></param>
    /// <param name="hData"></param>
    /// <param name="dataSize"></param>
    [DllImport(Externs.CDLLName)]
    public static extern void SendErrorExt( IntPtr hStack, IntPtr hDevice, UInt32 MsgClassID, UInt32 ErrClassID, byte ErrorSpecies, UInt16 ErrorCode, byte[] hData, Int16 dataSize );

    /// <summary>
    /// Returns the device GUID
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr GetGUIDHandle(IntPtr hStack, IntPtr hDevice);

    /// <summary>
    /// Get the state of the Keep Alive Mechanism on the stack
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <param name="pFlag"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetKeepAlive(IntPtr hStack, IntPtr hDevice, out bool pFlag);

    /// <summary>
    /// Set the state of the Keep Alive Mechanism on the stack
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <param name="bFlag"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetKeepAlive(IntPtr hStack, IntPtr hDevice, bool bFlag);

    /// <summary>
    /// Changes the module WACP messages are routed to
    /// </summary>
    /// <param name="hStack"></param>
    /// <param name="hDevice"></param>
    /// <param name="hByPassID"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetByPass(IntPtr hStack, IntPtr hDevice, IntPtr hByPassID);

    /// <summary>
    /// Returns the stack version
    /// </summary>
    /// <returns></returns>
    [DllImport(Externs.CDLLName, EntryPoint = "GetStackVersion")]
    static extern IntPtr GetStackVersionMono();

    /// <summary>
    /// GetStackVersion is bound twice. This binding lets the marshaler turn the returned char
    /// pointer into a managed string as ANSI; the other binding hands back the raw pointer.
    /// </summary>
    [DllImport(Externs.CDLLName, EntryPoint = "GetStackVersion")]
    [return: MarshalAs(UnmanagedType.LPStr)]
    public static extern string GetStackVersionNet();

    /// <summary>
    /// Chooses a binding for the same native GetStackVersion entry point, based on the HOST_NAME
    /// environment variable.
    /// </summary>
    public static string GetStackVersion()
    {
        // HOST_NAME is read on every call, so changing it while the process runs changes which
        // binding the next call takes.
        string hostName = Environment.GetEnvironmentVariable("HOST_NAME");
        // Only an exact, case-sensitive match of "CVSM6000" takes the raw-pointer path. An unset
        // variable gives null and falls through to the marshaled binding.
        if ((hostName != null) && (hostName == "CVSM6000" ))
        {
            // PtrToStringAuto reads the pointer in the platform default character set, not as ANSI
            // as the other binding does, so the two paths can decode the same bytes differently.
            return Marshal.PtrToStringAuto( GetStackVersionMono() );
        }
        else
        {
            // When the return value is marshaled as a string, the interop layer takes ownership of
            // the native buffer and releases it after copying.
            return GetStackVersionNet();
        }
    }

    /// <summary>
    /// Terminates the existing WACP stack
    /// </summary>
    /// <param name="hStack"></param>
    [DllImport(Externs.CDLLName)]
    public static extern void Terminate(IntPtr hStack);

///////////////////////////////////////////WACP Common API//////////////////////////////////////////////////

///////////////////////////////////////////Data Handle functions//////////////////////////////////////////////////
    /// <summary>
    /// Create a handle that refers to a specific MOIB
    /// </summary>
    /// <param name="pBuffer"></param>
    /// <param name="bHighestVersion"></param>
    /// <param name="bStopOnFailures"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr GetDataHandleExt(IntPtr pBuffer, bool bHighestVersion, bool bStopOnFailures);

    /// <summary>
    /// Create a handle that refers to a specific MOIB held in a byte array
    /// </summary>
    /// <param name="pBuffer"></param>
    /// <param name="bHighestVersion"></param>
    /// <param name="bStopOnFailures"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr GetDataHandleExt( byte[] pBuffer, bool bHighestVersion, bool bStopOnFailures);

    /// <summary>
    /// Deletes the Data Handle
    /// </summary>
    /// <param name="hData"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool CloseDataHandle(IntPtr hData);

    /// <summary>
    /// Retrieves the value of a member SByte
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out sbyte DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member Int16
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out Int16 DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member Int32
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out Int32 DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member Byte
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out byte DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member UInt16
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out UInt16 DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member UInt32
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out UInt32 DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member Float32
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out Single DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member Float64
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out double DataValue, UInt32 size);

    /// <summary>
    /// Retrieves the value of a member String
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out IntPtr DataValue, UInt32 size);

    /// <summary>
    /// No StructLayout attribute is given, so this struct gets the default sequential layout for a
    /// value type. The field order and types must match the native time record byte for byte,
    /// because it is passed by ref and out to GetData and SetData.
    /// </summary>
    internal struct MOIB_TIME
    {
      /// <summary>
      /// A ushort comes first, so every byte field after it sits at a fixed offset from the start
      /// of the struct. Reordering or widening any field would shift the fields the native side
      /// reads.
      /// </summary>
      public ushort year;
      public byte month;
      public byte day;
      public byte hour;
      public byte minute;
      public byte second;
      /// <summary>
      /// format is carried through unchanged; this code gives it no meaning.
      /// </summary>
      public byte format;
    }

    /// <summary>
    /// Retrieves the value of a member Time 
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="MemberID"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetData(IntPtr hData, UInt16 MemberID, out MOIB_TIME DataValue, UInt32 size);

    /// <summary>
    /// The array element is chosen by Index, a UInt16, so at most 65536 elements can be reached.
    /// The element comes back as a raw pointer rather than a typed value.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetDataAt(IntPtr hData, UInt16 MemberID, out IntPtr DataValue, UInt16 Index);

    /// <summary>
    /// Returns a new native data handle for ClassID. A handle obtained here must be passed to
    /// CloseDataHandle when done.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr CreateDataHandle(UInt32 ClassID);

    /// <summary>
    /// Version selects one definition version of the class. Use CreateDataHandle when no particular
    /// version is needed.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr CreateDataHandleExtVer(UInt32 ClassID, UInt16 Version);

    /// <summary>
    /// Each SetData overload passes its value by ref, so the native side gets the address of the
    /// managed value. count tells it how many elements of that type start at that address.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref sbyte DataValue, UInt16 count);

    /// <summary>
    /// The 16-bit overload works like the other ref overloads; the managed type chosen must match
    /// the member's size.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref Int16 DataValue, UInt16 count);

    /// <summary>
    /// The 32-bit signed overload must be used only for members whose native size is four bytes.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref Int32 DataValue, UInt16 count);

    /// <summary>
    /// The byte overload passes the address of a single byte; with count above one the native side
    /// reads past that byte.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref byte DataValue, UInt16 count);

    /// <summary>
    /// The UInt16 overload must likewise match the member's unsigned 16-bit size.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref UInt16 DataValue, UInt16 count);

    /// <summary>
    /// The UInt32 overload must likewise match the member's unsigned 32-bit size.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref UInt32 DataValue, UInt16 count);

    /// <summary>
    /// The Single overload writes a 32-bit float; passing a double value here would require a
    /// different overload.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref Single DataValue, UInt16 count);

    /// <summary>
    /// The Double overload writes a 64-bit float and must match an eight-byte member.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref Double DataValue, UInt16 count);

    /// <summary>
    /// Passing an IntPtr by ref gives the native side the address of the pointer variable itself.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref IntPtr DataValue, UInt16 count);

    /// <summary>
    /// Passing an IntPtr by value gives the native side the pointer value itself, not the address
    /// of a variable holding it.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , IntPtr DataValue, UInt16 count);

    /// <summary>
    /// The time overload depends on MOIB_TIME keeping the native layout described on the struct.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetData(IntPtr hData , UInt16 MemberID , ref MOIB_TIME DataValue, UInt16 count);

    /// <summary>
    /// Releases the buffer that SerializeDataHandle returned through its DataValue out parameter.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool DeleteSerializedData(IntPtr hData);

    /// <summary>
    /// Serialize the content of a MOIB into a buffer
    /// </summary>
    /// <param name="hData"></param>
    /// <param name="DataValue"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    [DllImport(Externs.CDLLName)]
    public static extern bool SerializeDataHandle(IntPtr hData, out IntPtr DataValue, out UInt32 size);

    /// <summary>
    /// Returns a native buffer and its size through the out parameters. The buffer is meant to be
    /// released with DeleteSerializedXMLData.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SerializeXMLDataHandleW(IntPtr hData, out IntPtr DataValue, out UInt32 size);

    /// <summary>
    /// Pairs with SerializeXMLDataHandleW to release the buffer it returned.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool DeleteSerializedXMLData(IntPtr hData);
///////////////////////////////////////////END Data Handle functions//////////////////////////////////////////////////

///////////////////////////////////////////Classes and Members functions//////////////////////////////////////////////////

///////////////////////////////////////////Load MOIB Definition files//////////////////////////////////////////////////

    [DllImport(Externs.CDLLName)]
    public static extern bool AppendDefinition( byte[] pDefinition);

    /// <summary>
    /// Besides loading the definition, this reports through ClassID which class was registered.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool AppendDefinitionExt(byte[] pDefinition, out UInt32 ClassID);

    /// <summary>
    /// Like AppendDefinitionExt, and also reports the definition version that was loaded.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool AppendDefinitionExtVer(byte[] pDefinition, out UInt32 ClassID, out UInt16 Version);

    /// <summary>
    /// Size is passed separately because a byte array reaching native code carries no length.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool AppendDefinitions(byte[] pDefinitions, UInt32 Size);

///////////////////////////////////////////END Load MOIB Definition files//////////////////////////////////////////////////

///////////////////////////////////////////MOIB definitions//////////////////////////////////////////////////

    public enum SearchMode : short
    {
        /// <summary>
        /// The numeric values are passed to and returned from native code as a short, so they must
        /// not be renumbered.
        /// </summary>
        ALL_DEFINITIONS = 0 ,
        /// <summary>
        /// Value 1 limits lookups to static definitions only.
        /// </summary>
        STATIC_DEFINITIONS_ONLY = 1 ,
        /// <summary>
        /// Value 2 limits lookups to dynamic definitions only.
        /// </summary>
        DYNAMIC_DEFINITIONS_ONLY = 2 ,
    }

    /// <summary>
    /// The count is a UInt16, which caps the index range used by GetDefinitionClassIDAt.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetDefinitionCount();

    /// <summary>
    /// Takes a definition handle, not a data handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetDefinitionVersion(IntPtr hDefinition);

    /// <summary>
    /// Takes a definition handle, not a data handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt32 GetDefinitionClassID(IntPtr hDefinition);

    /// <summary>
    /// Valid indexes run from zero up to GetDefinitionCount minus one.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetDefinitionClassIDAt(UInt16 Index, out UInt32 ClassID);

    /// <summary>
    /// Same index range as GetDefinitionClassIDAt, and also reports the version.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetDefinitionClassIDAtExt( UInt16 Index, out UInt32 ClassID, out UInt16 Version );

    /// <summary>
    /// Takes a definition handle, not a data handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetDefinitionMemberCount(IntPtr hDefinition);

    /// <summary>
    /// This setting is process-wide, not tied to any handle, so changing it affects every later
    /// definition lookup.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern void SetSearchMode(SearchMode SearchMode);

    /// <summary>
    /// Reads the process-wide search mode set by SetSearchMode.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern SearchMode GetSearchMode();

    /// <summary>
    /// Takes a data handle and reports which class it holds.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt32 GetClassID(IntPtr hData);

    /// <summary>
    /// Takes a data handle and reports its definition version.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetDataVersion(IntPtr hData);

    /// <summary>
    /// Takes a ClassID rather than a handle and returns the highest version loaded for that class.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetHighestDataVersion(UInt32 ClassID);

    /// <summary>
    /// The handle-based form of member count; the Ext forms below look up by ClassID instead.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetMemberCount(IntPtr hData);

    /// <summary>
    /// Looks up by ClassID without needing a data handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetMemberCountExt(UInt32 ClassID);

    /// <summary>
    /// Looks up by ClassID and a specific version.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetMemberCountExtVer(UInt32 ClassID, UInt16 Version);

    /// <summary>
    /// MemberID is a zero-based index, as the member-name loop in StringTable shows.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern WACP_TYPE GetMemberType(IntPtr hData, UInt16 MemberID);

    /// <summary>
    /// Looks up the member type by ClassID without needing a data handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern WACP_TYPE GetMemberTypeExt(UInt32 ClassID, UInt16 MemberID);

    /// <summary>
    /// Looks up the member type by ClassID and version.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern WACP_TYPE GetMemberTypeExtVer(UInt32 ClassID, UInt16 Version, UInt16 MemberID);

    /// <summary>
    /// Returns the member size in bytes for a data handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetMemberSize(IntPtr hData, UInt16 MemberID);

    /// <summary>
    /// Returns the member size by ClassID.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetMemberSizeExt(UInt32 ClassID, UInt16 MemberID);

    /// <summary>
    /// Returns the member size by ClassID and version.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern UInt16 GetMemberSizeExtVer(UInt32 ClassID, UInt16 Version, UInt16 MemberID);

    /// <summary>
    /// Checks whether the member exists in this handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool IsMemberAvailable(IntPtr hData, UInt16 MemberID);

    /// <summary>
    /// Checks whether the member exists by ClassID.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool IsMemberAvailableExt(UInt32 ClassID, UInt16 MemberID);

    /// <summary>
    /// Checks whether the member exists by ClassID and version.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool IsMemberAvailableExtVer(UInt32 ClassID, UInt16 Version, UInt16 MemberID);

    /// <summary>
    /// Reports whether any definition for ClassID is currently loaded.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool IsDefinitionAvailable( UInt32 ClassID );
///////////////////////////////////////////END MOIB definitions//////////////////////////////////////////////////

///////////////////////////////////////////Data Information API//////////////////////////////////////////////////
    [DllImport(Externs.CDLLName)]
    public static extern bool GetXMLObjectName(UInt32 ClassID, out IntPtr DataValue);

    /// <summary>
    /// Returns a native string pointer that callers convert with Marshal. The memory stays owned by
    /// the stack.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetXMLSpeciesString(UInt32 ClassID, byte Species, out IntPtr DataValue);

    /// <summary>
    /// Returns the member name through a native pointer.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetXMLMemberString(UInt32 ClassID, UInt16 MemberID, out IntPtr DataValue);

    /// <summary>
    /// Returns the enumeration name through a native pointer.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetXMLEnumerationString(UInt32 ClassID, UInt16 Enumeration, out IntPtr DataValue);

    /// <summary>
    /// Returns the enumerator name through a native pointer.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetXMLEnumeratorString(UInt32 ClassID, UInt16 Enumeration, UInt16 Enumerator, out IntPtr DataValue);
    
    /// <summary>
    /// Returns the stack's built-in table. StringTable.Default wraps this handle.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr GetStaticStringTableHandle();

    /// <summary>
    /// StringTable passes zero for both pointers to get an empty table.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern IntPtr CreateStringTableHandle( IntPtr pDefaultStringTable, IntPtr pDefaultLinkTable);

    /// <summary>
    /// Every handle from CreateStringTableHandle must be closed once; StringTable.Dispose does
    /// this.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool CloseStringTableHandle(IntPtr pStringTable);
    
    /// <summary>
    /// Adds a single link entry to the table.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool AppendLinkTable(IntPtr pStringTable, byte[] pNewLinkEntry);

    /// <summary>
    /// Size is required because the array's length is not marshaled.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool AppendLinkTables(IntPtr pStringTable, byte[] pNewLinkEntries, UInt32 Size);

    /// <summary>
    /// Adds a single string entry to the table.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool AppendStringTable(IntPtr pStringTable, byte[] pNewStringEntry);

    /// <summary>
    /// Size is required here as well.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool AppendStringTables(IntPtr pStringTable, byte[] pNewLinkEntries, UInt32 Size);

    /// <summary>
    /// Reports the active language through the out parameter.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetLanguageID(IntPtr pStringTable, out byte LangId);

    /// <summary>
    /// Sets the language used by later lookups.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetLanguageID(IntPtr pStringTable, byte LanguageID);

    /// <summary>
    /// Looks up a string by symbolic link for a language.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetString(IntPtr pStringTable, UInt16 SymbolicLink, byte LanguageID, out IntPtr DataValue);

    /// <summary>
    /// The returned pointer is read as ANSI by StringTable.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetObjectName(IntPtr pStringTable, UInt32 ClassID, byte LanguageID, out IntPtr DataValue);

    /// <summary>
    /// Looks up the species string for a class and language.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetSpeciesString(IntPtr pStringTable, UInt32 ClassID, byte Species, byte LanguageID, out IntPtr DataValue);

    /// <summary>
    /// StringTable calls this with member ids from zero up to MemberCount minus one.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetMemberString(IntPtr pStringTable, UInt32 ClassID, UInt16 MemberID, byte LanguageID, out IntPtr DataValue);

    /// <summary>
    /// Looks up the enumeration string for a class and language.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetEnumerationString(IntPtr pStringTable, UInt32 ClassID, UInt16 Enumeration, byte LanguageID, out IntPtr DataValue);

    /// <summary>
    /// Looks up the enumerator string for a class and language.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool GetEnumeratorString(IntPtr pStringTable, UInt32 ClassID, UInt16 Enumeration, UInt16 Enumerator, byte LanguageID, out IntPtr DataValue);
///////////////////////////////////////////END Data Information API//////////////////////////////////////////////////

///////////////////////////////////////////RNDZ functions//////////////////////////////////////////////////
    /// <summary>
    /// Sets the BLE account as array of 16 bytes
    /// </summary>
    /// <remarks>call before initialize</remarks>
    [DllImport(Externs.CDLLName)]
    public static extern void SetRndzGuid(byte[] guid);
///////////////////////////////////////////END RNDZ functions//////////////////////////////////////////////////

    [DllImport(Externs.CDLLName)]
    public static extern bool GetKeepAliveExt(IntPtr hStack, IntPtr hDevice, out KeepAliveState state, out Int32 interval, out Int32 timeout);

    /// <summary>
    /// bsync is passed straight through to native code; the rest mirror GetKeepAliveExt.
    /// </summary>
    [DllImport(Externs.CDLLName)]
    public static extern bool SetKeepAliveExt(IntPtr hStack, IntPtr hDevice, KeepAliveState state, bool bsync, Int32 interval, Int32 timeout);

    /// <summary>
    /// Transport types available on the WACP Stack
    /// </summary>
    public enum STACK_TYPE : int
    {
        /// <summary>
        /// Undetermined 
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// Serial 
        /// </summary>
        SERIAL = 1,
        /// <summary>
        /// Ethernet
        /// </summary>
        ETHERNET = 2,
        /// <summary>
        /// USB
        /// </summary>
        USB = 3,
        /// <summary>
        /// Bluetooth
        /// </summary>
        BLUETOOTH = 4,
        /// <summary>
        /// ZigBee
        /// </summary>
        ZIGBEE = 5,
        /// <summary>
        /// Virtual Channel
        /// </summary>
        VIRTUAL_CHANNEL = 6,
        /// <summary>
        /// Local Device (or Software Based Server)
        /// </summary>
        LOCAL_DEVICE = 7,
    }
}
