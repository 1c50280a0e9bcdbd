using System;

namespace RenbeTor.IO.WACP
{
   /*################################################################################*/
   /*################################                  WACPClassId Structure*/
   /*################################################################################*/
   /// <summary>
   /// Defines the WACP codes used to identify a class of object
   /// </summary>
   public struct WACPClassId : IEquatable<WACPClassId>, IEquatable<int>, IEquatable<uint>, IEquatable<System.Enum>, IComparable, IComparable<WACPClassId>, IConvertible
   {
      /// <summary>
      /// Family portion of WACP object identifier code.
      /// </summary>
      public ClassFamily Family;

      /// <summary>
      /// Genus portion of WACP object identifier code.
      /// </summary>
      public ClassGenus Genus;

      /// <summary>
      /// Species portion of WACP object identifier code.
      /// </summary>
      public byte Species;

      /// <summary>
      /// Retrieves or sets the complete WACP class identifier as a 32-bit unsigned word.
      /// </summary>
      public uint AsUInt
      {
         set
         {
            // The unchecked cast keeps the bit pattern, so 0xFFFFFFFF is stored as Family 0xFFFF,
            // Genus 0xFF and Species 0xFF.
            AsInt = (int)value;
         }
         get
         {
            return (uint)AsInt;
         }
      }

      /// <summary>
      /// Retrieves or sets the complete WACP class identifier as a 32-bit signed word.
      /// </summary>
      public int AsInt
      {
         set
         {
            // Family takes the upper 16 bits, Genus bits 8 to 15 and Species the low byte, so
            // 0x00120304 gives Family 0x12, Genus 3 and Species 4.
            Family = (ClassFamily)(ushort)(value >> 16);
            Genus = (ClassGenus)(byte)((value >> 8) & 0xFF);
            Species = (byte)(value & 0xFF);
         }
         get
         {
            // The three fields are packed back as Family, Genus, Species; a Family at or above
            // 0x8000 sets the sign bit and the int comes out negative.
            return ((ushort)Family << 16) | ((byte)Genus << 8) | Species;
         }
      }

      /// <summary>
      /// Construct WACP class identifier from individual parts.
      /// </summary>
      /// <param name="Fm">Family component</param>
      /// <param name="Gn">Genus component</param>
      /// <param name="Sp">Species component. This is actually a MOIB_xxx type but we cannot use here because of circular definitions</param>
      public WACPClassId(ClassFamily Fm, ClassGenus Gn, System.IConvertible Sp)
      {
         Family = Fm;
         Genus = Gn;
         // Species is stored in one byte, so the value passed must convert to a byte.
         Species = Sp.ToByte(null);
      }

      /// <summary>
      /// Construct WACP class identifier from UInt32 value.
      /// </summary>
      /// <param name="ClassId">a 32-bit unsigned number with class family in the upper word, class genus in the lower middle byte, and class species in the least significant byte</param>
      public WACPClassId(uint ClassId)
      {
         // The struct fields must be assigned before AsUInt can be called in a struct constructor;
         // the AsUInt setter then overwrites all three.
         Family = ClassFamily.FmARCH;
         Genus = ClassGenus.GnDATA;
         Species = 0;
         AsUInt = ClassId;
      }

	  public WACPClassId(int ClassId) : this((uint)ClassId) { return; }

      /// <summary>
      /// Extension of the implicit cast operator to allow another type to be seamlessly cast into this type.
      /// </summary>
      /// <param name="Cl">Object to be converted</param>
      /// <returns>A class ID as an unsigned value</returns>
      public static implicit operator uint(WACPClassId Cl)
      {
         return Cl.AsUInt;
      }

      /// <summary>
      /// Extension of the implicit cast operator to allow another type to be seamlessly cast into this type.
      /// </summary>
      /// <param name="Cl">Object to be converted</param>
      /// <returns>A class ID as an integer</returns>
      public static implicit operator int(WACPClassId Cl)
      {
         return Cl.AsInt;
      }

      /// <summary>
      /// Extension of the implicit cast operator to allow another type to be seamlessly cast into this type.
      /// </summary>
      /// <param name="ClassInt">A signed 32-bit integer value</param>
      /// <returns>The object\'s value as a WACP Class ID</returns>
      public static implicit operator WACPClassId(int ClassInt)
      {
         return new WACPClassId(ClassInt);
      }

      /// <summary>
      /// Extension of the implicit cast operator to allow another type to be seamlessly cast into this type.
      /// </summary>
      /// <param name="EnumVal">Object to be converted</param>
      /// <returns>The object\'s value as a WACP Class ID</returns>
      public static implicit operator WACPClassId(System.Enum EnumVal)
      {
         // The enum is converted through Int32, so an enum whose value is beyond the int range
         // throws OverflowException.
         return new WACPClassId(Convert.ToInt32(EnumVal));
      }

      /// <summary>
      /// Extension of the implicit cast operator to allow another type to be seamlessly cast into this type.
      /// </summary>
      /// <param name="ClassInt">An unsigned 32-bit integer value</param>
      /// <returns>The object\'s value as a WACP Class ID</returns>
      public static implicit operator WACPClassId(uint ClassInt)
      {
         return new WACPClassId(ClassInt);
      }

      ///<summary>
      /// Override of the ToString() method to return the class ID as a string.
      ///</summary>
      /// <returns>The class identifier as a string representation of the three WACP codes.</returns>
      public override string ToString()
      {
         return String.Format("{0}/{1}/{2} (0x{3:X8})", Family, Genus, Species, AsInt);
      }

      public override bool Equals(object obj)
      {
         return obj is WACPClassId && AsInt == ((WACPClassId)obj).AsInt;
      }
      public override int GetHashCode()
      {
         return AsInt.GetHashCode();
      }
      public static bool operator ==(WACPClassId a, WACPClassId b)
      {
         return a.AsInt == b.AsInt;
      }
      public static bool operator !=(WACPClassId a, WACPClassId b)
      {
         return a.AsInt != b.AsInt;
      }
      public bool Equals(WACPClassId other)
      {
         return AsInt == other.AsInt;
      }
      public bool Equals(Int32 other)
      {
         return AsInt == other;
      }
      public bool Equals(UInt32 other)
      {
         return AsUInt == other;
      }
      public bool Equals(System.Enum other)
      {
         // The enum is compared through its unsigned 32-bit value, while Equals(object) only
         // matches another WACPClassId.
         return AsUInt == Convert.ToUInt32(other);
      }

      /// <summary>
      /// The argument is cast straight to int, so a boxed WACPClassId or any non-int object throws
      /// InvalidCastException here.
      /// </summary>
      public int CompareTo(object obj) { return AsInt - (int)obj; }
      /// <summary>
      /// The difference of two ints can overflow when the identifiers are far apart, which gives
      /// the wrong sign.
      /// </summary>
      public int CompareTo(WACPClassId other) { return AsInt - other.AsInt; }


      TypeCode IConvertible.GetTypeCode()
      {
         // The identifier reports itself as UInt32, and the numeric conversions below go through
         // the unsigned word.
         return TypeCode.UInt32;
      }
      bool IConvertible.ToBoolean(IFormatProvider provider)
      {
         return AsInt != 0;
      }
      byte IConvertible.ToByte(IFormatProvider provider)
      {
         // Only the low byte survives, which is the Species part.
         return (byte)AsInt;
      }
      char IConvertible.ToChar(IFormatProvider provider)
      {
         throw new NotSupportedException("This conversion is not supported.");
      }
      DateTime IConvertible.ToDateTime(IFormatProvider provider)
      {
         throw new NotSupportedException("This conversion is not supported.");
      }
      decimal IConvertible.ToDecimal(IFormatProvider provider)
      {
         return (decimal)AsUInt;
      }
      double IConvertible.ToDouble(IFormatProvider provider)
      {
         return (double)AsUInt;
      }
      short IConvertible.ToInt16(IFormatProvider provider)
      {
         // Only the low 16 bits survive, which are Genus and Species; Family is dropped.
         return (short)AsUInt;
      }
      int IConvertible.ToInt32(IFormatProvider provider)
      {
         return AsInt;
      }
      long IConvertible.ToInt64(IFormatProvider provider)
      {
         return AsUInt;
      }
      sbyte IConvertible.ToSByte(IFormatProvider provider)
      {
         return (sbyte)AsInt;
      }
      float IConvertible.ToSingle(IFormatProvider provider)
      {
         return (float)AsUInt;
      }
      string IConvertible.ToString(IFormatProvider provider)
      {
         return ToString();
      }
      Object IConvertible.ToType(System.Type conversionType, IFormatProvider provider)
      {
         // Other target types are delegated to the UInt32 conversion of the whole identifier.
         return ((IConvertible)AsUInt).ToType(conversionType, provider);
      }
      ushort IConvertible.ToUInt16(IFormatProvider provider)
      {
         return (ushort)AsUInt;
      }
      uint IConvertible.ToUInt32(IFormatProvider provider)
      {
         return AsUInt;
      }
      ulong IConvertible.ToUInt64(IFormatProvider provider)
      {
         return AsUInt;
      }

   }


   #region Class Mapping

   ///<summary>
   /// Declares the class Id for static access.
   ///</summary>
   [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
   public sealed class ClassIdAttribute : Attribute
   {
      ///<summary>
      /// The default ClassId for this object.
      ///</summary>
      public readonly WACPClassId Class;
      ///<summary>
      /// The maximum supported version.
      ///</summary>
      public readonly ushort Version;
      /// <summary>
      /// Class ID definition.
      /// </summary>
      /// <param name="Fam">Class Family</param>
      /// <param name="Gen">Class Genus</param>
      /// <param name="Spe">Class Species</param>
      /// <param name="MaxVersion">Version</param>
      public ClassIdAttribute(ClassFamily Fam, ClassGenus Gen, object Spe, ushort MaxVersion)
      {
         // Spe must implement IConvertible, for example a Species enum value, or this cast throws
         // when the attribute is read.
         Class = new WACPClassId(Fam, Gen, (IConvertible)Spe);
         // The version becomes part of the attribute, so types declaring several ClassId
         // attributes can each name their own maximum.
         Version = MaxVersion;
      }
   }
   #endregion
}
