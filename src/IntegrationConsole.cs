/*
 * Holds the settings of one integration run as settable properties: folder paths, log file names,
 * a retry count, credentials, a connection string and on/off switches. The constructor adds
 * nothing beyond the initializers below.
 */
namespace Library
{
    public class IntegrationConsole
    {
        public int PurposeID { get; set; }
        public string ProcessFolder { get; set; }
        public string FTPFolder { get; set; }
        public string FTPArchiveFolder { get; set; }
        public string DestinationFolder { get; set; }
        public string ToImportFolder { get; set; }
        public string SuccessFolder { get; set; }
        public string CWResponseFolder { get; set; }
        public string ErrorFolder { get; set; }
        public string ConvertedFolder { get; set; }
        public string AppPath { get; set; }
        public string LogFolder { get; set; }
        public string LogFile { get; set; }
        public string ErrorLogFile { get; set; }
        public int RetryPolicyCount { get; set; }
        /// <summary>
        /// The default connection string uses integrated Windows security, so it carries no user
        /// name or password, and callers may replace it.
        /// </summary>
        public string ConString { get; set; } = @"Data Source=sqlserver.example;Initial Catalog=eAdapterOutbound2;Integrated Security=True";

        /// <summary>
        /// executeftp starts as true and SourceType as "FOLDER" unless overwritten, while
        /// EnableFileDeletion and RetryPolicyCount start at false and 0.
        /// </summary>
        public bool executeftp { get; set; } = true;
        public bool EnableFileDeletion { get;set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string SourceType { get; set; } = "FOLDER";
        public IntegrationConsole()
        {
                    
        }

       
    }

}
