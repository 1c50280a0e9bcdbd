using System;
using RenbeTor.IO.WACP;


namespace DDS_WACP_CDLL.FmRENDEZVOUS
{
    ///<summary>Structure definition class holding the data
    /// for FmRENDEZVOUS CRNDZDStd.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmRENDEZVOUS,ClassGenus.GnDATA,0,101)]
    public class CRNDZDStd : MOIB
    {
        /// <summary>Default ClassId for CRNDZDStd and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CRNDZDStd))[0].Class;
    
        /// <summary>Defines the operations species supported by CRNDZDStd.</summary>
        public enum Species : byte
        {
            ///<summary>Standard</summary>
            SpSTANDARD      = 0,
        };
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CRNDZDStd() : this(Species.SpSTANDARD) {}
        
        /// <summary>Constructs a CRNDZDStd object from a definition. For internal use only.</summary>
        private CRNDZDStd(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CRNDZDStd(Species Species)
            : base(new WACPClassId(ClassFamily.FmRENDEZVOUS,ClassGenus.GnDATA,Species),       (UInt16)101) {}
        
        /// <summary>Constructor.</summary>
        public CRNDZDStd(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmRENDEZVOUS,ClassGenus.GnDATA,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CRNDZDStd.</summary>
        public static implicit operator CRNDZDStd(DMOIB item)
        {
            // A null definition maps to a null wrapper instead of throwing, so an absent member or
            // reply converts cleanly.
            if (item != null) return new CRNDZDStd(item);
            else return null;
        }
    
        /// <summary>Convert CRNDZDStd to DMOIB.</summary>
        public static implicit operator DMOIB(CRNDZDStd item)
        {
            // Wraps the structure in a new DMOIB through the copying constructor, so later changes
            // to this object do not reach the returned definition.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Fixed literal rather than the type name, so renaming the class does not change the
            // reported name.
            get { return "CRNDZDStd"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public Byte[] DeviceGUID
        {
            // The index here must match the MemberIndex attribute above; the cast throws if the
            // stored value is not a byte array.
            get { return (Byte[])(this[0]); }
            set { this[0] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public UInt16 DDSVersion
        {
            // Unboxing needs the stored value to be exactly a UInt16; a value boxed as another
            // integer type throws InvalidCastException.
            get { return (UInt16)(this[1]); }
            set { this[1] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(2)]
        public Byte[] Data
        {
            // Member 2 is the last slot of this structure; adding members means extending both
            // index and attribute together.
            get { return (Byte[])(this[2]); }
            set { this[2] = value; }
        }
    }
}
namespace DDS_WACP_CDLL.FmCONNECTION
{
    ///<summary>Structure definition class holding the data
    /// for FmCONNECTION CConDStd.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATA,0,100)]
    public class CConDStd : MOIB
    {
        /// <summary>Default ClassId for CConDStd and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CConDStd))[0].Class;
    
        /// <summary>Defines the operations species supported by CConDStd.</summary>
        public enum Species : byte
        {
            ///<summary>Standard</summary>
            SpSTANDARD      = 0,
        };
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CConDStd() : this(Species.SpSTANDARD) {}
        
        /// <summary>Constructs a CConDStd object from a definition. For internal use only.</summary>
        private CConDStd(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CConDStd(Species Species)
            : base(new WACPClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATA,Species),       (UInt16)100) {}
        
        /// <summary>Constructor.</summary>
        public CConDStd(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATA,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CConDStd.</summary>
        public static implicit operator CConDStd(DMOIB item)
        {
            // Null passes through as null so optional connection structures can be converted
            // without a prior check.
            if (item != null) return new CConDStd(item);
            else return null;
        }
    
        /// <summary>Convert CConDStd to DMOIB.</summary>
        public static implicit operator DMOIB(CConDStd item)
        {
            // Produces a separate DMOIB copy; the returned object does not follow later edits to
            // this structure.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Reported name is a literal and must be kept in step with the class name by hand.
            get { return "CConDStd"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public Byte[] DeviceGUID
        {
            get { return (Byte[])(this[0]); }
            set { this[0] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public String SourceID
        {
            // SourceID is stored as a string; a null value unboxes to null rather than throwing.
            get { return (String)(this[1]); }
            set { this[1] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(2)]
        public Byte[] Reserved
        {
            // Member 2 is the last slot of this structure, so the index must stay 2 while the
            // MemberIndex attribute says 2.
            get { return (Byte[])(this[2]); }
            set { this[2] = value; }
        }
    }


    ///<summary>Structure definition class holding the data
    /// for FmCONNECTION CConDDescriptor.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATA,3,100)]
    public class CConDDescriptor : MOIB
    {
        /// <summary>Default ClassId for CConDDescriptor and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CConDDescriptor))[0].Class;
    
        /// <summary>Defines the operations species supported by CConDDescriptor.</summary>
        public enum Species : byte
        {
            ///<summary>Descriptor</summary>
            SpDESCRIPTOR    = 3,
        };
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CConDDescriptor() : this(Species.SpDESCRIPTOR) {}
        
        /// <summary>Constructs a CConDDescriptor object from a definition. For internal use only.</summary>
        private CConDDescriptor(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CConDDescriptor(Species Species)
            : base(new WACPClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATA,Species),       (UInt16)100) {}
        
        /// <summary>Constructor.</summary>
        public CConDDescriptor(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATA,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CConDDescriptor.</summary>
        public static implicit operator CConDDescriptor(DMOIB item)
        {
            // Null maps to null, matching every other generated conversion in this family.
            if (item != null) return new CConDDescriptor(item);
            else return null;
        }
    
        /// <summary>Convert CConDDescriptor to DMOIB.</summary>
        public static implicit operator DMOIB(CConDDescriptor item)
        {
            // Copies into a new DMOIB rather than exposing this instance.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Literal name, not derived by reflection.
            get { return "CConDDescriptor"; }
        }
    
        /// <summary>Enumeration availables in this data structure for member <see cref="Descriptor" />.</summary>
        public enum DescriptorEnum : int
        {
            /// <summary>
            /// The enum is declared as int but stored on the wire as UInt16, so values must stay
            /// within 0 to 65535.
            /// </summary>
            NORMAL  = 0,
            KEEPALIVE_TIMEOUT = 1,
            TRANSPORT_REMOVAL = 2
        };
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public DescriptorEnum Descriptor
        {
            // Two-step cast: the stored value unboxes as UInt16 first, then widens to the enum; a
            // direct cast to the enum would throw on the boxed UInt16.
            get { return (DescriptorEnum)(UInt16)(this[0]); }
            // Narrowed to UInt16 before storing so the underlying slot keeps its declared width.
            set { this[0] = (UInt16)value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public Byte[] Data
        {
            // Member 1 holds the remaining descriptor payload as raw bytes.
            get { return (Byte[])(this[1]); }
            set { this[1] = value; }
        }
    }
    

    ///<summary>Structure definition class holding the data
    /// for FmCONNECTION CConDExtLst.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATAEXT,1,100)]
    public class CConDExtLst : MOIB
    {
        /// <summary>Default ClassId for CConDExtLst and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CConDExtLst))[0].Class;
    
        /// <summary>Defines the operations species supported by CConDExtLst.</summary>
        public enum Species : byte
        {
            ///<summary>ConnectionList</summary>
            SpCONNECTIONLIST = 1,
        };
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CConDExtLst() : this(Species.SpCONNECTIONLIST) {}
        
        /// <summary>Constructs a CConDExtLst object from a definition. For internal use only.</summary>
        private CConDExtLst(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CConDExtLst(Species Species)
            : base(new WACPClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATAEXT,Species),       (UInt16)100) {}
        
        /// <summary>Constructor.</summary>
        public CConDExtLst(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmCONNECTION,ClassGenus.GnDATAEXT,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CConDExtLst.</summary>
        public static implicit operator CConDExtLst(DMOIB item)
        {
            // Null passes through as null.
            if (item != null) return new CConDExtLst(item);
            else return null;
        }
    
        /// <summary>Convert CConDExtLst to DMOIB.</summary>
        public static implicit operator DMOIB(CConDExtLst item)
        {
            // Returns a fresh DMOIB copy of this list structure.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Literal name, kept in step with the class by hand.
            get { return "CConDExtLst"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public DMOIB[] ConnectionList
        {
            // Uses "as" so a slot holding something other than a DMOIB array yields null instead
            // of throwing.
            get { return this[0] as DMOIB[]; }
            // ToDMOIBArray converts the incoming elements to the array form the slot holds.
            set { this[0] = ToDMOIBArray(value); }
        }
    }
}
