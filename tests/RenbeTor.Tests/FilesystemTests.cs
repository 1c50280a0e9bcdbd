/*
 * Browses, reads, writes, renames and deletes a Device.exe child's files through WACPFolder and
 * WACPFile, checking each result against the child's files folder on disk. The test first lays out
 * top.txt, sub/deep.bin and an empty sub/empty folder. It then walks down from a root WACPFolder,
 * so each file object comes from its parent's GetChildren.
 */
using System;
using System.IO;
using System.Linq;
using RenbeTor.FileTransfer.Filesystem;
using Xunit;

namespace RenbeTor.Tests
{
    /// <summary>The device file system (RenbeTor.FileTransfer.Filesystem) through the device stand-in.</summary>
    public class FilesystemTests
    {
        static byte[] ReadAll(Stream s)
        {
            // Both helpers dispose the stream they are given, so an error raised when a stream
            // closes surfaces inside the call the test asserts on.
            using (s)
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        static void WriteAll(Stream s, byte[] data)
        {
            using (s)
                s.Write(data, 0, data.Length);
        }

        [Fact]
        public void BrowseReadWriteRenameAndDelete()
        {
            using (var conn = new Connection(""))
            {
                string files = conn.Stand.Files;
                File.WriteAllText(Path.Combine(files, "top.txt"), "abc");
                Directory.CreateDirectory(Path.Combine(files, "sub", "empty"));
                var deepBytes = new byte[1300];
                new Random(3).NextBytes(deepBytes);
                File.WriteAllBytes(Path.Combine(files, "sub", "deep.bin"), deepBytes);

                var root = new WACPFolder(conn.Device, "root");
                IFileObject[] children = root.GetChildren();
                // The assertion fixes the listing order: the file first, then the folder.
                Assert.Equal(new[] { "top.txt", "sub" }, children.Select(c => c.Name));
                var top = (WACPFile)children[0];
                var info = new FileInfo(Path.Combine(files, "top.txt"));
                Assert.Equal(3, top.Size);
                // DateTime keeps whole seconds only, so a write time of 10:15:30.750 compares as
                // 10:15:30.
                Assert.Equal(info.LastWriteTime.AddTicks(-(info.LastWriteTime.Ticks % TimeSpan.TicksPerSecond)), top.DateTime);
                Assert.Equal(2, top.StorageMedium);
                // Attributes holds the numeric FileAttributes value as a decimal string.
                Assert.Equal(new[] { ((uint)info.Attributes).ToString() }, top.Attributes);

                var sub = (WACPFolder)children[1];
                Assert.Same(root, sub.Parent);
                IFileObject[] inSub = sub.GetChildren();
                Assert.IsType<WACPFolder>(inSub[1]);
                Assert.Empty(((WACPFolder)inSub[1]).GetChildren());
                var deep = (WACPFile)inSub[0];
                // GetPath starts with an empty element for the root, then lists each folder name
                // down to the file.
                Assert.Equal(new[] { "", "sub", "deep.bin" }, deep.GetPath());

                Assert.Equal(deepBytes, ReadAll(deep.GetReadStream()));
                // Reading with an argument of 100 yields the same bytes as the default.
                Assert.Equal(deepBytes, ReadAll(deep.GetReadStream(100)));

                var written = new byte[2100];
                new Random(4).NextBytes(written);
                WriteAll(top.GetWriteStream(written.Length), written);
                Assert.Equal(written, File.ReadAllBytes(Path.Combine(files, "top.txt")));
                // A declared length of 300 replaces the file's 1300 bytes, so afterwards it holds
                // only those 300.
                WriteAll(deep.GetWriteStream(300, 64), written.Take(300).ToArray());
                Assert.Equal(written.Take(300), File.ReadAllBytes(Path.Combine(files, "sub", "deep.bin")));
                // Writing past the declared length fails with an IOException whose message
                // mentions it, and writing 30 of 50 declared bytes fails too. Neither failure
                // changes the file.
                Assert.Contains("past", Assert.Throws<IOException>(() => WriteAll(deep.GetWriteStream(2, 64), new byte[3])).Message);
                Assert.Throws<IOException>(() => WriteAll(deep.GetWriteStream(50, 64), new byte[30]));
                Assert.Equal(written.Take(300), File.ReadAllBytes(Path.Combine(files, "sub", "deep.bin")));

                int sent = 0;
                conn.Device.OutgoingMessage += (s, id, o) => { sent++; return true; };
                // Setting the current name again sends no message, while a new name renames the
                // file on the device.
                top.Name = "top.txt";
                Assert.Equal(0, sent);
                top.Name = "renamed.txt";
                Assert.Equal("renamed.txt", top.Name);
                Assert.True(File.Exists(Path.Combine(files, "renamed.txt")));
                Assert.False(File.Exists(Path.Combine(files, "top.txt")));

                top.Delete();
                Assert.False(File.Exists(Path.Combine(files, "renamed.txt")));
                // After Delete the object can no longer be used. Deleting again throws
                // InvalidOperationException, renaming throws IOException and leaves Name
                // unchanged, and reading throws IOException.
                Assert.Throws<InvalidOperationException>(() => top.Delete());
                Assert.Throws<IOException>(() => top.Name = "again.txt");
                Assert.Equal("renamed.txt", top.Name);
                Assert.Throws<IOException>(() => top.GetReadStream());
            }
        }
    }
}
