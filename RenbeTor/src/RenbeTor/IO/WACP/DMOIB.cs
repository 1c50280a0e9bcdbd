using System;
using System.ComponentModel;

namespace RenbeTor.IO.WACP
{
    /// <summary>
    /// Provides a wrapper around a native C++ DMOIB object, for access to the read-only
    /// nature of that underlying object (writing values requires constructing a new object
    /// of the correct class).
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DMOIB : MOIB
    {
        /// <summary>
        /// Wraps an existing native object pointer; internal so only this library builds wrappers
        /// from raw pointers.
        /// </summary>
        internal DMOIB(IntPtr Ptr) : base(Ptr) { }

        /// <summary>
        /// With no version given, the highest data version known for the class is used.
        /// </summary>
        public DMOIB(WACPClassId ClassId) : this(ClassId, Externs.GetHighestDataVersion((UInt32)ClassId)) { }

        /// <summary>
        /// Constructor. Creates a new DMOIB of the specified type by request of the application.
        /// Normal data exchange does not require explicit construction of DMOIB objects. This class
        /// is provided for applications that wish to inspect existing DMOIBs or construct them as part
        /// of an MOIB definition.
        /// </summary>
        /// <param name="ClassId">ClassId of the DMOIB to be constructed</param>
        /// <param name="Version">Version of the DMOIB this object should conform to. Valid versions can be
        /// queried using the numeric portion of an MOIB ClassId with the GetValidVersions method in the
        /// Externs class. The highest data version of an object can be discovered using the
        /// GetHighestDataVersion static method in the Externs class.</param>
        public DMOIB(WACPClassId ClassId, UInt16 Version) : base(ClassId, Version) { }

        /// <summary>
        /// Constructor. Copies an already constructed MOIB into the DMOIB wrapper object.
        /// </summary>
        /// <param name="Reference">An MOIB object whose internal properties will be copied into the
        /// new DMOIB object.</param>
        public DMOIB(MOIB Reference) : base(Reference) { }
    }
}
