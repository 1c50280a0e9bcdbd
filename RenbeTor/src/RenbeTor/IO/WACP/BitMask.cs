using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System;

namespace RenbeTor.IO.WACP
{
    /// <summary>
    /// Utility class which "wraps" a WACP object class member of type enum.  This is used for bit masks, which use operators
    /// that aren't supported on enums.  This class fakes the required operators.  The index of the class member you wish to 
    /// wrap must be passed in as a constructor parameter, and the object passed in is the object whose member you wish to wrap.
    /// This object calls moib[membernum] through the ObjectIndexBasedData interface, so the given object must be able to
    /// get and set members by index.
    /// </summary>
    /// <typeparam name="IndexType">An enum type (hopefully the enum you're using to name the bits in the bit set you're wrapping!)</typeparam>
    /// <typeparam name="UnderlyingType">The type of the class member.  This type must be an integral type, such as byte, uint16,
    /// or int64, else the code below will break horribly.</typeparam>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BitMask<IndexType, UnderlyingType> where IndexType : struct, IComparable, IFormattable, IConvertible
    {
        private MOIB moib;
        private int member;
        public BitMask(MOIB MoibObject, int MemberIndex)
        {
            moib = MoibObject; member = MemberIndex;
        }
        /// <summary>
        /// Reads or writes the whole bit mask value as the value of the underlying type.  This lets you do clear or
        /// initialize bit patterns.
        /// </summary>
        public UnderlyingType Value
        {
            get
            {
                return (UnderlyingType)moib[member];
            }
            set
            {
                moib[member] = value;
            }
        }
        /// <summary>
        /// Reads or writes the value of a specific bit within the bit mask.
        /// </summary>
        /// <param name="BitOffset">The offset, or bit "number", within the mask.  32 is the highest bit mask suppored by this control.</param>
        /// <returns></returns>
        public bool this[IndexType BitOffset]
        {
            get
            {
                return GetBit(BitOffset.ToInt32(null));
            }
            set
            {
                SetBit(BitOffset.ToInt32(null), value);
            }
        }


        public bool this[int BitOffset]
        {
            get
            {
                return GetBit(BitOffset);
            }
            set
            {
                SetBit(BitOffset, value);
            }
        }


        private bool GetBit(int offset)
        {
            object oVal = moib[member];
            // Single integral values are read as a 64-bit number, so offsets up to 63 are
            // reachable here.
            if (oVal is IConvertible) // unsigned integral value
                return ((((oVal as IConvertible).ToInt64(null) >> offset) & (1)) == 1);
            else
                if (oVal is IList)
                {
                    // For a list, bits run across elements in order: with byte items, bit 10 is
                    // bit 2 of element 1. The size comes from element 0, so an empty list throws.
                    int itemSize = Marshal.SizeOf((oVal as IList)[0]) * 8;
                    long val = ((oVal as IList)[offset / itemSize] as IConvertible).ToInt64(null);
                    return ((val >> (offset % itemSize) & 1) == 1);
                }
            return false;
        }
        private void SetBit(int offset, bool value)
        {
            object oVal = moib[member];
            if (oVal is IConvertible) // unsigned integral value
            {
                // Read and rewritten through 64 bits, as GetBit reads it, so offsets up to 63 and
                // negative values work.
                long val = (oVal as IConvertible).ToInt64(null);
                if (value) val |= 1L << offset;
                else val &= ~(1L << offset);
                // The result is cut back to the member's width and sign, then converted to its
                // original type before storing, so the field keeps its declared type.
                moib[member] = Convert.ChangeType(Narrow(val, oVal), oVal.GetType());
            }
            else
                if (oVal is IList)
                {
                    int itemSize = Marshal.SizeOf((oVal as IList)[0]) * 8;
                    IConvertible iVal = (oVal as IList)[offset / itemSize] as IConvertible;
                    long val = iVal.ToInt64(null);
                    if (value)
                        val |= 1L << (offset % itemSize);
                    else
                        val &= ~(1L << (offset % itemSize));
                    (oVal as IList)[offset / itemSize] = Convert.ChangeType(Narrow(val, iVal), iVal.GetType());
                }
        }

        /// <summary>
        /// Cuts a 64-bit value back to the width of the given integral value: sign-extended for a
        /// signed type, zero-extended for an unsigned one, so it converts back without overflow.
        /// </summary>
        private static long Narrow(long val, object like)
        {
            int shift = 64 - Marshal.SizeOf(like.GetType()) * 8;
            if (like is sbyte || like is short || like is int || like is long)
                return (val << shift) >> shift;
            return (long)((ulong)(val << shift) >> shift);
        }

        /// <summary>
        /// Retrieves the number of bits in the bit mask.  The only reason this is public is so that it can be used in .Clear().
        /// </summary>
        public int Count
        {
            get
            {
                object oVal = moib[member];

                if (oVal is IConvertible) // unsigned integral value
                    return Marshal.SizeOf(oVal.GetType()) * 8;
                else
                    if (oVal is IList)
                    {
                        // Count is element count times element bytes times 8, for example four
                        // ushorts give 64 bits.
                        int itemSize = Marshal.SizeOf((oVal as IList)[0]);
                        return (oVal as IList).Count * itemSize * 8;
                    }
                return 0;
            }
        }
        /// <summary>
        /// Clears every bit in the bit mask.
        /// </summary>
        public void Clear()
        {
            // Clearing walks every bit one by one, reading and writing the member once per bit.
            int cnt = Count;
            for (int i = 0; i < cnt; i++)
                SetBit(i, false);
        }

        /// <summary>
        /// Displays all bits, separated by comas if more than 1 is set.  Unnamed bits are displayed as "bit offset".
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            int count = Count;
            List<string> names = new List<string>();
            for (int i = 0; i < count; i++)
                if (GetBit(i))
                {
                    try
                    {
                        // Enum.GetName returns null for offsets with no named value, so those fall
                        // back to "bit n".
                        string name = Enum.GetName(typeof(IndexType), i);
                        names.Add(name ?? "bit " + i);
                    }
                    catch (ArgumentException)
                    {
                        names.Add("bit " + i);
                    }
                }
            // An empty mask prints "-" instead of an empty string.
            if (names.Count == 0) return "-";
            return string.Join(", ", names.ToArray());
        }
    }
}
