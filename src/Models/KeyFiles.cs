namespace Library.Models
{
    /// <summary>
    /// Key values read from a message; companycode is the Company Code of its DataContext.
    /// </summary>
    public class KeyFiles
    {
        public string companycode { get; set; }
    }
}
