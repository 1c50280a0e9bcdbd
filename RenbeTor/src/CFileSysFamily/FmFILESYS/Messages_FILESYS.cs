using System;
using RenbeTor.IO.WACP;



namespace CFileSysFamily.FmFILESYS
{
    ///<summary>Structure definition class holding the data
    /// for FmFILESYS CFileSysDFil.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATA,0,200)]
    public class CFileSysDFil : MOIB
    {
        /// <summary>Default ClassId for CFileSysDFil and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CFileSysDFil))[0].Class;
    
        /// <summary>Defines the operations species supported by CFileSysDFil.</summary>
        public enum Species : byte
        {
            ///<summary>File</summary>
            SpFILE          = 0,
    
        }
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CFileSysDFil() : this(Species.SpFILE) {}
        
        /// <summary>Constructs a CFileSysDFil object from a definition. For internal use only.</summary>
        private CFileSysDFil(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysDFil(Species Species)
            : base(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATA,Species),       (UInt16)200) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysDFil(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATA,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CFileSysDFil.</summary>
        public static implicit operator CFileSysDFil(DMOIB item)
        {
            // Null maps to null so absent file structures convert without a check.
            if (item != null) return new CFileSysDFil(item);
            else return null;
        }
    
        /// <summary>Convert CFileSysDFil to DMOIB.</summary>
        public static implicit operator DMOIB(CFileSysDFil item)
        {
            // Returns a separate DMOIB copy.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Literal class name.
            get { return "CFileSysDFil"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public DateTime DateTime
        {
            // Unboxing throws if member 0 is unset or null, because DateTime is a value type.
            get { return (DateTime)(this[0]); }
            set { this[0] = value; }
        }
    
        /// <summary>Enumeration availables in this data structure for member <see cref="StorageMedium" />.</summary>
        public enum StorageMediumEnum : int
        {
            /// <summary>
            /// The enum is declared as int, but the getter and setter store it as UInt16.
            /// </summary>
            STANDARD = 0,
            RAM = 1,
            FLASH = 2,
            SECUREDIGITALCARD = 3,
            COMPACTFLASHCARD = 4
        };
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public StorageMediumEnum StorageMedium
        {
            // Unbox as UInt16 first, then convert to the enum; casting the boxed value straight to
            // the enum would throw.
            get { return (StorageMediumEnum)(UInt16)(this[1]); }
            set { this[1] = (UInt16)value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(2)]
        public String FileName
        {
            // Member 2 is the file name; member 3 holds the contents.
            get { return (String)(this[2]); }
            set { this[2] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(3)]
        public Byte[] FileContents
        {
            // The contents byte array is stored and returned without copying.
            get { return (Byte[])(this[3]); }
            set { this[3] = value; }
        }
    }

    /// <summary>Structure definition class holding the data
    /// for FmFILESYS CFileSysDFileDesc.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATA,2,201)]
    [ClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATA,1,201)]
    public class CFileSysDFileDesc : MOIB
    {
        /// <summary>Default ClassId for CFileSysDFileDesc and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CFileSysDFileDesc))[0].Class;
    
        /// <summary>Defines the operations species supported by CFileSysDFileDesc.</summary>
        public enum Species : byte
        {
            ///<summary>File description</summary>
            SpFILEDESCRIPTION = 1,
            ///<summary>Folder description</summary>
            SpFOLDERDESCRIPTION = 2,
    
        }
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CFileSysDFileDesc() : this(Species.SpFILEDESCRIPTION) {}
        
        /// <summary>Constructs a CFileSysDFileDesc object from a definition. For internal use only.</summary>
        private CFileSysDFileDesc(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysDFileDesc(Species Species)
            : base(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATA,Species),       (UInt16)201) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysDFileDesc(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATA,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CFileSysDFileDesc.</summary>
        public static implicit operator CFileSysDFileDesc(DMOIB item)
        {
            // Null passes through as null.
            if (item != null) return new CFileSysDFileDesc(item);
            else return null;
        }
    
        /// <summary>Convert CFileSysDFileDesc to DMOIB.</summary>
        public static implicit operator DMOIB(CFileSysDFileDesc item)
        {
            // Produces a separate DMOIB copy.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Literal class name.
            get { return "CFileSysDFileDesc"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public DateTime DateTime
        {
            // DateTime is a value type, so unboxing throws if the slot is null.
            get { return (DateTime)(this[0]); }
            set { this[0] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public UInt32 Size
        {
            // Size is unsigned 32-bit, so files at or above 4 GiB cannot be represented.
            get { return (UInt32)(this[1]); }
            set { this[1] = value; }
        }
    
        /// <summary>Enumeration availables in this data structure for member <see cref="StorageMedium" />.</summary>
        public enum StorageMediumEnum : int
        {
            /// <summary>
            /// Values are shared with CFileSysDFil's medium enum; both are stored as UInt16.
            /// </summary>
            STANDARD = 0,
            RAM = 1,
            FLASH = 2,
            SECUREDIGITALCARD = 3,
            COMPACTFLASHCARD = 4
        };
        /// <summary>Structure member.</summary>
        [MemberIndex(2)]
        public StorageMediumEnum StorageMedium
        {
            // Double cast: unbox as UInt16, then widen to the enum.
            get { return (StorageMediumEnum)(UInt16)(this[2]); }
            set { this[2] = (UInt16)value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(3)]
        public String FileName
        {
            // Member 3 here, unlike CFileSysDFil where FileName is member 2; indices are per
            // structure.
            get { return (String)(this[3]); }
            set { this[3] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(4)]
        public UInt32 Attributes
        {
            // Attributes is kept as a raw UInt32 with no flag enum.
            get { return (UInt32)(this[4]); }
            set { this[4] = value; }
        }
    }
    

    ///<summary>Structure definition class holding the data
    /// for FmFILESYS CFileSysDExtStd.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATAEXT,0,200)]
    public class CFileSysDExtStd : MOIB
    {
        /// <summary>Default ClassId for CFileSysDExtStd and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CFileSysDExtStd))[0].Class;
    
        /// <summary>Defines the operations species supported by CFileSysDExtStd.</summary>
        public enum Species : byte
        {
            ///<summary>Standard</summary>
            SpSTANDARD      = 0,
    
        }
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CFileSysDExtStd() : this(Species.SpSTANDARD) {}
        
        /// <summary>Constructs a CFileSysDExtStd object from a definition. For internal use only.</summary>
        private CFileSysDExtStd(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysDExtStd(Species Species)
            : base(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATAEXT,Species),       (UInt16)200) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysDExtStd(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnDATAEXT,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CFileSysDExtStd.</summary>
        public static implicit operator CFileSysDExtStd(DMOIB item)
        {
            // Null maps to null.
            if (item != null) return new CFileSysDExtStd(item);
            else return null;
        }
    
        /// <summary>Convert CFileSysDExtStd to DMOIB.</summary>
        public static implicit operator DMOIB(CFileSysDExtStd item)
        {
            // Returns a DMOIB copy.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Literal class name.
            get { return "CFileSysDExtStd"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public String PathName
        {
            get { return (String)(this[0]); }
            set { this[0] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public DMOIB[] Container
        {
            // Uses "as" so a non-array slot yields null.
            get { return this[1] as DMOIB[]; }
            // Elements are converted by ToDMOIBArray before storing.
            set { this[1] = ToDMOIBArray(value); }
        }
    }
    

    ///<summary>Structure definition class holding the data
    /// for FmFILESYS CFileSysPSelector.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmFILESYS,ClassGenus.GnPARAMETER,1,200)]
    public class CFileSysPSelector : MOIB
    {
        /// <summary>Default ClassId for CFileSysPSelector and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CFileSysPSelector))[0].Class;
    
        /// <summary>Defines the operations species supported by CFileSysPSelector.</summary>
        public enum Species : byte
        {
            ///<summary>Selector</summary>
            SpSELECTOR      = 1,
    
        }
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CFileSysPSelector() : this(Species.SpSELECTOR) {}
        
        /// <summary>Constructs a CFileSysPSelector object from a definition. For internal use only.</summary>
        private CFileSysPSelector(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysPSelector(Species Species)
            : base(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnPARAMETER,Species),       (UInt16)200) {}
        
        /// <summary>Constructor.</summary>
        public CFileSysPSelector(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmFILESYS,ClassGenus.GnPARAMETER,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CFileSysPSelector.</summary>
        public static implicit operator CFileSysPSelector(DMOIB item)
        {
            // Null maps to null.
            if (item != null) return new CFileSysPSelector(item);
            else return null;
        }
    
        /// <summary>Convert CFileSysPSelector to DMOIB.</summary>
        public static implicit operator DMOIB(CFileSysPSelector item)
        {
            // Returns a DMOIB copy.
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            // Literal class name.
            get { return "CFileSysPSelector"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public String PathName
        {
            get { return (String)(this[0]); }
            set { this[0] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public UInt16 StartIndex
        {
            // StartIndex and EndIndex are UInt16, limiting selectable entries to 0 through 65535.
            get { return (UInt16)(this[1]); }
            set { this[1] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(2)]
        public UInt16 EndIndex
        {
            get { return (UInt16)(this[2]); }
            set { this[2] = value; }
        }
    }
}
