/*
 * Checks library pieces that run inside the test process with no device: WACP class ids and their
 * descriptions, the message-name scan, the Worker job queue, the WatchDog timer, AssemblyLoader's
 * type lookup, and the licensing attribute and feature types. Each fact builds its own objects, so
 * the facts share nothing but the app domain. One fact defines an emitted assembly in that domain,
 * and another compiles a DLL into the base folder.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using RenbeTor.IO.WACP;
using RenbeTor.Licensing.Common;
using RenbeTor.Licensing.Common.Data;
using RenbeTor.Utilities.Reflection;
using Xunit;

namespace RenbeTor.Tests
{
    /// <summary>What needs no stand-in: class ids, Worker, WatchDog, the licensing parts.</summary>
    public class BasicsTests
    {
        [Fact]
        public void ClassIdsPackConvertCompareAndDescribe()
        {
            // Family, genus and number pack into one int. The assertions below show the family in
            // the upper 16 bits, the genus in the next byte and the number in the low byte, so
            // FmCONNECTION/GnREQUEST/1 equals 0x1E0B01.
            var id = new WACPClassId(ClassFamily.FmCONNECTION, ClassGenus.GnREQUEST, 1);
            Assert.Equal(0x1E0B01, (int)id);
            Assert.Equal(id, (WACPClassId)DDS_WACP_CDLL.WACPMessages.CONNECTION_Request_GETCONNLIST);
            Assert.True(id.Equals((Enum)DDS_WACP_CDLL.WACPMessages.CONNECTION_Request_GETCONNLIST));
            // 0xFFFF0102 sets the top bit, so as an int it is negative. The next asserts show that
            // CompareTo ranks ids by their unsigned value, which places it above 0x1E0B01.
            var negative = new WACPClassId(0xFFFF0102u);
            Assert.Equal((ClassFamily)0xFFFF, negative.Family);
            Assert.True(negative.AsInt < 0);
            Assert.True(id.CompareTo(new WACPClassId(0x1E0B00)) > 0);
            Assert.True(negative.CompareTo(id) > 0);
            Assert.True(id.CompareTo((object)negative) < 0);
            Assert.Equal("FmCONNECTION/GnREQUEST/1 (0x001E0B01)", id.ToString());
            // The IConvertible conversion to ushort keeps the low 16 bits, genus and number:
            // 0x1E0B01 gives 0x0B01.
            Assert.Equal((ushort)0x0B01, ((IConvertible)id).ToUInt16(null));

            // Matching on family and genus ignores the number, which prints as *. 0x1E0B07
            // matches, while 0x1E0F01 differs in the genus byte and does not.
            var genus = new ClassIdDescription(id, ClassIdDescription.MatchMode.Family | ClassIdDescription.MatchMode.Genus);
            Assert.True(genus.Matches(new WACPClassId(0x1E0B07)));
            Assert.False(genus.Matches(new WACPClassId(0x1E0F01)));
            Assert.Equal("FmCONNECTION/GnREQUEST/*", genus.ToString());
            // With All, ToString appends the message name from the WACPMessages enum. Two
            // descriptions are equal only when both id and mode match.
            var all = new ClassIdDescription(id, ClassIdDescription.MatchMode.All);
            Assert.EndsWith(" - CONNECTION_Request_GETCONNLIST", all.ToString());
            Assert.NotEqual(all, genus);
            Assert.Equal(all, new ClassIdDescription(id, ClassIdDescription.MatchMode.All));
            // None matches no id, not even one it was never compared with.
            Assert.False(ClassIdDescription.None.Matches(id));
            // An emitted assembly in the domain lists no exported types, and the scan goes on past it.
            AppDomain.CurrentDomain.DefineDynamicAssembly(new System.Reflection.AssemblyName("Emitted"), System.Reflection.Emit.AssemblyBuilderAccess.Run);
            Assert.Equal(id, Support.GetAllMessages()["CONNECTION_Request_GETCONNLIST"]);
        }

        [Fact]
        public void WorkerRunsQueuedWorkAndReplacesByKey()
        {
            // The first job blocks on the gate and holds the worker thread, so every later job is
            // still queued when the keyed ones arrive.
            using (var worker = new Worker())
            {
                var gate = new ManualResetEvent(false);
                var ran = "";
                worker.Queue(() => gate.WaitOne());
                // A job that throws still signals its handle, so WaitAll below cannot hang on it.
                WaitHandle failed = worker.Queue(() => { throw new InvalidOperationException(); });
                // Both keys are built at run time as two separate string objects that are equal by
                // value. The second job replaces the first: "a" never runs, but its handle is
                // still signalled, so ran ends as "bc".
                WaitHandle replaced = worker.Queue(() => ran += "a", "k" + 2);
                WaitHandle kept = worker.Queue(() => ran += "b", string.Concat("k", 2));
                // This overload hands the argument "c" to the Action<string> when it runs.
                WaitHandle withArgs = worker.Queue(new Action<string>(s => ran += s), "c");
                gate.Set();
                Assert.True(WaitHandle.WaitAll(new[] { failed, replaced, kept, withArgs }, 5000));
                Assert.Equal("bc", ran);

                // Jobs still queued when the worker is disposed never run, but their waiters wake.
                gate.Reset();
                worker.Queue(() => gate.WaitOne());
                WaitHandle dropped = worker.Queue(() => ran += "d");
                worker.Dispose();
                gate.Set();
                Assert.True(dropped.WaitOne(5000));
                Assert.Equal("bc", ran);
            }
        }

        [Fact]
        public void WatchDogBarksUnlessPetted()
        {
            // Pet restarts the countdown. Bark is raised and Triggered set only when a full period
            // passes without a pet, and WaitOne waits on the dog's handle.
            using (var dog = new WatchDog())
            {
                int barks = 0;
                var barked = new ManualResetEvent(false);
                dog.Bark += () => { barks++; barked.Set(); };
                dog.Start(TimeSpan.FromMilliseconds(800));
                // Four pets 200 ms apart keep every gap under the 800 ms period. After the loop
                // nothing pets, so the dog fires within about 800 ms, inside the 2000 ms wait.
                for (int i = 0; i < 4; i++) { Thread.Sleep(200); dog.Pet(); }
                Assert.False(dog.Triggered);
                Assert.True(dog.WaitOne(2000));
                Assert.True(dog.Triggered);
                Assert.True(barked.WaitOne(2000));
                // One expiry raised Bark exactly once.
                Assert.Equal(1, barks);

                dog.Reset();
                dog.Start(TimeSpan.FromMilliseconds(200));
                // Stop before the 200 ms period ends cancels the countdown, so the 400 ms wait
                // sees no signal.
                dog.Stop();
                Assert.False(dog.WaitOne(400));
                // Set signals the handle by hand, so WaitOne returns at once, yet Triggered stays
                // false. Triggered is how an expiry is told apart from a manual Set.
                dog.Set();
                Assert.True(dog.WaitOne(0));
                Assert.False(dog.Triggered);
            }
        }

        [Fact]
        public void AssemblyLoaderFindsLoadedAndFolderTypes()
        {
            // A type from an already loaded assembly comes back as is, and
            // MOIBCodeGenerator.RegisterDll comes from a DLL in the test's folder. An unknown name
            // gives null rather than throwing.
            Assert.Equal(typeof(WACPStack), AssemblyLoader.GetType("RenbeTor.IO.WACP.WACPStack"));
            Type installer = AssemblyLoader.GetType("MOIBCodeGenerator.RegisterDll");
            Assert.NotNull(installer);
            Assert.Equal("MOIBCodeGenerator", installer.Assembly.GetName().Name);
            Assert.Null(AssemblyLoader.GetType("No.Such.Type"));

            // A DLL of the folder whose dependency is missing: its other types are still found.
            var compiler = new Microsoft.CSharp.CSharpCodeProvider();
            // The Guid in the file name keeps runs from colliding on the temp file.
            string gone = Path.Combine(Path.GetTempPath(), "Gone" + Guid.NewGuid().ToString("N") + ".dll");
            string orphan = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Orphan.dll");
            // Orphan.dll goes into the base folder, where AssemblyLoader looks, and references
            // Gone.dll. Deleting Gone.dll leaves Derived unloadable, while Orphaned.Kept depends
            // on nothing that is missing.
            compiler.CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = gone }, "public class Base {}");
            compiler.CompileAssemblyFromSource(new CompilerParameters(new[] { gone }) { OutputAssembly = orphan },
                "public class Derived : Base {} namespace Orphaned { public class Kept {} }");
            File.Delete(gone);
            try
            {
                // The lookup gets past the broken DLL: an unknown name still returns null instead
                // of surfacing the load failure.
                Assert.Null(AssemblyLoader.GetType("No.Such.Type"));
                Assert.Equal("Orphaned.Kept", AssemblyLoader.GetType("Orphaned.Kept").FullName);
            }
            finally
            {
                // Removing Orphan.dll leaves the base folder as it was before the test.
                File.Delete(orphan);
            }
        }

        [Fact]
        public void ProtectedFeatureIdsAndDescriptions()
        {
            var guid = Guid.NewGuid();
            Assert.Equal(guid, new ProtectedFeatureAttribute(guid).FeatureId);
            // The string constructor parses the "B" form with braces. Without a description,
            // Description falls back to the attribute's type name.
            var byString = new ProtectedFeatureAttribute(guid.ToString("B"));
            Assert.Equal(guid, byString.FeatureId);
            Assert.Equal("ProtectedFeatureAttribute", byString.Description);
            Assert.Equal("Export", new ProtectedFeatureAttribute(guid.ToString(), "Export").Description);
            // A string that is not a Guid makes the constructor throw FormatException.
            Assert.Throws<FormatException>(() => new ProtectedFeatureAttribute("not-a-guid"));
        }

        [Fact]
        public void FeatureNeverExpiresOnlyWithoutEndOrTrial()
        {
            // NeverExpires needs both an end date of DateTime.MaxValue and no trial: adding a
            // 30-day trial, or ending today, makes it false.
            var feature = new FeatureInfo { FeatureValidityEndDate = DateTime.MaxValue };
            Assert.True(feature.NeverExpires);
            feature.TrialDuration = TimeSpan.FromDays(30);
            Assert.False(feature.NeverExpires);
            Assert.False(new FeatureInfo { FeatureValidityEndDate = DateTime.Today }.NeverExpires);
        }
    }
}
