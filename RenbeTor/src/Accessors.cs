using System;
using System.Text;
using System.Runtime.InteropServices;
using RenbeTor.IO;
using RenbeTor.IO.WACP;
using System.Reflection;

/// <summary>
/// Access and update MOIB members.
/// </summary>
internal static class Accessors
{
    // used internally for sizing the local data pointer
    private static ushort wSizeOf(object Object)
    {
        if(Object is Array)
        {
            Array a = Object as Array;
            // The total is element count times the size of the first element, so every element is
            // taken to be the size of element 0. For example, four floats give 4 * 4 = 16. The
            // cast to ushort wraps once the total goes past 65535.
            return (ushort)(a.Length == 0 ? 0
                : a.Length * wSizeOf(a.GetValue(0)));
        }
        // Marshal.SizeOf on a boxed value gives its unmanaged size. For IntPtr this is 4 or 8,
        // depending on the process bitness.
        return (ushort)Marshal.SizeOf(Object);
    }

    #region IntPtr [DMOIB_TYPE_PTR_FLAG]
    /// <summary>
    /// (PTR) Gets a raw pointer to the member data.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The raw access pointer.</returns>
    public static IntPtr get_IntPtr(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        IntPtr ptr = IntPtr.Zero;
        // The size passed is IntPtr.Size, because a boxed IntPtr measures as the pointer width.
        // The returned pointer still belongs to the native object and is never freed here.
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out ptr, wSizeOf(ptr)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + ptr.GetType().ToString() + ".");
        return ptr;
    }
    #endregion
    #region DateTime[] [DMOIB_TYPE_FLAG_TIME_ARR]
    /// <summary>
    /// Sets an array of time objects.
    /// </summary>
    public static void set_DateTimeArray(IntPtr MOIBPtr, IConvertible MemberIndex, DateTime[] value)
    {
        IntPtr _time;
        // The stride is the marshalled size of MOIB_TIME, and the get side uses the same stride,
        // so both agree on the layout of the record.
        int size = Marshal.SizeOf(typeof(Externs.MOIB_TIME));
        // Ensure that we can handle a NULL array
        if(value == null || value.Length == 0)
        {
            _time = IntPtr.Zero;
            // Assign the pointer to the member
            if(!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref _time, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(DateTime[]).ToString() + ".");
        }
        else
        {
            // Allocate the memory for the objects
            _time = Marshal.AllocHGlobal(value.Length * size);
            // Copy the objects into structures
            for(int i = 0; i < value.Length; i++)
                Marshal.StructureToPtr(FromDateTime(value[i]), _time + (i * size), false);
            try
            {
                // Assign the memory pointer
                if(!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref _time, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(_time);
            }
        }
    }
    /// <summary>
    /// Gets an array of time objects.
    /// </summary>
    public static DateTime[] get_DateTimeArray(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        // For array members the native member size is read as an element count, not a byte count,
        // and the loop below walks that many MOIB_TIME records.
        ushort size = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        DateTime[] _array = new DateTime[size];
        if(size == 0) return _array;
        // The pointer is fetched only after the zero check, so an empty member never calls
        // GetData.
        IntPtr _time = get_IntPtr(MOIBPtr, MemberIndex);
        int seg_size = Marshal.SizeOf(typeof(Externs.MOIB_TIME));
        for(int i = 0; i < size; i++)
        {
            // Each record's address is worked out on the whole pointer. With an 8-byte record,
            // element 3 is read at base + 24.
            Externs.MOIB_TIME time = (Externs.MOIB_TIME)Marshal.PtrToStructure(_time + (i * seg_size), typeof(Externs.MOIB_TIME));
            _array[i] = ToDateTime(time);
        }
        return _array;
    }
    #endregion
    #region DateTime [DMOIB_TYPE_PTR_TIME]
    /// <summary>
    /// Gets a time object.
    /// </summary>
    public static DateTime get_DateTime(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        Externs.MOIB_TIME time = new Externs.MOIB_TIME();
        // As in the other getters, a failed read throws instead of giving a default DateTime.
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out time,wSizeOf(time)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + time.GetType().ToString() + ".");
        return ToDateTime(time);
    }
    /// <summary>
    /// Converts a MOIB_TIME to a DateTime.
    /// </summary>
    private static DateTime ToDateTime(Externs.MOIB_TIME MTime)
    {
        // If year, month or day is zero, the record is treated as "no time set" and
        // DateTime.MinValue is returned rather than throwing.
        if(MTime.year == 0 || MTime.month == 0 || MTime.day == 0)
            return new DateTime();
        try
        {
            DateTimeKind _kind;
            // A format of 0 maps to Local, 1 maps to Utc, and any other value maps to Unspecified.
            // FromDateTime writes only 0 or 1.
            switch(MTime.format)
            {
                case 0: _kind = DateTimeKind.Local; break;
                case 1: _kind = DateTimeKind.Utc; break;
                default: _kind = DateTimeKind.Unspecified; break;
            }
            // Milliseconds are always 0, because the record holds whole seconds only.
            return new DateTime(MTime.year, MTime.month, MTime.day, MTime.hour, MTime.minute, MTime.second, 0, _kind);
        }
        catch(ArgumentOutOfRangeException)
        {
            // A field that is out of range, such as month 13 or day 31 in April, gives the default
            // DateTime instead of an exception.
            return new DateTime();
        }
    }

    /// <summary>
    /// Sets a time object.
    /// </summary>
    public static void set_DateTime(IntPtr MOIBPtr, IConvertible MemberIndex, DateTime value)
    {
        // Convert the DateTime to an MOIB_TIME
        Externs.MOIB_TIME time = FromDateTime(value);
        if(!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref time, 1))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as a DateTime.");
    }
    /// <summary>
    /// Converts a DateTime to an MOIB_TIME.
    /// </summary>
    private static Externs.MOIB_TIME FromDateTime(DateTime value)
    {
        Externs.MOIB_TIME time = new Externs.MOIB_TIME();
        // Year 65535 fits into the ushort, and the other components fit into bytes by the ranges
        // DateTime allows, so none of these casts lose data.
        time.year = (ushort)value.Year;
        time.month = (byte)value.Month;
        time.day = (byte)value.Day;
        time.hour = (byte)value.Hour;
        time.minute = (byte)value.Minute;
        time.second = (byte)value.Second;
        // Unspecified is written as Local (format 0), so an Unspecified value comes back with
        // DateTimeKind.Local after a round trip.
        switch(value.Kind)
        {
            case DateTimeKind.Utc: time.format = 1; break;
            case DateTimeKind.Unspecified:
            case DateTimeKind.Local:
            default: time.format = 0; break;
        }
        return time;
    }
    #endregion
    #region string [DMOIB_TYPE_FLAG_TXT]
    /// <summary>
    /// (AnsiChar) Gets a character.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The character held in the member.</returns>
    public static string get_AnsiChar(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        // Only one byte is decoded, and ASCII decoding turns bytes above 127 into '?'.
        return Encoding.ASCII.GetString(new byte[] { get_UInt8(MOIBPtr, MemberIndex) });
    }
    /// <summary>
    /// (AnsiChar) Sets a character.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The character value to hold in the member.</param>
    public static void set_AnsiChar(IntPtr MOIBPtr, IConvertible MemberIndex, string value)
    {
        // Only the first encoded byte is stored. An empty string throws IndexOutOfRangeException,
        // and non-ASCII characters are stored as '?'.
        set_UInt8(MOIBPtr, MemberIndex, Encoding.ASCII.GetBytes(value)[0]);
    }
    #endregion
    #region string [DMOIB_TYPE_FLAG_WCT]
    /// <summary>
    /// (WideChar) Gets a character.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The character held in the member.</returns>
    public static string get_WideChar(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort w = get_UInt16(MOIBPtr, MemberIndex);
        // The UInt16 is split low byte first, matching the little-endian layout that
        // Encoding.Unicode expects.
        return Encoding.Unicode.GetString(new byte[] { (byte)(w & 0xFF), (byte)(w >> 8) });
    }
    /// <summary>
    /// (WideChar) Sets a character.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The character value to hold in the member.</param>
    public static void set_WideChar(IntPtr MOIBPtr, IConvertible MemberIndex, string value)
    {
        // strings are converted using Unicode representation (utf-16)
        Byte[] bytes = Encoding.Unicode.GetBytes(value);
        // Only the first UTF-16 code unit is kept. A surrogate pair keeps only its high half, and
        // an empty string throws IndexOutOfRangeException.
        set_UInt16(MOIBPtr, MemberIndex, (ushort)(bytes[0] | (bytes[1] << 8)));
    }
    #endregion
    #region string [DMOIB_TYPE_FLAG_TXT|DMOIB_TYPE_FLAG_PTR]
    /// <summary>
    /// (AnsiChar*) Gets an array of characters.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The string held in the member.</returns>
    public static string get_AnsiCharArray(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        IntPtr ptr = IntPtr.Zero;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out ptr, (ushort)IntPtr.Size))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: AnsiChar.");
        // decode the byte data into an ANSI string
        return ptr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(ptr);
    }
    /// <summary>
    /// (AnsiChar*) Sets an array of characters.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The string value to hold in the member.</param>
    public static void set_AnsiCharArray(IntPtr MOIBPtr, IConvertible MemberIndex, string value)
    {
        // store the string as ANSI in native memory
        IntPtr ptr = IntPtr.Zero;
        if (value == null)
        {
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: AnsiChar.");
        }
        else
        {
            // The buffer is freed right after SetData, so the native side must copy the string
            // during the call.
            ptr = Marshal.StringToHGlobalAnsi(value);
            try
            {
                // The length passed is the byte count of the text in the buffer, without the
                // terminator, cast to ushort.
                int length = 0;
                while (Marshal.ReadByte(ptr, length) != 0) length++;
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: AnsiChar.");
            }
            finally
            {
                // The operation is complete: Free the memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region string [DMOIB_TYPE_WCT_PTR|DMOIB_TYPE_WIDECHAR_ARR]
    /// <summary>
    /// (WideChar*) Gets an array of characters.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The string held in the member.</returns>
    public static string get_WideCharArray(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        IntPtr ptr = IntPtr.Zero;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out ptr, (ushort)IntPtr.Size))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: WideChar.");
        // The string is read up to its null terminator. A zero pointer gives null.
        return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUni(ptr);
    }
    /// <summary>
    /// (WideChar*) Sets an array of characters.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The string value to hold in the member.</param>
    public static void set_WideCharArray(IntPtr MOIBPtr, IConvertible MemberIndex, string value)
    {
        // store the string as Unicode in native memory
        IntPtr ptr = IntPtr.Zero;
        if (value == null)
        {
            if(!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: AnsiChar.");
        }
        else
        {
            ptr = Marshal.StringToHGlobalUni(value);
            try
            {
                // value.Length counts UTF-16 code units, and the terminator is not included.
                if(!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: WideChar.");
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region float [DMOIB_TYPE_FLOAT32]
    /// <summary>
    /// Gets a 32-bit floating-point value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static float get_Float32(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        float result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }
    /// <summary>
    /// Sets a 32-bit floating-point value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_Float32(IntPtr MOIBPtr, IConvertible MemberIndex, float value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region double [DMOIB_TYPE_FLOAT64]
    /// <summary>
    /// Gets a 64-bit floating-point value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static double get_Float64(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        double result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }
    /// <summary>
    /// Sets a 64-bit floating-point value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_Float64(IntPtr MOIBPtr, IConvertible MemberIndex, double value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region byte [DMOIB_TYPE_FLAG_UNS]
    /// <summary>
    /// Gets an unsigned 8-bit integer.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static byte get_UInt8(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        byte result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }
    /// <summary>
    /// Sets an unsigned 8-bit integer.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_UInt8(IntPtr MOIBPtr, IConvertible MemberIndex, byte value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region ushort [DMOIB_TYPE_UINT16]
    /// <summary>
    /// Gets an unsigned 16-bit integer.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static ushort get_UInt16(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }
    /// <summary>
    /// Sets an unsigned 16-bit integer.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_UInt16(IntPtr MOIBPtr, IConvertible MemberIndex, ushort value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region uint [DMOIB_TYPE_UINT32]
    /// <summary>
    /// Gets an unsigned 32-bit integer.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static uint get_UInt32(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        uint result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }
    /// <summary>
    /// Sets an unsigned 32-bit integer.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_UInt32(IntPtr MOIBPtr, IConvertible MemberIndex, uint value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region sbyte [DMOIB_TYPE_INT8]
    /// <summary>
    /// Gets a sbyte (byte with signage) value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static sbyte get_Int8(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        sbyte result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }
    /// <summary>
    /// Sets a sbyte (signed byte) value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_Int8(IntPtr MOIBPtr, IConvertible MemberIndex, sbyte value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region short [DMOIB_TYPE_INT16]
    /// <summary>
    /// Gets a short value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static short get_Int16(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        short result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }

    /// <summary>
    /// Sets a short value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_Int16(IntPtr MOIBPtr, IConvertible MemberIndex, short value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region int [DMOIB_TYPE_INT32]
    /// <summary>
    /// (Int32) Gets an int value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The int embedded in the member.</returns>
    public static int get_Int32(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        int result = 0;
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out result, wSizeOf(result)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: " + result.GetType().ToString() + ".");
        return result;
    }
    /// <summary>
    /// Sets an int value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_Int32(IntPtr MOIBPtr, IConvertible MemberIndex, int value)
    {
        if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref value, 1))
            throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
    }
    #endregion
    #region MOIB [DMOIB_TYPE_FLAG_OBJ]
    /// <summary>
    /// (DMOIB_TYPE_FLAG_OBJ) Gets a MOIB member.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>A .Net DMOIB instance.</returns>
    public static DMOIB get_MOIB(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        IntPtr ptr = IntPtr.Zero;
        // The pointer width is used as the read size, because wSizeOf of an IntPtr is IntPtr.Size.
        if (!Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out ptr, wSizeOf(MOIBPtr)))
            throw new ArgumentException("There was an error retrieving member " + MemberIndex + " as: MOIB.");
        // The DMOIB wraps the native pointer as returned, with no zero check, so an empty member
        // gives a DMOIB over IntPtr.Zero.
        return new DMOIB(ptr);
    }
    /// <summary>
    /// (DMOIB_TYPE_FLAG_OBJ) Sets a MOIB member.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">A .Net MOIB instance.</param>
    public static void set_MOIB(IntPtr MOIBPtr, IConvertible MemberIndex, MOIB value)
    {
        // Check for an existing pointer
        IntPtr ptr = IntPtr.Zero;
        // The result of this read is ignored on purpose: a failed or empty read leaves ptr at
        // zero, and the code falls through to creating a new handle.
        Externs.GetData(MOIBPtr, MemberIndex.ToUInt16(null), out ptr, wSizeOf(MOIBPtr));
        if (ptr != IntPtr.Zero)
        {
            // A pointer has been returned, populate it with the new values
            value.PopulateTarget(ptr);
            return;
        }
        // Create a memory pointer for the source MOIB object
        IntPtr _objptr = value.CreateHandle();
        try
        {
            // Map the MOIB onto the provided heap
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), _objptr, 1))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
        }
        finally
        {
            // Close the MOIB heap
            Externs.CloseDataHandle(_objptr);
        }
    }
    #endregion
    #region float[] [DMOIB_TYPE_FLOAT32_ARR]
    /// <summary>
    /// (float*) Gets an array of float values.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The array of floats embedded in the member.</returns>
    public static float[] get_Float32Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        float[] _array = new float[arraylen];
        // Don't bother with an empty array
        if(arraylen != 0) Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _array, 0, arraylen);
        return _array;
    }
    /// <summary>
    /// (float*) Sets an array of floats.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of floats embedded in the member.</param>
    public static void set_Float32Array(IntPtr MOIBPtr, IConvertible MemberIndex, float[] value)
    {
        IntPtr ptr;
        if(value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if(!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(float[]).ToString() + ".");
        }
        else
        {
            // Allocate the memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length * sizeof(float));
            // copy to the new memory
            Marshal.Copy(value, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region double[] [DMOIB_TYPE_FLOAT64_ARR]
    /// <summary>
    /// (double*) Gets an array of doubles.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The array of doubles embedded in the member.</returns>
    public static double[] get_Float64Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        double[] _array = new double[arraylen];
        // Don't bother with an empty array
        if(arraylen != 0) Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _array, 0, arraylen);
        return _array;
    }
    /// <summary>
    /// (double*) Sets an array of doubles.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of doubles embedded in the member.</param>
    public static void set_Float64Array(IntPtr MOIBPtr, IConvertible MemberIndex, double[] value)
    {
        IntPtr ptr;
        if(value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if(!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(double[]).ToString() + ".");
        }
        else
        {
            // Allocate the required memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length * sizeof(double));
            // Copy to the new memory
            Marshal.Copy(value, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region byte[] [DMOIB_TYPE_FLAG_UNS]
    /// <summary>
    /// (byte*) Gets an array of byte values.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The byte array embedded in the member.</returns>
    public static byte[] get_UInt8Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        byte[] _array = new byte[arraylen];
        // Don't bother with an empty array
        if (arraylen != 0) Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _array, 0, arraylen);
        return _array;
    }
    /// <summary>
    /// (byte*) Sets an array of bytes.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of bytes embedded in the member.</param>
    public static void set_UInt8Array(IntPtr MOIBPtr, IConvertible MemberIndex, byte[] value)
    {
        IntPtr ptr;
        // Ensure that we can handle a NULL array
        if (value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(byte[]).ToString() + ".");
        }
        else
        {
            // Allocate the required memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length);
            // Copy to the new memory
            Marshal.Copy(value, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region ushort[] [DMOIB_TYPE_UINT16]
    /// <summary>
    /// (ushort*) Gets an array of ushort values.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The array of ushorts embedded in the member.</returns>
    public static ushort[] get_UInt16Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        ushort[] _array = new ushort[arraylen];
        // Don't bother with an empty array
        if (arraylen != 0)
        {
            // Copy each short as an unsigned short
            short[] _values = new short[arraylen];
            // Marshal.Copy has no ushort overload, so the data is copied as short and
            // reinterpreted. The unchecked cast keeps the bit pattern, so -1 becomes 65535.
            Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _values, 0, arraylen);
            for (int i = 0; i < arraylen; i++)
                _array[i] = (ushort)_values[i];
        }
        return _array;
    }
    /// <summary>
    /// (ushort*) Sets an array of ushort.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of ushorts embedded in the member.</param>
    public static void set_UInt16Array(IntPtr MOIBPtr, IConvertible MemberIndex, ushort[] value)
    {
        IntPtr ptr;
        // Ensure that we can handle a NULL array
        if (value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(ushort[]).ToString() + ".");
        }
        else
        {
            // Allocate the required memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length * sizeof(ushort));
            // Copy each ushort as a short
            short[] _values = new short[value.Length];
            // The reverse reinterpretation: 65535 is stored as the short -1, which has the same
            // bits.
            for (int i = 0; i < value.Length; i++)
                _values[i] = (short)value[i];
            Marshal.Copy(_values, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region uint[] [ushort[]: DMOIB_TYPE_UINT32]
    /// <summary>
    /// (uint*) Gets an array of uint values.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The array of uints embedded in the member.</returns>
    public static uint[] get_UInt32Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        uint[] _array = new uint[arraylen];
        // Don't bother with an empty array
        if (arraylen != 0)
        {
            // Copy each int as an unsigned int
            int[] _values = new int[arraylen];
            // Copied as int, then cast unchecked to uint, so -1 becomes 4294967295.
            Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _values, 0, arraylen);
            for (int i = 0; i < arraylen; i++)
                _array[i] = (uint)_values[i];
        }
        return _array;
    }
    /// <summary>
    /// (uint*) Sets an array of uint.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of uints embedded in the member.</param>
    public static void set_UInt32Array(IntPtr MOIBPtr, IConvertible MemberIndex, uint[] value)
    {
        IntPtr ptr;
        // Ensure that we can handle a NULL array
        if (value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(uint[]).ToString() + ".");
        }
        else
        {
            // Allocate the required memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length * sizeof(uint));
            // Copy each uint as an int
            int[] _values = new int[value.Length];
            // Unchecked cast: values above int.MaxValue keep their bits as negative ints.
            for (int i = 0; i < value.Length; i++)
                _values[i] = (int)value[i];
            Marshal.Copy(_values, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region sbyte[] [DMOIB_TYPE_INT8]
    /// <summary>
    /// (sbyte*) Gets an array of sbyte values.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The array of sbytes embedded in the member.</returns>
    public static sbyte[] get_Int8Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        sbyte[] _array = new sbyte[arraylen];
        // Don't bother with an empty array
        if (arraylen != 0)
        {
            // Copy each byte as an signed byte
            byte[] _values = new byte[arraylen];
            // Copied as byte, then cast unchecked to sbyte, so 255 becomes -1.
            Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _values, 0, arraylen);
            for(int i = 0; i < arraylen; i++)
                _array[i] = (sbyte)_values[i];
        }
        return _array;
    }
    /// <summary>
    /// (sbyte*) Sets an array of sbyte.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of sbytes embedded in the member.</param>
    public static void set_Int8Array(IntPtr MOIBPtr, IConvertible MemberIndex, sbyte[] value)
    {
        IntPtr ptr;
        // Ensure that we can handle a NULL array
        if (value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(sbyte[]).ToString() + ".");
        }
        else
        {
            // Allocate the required memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length);
            // Copy each sbyte as an byte
            byte[] _values = new byte[value.Length];
            for(int i = 0; i < value.Length; i++)
                _values[i] = (byte)value[i];
            Marshal.Copy(_values, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region short[] [DMOIB_TYPE_INT16]
    /// <summary>
    /// (short*) Gets an array of short values.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The array of shorts embedded in the member.</returns>
    public static short[] get_Int16Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        short[] _array = new short[arraylen];
        // Don't bother with an empty array
        if (arraylen != 0)
            Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _array, 0, arraylen);
        return _array;
    }
    /// <summary>
    /// (short*) Sets an array of shorts.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of shorts embedded in the member.</param>
    public static void set_Int16Array(IntPtr MOIBPtr, IConvertible MemberIndex, short[] value)
    {
        IntPtr ptr;
        // Ensure that we can handle a NULL array
        if (value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(short[]).ToString() + ".");
        }
        else
        {
            // Allocate the required memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length * sizeof(short));
            // Copy to the new memory
            Marshal.Copy(value, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region int [DMOIB_TYPE_INT32_PTR]
    /// <summary>
    /// (int*) Gets an array of int values.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The array of ints embedded in the member.</returns>
    public static int[] get_Int32Array(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        int[] _array = new int[arraylen];
        // Don't bother with an empty array
        if (arraylen != 0)
            Marshal.Copy(get_IntPtr(MOIBPtr, MemberIndex), _array, 0, arraylen);
        return _array;
    }
    /// <summary>
    /// (int*) Sets an array of ints.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The array of ints embedded in the member.</param>
    public static void set_Int32Array(IntPtr MOIBPtr, IConvertible MemberIndex, int[] value)
    {
        IntPtr ptr;
        // Ensure that we can handle a NULL array
        if (value == null || value.Length == 0)
        {
            ptr = IntPtr.Zero;
            // Assign the pointer to the member
            if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, 0))
                throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + typeof(int[]).ToString() + ".");
        }
        else
        {
            // Allocate the required memory for the operation
            ptr = Marshal.AllocHGlobal(value.Length * sizeof(int));
            // Copy to the new memory
            Marshal.Copy(value, 0, ptr, value.Length);
            try
            {
                // Assign the memory pointer
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref ptr, (ushort)value.Length))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + value.GetType().ToString() + ".");
            }
            finally
            {
                // Free the operation memory
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
    #endregion
    #region DMOIB[] [DMOIB_TYPE_VECTOR_FLAG_OBJ]
    /// <summary>
    /// (DMOIB_TYPE_VECTOR_FLAG_OBJ) Appends a DMOIB array to another.
    /// </summary>
    /// <remarks>
    /// This method will create a new object for each item allocated, as the MOIB_AppendToObjectArray
    /// function resets the index each time due to internal implementation.
    /// 
    /// MOIB_IndexToObject will work, but is not a streamlined method since the index is in turn reset
    /// by the accessor method since it does not know whether or not it is being used in series.
    /// </remarks>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="what">Array of DMOIB objects to allocate in the MOIB vector.</param>
    public static void AppendToMOIBArray(IntPtr MOIBPtr, IConvertible MemberIndex, DMOIB[] what)
    {
        IntPtr _objptr;
        // Each item gets its own handle and a separate SetData call, which appends one element per
        // call. A null array throws NullReferenceException here; null items, as in a static
        // vector's default, are left out.
        foreach (DMOIB o in what)
        {
            if (o == null) continue;
            // create a handle on the item
            _objptr = o.CreateHandle();
            try
            {
                // use the handle as if it were a standard MOIB heap, and append it to the vector
                if (!Externs.SetData(MOIBPtr, MemberIndex.ToUInt16(null), ref _objptr, 1))
                    throw new ArgumentException("There was an error setting member " + MemberIndex + " as: " + what.GetType().ToString() + ".");
            }
            finally
            {
                // Close the MOIB heap
                Externs.CloseDataHandle(_objptr);
            }
        }
    }
    /// <summary>
    /// (DMOIB_TYPE_VECTOR_PTR) Gets an array of DMOIB instances.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>An array of .Net DMOIB instances.</returns>
    public static DMOIB[] get_MOIBArray(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        ushort arraylen = Externs.GetMemberSize(MOIBPtr, MemberIndex.ToUInt16(null));
        // Don't bother with an empty array
        if (arraylen == 0) return new DMOIB[] { };
        DMOIB[] _array = new DMOIB[arraylen];
        for (int i = 0; i < arraylen; i++)
        {
            IntPtr ptr = IntPtr.Zero;
            // Each element is fetched by its index through GetDataAt, rather than through one base
            // pointer.
            if (!Externs.GetDataAt(MOIBPtr, MemberIndex.ToUInt16(null), out ptr, (ushort)i))
                throw new ArgumentException("There was an error retrieving an indexed MOIB object from member " + MemberIndex + ".");
            _array[i] = new DMOIB(ptr);
        }
        return _array;
    }
    #endregion
    #region bool [DMOIB_TYPE_FLAG_UNS]
    /// <summary>
    /// Gets a boolean value.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <returns>The value held in the member.</returns>
    public static bool get_Boolean(IntPtr MOIBPtr, IConvertible MemberIndex)
    {
        // Any nonzero byte reads as true.
        return get_UInt8(MOIBPtr, MemberIndex) == 0 ? false : true;
    }
    /// <summary>
    /// Sets a boolean value as an unsigned 8-bit integer.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the native MOIB instance.</param>
    /// <param name="MemberIndex">Member index.</param>
    /// <param name="value">The value to hold in the member.</param>
    public static void set_Boolean(IntPtr MOIBPtr, IConvertible MemberIndex, bool value)
    {
        set_UInt8(MOIBPtr, MemberIndex, value ? (byte)1 : (byte)0);
    }
    #endregion
    #region External Type Operation
    public static EnumType[] EnumArray<EnumType>(IntPtr MOIBPtr, IConvertible MemberIndex)
        where EnumType : IComparable, IFormattable, IConvertible
    {
        // Enum arrays are stored as UInt16 arrays, so an enum value outside 0 to 65535 throws in
        // ToUInt16 on the set side.
        ushort[] ushorts = get_UInt16Array(MOIBPtr, MemberIndex);
        EnumType[] array = new EnumType[ushorts.Length];
        for (int i = 0; i < ushorts.Length; i++)
            array[i] = (EnumType)Enum.ToObject(typeof(EnumType),ushorts[i]);
        return array;
    }
    public static void SetEnumArray<EnumType>(IntPtr MOIBPtr, IConvertible MemberIndex, EnumType[] value)
        where EnumType : IComparable, IFormattable, IConvertible
    {
        // A null array throws here, before set_UInt16Array's own null handling is reached.
        ushort[] _shorts = new ushort[value.Length];
        for (int i = 0; i < value.Length; i++)
            _shorts[i] = value[i].ToUInt16(null);
        set_UInt16Array(MOIBPtr, MemberIndex, _shorts);
    }
    #endregion
    #region Utilities
    /// <summary>
    /// Gets a default value type for a WACP_TYPE.
    /// </summary>
    /// <param name="MemberType">The type that is the source of the type assignment.</param>
    /// <param name="Size">The size of the type, if applicable.</param>
    /// <returns>A default value, or null if there is no default.</returns>
    public static object GetTypeDefault(WACP_TYPE MemberType, ushort Size)
    {
        // Pointers cannot have default
        if (((byte)MemberType & 64) == 64) return null;
        // The 64 test above runs on the type before formatting is removed, so any type carrying
        // bit 64 returns null before the switch is reached, and the pointer and vector labels
        // never need a case here.
        switch (RemoveFormat(MemberType))
        {
            case WACP_TYPE.DMOIB_TYPE_INT8: return (sbyte)0;
            case WACP_TYPE.DMOIB_TYPE_INT16: return (short)0;
            case WACP_TYPE.DMOIB_TYPE_INT32: return (int)0;
            case WACP_TYPE.DMOIB_TYPE_FLAG_UNS: return (byte)0;
            case WACP_TYPE.DMOIB_TYPE_UINT16: return (ushort)0;
            case WACP_TYPE.DMOIB_TYPE_UINT32: return (uint)0;
            case WACP_TYPE.DMOIB_TYPE_FLOAT32: return (float)0;
            case WACP_TYPE.DMOIB_TYPE_FLOAT64: return (double)0;
            // Single-character types default to a space, not an empty string, because set_AnsiChar
            // and set_WideChar index byte 0 and would throw on an empty string.
            case WACP_TYPE.DMOIB_TYPE_FLAG_TXT: return " ";
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR: return " ";
            // Static arrays default to Size zeroed elements, which fits AssertLegalAssignment's
            // exact-length rule.
            case WACP_TYPE.DMOIB_TYPE_FLAG_ARR: return new sbyte[Size];
            case WACP_TYPE.DMOIB_TYPE_INT16_ARR: return new short[Size];
            case WACP_TYPE.DMOIB_TYPE_INT32_ARR: return new int[Size];
            case WACP_TYPE.DMOIB_TYPE_UINT8_ARR: return new byte[Size];
            case WACP_TYPE.DMOIB_TYPE_UINT16_ARR: return new ushort[Size];
            case WACP_TYPE.DMOIB_TYPE_UINT32_ARR: return new uint[Size];
            case WACP_TYPE.DMOIB_TYPE_FLOAT32_ARR: return new float[Size];
            case WACP_TYPE.DMOIB_TYPE_FLOAT64_ARR: return new double[Size];
            // An empty string passes the static-array string check for any Size above zero.
            case WACP_TYPE.DMOIB_TYPE_ANSICHAR_ARR: return "";
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR_ARR: return "";
            case WACP_TYPE.DMOIB_TYPE_FLAG_TIME: return new DateTime();
            case WACP_TYPE.DMOIB_TYPE_TIME_ARR: return new DateTime[Size];
            case WACP_TYPE.DMOIB_TYPE_FLAG_OBJ:
            {
                // Object members have no default, so the value stays null.
                return null;
            }
            case WACP_TYPE.DMOIB_TYPE_VECTOR_ARR: return new DMOIB[Size];
            // Types not listed, including the ones that fall through RemoveFormat unchanged, throw
            // instead of defaulting.
            default: throw new NotSupportedException("Encountered unknown data type: " + MemberType.ToString());
        }
    }
    /// <summary>
    /// Translates a WACP_TYPE into the nearest .Net system type.
    /// </summary>
    /// <param name="WACPType">The type that is the source of the translation.</param>
    /// <returns>The nearest matching .Net system type.</returns>
    public static Type GetNetType(WACP_TYPE WACPType)
    {
        // Both the _PTR and _ARR forms of a type map to the same managed type, so
        // AssertLegalAssignment accepts either form the same way.
        switch (RemoveFormat(WACPType))
        {
            case WACP_TYPE.DMOIB_TYPE_INT8: return typeof(SByte);
            case WACP_TYPE.DMOIB_TYPE_INT16: return typeof(Int16);
            case WACP_TYPE.DMOIB_TYPE_INT32: return typeof(Int32);
            case WACP_TYPE.DMOIB_TYPE_FLAG_UNS: return typeof(Byte);
            case WACP_TYPE.DMOIB_TYPE_UINT16: return typeof(UInt16);
            case WACP_TYPE.DMOIB_TYPE_UINT32: return typeof(UInt32);
            case WACP_TYPE.DMOIB_TYPE_FLOAT32: return typeof(Single);
            case WACP_TYPE.DMOIB_TYPE_FLOAT64: return typeof(Double);
            case WACP_TYPE.DMOIB_TYPE_FLAG_TXT: return typeof(String);
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR: return typeof(String);
            case WACP_TYPE.DMOIB_TYPE_FLAG_PTR: return typeof(SByte[]);
            case WACP_TYPE.DMOIB_TYPE_INT16_PTR: return typeof(Int16[]);
            case WACP_TYPE.DMOIB_TYPE_INT32_PTR: return typeof(Int32[]);
            case WACP_TYPE.DMOIB_TYPE_UINT8_PTR: return typeof(Byte[]);
            case WACP_TYPE.DMOIB_TYPE_UINT16_PTR: return typeof(UInt16[]);
            case WACP_TYPE.DMOIB_TYPE_UINT32_PTR: return typeof(UInt32[]);
            case WACP_TYPE.DMOIB_TYPE_FLOAT32_PTR: return typeof(Single[]);
            case WACP_TYPE.DMOIB_TYPE_FLOAT64_PTR: return typeof(Double[]);
            case WACP_TYPE.DMOIB_TYPE_ANSICHAR_PTR: return typeof(String);
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR_PTR: return typeof(String);
            case WACP_TYPE.DMOIB_TYPE_TIME_PTR: return typeof(DateTime[]);
            case WACP_TYPE.DMOIB_TYPE_FLAG_ARR: return typeof(SByte[]);
            case WACP_TYPE.DMOIB_TYPE_INT16_ARR: return typeof(Int16[]);
            case WACP_TYPE.DMOIB_TYPE_INT32_ARR: return typeof(Int32[]);
            case WACP_TYPE.DMOIB_TYPE_UINT8_ARR: return typeof(Byte[]);
            case WACP_TYPE.DMOIB_TYPE_UINT16_ARR: return typeof(UInt16[]);
            case WACP_TYPE.DMOIB_TYPE_UINT32_ARR: return typeof(UInt32[]);
            case WACP_TYPE.DMOIB_TYPE_FLOAT32_ARR: return typeof(Single[]);
            case WACP_TYPE.DMOIB_TYPE_FLOAT64_ARR: return typeof(Double[]);
            case WACP_TYPE.DMOIB_TYPE_ANSICHAR_ARR: return typeof(String);
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR_ARR: return typeof(String);
            case WACP_TYPE.DMOIB_TYPE_TIME_ARR: return typeof(DateTime[]);
            case WACP_TYPE.DMOIB_TYPE_FLAG_TIME: return typeof(DateTime);
            // Object members map to MOIB, while get_MOIB returns a DMOIB; IsAssignableFrom checks
            // against MOIB.
            case WACP_TYPE.DMOIB_TYPE_FLAG_OBJ: return typeof(MOIB);
            case WACP_TYPE.DMOIB_TYPE_VECTOR_PTR: return typeof(DMOIB[]);
            case WACP_TYPE.DMOIB_TYPE_VECTOR_ARR: return typeof(DMOIB[]);
            default: throw new NotSupportedException("Unsupported MOIB type.");
        }
    }
    /// <summary>
    /// Sets a MOIB member.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the MOIB heap.</param>
    /// <param name="Member">Index of the member in the MOIB heap.</param>
    /// <param name="value">Value to assign to the member.</param>
    public static void SetMember(IntPtr MOIBPtr, ushort Member, object value)
    {
        // Quick null out on a null value
        if (value == null) return;
        // translate bool to byte const
        if (value is bool) value = (bool)value ? (byte)1 : (byte)0;
        // Use the type of the MOIB member
        WACP_TYPE membertype = Externs.GetMemberType(MOIBPtr, Member);
        // The member type comes from the native object, so the caller's index decides which cast
        // is applied to value. A mismatched boxed type throws InvalidCastException in the unboxing
        // cast; for example, a boxed int given to a short member throws.
        switch (RemoveFormat(membertype))
        {
            case WACP_TYPE.DMOIB_TYPE_INT8: set_Int8(MOIBPtr, Member, (sbyte)value); break;
            case WACP_TYPE.DMOIB_TYPE_INT16: set_Int16(MOIBPtr, Member, (short)value); break;
            case WACP_TYPE.DMOIB_TYPE_INT32: set_Int32(MOIBPtr, Member, (int)value); break;
            case WACP_TYPE.DMOIB_TYPE_FLAG_UNS: set_UInt8(MOIBPtr, Member, (byte)value); break;
            case WACP_TYPE.DMOIB_TYPE_UINT16: set_UInt16(MOIBPtr, Member, (ushort)value); break;
            case WACP_TYPE.DMOIB_TYPE_UINT32: set_UInt32(MOIBPtr, Member, (uint)value); break;
            case WACP_TYPE.DMOIB_TYPE_FLOAT32: set_Float32(MOIBPtr, Member, (float)value); break;
            case WACP_TYPE.DMOIB_TYPE_FLOAT64: set_Float64(MOIBPtr, Member, (double)value); break;
            case WACP_TYPE.DMOIB_TYPE_FLAG_TXT: set_AnsiChar(MOIBPtr, Member, (string)value); break;
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR: set_WideChar(MOIBPtr, Member, (string)value); break;
            case WACP_TYPE.DMOIB_TYPE_FLAG_PTR:
            case WACP_TYPE.DMOIB_TYPE_FLAG_ARR: set_Int8Array(MOIBPtr, Member, (sbyte[])value); break;
            case WACP_TYPE.DMOIB_TYPE_INT16_PTR:
            case WACP_TYPE.DMOIB_TYPE_INT16_ARR: set_Int16Array(MOIBPtr, Member, (short[])value); break;
            case WACP_TYPE.DMOIB_TYPE_INT32_PTR:
            case WACP_TYPE.DMOIB_TYPE_INT32_ARR: set_Int32Array(MOIBPtr, Member, (int[])value); break;
            case WACP_TYPE.DMOIB_TYPE_UINT8_PTR:
            case WACP_TYPE.DMOIB_TYPE_UINT8_ARR: set_UInt8Array(MOIBPtr, Member, (byte[])value); break;
            case WACP_TYPE.DMOIB_TYPE_UINT16_PTR:
            case WACP_TYPE.DMOIB_TYPE_UINT16_ARR: set_UInt16Array(MOIBPtr, Member, (ushort[])value); break;
            case WACP_TYPE.DMOIB_TYPE_UINT32_PTR:
            case WACP_TYPE.DMOIB_TYPE_UINT32_ARR: set_UInt32Array(MOIBPtr, Member, (uint[])value); break;
            case WACP_TYPE.DMOIB_TYPE_FLOAT32_PTR:
            case WACP_TYPE.DMOIB_TYPE_FLOAT32_ARR: set_Float32Array(MOIBPtr, Member, (float[])value); break;
            case WACP_TYPE.DMOIB_TYPE_FLOAT64_PTR:
            case WACP_TYPE.DMOIB_TYPE_FLOAT64_ARR: set_Float64Array(MOIBPtr, Member, (double[])value); break;
            case WACP_TYPE.DMOIB_TYPE_ANSICHAR_PTR:
            case WACP_TYPE.DMOIB_TYPE_ANSICHAR_ARR: set_AnsiCharArray(MOIBPtr, Member, (string)value); break;
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR_PTR:
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR_ARR: set_WideCharArray(MOIBPtr, Member, (string)value); break;
            case WACP_TYPE.DMOIB_TYPE_FLAG_TIME: set_DateTime(MOIBPtr, Member, (DateTime)value); break;
            case WACP_TYPE.DMOIB_TYPE_TIME_PTR:
            case WACP_TYPE.DMOIB_TYPE_TIME_ARR: set_DateTimeArray(MOIBPtr, Member, (DateTime[])value); break;
            case WACP_TYPE.DMOIB_TYPE_FLAG_OBJ:
                {
                    // This null check never fires, because a null value has already returned at
                    // the top of the method.
                    if (value == null) break;
                    set_MOIB(MOIBPtr, Member, (MOIB)value);
                    break;
                }
            case WACP_TYPE.DMOIB_TYPE_VECTOR_PTR:
            case WACP_TYPE.DMOIB_TYPE_VECTOR_ARR:
                {
                    if(value == null) break;
                    // Vector members are appended to, not replaced, so calling this twice with the
                    // same array doubles the contents.
                    AppendToMOIBArray(MOIBPtr, Member, (DMOIB[])value);
                    break;
                }
            default: throw new NotSupportedException("Encountered unknown data type: " + membertype.ToString());
        }
    }
    /// <summary>
    /// Gets a MOIB member.
    /// </summary>
    /// <param name="MOIBPtr">Pointer to the MOIB heap.</param>
    /// <param name="Member">Index of the member in the MOIB heap.</param>
    /// <returns>An instance containing the value of the member.</returns>
    public static object GetMember(IntPtr MOIBPtr, ushort Member)
    {
        WACP_TYPE membertype = Externs.GetMemberType(MOIBPtr, Member);
        // The read goes by the native member type, so the boxed result's type follows GetNetType,
        // except for object members, which come back as DMOIB.
        switch (RemoveFormat(membertype))
        {
            case WACP_TYPE.DMOIB_TYPE_INT8: return get_Int8(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_INT16: return get_Int16(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_INT32: return get_Int32(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLAG_UNS: return get_UInt8(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_UINT16: return get_UInt16(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_UINT32: return get_UInt32(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLOAT32: return get_Float32(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLOAT64: return get_Float64(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLAG_TXT: return get_AnsiChar(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR: return get_WideChar(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLAG_PTR:
            case WACP_TYPE.DMOIB_TYPE_FLAG_ARR: return get_Int8Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_INT16_PTR:
            case WACP_TYPE.DMOIB_TYPE_INT16_ARR: return get_Int16Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_INT32_PTR:
            case WACP_TYPE.DMOIB_TYPE_INT32_ARR: return get_Int32Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_UINT8_PTR:
            case WACP_TYPE.DMOIB_TYPE_UINT8_ARR: return get_UInt8Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_UINT16_PTR:
            case WACP_TYPE.DMOIB_TYPE_UINT16_ARR: return get_UInt16Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_UINT32_PTR:
            case WACP_TYPE.DMOIB_TYPE_UINT32_ARR: return get_UInt32Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLOAT32_PTR:
            case WACP_TYPE.DMOIB_TYPE_FLOAT32_ARR: return get_Float32Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLOAT64_PTR:
            case WACP_TYPE.DMOIB_TYPE_FLOAT64_ARR: return get_Float64Array(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_ANSICHAR_PTR:
            case WACP_TYPE.DMOIB_TYPE_ANSICHAR_ARR: return get_AnsiCharArray(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR_PTR:
            case WACP_TYPE.DMOIB_TYPE_WIDECHAR_ARR: return get_WideCharArray(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLAG_TIME: return get_DateTime(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_FLAG_OBJ: return get_MOIB(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_TIME_PTR:
            case WACP_TYPE.DMOIB_TYPE_TIME_ARR: return get_DateTimeArray(MOIBPtr, Member);
            case WACP_TYPE.DMOIB_TYPE_VECTOR_PTR:
            case WACP_TYPE.DMOIB_TYPE_VECTOR_ARR: return get_MOIBArray(MOIBPtr, Member);
            default: throw new NotSupportedException("Encountered unknown data type: " + membertype.ToString());
        }
    }
    /// <summary>
    /// Strips the heap format from an MOIB type.
    /// </summary>
    /// <remarks>
    /// Integer representation of make-up of the DMOIB_TYPE enumeration:
    /// 
    /// Value|ndx | Meaning
    /// -----------------
    ///   0 | 000 | Base numeric type.
    ///  64 | 001 | The field is an object instance or pointer to object.
    /// 128 | 010 | The field is a static array.
    /// 192 | 011 | The field is an array via pointer type.
    /// </remarks>
    /// <param name="type">The DMOIB_TYPE identifier to strip the heap type from.</param>
    /// <returns>The base type of the DMOIB_TYPE.</returns>
    private static WACP_TYPE RemoveFormat(WACP_TYPE type)
    {
        // FLAG_TIME assumes a form that is not covered by the general typing system, and
        // has to be stripped as if it was its own form to get its array counterpart
        if (((byte)type & 32) == 32 &&
            ((byte)type & 8) == 8)
            return (WACP_TYPE)((byte)type & 215); // clears 0b00101000
        return type;
    }
    /// <summary>
    /// Ensures that a legal assignment to a DMOIB_TYPE is being performed.
    /// </summary>
    /// <param name="Type">The destination of the assignment.</param>
    /// <param name="Size">The size of the assigned data.</param>
    /// <param name="value">The value to assign.</param>
    public static void AssertLegalAssignment(WACP_TYPE Type, ushort Size, object value)
    {
        // The type is stripped before the null test and before the bit tests below, so those tests
        // see the base form and not the raw member type.
        Type = RemoveFormat(Type);
        if (value == null)
        {
            // Only compound structures can be null
            if (((byte)Type & 64) == 64 ||
                ((byte)Type & 8) == 8 ||
                ((byte)Type & 6) == 6) return;
            throw new ArgumentNullException("Null MOIB member assignment to a non-nullable type.");
        }
        Type myType = value.GetType();
        Type netType = GetNetType(Type);
        // If boolean, accept if flagged unsigned byte
        if (myType == typeof(bool) && netType == typeof(byte)) return;
        // otherwise, must be assignable
        if (!netType.IsAssignableFrom(myType))
            throw new InvalidCastException("Type mismatch in MOIB member assignment: " +
                myType.Name + " cannot be cast to " + netType.Name + ".");
        // if the type is a static array, the size must match for array types, but not
        // for string types, and for strings, the size must not overflow
        if(((byte)Type & 128) == 128)
        {
            if (myType == typeof(string))
            {
                if (((string)value).Length >= Size && Size != 0)
                    throw new ArgumentOutOfRangeException("Cannot assign a string to a smaller static-length field.");
            }
            else if (((Array)value).Length != Size)
                throw new ArgumentOutOfRangeException("Size mismatch in an assignment to a static array.");
        }
        // since 0 (== Size) is used to transcend the assignment of a single
        // character in place of a string
        else if (myType == typeof(string) && Size == 1 && ((string)value).Length != 1)
            throw new ArgumentOutOfRangeException("Incorrect string length for a single-character field.");
    }
    #endregion
}
