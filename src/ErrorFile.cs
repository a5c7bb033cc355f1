using Library.Models;

namespace Library
{
    /// <summary>
    /// A file that is pending or failed, with the settings found for it (null when none were).
    /// </summary>
    public class ErrorFile
    {
        public string filename { get; set; }
        public FileSettings model { get; set; }
    }
}
