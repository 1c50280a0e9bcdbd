using System;
using System.Collections.Generic;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// Apply this attribute to an enum class definition to have it be set up as a messges enum.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum, Inherited = false, AllowMultiple = false)]
	public sealed class WACPMessagesEnumAttribute : Attribute
	{
	}

	/// <summary>
	/// Determins the order fields will be transmitted in as well as paddings.  This overrides/adds/changes the default
	///  transmission order for the class, and has no effect on the layout of the structure in memory.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class MemberIndexAttribute : Attribute
	{
		public readonly int Index;
		public MemberIndexAttribute(int Index) { this.Index = Index; }
	}

    /// <summary>
    /// Describes how to filter a class by UUID.  Some classes implement multiple UUID (typically because the MOIB data
    /// is compatible across multiple products, as is the case for harmony.)  Generic WACP code can't tell based on the 
    /// class structure layout which device was the source of the MOIB.
    /// </summary>
    public struct ClassIdDescription : IEquatable<ClassIdDescription>
    {
        /// <summary>
        /// Defines matching behavior for sub-fields within the class ID.  For example, to match every product but 
        /// harmony, you would use MatchMode.Family | MatchMode.Genus.
        /// </summary>
        [Flags]
        public enum MatchMode
        {
            None = 0,
            Family = 1,
            Genus = 2,
            Species = 4,
            All = Family | Genus | Species
        }
        /// <summary>
        /// A matching instance which never matches any class ID.
        /// </summary>
        public static ClassIdDescription None = new ClassIdDescription((WACPClassId)0xFFFFFFFF, MatchMode.All);
        public WACPClassId Class;
        public MatchMode ClassMatch;
        public ClassIdDescription(WACPClassId ClassInfo, MatchMode Mode)
        {
            Class = ClassInfo;
            ClassMatch = Mode;
        }
        public override string ToString()
        {
            if (ClassMatch == MatchMode.All)
            {
                foreach (KeyValuePair<string, WACPClassId> message in Support.GetAllMessages())
                    if (Class == message.Value)
                        return Class.ToString() + " - " + message.Key;
            }
            string text = "";
            if ((ClassMatch & MatchMode.Family) == MatchMode.Family) text += Class.Family.ToString(); else text += "*";
            text += "/";
            if ((ClassMatch & MatchMode.Genus) == MatchMode.Genus) text += Class.Genus.ToString(); else text += "*";
            text += "/";
            if ((ClassMatch & MatchMode.Species) == MatchMode.Species) text += Class.Species.ToString(); else text += "*";
            return text;
        }
        public bool Matches(WACPClassId MsgClassId)
        {
            // Each field listed in ClassMatch must be equal; fields not listed are ignored, so
            // MatchMode.None matches every id.
            if ((ClassMatch & MatchMode.Family) == MatchMode.Family &&
                MsgClassId.Family != Class.Family)
                return false;
            if ((ClassMatch & MatchMode.Genus) == MatchMode.Genus &&
                MsgClassId.Genus != Class.Genus)
                return false;
            if ((ClassMatch & MatchMode.Species) == MatchMode.Species &&
                MsgClassId.Species != Class.Species)
                return false;
            return true;
        }


        #region IEquatable<ClassIdDescription> Members

        public bool Equals(ClassIdDescription other)
        {
            // Equality compares both the class id and the match mode, so the same id with
            // different modes is unequal.
            return this == other;
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Only an exact ClassIdDescription compares equal; a boxed value of any other type
            // returns false.
            if (obj == null || obj.GetType() != typeof(ClassIdDescription))
                return false;
            return this == (ClassIdDescription)obj;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public static bool operator ==(ClassIdDescription a, ClassIdDescription b)
        {
            return a.Class == b.Class && a.ClassMatch == b.ClassMatch;
        }
        public static bool operator !=(ClassIdDescription a, ClassIdDescription b)
        {
            return !(a == b);
        }
    }
}
