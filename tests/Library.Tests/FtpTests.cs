/*
 * Exercises FluentFTPClient end to end against live FTP and SFTP servers: each test connects and
 * moves one uniquely named file through upload, listing, download, rename and delete, and the FTP
 * test also round-trips a folder of two files. Names carry a fresh Guid so runs sharing a server
 * do not clash, and each test deletes what it created.
 */
using FluentFTP;
using Library.FTP;
using Serilog;
using Serilog.Core;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Library.Tests
{
    /// <summary>
    /// Runs against the FTP and SFTP servers that tests/run starts on 127.0.0.1; it passes their
    /// ports and the test user in FTP_PORT, SFTP_PORT, TEST_FTP_USER and TEST_FTP_PASSWORD.
    /// </summary>
    public class FtpTests
    {
        static readonly Logger Log = new LoggerConfiguration().CreateLogger();
        static readonly string User = Environment.GetEnvironmentVariable("TEST_FTP_USER");
        static readonly string Password = Environment.GetEnvironmentVariable("TEST_FTP_PASSWORD");
        /// <summary>
        /// An unset variable parses as 0 instead of int.Parse throwing on null.
        /// </summary>
        static int Port(string name) => int.Parse(Environment.GetEnvironmentVariable(name) ?? "0");

        [Fact]
        public void Ftp_uploads_lists_downloads_moves_and_deletes()
        {
            using var ftp = new FluentFTPClient(Log, "127.0.0.1", User, Password);
            Assert.True(ftp.Connect(FtpEncryptionMode.None, Port("FTP_PORT")));
            string local = Directory.CreateTempSubdirectory().FullName, name = "up-" + Guid.NewGuid() + ".txt";
            File.WriteAllText(Path.Combine(local, "up.txt"), "hello ftp");

            // An empty remote folder plus a file name is expected to land the file in the root,
            // where the listing of "/" then finds it.
            Assert.True(ftp.UploadFile(Path.Combine(local, "up.txt"), "", name));
            // 9 is the byte length of "hello ftp"; WriteAllText writes UTF-8 without a byte order
            // mark, so ASCII text adds no extra bytes.
            Assert.Equal(9, ftp.GetFtpFileInfos("/").Single(f => f.Name == name).Length);
            Assert.True(ftp.DownloadFile(Path.Combine(local, "down.txt"), "", name));
            Assert.Equal("hello ftp", File.ReadAllText(Path.Combine(local, "down.txt")));
            // MoveFile takes the full source path but a folder plus new name for the target; the
            // listing check then expects only the renamed file among entries ending with this
            // run's name, which proves the old name is gone.
            Assert.True(ftp.MoveFile("/" + name, "", "moved-" + name));
            Assert.Equal(new[] { "moved-" + name }, ftp.GetFtpFileInfos("/").Select(f => f.Name).Where(n => n.EndsWith(name)));

            string folder = Path.Combine(local, "folder"), back = Path.Combine(local, "back"), remote = "/dir-" + Guid.NewGuid();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "one.txt"), "one");
            File.WriteAllText(Path.Combine(folder, "two.txt"), "two");
            // The remote folder is new and the local back folder does not exist yet, so both
            // transfers are expected to create their target folder.
            Assert.True(ftp.UploadDirectory(folder, remote));
            Assert.True(ftp.DownloadDirectory(back, remote));
            Assert.Equal("one", File.ReadAllText(Path.Combine(back, "one.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(back, "two.txt")));

            Assert.True(ftp.DeleteFile("/moved-" + name));
            Assert.True(ftp.DeleteDirectory(remote));
            // Only the file is covered by this listing check, since the folder's name does not end
            // with name; DeleteDirectory is checked by its return value alone.
            Assert.DoesNotContain(ftp.GetFtpFileInfos("/"), f => f.Name.EndsWith(name));
        }

        [Fact]
        public void Ftp_connect_with_a_wrong_password_returns_false()
        {
            // A wrong password is expected to make Connect return false rather than throw.
            using var ftp = new FluentFTPClient(Log, "127.0.0.1", User, "wrong-" + Password);
            Assert.False(ftp.Connect(FtpEncryptionMode.None, Port("FTP_PORT")));
        }

        [Fact]
        public void Sftp_uploads_lists_downloads_moves_and_deletes()
        {
            // For SFTP the protocol name and port go to the constructor, and ConnectSFTP takes no
            // arguments.
            using var sftp = new FluentFTPClient(Log, "127.0.0.1", User, Password, "SFTP", Port("SFTP_PORT"));
            Assert.True(sftp.ConnectSFTP());
            string local = Directory.CreateTempSubdirectory().FullName, name = "s-" + Guid.NewGuid() + ".txt";
            File.WriteAllText(Path.Combine(local, "up.txt"), "hello sftp");

            // Remote paths are relative to the login folder "."; a second upload of the same name
            // is expected to return false rather than overwrite.
            Assert.True(sftp.SUploadFile(Path.Combine(local, "up.txt"), ".", name));
            Assert.False(sftp.SUploadFile(Path.Combine(local, "up.txt"), ".", name));
            // 10 is the byte length of "hello sftp"; the folder listing and the single-file lookup
            // must agree on it.
            Assert.Equal(10, sftp.GetSFtpFileInfos(".").Single(f => f.Name == name).Length);
            Assert.Equal(10, sftp.GetFtpFileInfo("./" + name).Length);

            string target = Path.Combine(local, "down.txt");
            // The local target already holds longer text, so the exact-content assert shows the
            // download replaces the file instead of writing over its start and leaving the old
            // tail.
            File.WriteAllText(target, "OLD CONTENT THAT IS LONGER THAN NEW");
            Assert.True(sftp.SDownloadFile(target, "./" + name));
            Assert.Equal("hello sftp", File.ReadAllText(target));

            Assert.True(sftp.SMoveFile("./" + name, ".", "m-" + name));
            Assert.True(sftp.SDeleteFile("./m-" + name));
            // A second delete of the same file is expected to return false.
            Assert.False(sftp.SDeleteFile("./m-" + name));
        }
    }
}
