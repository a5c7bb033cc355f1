/*
 * Wraps two separate remote-file clients in one object: a FluentFTP FtpClient for plain FTP and
 * FTPS, and an SSH.NET SftpClient for SFTP, both built from credentials stored by the constructor.
 * Connect and Connect(mode, port) create the FTP client and ConnectSFTP the SFTP one, each
 * disposing any earlier instance first. The S-prefixed operations, GetFtpFileInfo and
 * GetSFtpFileInfos use the SFTP client and the rest use the FTP client, so the matching connect
 * must run first. Most operations log progress and return false on any exception; the three
 * listing methods have no such guard. Dispose releases whichever clients exist.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Library.FTP
{
    public class FluentFTPClient : IDisposable
    {
        /// <summary>
        /// Used without null checks throughout, so a logger must be supplied.
        /// </summary>
        private Serilog.Core.Logger log = null;
        private string _logPath = null;
        public string LogPath { get { return _logPath; } }
        /// <summary>
        /// Null until a Connect overload runs, so FTP operations called earlier hit null inside
        /// their try and return false.
        /// </summary>
        private FluentFTP.FtpClient client = null;
        private FluentFTPClient.FtpCredentials FtpCredential = null;
        /// <summary>
        /// Null until ConnectSFTP runs; the S-prefixed operations depend on it the same way.
        /// </summary>
        private SftpClient Sclient = null;
        private bool _disposed = false;
        
        /// <summary>
        /// port is only passed on by ConnectSFTP; neither FTP connect reads it, and its default 22
        /// is the usual SFTP port.
        /// </summary>
        public FluentFTPClient(Serilog.Core.Logger _log,string uri, string username, string password, string type = "FTP", int port = 22)
        {
            log = _log;
            string logfolder = "D:\\eAdaptorOutboundService\\Logs\\FTP".isDirectoryExist();
            // The file name is type followed by the UTC date as yyyyMMdd and .log, so each type
            // gets one name per UTC day; the path is only exposed through LogPath.
            _logPath = Path.Combine(logfolder,  type + DateTime.UtcNow.ToString("yyyyMMdd") + ".log");
            FtpCredential = new FtpCredentials
            {
                Uri = uri,
                Username = username,
                password = password,
                port = port
            };
        }
        ~FluentFTPClient()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Returns at once on a second call. The finalizer path only sets the flag and leaves the
        /// clients to their own finalizers; the managed path disposes and nulls both, so later
        /// operations hit null and return false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                // Free any other managed objects here.
                if (client != null)
                {
                    client.Dispose();
                    client = null;
                }
                if(Sclient!=null)
                {
                    Sclient.Dispose();
                    Sclient = null;
                }
            }
            _disposed = true;
        }

        public bool Connect()
        {
            try
            {
                log.Information("Attempt Ftp Connection");
                // Disposes any earlier client so reconnecting does not leave the previous
                // connection open.
                client?.Dispose();
                // No port is given, so FluentFTP picks its default.
                client = new FluentFTP.FtpClient(FtpCredential.Uri, FtpCredential.Username, FtpCredential.password);
                log.Information("Attempt Ftp Connection 2");
                // 60000 ms is a 60-second connect timeout; the other Connect overload keeps the
                // library default.
                client.Config.ConnectTimeout = 60000;
                client.Connect();
                log.Information("Ftp Connection Success.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error( ex.Message,ex);
                return false;
            }
        }
        /// <param name="EncryptionMode">
        /// None = 0, 
        ///Implicit = 1,  FTPS 990
        ///Explicit = 2 FTPS 21
        /// </param>
        public bool Connect(FluentFTP.FtpEncryptionMode EncryptionMode,int port = 21)
        {
            try
            {
                // Implicit FTPS always goes to 990 whatever port is passed; None and Explicit use
                // the given port. For example Connect(Explicit) uses 21 and Connect(Implicit,
                // 2121) uses 990.
                port = EncryptionMode == FluentFTP.FtpEncryptionMode.Implicit ? 990 : port;
                log.Information("Attempt Ftp Connection");
                client?.Dispose();
                client = new FluentFTP.FtpClient(FtpCredential.Uri, FtpCredential.Username, FtpCredential.password, port);
                log.Information("Attempt Ftp Connection 2");
                client.Config.EncryptionMode = EncryptionMode;
                client.Connect();
                log.Information("Ftp Connection Success.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return false;
            }
        }
        public bool ConnectSFTP()
        {
            try
            {
                log.Information("Attempt SFtp Connection");
                log.Information("SFTP Host: " + FtpCredential.Uri);
                log.Information($"Port: {FtpCredential.port}");
                log.Information("Username: " + FtpCredential.Username);

                Sclient?.Dispose();
                // Uses the port stored by the constructor, 22 unless another was given.
                Sclient = new SftpClient(FtpCredential.Uri, FtpCredential.port, FtpCredential.Username, FtpCredential.password);
                Sclient.BufferSize = 1024; // bypass Payload error large files
                Sclient.Connect();

                log.Information("SFtp Connection Success.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool UploadFile(string filename, string ftpfolder, string ftpfilename)
        {
            try
            {
                log.Information("Uploading " + ftpfilename + " to " + ftpfolder + "/" + ftpfilename + ".");
                // The remote path is folder + "/" + name, so "/in" and "a.txt" give "/in/a.txt";
                // Overwrite replaces an existing remote file.
                client.UploadFile(filename, ftpfolder + "/" + ftpfilename, FluentFTP.FtpRemoteExists.Overwrite);
                log.Information("File Upload Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool SUploadFile(string filename, string ftpfolder, string ftpfilename,bool isoverride = false)
        {
            try
            {
                log.Information("Uploading " + ftpfilename + " to " + ftpfolder + "/" + ftpfilename + ".");
                using (Stream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    // With isoverride false SSH.NET opens the remote file as new only, so an
                    // existing file throws and the method returns false. The callback logs the
                    // running count of bytes sent after each chunk.
                    Sclient.UploadFile(fileStream, ftpfolder + "/" + ftpfilename, isoverride,ftpLog =>log.Information(ftpLog.ToString()));
                }
                log.Information("File Upload Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool DownloadFile(string filename, string ftpfolder, string ftpfilename)
        {
            try
            {
                log.Information("Download " + ftpfilename + " to " + ftpfolder + "/" + ftpfilename + ".");
                // Resume keeps an existing local file and fetches only the bytes past its current
                // length instead of starting over.
                client.DownloadFile(filename, ftpfolder + "/" + ftpfilename, FluentFTP.FtpLocalExists.Resume);
                log.Information("File Download Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        /// <summary>
        /// Unlike DownloadFile, the remote side is a single full path rather than folder and name.
        /// </summary>
        public bool SDownloadFile(string filename, string FTPfilename)
        {
            try
            {
                log.Information("Download " + FTPfilename + " to " + filename + ".");
                // Create truncates, so an existing local file ends up holding only the remote bytes.
                using (Stream fileStream = File.Create(filename))
                {
                    // The callback logs the running count of bytes received.
                    Sclient.DownloadFile(FTPfilename, fileStream, ftpLog => log.Information(ftpLog.ToString()));
                }
                log.Information("File Download Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool MoveFile(string sourcefile, string destinationfolder, string filename)
        {
            try
            {
                log.Information("Move File " + sourcefile + " to " + destinationfolder + "/" + filename + ".");
                // Overwrite replaces a file already at the destination path.
                client.MoveFile(sourcefile, destinationfolder + "/" + filename, FluentFTP.FtpRemoteExists.Overwrite);
                log.Information("Move File Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return false;
            }
        }
        public bool SMoveFile(string sourcefile, string destinationfolder, string filename)
        {
            try
            {
                log.Information("Move File " + sourcefile + " to " + destinationfolder + "/" + filename + ".");
                // An SFTP rename with no overwrite option; what happens when the target already
                // exists is up to the server.
                Sclient.RenameFile(sourcefile,destinationfolder + "/" + filename);
                log.Information("Move File Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool UploadDirectory(string localFolder, string ftpfolder)
        {
            try
            {
                log.Information("Upload Directory " + localFolder + " to " + ftpfolder + ".");
                // Update sends files missing on the server and never deletes remote extras; Skip
                // leaves any file already on the server untouched.
                client.UploadDirectory(localFolder, ftpfolder, FluentFTP.FtpFolderSyncMode.Update, FluentFTP.FtpRemoteExists.Skip);
                log.Information("Upload Directory Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool DownloadDirectory(string localFolder, string ftpfolder)
        {
            try
            {
                log.Information("Download Directory " + localFolder + " to " + ftpfolder + ".");
                // Mirror of UploadDirectory: new files are fetched, existing local files are
                // skipped and nothing local is deleted.
                client.DownloadDirectory(localFolder, ftpfolder, FluentFTP.FtpFolderSyncMode.Update, FluentFTP.FtpLocalExists.Skip);
                log.Information("Download Directory Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return false;
            }
        }
        public bool DeleteDirectory(string ftpfolder)
        {
            try
            {
                log.Information("Delete Directory " + ftpfolder + ".");
                // FluentFTP removes the directory together with everything inside it.
                client.DeleteDirectory(ftpfolder);
                log.Information("Delete Directory Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool DeleteFile(string ftpfile)
        {
            try
            {
                log.Information("Delete FTP File " + ftpfile + ".");
                client.DeleteFile(ftpfile);
                log.Information("Delete FTP File Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message,ex);
                return false;
            }
        }
        public bool SDeleteFile(string ftpfile)
        {
            try
            {
                log.Information("Delete FTP File " + ftpfile + ".");
                Sclient.DeleteFile(ftpfile);
                log.Information("Delete FTP File Complete.");
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                return false;
            }
        }
        /// <summary>
        /// No try/catch: a null client or a server error throws to the caller. Only files are
        /// returned; directories only reach the console, links are skipped and other object types
        /// fall through the switch. Each file costs three more server calls (size, modified time,
        /// chmod) and each directory one, all just for console output.
        /// </summary>
        public List<FtpFileInfo> GetFtpFileInfos(string path = "/")
        {
            List<FtpFileInfo> fileList = new List<FtpFileInfo>();
            foreach (FluentFTP.FtpListItem item in client.GetListing(path))
            {
                switch (item.Type)
                {
                    case FluentFTP.FtpObjectType.Directory:
                        // get details of a directory 
                        Console.WriteLine("Directory!  " + item.FullName);
                        Console.WriteLine("Modified date:  " + client.GetModifiedTime(item.FullName));
                        break;

                    case FluentFTP.FtpObjectType.File:
                        // LastWriteTime comes from the listing's modified value, and Length from
                        // its size.
                        fileList.Add(new FtpFileInfo()
                        {
                            FullName = item.FullName,
                            LastWriteTime = item.RawModified,
                            Length = item.Size,
                            Name = item.Name
                        });
                        // get the file size
                        Console.WriteLine("File!  " + item.FullName);
                        Console.WriteLine("File size:  " + client.GetFileSize(item.FullName));
                        // get the modified date
                        Console.WriteLine("Modified date:  " + client.GetModifiedTime(item.FullName));
                        // get the chmod value
                        Console.WriteLine("Chmod:  " + client.GetChmod(item.FullName));
                        break;
                    case FluentFTP.FtpObjectType.Link:
                        // ignore symlinks
                        break;
                }
            }
            return fileList;
        }
        /// <summary>
        /// Works through the SFTP client, so ConnectSFTP must have run; a missing remote file or
        /// null client throws to the caller.
        /// </summary>
        public FtpFileInfo GetFtpFileInfo(string filename)
        {
            SftpFileAttributes fi = Sclient.GetAttributes(filename);
            FtpFileInfo ffi = new FtpFileInfo()
            {
                FullName = filename,
                LastWriteTime = fi.LastWriteTime,
                Length = fi.Size,
                Name = "" //could not get filename in Sclient
            };
            return ffi;
        }
        public List<FtpFileInfo> GetSFtpFileInfos(string path = "/")
        {
            List<FtpFileInfo> fileList = new List<FtpFileInfo>();
            // The listing includes the "." and ".." entries; being directories they only go to the
            // console, so the result holds non-directory entries only.
            foreach (SftpFile item in Sclient.ListDirectory(path))
            {
                if (item.IsDirectory)
                {
                    // get details of a directory 
                    Console.WriteLine("Directory!  " + item.FullName);
                    Console.WriteLine("Modified date:  " + Sclient.GetLastWriteTime(item.FullName));
                    
                }
                else
                {
                    fileList.Add(new FtpFileInfo()
                    {
                        FullName = item.FullName,
                        LastWriteTime = item.LastWriteTime,
                        Length = item.Length,
                        Name = item.Name
                    });
                    // get the file size
                    Console.WriteLine("File!  " + item.FullName);
                    Console.WriteLine("File size:  " + item.Length);
                    // get the modified date
                    Console.WriteLine("Modified date:  " + item.LastWriteTime);
                }
            }
            return fileList;
        }
        /// <summary>
        /// Setters are internal, so only code in this assembly fills instances and other callers
        /// can only read them.
        /// </summary>
        public sealed class FtpFileInfo
        {
            public string FullName { get; internal set; }
            public DateTime LastWriteTime { get; internal set; }
            public long Length { get; internal set; }
            public string Name { get; internal set; }
        }
        /// <summary>
        /// Filled once by the constructor and read by every connect method.
        /// </summary>
        public sealed class FtpCredentials
        {
            public string Uri { get; internal set; }
            public string Username { get; internal set; }
            public string password { get; internal set; }
            public int port { get; internal set; }
        }
    }
}
