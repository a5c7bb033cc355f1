using System.Collections.Generic;

namespace Library.Models
{
    /// <summary>
    /// The settings found for one file: its message purpose, its send targets and any error met.
    /// </summary>
    public class FileSettings
    {
        public tblMessagePurposeConfiguration msgpurpose { get; set; }
        public List<tblSend> sends { get; set; }
        public string errormsg { get; set; }
    }
}
