using System;
using RenbeTor.IO.WACP;


namespace DDS_WACP_CDLL.FmERROR
{
    ///<summary>Structure definition class holding the data
    /// for FmERROR CErrEStd.</summary>
    /// <remarks/>
    [ClassId(ClassFamily.FmERROR,ClassGenus.GnDATA,0,100)]
    public class CErrEStd : MOIB
    {
        /// <summary>Default ClassId for CErrEStd and its derivatives.</summary>
        public static readonly WACPClassId DefaultClassId = GetClassIds(typeof(CErrEStd))[0].Class;
    
        /// <summary>Defines the operations species supported by CErrEStd; sent as the error
        /// type, where zero is an ACK and a negative (high bit set) value an error.</summary>
        public enum Species : byte
        {
            ///<summary>Acknowledge</summary>
            EsgACK          = 0,
            ///<summary>Not supported by the receiver</summary>
            EsgCAPABILITY   = 0xFF,
        };
    
        /// <summary>Error codes carried in ErrorCode.</summary>
        public enum DeviceErrorEnum : ushort
        {
            ///<summary>The object is protected</summary>
            EjmSECURITY_VIOLATION = 1,
            ///<summary>The file does not exist</summary>
            EcaFILE_NOT_FOUND = 2,
            ///<summary>A parameter is not valid</summary>
            EcaINVALID_PARAMETER = 3,
        };
    
        /// <summary>Constructor, takes no parameters.</summary>
        public CErrEStd() : this(Species.EsgACK) {}
        
        /// <summary>Constructs a CErrEStd object from a definition. For internal use only.</summary>
        private CErrEStd(DMOIB wrap) : base(wrap) {}
        
        /// <summary>Constructor.</summary>
        public CErrEStd(Species Species)
            : base(new WACPClassId(ClassFamily.FmERROR,ClassGenus.GnDATA,Species),       (UInt16)100) {}
        
        /// <summary>Constructor.</summary>
        public CErrEStd(IConvertible Species, UInt16 Version)
            : base(new DMOIB(new WACPClassId(ClassFamily.FmERROR,ClassGenus.GnDATA,Species),Version)) {}
    
        /// <summary>Convert DMOIB to CErrEStd.</summary>
        public static implicit operator CErrEStd(DMOIB item)
        {
            if (item != null) return new CErrEStd(item);
            else return null;
        }
    
        /// <summary>Convert CErrEStd to DMOIB.</summary>
        public static implicit operator DMOIB(CErrEStd item)
        {
            if (item != null) return new DMOIB(item);
            else return null;
        }
    
        /// <summary>Human readable name of this object's class.</summary>
        public override string ObjectClassName
        {
            get { return "CErrEStd"; }
        }
    
    
        /// <summary>Structure member.</summary>
        [MemberIndex(0)]
        public UInt16 ErrorCode
        {
            get { return (UInt16)(this[0]); }
            set { this[0] = value; }
        }
    
        /// <summary>Structure member.</summary>
        [MemberIndex(1)]
        public String Description
        {
            get { return (String)(this[1]); }
            set { this[1] = value; }
        }
    }
}
