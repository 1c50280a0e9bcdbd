using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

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
      /// Compares with another WACPClassId, or else with an int; any other object throws
      /// InvalidCastException here.
      /// </summary>
      public int CompareTo(object obj) { return obj is WACPClassId ? CompareTo((WACPClassId)obj) : AsInt - (int)obj; }
      /// <summary>
      /// Compares the identifiers as unsigned words: by Family, then Genus, then Species.
      /// </summary>
      public int CompareTo(WACPClassId other) { return AsUInt.CompareTo(other.AsUInt); }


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

   /*################################################################################*/
   /*################################                  MOIB Class*/
   /*################################################################################*/
   /// <summary>
   /// Base of every medical object: holds the class id, the version and the member values of a
   /// MOIB, and moves them to and from the native data handles of the WACP stack.
   /// </summary>
   public class MOIB : IMedicalObject
   {
      private readonly WACPClassId classId;
      private readonly UInt16 version;
      private readonly object[] values;
      private WACP_TYPE[] types;
      private UInt16[] sizes;
      private string[] names;

      /// <summary>
      /// Copies the class id, version and member values of a native data handle; the caller
      /// still owns the handle and may close it right after.
      /// </summary>
      internal MOIB(IntPtr Ptr)
      {
         classId = Externs.GetClassID(Ptr);
         version = Externs.GetDataVersion(Ptr);
         LoadDefinition();
         values = new object[types.Length];
         for (UInt16 i = 0; i < values.Length; i++)
            values[i] = Accessors.GetMember(Ptr, i);
      }

      /// <summary>
      /// Creates a new object of a class and version, each member at its type's default.
      /// </summary>
      public MOIB(WACPClassId ClassId, UInt16 Version)
      {
         classId = ClassId;
         version = Version;
         LoadDefinition();
         values = new object[types.Length];
         for (int i = 0; i < values.Length; i++)
            values[i] = Accessors.GetTypeDefault(types[i], sizes[i]);
      }

      /// <summary>
      /// Copies another object; replacing a member of one does not reach the other.
      /// </summary>
      public MOIB(MOIB Reference)
      {
         classId = Reference.classId;
         version = Reference.version;
         types = Reference.types;
         sizes = Reference.sizes;
         names = Reference.names;
         values = new object[Reference.values.Length];
         for (int i = 0; i < values.Length; i++)
            values[i] = Reference.values[i] is Array ? ((Array)Reference.values[i]).Clone() : Reference.values[i];
      }

      private void LoadDefinition()
      {
         UInt16 count = Externs.GetMemberCountExtVer(classId, version);
         types = new WACP_TYPE[count];
         sizes = new UInt16[count];
         names = new string[count];
         for (UInt16 i = 0; i < count; i++)
         {
            IntPtr name;
            types[i] = Externs.GetMemberTypeExtVer(classId, version, i);
            sizes[i] = Externs.GetMemberSizeExtVer(classId, version, i);
            names[i] = Externs.GetXMLMemberString(classId, i, out name) ? Marshal.PtrToStringAnsi(name) : "Member" + i;
         }
      }

      /// <summary>
      /// The class identifier of this object.
      /// </summary>
      public WACPClassId ObjectClassId { get { return classId; } }

      /// <summary>
      /// The number of members of this object's class.
      /// </summary>
      public int MemberCount { get { return values.Length; } }

      /// <summary>
      /// Human readable name of this object's class, from its definition.
      /// </summary>
      public virtual string ObjectClassName
      {
         get
         {
            IntPtr name;
            return Externs.GetXMLObjectName(classId, out name) ? Marshal.PtrToStringAnsi(name) : classId.ToString();
         }
      }

      /// <summary>
      /// Gets or sets a member by its position; an assignment must fit the member's type and size.
      /// </summary>
      public object this[int index]
      {
         get { return values[index]; }
         set
         {
            Accessors.AssertLegalAssignment(types[index], sizes[index], value);
            values[index] = value;
         }
      }

      /// <summary>
      /// Gets or sets a member by its name in the class definition.
      /// </summary>
      public object this[string MemberName]
      {
         get { return this[IndexOf(MemberName)]; }
         set { this[IndexOf(MemberName)] = value; }
      }

      private int IndexOf(string MemberName)
      {
         int i = Array.IndexOf(names, MemberName);
         if (i < 0)
            throw new ArgumentException("No member " + MemberName + " in " + ObjectClassName + ".");
         return i;
      }

      /// <summary>
      /// The .Net type of a member, by its name.
      /// </summary>
      public Type GetMemberType(string MemberName)
      {
         return Accessors.GetNetType(types[IndexOf(MemberName)]);
      }

      /// <summary>
      /// Creates a new native data handle holding this object's values; the caller closes it.
      /// </summary>
      internal IntPtr CreateHandle()
      {
         IntPtr h = Externs.CreateDataHandleExtVer(classId, version);
         if (h == IntPtr.Zero)
            throw new NotSupportedException("No definition for " + classId + " version " + version + ".");
         try
         {
            PopulateTarget(h);
         }
         catch
         {
            Externs.CloseDataHandle(h);
            throw;
         }
         return h;
      }

      /// <summary>
      /// Writes this object's values into an existing native data handle.
      /// </summary>
      internal void PopulateTarget(IntPtr Target)
      {
         for (UInt16 i = 0; i < values.Length; i++)
            Accessors.SetMember(Target, i, values[i]);
      }

      /// <summary>
      /// The ClassId attributes of a message class.
      /// </summary>
      public static ClassIdAttribute[] GetClassIds(Type ClassType)
      {
         return (ClassIdAttribute[])ClassType.GetCustomAttributes(typeof(ClassIdAttribute), false);
      }

      /// <summary>
      /// Copies objects into an array of DMOIB.
      /// </summary>
      public static DMOIB[] ToDMOIBArray(MOIB[] Items)
      {
         if (Items == null)
            return null;
         DMOIB[] result = new DMOIB[Items.Length];
         for (int i = 0; i < Items.Length; i++)
            result[i] = Items[i] == null ? null : new DMOIB(Items[i]);
         return result;
      }

      /// <summary>
      /// The 16 bytes of a GUID, as the rendezvous members and SetRndzGuid hold it.
      /// </summary>
      public static byte[] FromGuid(Guid guid)
      {
         return guid.ToByteArray();
      }

      /// <summary>
      /// Reads a serialized object from a native buffer.
      /// </summary>
      /// <param name="buffer">The serialized object, its header included.</param>
      /// <param name="EnableObjectPromotion">Kept for callers; a DMOIB is returned either way.</param>
      public static DMOIB CreateFromPointer(IntPtr buffer, bool EnableObjectPromotion)
      {
         IntPtr h = Externs.GetDataHandleExt(buffer, false, false);
         if (h == IntPtr.Zero)
            throw new ArgumentException("The buffer does not hold a known object.");
         try
         {
            return new DMOIB(h);
         }
         finally
         {
            Externs.CloseDataHandle(h);
         }
      }

      /// <summary>
      /// The CRC of the member data of a serialized object, from its header.
      /// </summary>
      public static short PtrSerializedCRC(IntPtr buffer)
      {
         return System.Net.IPAddress.NetworkToHostOrder(Marshal.ReadInt16(buffer, 6));
      }

      /// <summary>
      /// The object serialized as the stack sends it, header included.
      /// </summary>
      public byte[] Serialize()
      {
         IntPtr h = CreateHandle();
         try
         {
            IntPtr data;
            UInt32 size;
            if (!Externs.SerializeDataHandle(h, out data, out size))
               throw new InvalidOperationException("Unable to serialize " + ObjectClassName + ".");
            byte[] result = new byte[size];
            Marshal.Copy(data, result, 0, (int)size);
            Externs.DeleteSerializedData(data);
            return result;
         }
         finally
         {
            Externs.CloseDataHandle(h);
         }
      }

      /// <summary>
      /// The object as XML text.
      /// </summary>
      public string SerializeToXML()
      {
         IntPtr h = CreateHandle();
         try
         {
            IntPtr data;
            UInt32 size;
            if (!Externs.SerializeXMLDataHandleW(h, out data, out size))
               throw new InvalidOperationException("Unable to serialize " + ObjectClassName + ".");
            string result = Marshal.PtrToStringUni(data, (int)size);
            Externs.DeleteSerializedXMLData(data);
            return result;
         }
         finally
         {
            Externs.CloseDataHandle(h);
         }
      }

      /// <summary>
      /// Shows the object in a window with a property grid.
      /// </summary>
      [Obsolete("This function is for troubleshooting and debugging only.")]
      public void ShowDialog()
      {
         using (Form form = new Form())
         {
            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.SelectedObject = this;
            form.Text = ObjectClassName;
            form.Controls.Add(grid);
            form.ShowDialog();
         }
      }

      #region ICustomTypeDescriptor
      AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
      string ICustomTypeDescriptor.GetClassName() { return ObjectClassName; }
      string ICustomTypeDescriptor.GetComponentName() { return null; }
      TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
      EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return null; }
      PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }
      object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
      EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return EventDescriptorCollection.Empty; }
      EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
      PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() { return ((ICustomTypeDescriptor)this).GetProperties(null); }
      object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }

      /// <summary>
      /// The class id, then one property per member.
      /// </summary>
      PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
      {
         PropertyDescriptor[] props = new PropertyDescriptor[names.Length + 1];
         props[0] = new MOIBClassDescriptor(this);
         for (int i = 0; i < names.Length; i++)
            props[i + 1] = new MOIBPropertyDescriptor(this, names[i]);
         return new PropertyDescriptorCollection(props);
      }
      #endregion
   }
}
