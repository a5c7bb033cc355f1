/*
 * Static helpers for two separate jobs: AES encryption of strings with a caller-supplied key and
 * IV, and zipping or unzipping directory trees on disk. CompressDirectory walks a folder
 * recursively through AddFilesToArchive into a new archive, and DecompressZipFile writes entries
 * back under a target folder, skipping any that would land outside it. Both zip methods print
 * exceptions to the console instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace Library.Helpers
{
    public class ZipCompression
    {
        /// <summary>
        /// Uses the Aes.Create defaults, CBC with PKCS7 padding; key must be 16, 24 or 32 bytes and
        /// iv 16, or setting them throws. Text is written as UTF-8 and padded, so 5 ASCII
        /// characters give 16 bytes and 16 characters give 32.
        /// </summary>
        public static byte[] EncryptString(string plainText, byte[] key, byte[] iv)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;
                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            // Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // Read only after the writer and CryptoStream are disposed, because closing
                    // the CryptoStream writes the final padded block; reading earlier would lose
                    // it.
                    return msEncrypt.ToArray();
                }
            }
        }
        /// <summary>
        /// Needs the same key and IV as EncryptString; a wrong key usually fails the padding check
        /// with a CryptographicException, which reaches the caller.
        /// </summary>
        public static string DecryptString(byte[] cipherText, byte[] key, byte[] iv)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
        public static void CompressDirectory(string directoryPath, string zipFilePath)
        {
            try
            {
                // Create replaces any existing archive at that path; if an exception is caught, a
                // partly written file can be left behind.
                using (var fs = new FileStream(zipFilePath, FileMode.Create))
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    AddFilesToArchive(archive, directoryPath, "");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static void AddFilesToArchive(ZipArchive archive, string sourceDir, string archiveDir)
        {
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                var entryName = Path.Combine(archiveDir, Path.GetFileName(file));
                archive.CreateEntryFromFile(file, entryName);
            }

            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                // archiveDir already ends in '/', so Path.Combine adds no separator: folder a
                // holding b gives entries "a/", then "a/b/" and "a/b/x.txt". These explicit
                // directory entries keep empty folders in the archive.
                var subDirName = Path.Combine(archiveDir, Path.GetFileName(subDir) + "/");
                archive.CreateEntry(subDirName);
                AddFilesToArchive(archive, subDir, subDirName);
            }
        }
        public static void DecompressZipFile(string zipFilePath, string extractPath)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    // The trailing separator stops a sibling such as C:\out2 from passing as
                    // inside C:\out.
                    string rootPath = Path.GetFullPath(extractPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    foreach (var entry in archive.Entries)
                    {
                        var fullPath = Path.Combine(extractPath, entry.FullName);
                        // Entries whose names use .. or absolute paths to resolve outside the
                        // target are skipped without notice; the comparison ignores case.
                        if (!Path.GetFullPath(fullPath).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Files go to FileMode.Create, which overwrites existing files, after their
                        // parent folder is made, as an archive need not hold directory entries.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            // Directory entry
                            Directory.CreateDirectory(fullPath);
                        }
                        else
                        {
                            // File entry
                            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                            using (var stream = entry.Open())
                            using (var fileStream = new FileStream(fullPath, FileMode.Create))
                            {
                                stream.CopyTo(fileStream);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
