/*
 * Round-trip tests for ZipCompression: string encryption with a random 32-byte key and 16-byte IV,
 * and folder compression whose extraction must rebuild every file and folder, empty ones included,
 * plus extraction of an archive that lists no folder entries.
 */
using Library.Helpers;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace Library.Tests
{
    public class ZipCompressionTests
    {
        [Fact]
        public void DecryptString_gives_back_what_EncryptString_took()
        {
            byte[] key = RandomNumberGenerator.GetBytes(32), iv = RandomNumberGenerator.GetBytes(16);
            byte[] cipher = ZipCompression.EncryptString("secret pässword", key, iv);
            // The text holds a non-ASCII character, so the round trip also checks the string
            // encoding, and the ciphertext must not read back as the plain text.
            Assert.NotEqual("secret pässword", System.Text.Encoding.UTF8.GetString(cipher));
            Assert.Equal("secret pässword", ZipCompression.DecryptString(cipher, key, iv));
        }

        [Fact]
        public void DecompressZipFile_gives_back_the_tree_that_CompressDirectory_took()
        {
            string source = Directory.CreateTempSubdirectory().FullName, target = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(source, "sub", "inner"));
            // The empty folder has no file under it, so it only reappears if its own folder entry
            // is written and extracted.
            Directory.CreateDirectory(Path.Combine(source, "empty"));
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            File.WriteAllBytes(Path.Combine(source, "sub", "inner", "data.bin"), new byte[] { 0, 1, 2, 255 });
            string zip = Path.Combine(Directory.CreateTempSubdirectory().FullName, "tree.zip");

            ZipCompression.CompressDirectory(source, zip);
            ZipCompression.DecompressZipFile(zip, target);

            // Paths are made relative and sorted so the two trees compare as plain text; the
            // expected list uses / and so matches where that is the directory separator.
            string[] Tree(string root) => Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories).Select(p => Path.GetRelativePath(root, p)).OrderBy(p => p).ToArray();
            Assert.Equal(new[] { "empty", "sub", "sub/inner", "sub/inner/data.bin", "top.txt" }, Tree(target));
            // Bytes are compared file by file, including 0 and 255 in data.bin, so any text
            // conversion of binary content would show.
            Assert.All(Tree(source).Where(p => File.Exists(Path.Combine(source, p))),
                p => Assert.Equal(File.ReadAllBytes(Path.Combine(source, p)), File.ReadAllBytes(Path.Combine(target, p))));
        }

        [Fact]
        public void DecompressZipFile_makes_the_folders_of_entries_that_have_no_folder_entry()
        {
            string zip = Path.Combine(Directory.CreateTempSubdirectory().FullName, "flat.zip"), target = Directory.CreateTempSubdirectory().FullName;
            // The archive is built by hand with only a file entry for sub/inner/a.txt and no
            // entries for sub or sub/inner.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("sub/inner/a.txt").Open()))
                writer.Write("nested");

            ZipCompression.DecompressZipFile(zip, target);

            // Reading the file back shows extraction created both absent parent folders.
            Assert.Equal("nested", File.ReadAllText(Path.Combine(target, "sub", "inner", "a.txt")));
        }
    }
}
