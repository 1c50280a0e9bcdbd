
namespace RenbeTor.IO.WACP
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The StringTable object encapsulates methods and properties used to manage language-specific data exchanged between a WACP device and the WACP stack.
    /// </summary>
    public class StringTable : IDisposable
    {
        /// <summary>
        /// Get or set metadata associated with the StringTable.
        /// </summary>
        public Object Tag;

        /// <summary>
        /// Zero marks the table as disposed. Every public member checks it first and throws
        /// ObjectDisposedException.
        /// </summary>
        internal IntPtr pStringTable;

        /// <summary>
        /// Close the external string table and free any resources associated with it. 
        /// </summary>
        public virtual void Dispose()
        {
            // Setting the field to zero after closing makes a second Dispose call do nothing.
            if (pStringTable != IntPtr.Zero)
            {
                Externs.CloseStringTableHandle(pStringTable);
                pStringTable = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Initialize an empty string table.
        /// </summary>
        public StringTable()
        {
            // Zero for both pointers gives an empty table with no default strings or links.
            pStringTable = Externs.CreateStringTableHandle(IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Initialize and empty string table, and set its source tag.
        /// </summary>
        /// <param name="sourceTag"></param>
        public StringTable(string sourceTag)
            : this()
        {
            // The tag is used only as metadata here; GetStringTables sets it to the resource name
            // without its extension.
            Tag = sourceTag;
        }

        /// <summary>
        /// Create a string table based on an existing string table pointer.
        /// </summary>
        /// <param name="table"></param>
        private StringTable(IntPtr table)
        {
            // Wraps an existing native handle. Used for Default, whose handle comes from the stack
            // itself.
            pStringTable = table;
        }

        /// <summary>
        /// Load string entries into a StringTable from a file.
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public bool LoadStringTable(string Filename)
        {
            // Checked before any file I/O so a disposed table fails without reading the file.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // Reads the whole file into memory at once.
            return LoadStringTable(File.ReadAllBytes(Filename));
        }

        /// <summary>
        /// Load string entries into a string table from an array of bytes.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool LoadStringTable(byte[] table)
        {
            // Must be checked before the handle is passed to native code.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // The array length is not passed; the native side takes the entry size from the data.
            return Externs.AppendStringTable(pStringTable, table);
        }

        /// <summary>
        /// Load string entries into a StringTable from a file.
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public bool LoadStringTables(string Filename)
        {
            // Checked before any file I/O.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // Reads the whole file into memory at once.
            return LoadStringTables(File.ReadAllBytes(Filename));
        }

        /// <summary>
        /// Load string entries into a string table from an array of bytes.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool LoadStringTables(byte[] table)
        {
            // Must be checked before the handle is passed to native code.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // A null array throws NullReferenceException here, before any native call.
            return Externs.AppendStringTables(pStringTable, table, (UInt32)table.Length);
        }

        /// <summary>
        /// Load link entries into a StringTable from a file.
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public bool LoadLinkTable(string Filename)
        {
            // Checked before any file I/O.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // Reads the whole file into memory at once.
            return LoadLinkTable(File.ReadAllBytes(Filename));
        }

        /// <summary>
        /// Load link entries into a string table from an array of bytes.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool LoadLinkTable(byte[] table)
        {
            // Must be checked before the handle is passed to native code.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // As with AppendStringTable, no length is passed.
            return Externs.AppendLinkTable(pStringTable, table);
        }

        /// <summary>
        /// Load link entries into a StringTable from a file.
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public bool LoadLinkTables(string Filename)
        {
            // Checked before any file I/O.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // Reads the whole file into memory at once.
            return LoadLinkTables(File.ReadAllBytes(Filename));
        }

        /// <summary>
        /// Load link entries into a string table from an array of bytes.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool LoadLinkTables(byte[] table)
        {
            // Must be checked before the handle is passed to native code.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            // The length is cast to UInt32 for the native size argument.
            return Externs.AppendLinkTables(pStringTable, table, (UInt32)table.Length);
        }

        /// <summary>
        /// Give the active language Id for the StringTable.
        /// </summary>
        public byte LanguageId
        {
            get
            {
                // Checked before calling native code.
                if (pStringTable == IntPtr.Zero)
                    throw new System.ObjectDisposedException(typeof(StringTable).Name);

                byte i;
                // A failed native call becomes an exception rather than a default value.
                if (Externs.GetLanguageID(pStringTable, out i) == false)
                    throw new System.Exception("Unable to determine LanguageID for StringTable.");

                return i;
            }
        }

        /// <summary>
        /// Gets the name of an MOIB Class.
        /// </summary>
        /// <param name="Object">MOIB to get the name of.</param>
        /// <param name="LanguageId">Language Id to use.</param>
        /// <returns></returns>
        public string GetClassName(MOIB Object, byte LanguageId)
        {
            // Checked before calling native code.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            IntPtr s;
            // A lookup failure throws instead of returning null.
            if (Externs.GetObjectName(this.pStringTable, (UInt32)Object.ObjectClassId, LanguageId, out s) == false)
                throw new System.Exception("Unable to retrieve object name.");

            // The pointer is read as ANSI; non-ANSI text would not decode correctly.
            return Marshal.PtrToStringAnsi(s);
        }

        /// <summary>
        /// Gets the names of an MOIB's members for a language.
        /// </summary>
        /// <param name="Object">MOIB to get member names of.</param>
        /// <param name="LanguageId">Language Id to use.</param>
        /// <returns></returns>
        public IList<string> GetClassMembers(MOIB Object, byte LanguageId)
        {
            // Checked before calling native code.
            if (pStringTable == IntPtr.Zero)
                throw new System.ObjectDisposedException(typeof(StringTable).Name);

            var ret = new List<string>();

            // The loop counter is UInt16, matching the native MemberID type.
            for (UInt16 i = 0; i < Object.MemberCount; i++)
            {
                IntPtr s;
                // One missing name aborts the whole list with an exception.
                if (Externs.GetMemberString(pStringTable, (UInt32)Object.ObjectClassId, i, LanguageId, out s) == false)
                    throw new System.Exception("Unable to retrieve member name.");
                ret.Add(Marshal.PtrToStringAnsi(s));
            }
            
            // The returned list is read-only, so callers cannot change it.
            return ret.AsReadOnly();
        }

        /// <summary>
        /// Creates string tables from embedded resources in an assembly.
        /// </summary>
        /// <param name="asm">Assembly to look for resources with.</param>
        /// <returns></returns>
        public static StringTable[] GetStringTables(Assembly asm)
        {
            // Resources are grouped by name without extension, so "x.bst" and "x.bsts" load into
            // the same table.
            Dictionary<string, StringTable> tables = new Dictionary<string, StringTable>();

            // Every resource is scanned twice: once for strings, then once for links.
            string[] files = asm.GetManifestResourceNames();
            foreach (string s in files)
            {
                // The extension check ignores case. The resource name itself, with its original
                // case, is still used as the tag.
                if (s.ToLower().EndsWith(".bst"))
                {
                    // Strips ".bst", which is 4 characters; "abc.bst" gives the tag "abc".
                    string tag = s.Substring(0, s.Length - 4);
                    if (!tables.ContainsKey(tag))
                        tables.Add(tag, new StringTable(tag));
                    tables[tag].LoadStringTable(GetBytes(asm, s));
                }

                // ".bst" is not a suffix of ".bsts", so each resource matches at most one of these
                // branches.
                if (s.ToLower().EndsWith(".bsts"))
                {
                    // Strips ".bsts", which is 5 characters.
                    string tag = s.Substring(0, s.Length - 5);
                    if (!tables.ContainsKey(tag))
                        tables.Add(tag, new StringTable(tag));
                    tables[tag].LoadStringTables(GetBytes(asm, s));
                }
            }

            // A second pass is needed so link tables reach every string table created in the first
            // pass, whatever order the resources are listed in.
            foreach (string s in files)
            {
                if (s.ToLower().EndsWith(".blt"))
                {
                    // Link tables are not associated with a language,
                    // and thus should be loaded into all string tables.
                    foreach (StringTable st in tables.Values)
                        st.LoadLinkTable(GetBytes(asm, s));
                }

                // If there are no string resources, there are no tables and link resources are
                // ignored.
                if (s.ToLower().EndsWith(".blts"))
                {
                    foreach (StringTable st in tables.Values)
                        st.LoadLinkTables(GetBytes(asm, s));
                }
            }

            // The array order follows the dictionary and is not guaranteed.
            return new List<StringTable>(tables.Values).ToArray();
        }

        private static byte[] GetBytes(Assembly a, string fn)
        {
            // A missing resource gives null, and the next line then throws.
            using (Stream fs = a.GetManifestResourceStream(fn))
            {
                byte[] ret = new byte[fs.Length];
                // The count returned by a single Read is not checked.
                fs.Read(ret, 0, (int)fs.Length);
                return ret;
            }
        }

        /// <summary>
        /// The StringTable associated with the embedded definitions that come directly with the WACP stack.
        /// </summary>
        /// <remarks>
        /// This calls the internal C-library pointer to an existing C-library StringTable instance.
        /// </remarks>
        public static readonly StringTable Default = new StringTable(Externs.GetStaticStringTableHandle());
    }
}
