/*
 * Exercises MOIB message objects end to end. Generated classes and dictionary-defined DMOIB
 * instances are filled by property, position and name, then serialized. RoundTrip copies each
 * result into unmanaged memory and rebuilds it there, and the rebuilt object is compared member by
 * member. Other tests load class definitions from files, raw bytes, the test assembly and a cache
 * folder beside the executable. They also bind members to a PropertyGrid and resolve class and
 * member names through string tables. A dictionary must be loaded before the first DMOIB of its
 * class id is constructed, so each test loads first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CDataTransferFamily.FmDATATRANSFER;
using CFileSysFamily.FmFILESYS;
using DDS_WACP_CDLL.FmCONNECTION;
using RenbeTor.IO.WACP;
using Xunit;

namespace RenbeTor.Tests
{
    /// <summary>MOIB objects, definitions and string tables through the stand-in stack.</summary>
    public class MoibTests
    {
        /// <summary>
        /// Class id of the dictionary-defined class loaded from AllTypes.bdd; a DMOIB built from it
        /// gets its members from that definition, so the dictionary has to be loaded before
        /// construction.
        /// </summary>
        static readonly WACPClassId AllTypes = new WACPClassId(0x6C0000);

        /// <summary>
        /// Resolves a data file against the Data folder next to the test assembly rather than the
        /// working directory, so tests find their files wherever the runner starts.
        /// </summary>
        internal static string Data(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(MoibTests).Assembly.Location), "Data", name);
        }

        /// <summary>Reads a serialized object back as the stack hands it over: from native memory.</summary>
        internal static DMOIB RoundTrip(MOIB obj, out short crc)
        {
            // Serializes to a managed buffer, then places it in unmanaged memory so
            // PtrSerializedCRC and CreateFromPointer parse the same layout the stack passes to
            // them.
            byte[] bytes = obj.Serialize();
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, p, bytes.Length);
                crc = MOIB.PtrSerializedCRC(p);
                // The CRC read through the pointer must equal bytes 6 and 7 of the buffer taken
                // big-endian; for example bytes 0x12 and 0x34 give 0x1234.
                Assert.Equal((short)(bytes[6] << 8 | bytes[7]), crc);
                // The block is freed in finally as soon as this returns, so the callers' later
                // assertions rely on the rebuilt object being complete without the native memory.
                return MOIB.CreateFromPointer(p, false);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        [Fact]
        public void MessageClassMembersByPropertyPositionAndName()
        {
            // The initializer sets StartIndex to 2 and the name indexer then overwrites it, so the
            // later check for 3 shows the last write wins.
            var sel = new CFileSysPSelector { PathName = "\\logs\\a.txt", StartIndex = 2 };
            // Positions count members from zero in declaration order (PathName, StartIndex,
            // EndIndex): position 2 lands in EndIndex and position 1 reads StartIndex.
            sel[2] = (ushort)9;
            sel["StartIndex"] = (ushort)3;
            Assert.Equal(3, sel.MemberCount);
            Assert.Equal((ushort)9, sel.EndIndex);
            Assert.Equal((ushort)3, sel[1]);
            Assert.Equal("\\logs\\a.txt", sel["PathName"]);
            Assert.Equal("CFileSysPSelector", sel.ObjectClassName);
            Assert.Equal(CFileSysPSelector.DefaultClassId, sel.ObjectClassId);

            short crc;
            CFileSysPSelector back = RoundTrip(sel, out crc);
            Assert.Equal("\\logs\\a.txt", back.PathName);
            Assert.Equal((ushort)3, back.StartIndex);
            Assert.Equal((ushort)9, back.EndIndex);
            // A nonzero CRC only shows that one was computed; its exact value is not checked.
            Assert.NotEqual(0, crc);
            // Element names are member names in declaration order, numbers are written in decimal
            // and the backslashes in PathName appear unescaped.
            Assert.Equal("<CFileSysPSelector><PathName>\\logs\\a.txt</PathName><StartIndex>3</StartIndex><EndIndex>9</EndIndex></CFileSysPSelector>",
                sel.SerializeToXML());

            // The conversion to DMOIB yields a separate object: writing PathName through it leaves
            // sel unchanged, as the next assertion checks.
            DMOIB plain = sel;
            Assert.Equal("CFileSysPSelector", plain.ObjectClassName);
            plain["PathName"] = "other";
            Assert.Equal("\\logs\\a.txt", sel.PathName);
        }

        [Fact]
        public void NestedObjectsAndVectorsRoundTrip()
        {
            // Each CConDStd gets a distinct 16-byte GUID, so the check on the second element's
            // GUID proves that order and content survive.
            var a = new CConDStd { DeviceGUID = Guid.NewGuid().ToByteArray(), SourceID = "A" };
            var b = new CConDStd { DeviceGUID = Guid.NewGuid().ToByteArray(), SourceID = "B" };
            var list = new CConDExtLst { ConnectionList = new DMOIB[] { a, b } };
            short crc;
            CConDExtLst backList = RoundTrip(list, out crc);
            // ConnectionList comes back typed as DMOIB; the casts succeeding show each element is
            // rebuilt as its concrete class.
            Assert.Equal(new[] { "A", "B" }, backList.ConnectionList.Select(o => ((CConDStd)o).SourceID));
            Assert.Equal(b.DeviceGUID, ((CConDStd)backList.ConnectionList[1]).DeviceGUID);

            // 70000 is above the ushort range, so TotalDataSize must round-trip as a 32-bit
            // unsigned value; Descriptor nests a selector inside an object vector.
            var desc = new CDataTransferCDesc { TotalDataSize = 70000, Role = CDataTransferCDesc.RoleEnum.DATA_SOURCE,
                Descriptor = new DMOIB[] { new CFileSysPSelector { PathName = "x.bin" } } };
            CDataTransferCDesc backDesc = RoundTrip(desc, out crc);
            Assert.Equal(70000u, backDesc.TotalDataSize);
            Assert.Equal(CDataTransferCDesc.RoleEnum.DATA_SOURCE, backDesc.Role);
            Assert.Equal("x.bin", ((CFileSysPSelector)backDesc.Descriptor[0]).PathName);
        }

        [Fact]
        public void EveryMemberTypeRoundTripsAndAssignmentsAreChecked()
        {
            Assert.True(Support.LoadDictionary(Data("AllTypes.bdd")));
            var obj = new DMOIB(AllTypes);
            Assert.Equal("AllTypes", obj.ObjectClassName);
            var when = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            var inner = new CConDStd { DeviceGUID = new byte[16], SourceID = "inner" };
            // One value per member in declaration order, from signed and unsigned integers through
            // floats, text, arrays, raw bytes and times to a nested object and an object vector,
            // each assigned by position.
            object[] values =
            {
                (sbyte)-5, (short)-300, -70000, (byte)200, (ushort)60000, 4000000000u, 1.5f, -2.25, "a", "\u00e9",
                new sbyte[] { -1, 2 }, new short[] { -3, 4 }, new[] { -5, 6 }, new byte[] { 7, 8 }, new ushort[] { 65535, 1 },
                new uint[] { 4000000000u }, new[] { 0.5f }, new[] { 1e100 }, "ansi t\u00ebxt", "wide",
                new byte[] { 1, 2, 3, 4 }, when, new[] { when, when.AddDays(1) }, (DMOIB)inner, new DMOIB[] { inner, inner },
            };
            for (int i = 0; i < values.Length; i++)
                obj[i] = values[i];

            short crc;
            DMOIB back = RoundTrip(obj, out crc);
            // The last two entries are objects, which compare by reference, so they are checked
            // separately by member value and by length.
            for (int i = 0; i < values.Length - 2; i++)
                Assert.Equal(values[i], back[i]);
            Assert.Equal("inner", ((CConDStd)(DMOIB)back["Object"]).SourceID);
            Assert.Equal(2, ((DMOIB[])back["Objects"]).Length);
            // The UTC time appears in the XML as a plain sortable timestamp with no zone suffix.
            Assert.Contains("<Time>2026-03-04T05:06:07</Time>", obj.SerializeToXML());

            // Assignments are type-checked: an int for a ushort member fails, fixed-size members
            // reject other lengths, over-long text fails, null is refused and unknown names throw.
            Assert.Throws<InvalidCastException>(() => obj["UInt16"] = 5);
            Assert.Throws<ArgumentOutOfRangeException>(() => obj["Fixed"] = new byte[3]);
            // Eight characters are rejected, so WideText holds fewer than eight; AnsiChar accepts
            // a single character.
            Assert.Throws<ArgumentOutOfRangeException>(() => obj["WideText"] = "eight ch");
            Assert.Throws<ArgumentOutOfRangeException>(() => obj["AnsiChar"] = "ab");
            Assert.Throws<ArgumentNullException>(() => obj["Int32"] = null);
            Assert.Throws<ArgumentException>(() => obj["NoSuchMember"]);
            Assert.Equal(typeof(DateTime[]), obj.GetMemberType("Times"));

            // Views member 4, the UInt16, as bits: after clearing it, setting bit 3 stores 1 << 3
            // = 8.
            var bits = new BitMask<int, ushort>(obj, 4);
            bits.Value = 0;
            bits[3] = true;
            Assert.Equal((ushort)8, obj["UInt16"]);
            Assert.True(bits[3]);
            Assert.False(bits[2]);
            // Member 2 is the Int32: from -1 with all bits set, clearing bit 31 leaves 0x7FFFFFFF,
            // which is int.MaxValue, and setting it again restores -1.
            var signed = new BitMask<int, int>(obj, 2);
            signed.Value = -1;
            signed[31] = false;
            Assert.Equal(int.MaxValue, obj["Int32"]);
            signed[31] = true;
            Assert.Equal(-1, signed.Value);
            // Over an int array the bits run across elements, with bits 0 to 31 in element 0 and
            // 32 to 63 in element 1. Clearing bit 0 of -5 gives -6, and bit 63 is the sign bit of
            // 6.
            var list = new BitMask<int, int[]>(obj, 12);
            list[0] = false;
            list[63] = true;
            Assert.Equal(new[] { -6, 6 | int.MinValue }, obj[12]);
            Assert.True(list[63]);

            // A static object vector (DMOIB_TYPE_VECTOR_ARR of 2) serializes at its default.
            Assert.True(Support.LoadDictionaries(new byte[] { 0, 0x6C, 0, 7, 0, 1, 0, 1, 1, (byte)'S', 0x86, 0, 2, 0, 0, 0, 0, 1, (byte)'V' }));
            // After the round trip, V reads back as an empty DMOIB array, not null.
            Assert.Empty((DMOIB[])RoundTrip(new DMOIB(new WACPClassId(0x6C0007), 1), out crc)["V"]);
        }

        [Fact]
        public void PropertyGridShowsAndEditsMembers()
        {
            var sel = new CFileSysPSelector { PathName = "before" };
            // TypeDescriptor lists a read-only ClassID first, then the members in declaration
            // order with their CLR types; PropertyGrid builds its rows from this list.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(sel);
            Assert.Equal(new[] { "ClassID", "PathName", "StartIndex", "EndIndex" }, props.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.StartsWith("CFileSysPSelector - ", (string)props["ClassID"].GetValue(sel));
            Assert.True(props["ClassID"].IsReadOnly);
            Assert.Equal(typeof(ushort), props["StartIndex"].PropertyType);

            using (var form = new Form())
            using (var grid = new PropertyGrid { SelectedObject = sel, Dock = DockStyle.Fill })
            {
                form.Controls.Add(grid);
                form.Show();
                // Climbs to the root item, then searches top-level items and their children for
                // PathName, because the row may sit under a category or directly at the top.
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                GridItem path = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>().Concat(new[] { c }))
                    .First(g => g.Label == "PathName");
                Assert.Equal("before", path.Value);
                // Editing through the row's descriptor writes straight into sel.
                path.PropertyDescriptor.SetValue(sel, "after");
                Assert.Equal("after", sel.PathName);
            }

            // ShowDialog blocks until its form closes, so a timer started first closes every open
            // form after 300 ms; stopping it inside the handler keeps it from firing again.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) => { timer.Stop(); foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); };
            timer.Start();
#pragma warning disable 618
            sel.ShowDialog();
#pragma warning restore 618
        }

        [Fact]
        public void DefinitionsLoadFromFilesBytesResourcesAndCache()
        {
            // The .bdds file carries several definitions: 0x6C0001 with two members including X,
            // and 0x6C0002 named Label.
            Assert.True(Support.LoadDictionaries(Data("Pair.bdds")));
            var point = new DMOIB(new WACPClassId(0x6C0001));
            point["X"] = 3;
            Assert.Equal(2, point.MemberCount);
            Assert.Equal("Label", new DMOIB(new WACPClassId(0x6C0002)).ObjectClassName);
            // Bytes that do not form a dictionary make LoadDictionaries return false rather than
            // throw.
            Assert.False(Support.LoadDictionaries(new byte[] { 0, 1, 2 }));

            // Definitions embedded in the test assembly supply classes 0x6C0004 and 0x6C0005.
            Support.LoadAssemblyDefinitions(typeof(MoibTests).Assembly);
            Assert.Equal(1, new DMOIB(new WACPClassId(0x6C0004)).MemberCount);
            Assert.Equal(2, new DMOIB(new WACPClassId(0x6C0005)).MemberCount);

            // UpdateEmbeddedDefinitionsCache reads a CachedDefinitions folder beside the
            // executable. The folder is deleted before 0x6C0003 is used, yet the class still
            // resolves, so the definition was loaded during the call.
            string cache = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "CachedDefinitions");
            Directory.CreateDirectory(cache);
            File.Copy(Data("Cached.bdd"), Path.Combine(cache, "Cached.bdd"), true);
            try
            {
                Support.UpdateEmbeddedDefinitionsCache();
            }
            finally
            {
                Directory.Delete(cache, true);
            }
            var cached = new DMOIB(new WACPClassId(0x6C0003));
            cached["Value"] = (ushort)7;
            Assert.Equal("Cached", cached.ObjectClassName);
        }

        [Fact]
        public void StringTablesNameClassesAndMembers()
        {
            // The return value is not checked; only the Point class 0x6C0001 is needed here.
            Support.LoadDictionaries(Data("Pair.bdds"));
            var point = new DMOIB(new WACPClassId(0x6C0001));

            // String tables embedded in the assembly are told apart by Tag; language id 9 selects
            // English and 12 selects French.
            StringTable[] tables = StringTable.GetStringTables(typeof(MoibTests).Assembly);
            StringTable english = tables.Single(t => (string)t.Tag == "English");
            Assert.Equal(9, english.LanguageId);
            Assert.Equal("Point", english.GetClassName(point, 9));
            Assert.Equal(new[] { "X", "Y" }, english.GetClassMembers(point, 9));
            Assert.Equal("Pointe", tables.Single(t => (string)t.Tag == "French").GetClassName(point, 12));

            // Tables can also come from files: a .bsts set of string tables and a .blts set of
            // link tables together name the point's members.
            using (var fromFiles = new StringTable())
            {
                Assert.True(fromFiles.LoadStringTables(Data("English.bsts")));
                Assert.True(fromFiles.LoadLinkTables(Data("Links.blts")));
                Assert.Equal("Y", fromFiles.GetClassMembers(point, 9)[1]);
            }
            // One string table plus one link table is enough for the class name but not for member
            // names, so GetClassMembers throws with this pairing.
            var one = new StringTable("one");
            Assert.True(one.LoadStringTable(Data("French.bst")));
            Assert.True(one.LoadLinkTable(Data("Point.blt")));
            Assert.Equal("Pointe", one.GetClassName(point, 12));
            Assert.Throws<Exception>(() => one.GetClassMembers(point, 12));
            // After Dispose, both property reads and loads throw ObjectDisposedException.
            one.Dispose();
            Assert.Throws<ObjectDisposedException>(() => one.LanguageId);
            Assert.Throws<ObjectDisposedException>(() => one.LoadStringTable(new byte[0]));

            // The default table falls back to the generated class and member names, including
            // Reserved, and also accepts language 0.
            Assert.Equal("CConDStd", StringTable.Default.GetClassName(new CConDStd(), StringTable.Default.LanguageId));
            Assert.Equal(new[] { "DeviceGUID", "SourceID", "Reserved" }, StringTable.Default.GetClassMembers(new CConDStd(), 0));
        }
    }
}
