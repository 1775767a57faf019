/*
 * Checks MLFileInfo and MLDirectoryInfo against real files in a new temporary folder. The
 * constructor builds the folder with one empty subfolder, a text file and a 1234-byte file, and
 * Dispose deletes it again. Each test reads that tree through the wrapper types, and the file test
 * also creates and deletes files through them.
 */
using System;
using System.IO;
using System.Linq;
using Brabefen.Interop;
using Xunit;

namespace Brabefen.Tests.Core
{
    public class InteropTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder named after a new GUID in "N" format (32 hex digits,
        /// no hyphens), so tests that run at the same time never share files.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "mlinterop-" + Guid.NewGuid().ToString("N"));

        public InteropTests()
        {
            Directory.CreateDirectory(Path.Combine(m_root, "docs"));
            File.WriteAllText(Path.Combine(m_root, "readme.txt"), "hello");
            // The 1234 zero bytes give the length that the listing test expects for data.bin.
            File.WriteAllBytes(Path.Combine(m_root, "data.bin"), new byte[1234]);
        }

        public void Dispose()
        {
            // Recursive delete is needed because the folder still holds files and the docs
            // subfolder; a non-recursive Directory.Delete throws IOException on a folder that is
            // not empty.
            Directory.Delete(m_root, true);
        }

        [Fact]
        public void DirectoryInfoListsTheFilesAndFoldersOfAFolder()
        {
            MLDirectoryInfo dir = new MLDirectoryInfo(m_root);
            Assert.True(dir.Exists);

            // The names are sorted because the listing order is not relied on: "data.bin" sorts
            // before "readme.txt", so files[0] is the 1234-byte file and files[1] is the text
            // file.
            MLFileInfo[] files = dir.GetFiles().OrderBy(f => f.Name).ToArray();
            Assert.Equal(new[] { "data.bin", "readme.txt" }, files.Select(f => f.Name).ToArray());
            Assert.Equal(1234, files[0].Length);
            Assert.Equal(".txt", files[1].Extension);
            // m_root comes from Path.Combine with no trailing separator, so this also checks that
            // the parent's FullName has none.
            Assert.Equal(m_root, files[1].Directory.FullName);

            MLDirectoryInfo[] dirs = dir.GetDirectories();
            Assert.Single(dirs);
            Assert.Equal("docs", dirs[0].Name);
            Assert.Empty(dirs[0].GetFiles());
        }

        [Fact]
        public void FileInfoCreatesOpensAndDeletesItsFile()
        {
            MLFileInfo missing = new MLFileInfo(Path.Combine(m_root, "docs", "new.txt"));
            Assert.False(missing.Exists);
            // A file that does not exist reports length 0 here, where System.IO.FileInfo.Length
            // would throw FileNotFoundException.
            Assert.Equal(0, missing.Length);

            using (FileStream stream = missing.CreateAndOpen())
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            // The checks use a fresh instance on the same path, so they do not depend on whether
            // the first instance refreshes its state after the write.
            MLFileInfo created = new MLFileInfo(missing.FullName);
            Assert.True(created.Exists);
            Assert.Equal(3, created.Length);
            using (FileStream stream = created.Open())
                Assert.Equal(3, stream.Length);

            created.Delete();
            Assert.False(new MLFileInfo(missing.FullName).Exists);

            // A file of 3 GB (sparse, so it takes no room) has its full length.
            using (FileStream stream = File.Create(Path.Combine(m_root, "big.bin")))
                stream.SetLength(3L << 30);
            // 3L << 30 is 3,221,225,472, which is above int.MaxValue (2,147,483,647), so the
            // length has to come through as a long without being cut.
            Assert.Equal(3L << 30, new MLFileInfo(Path.Combine(m_root, "big.bin")).Length);
        }
    }
}
