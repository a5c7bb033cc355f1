using Library.Email.Implementations;
using Library.Email.Implementations.ReferenceSource.System.Net.Mail;

namespace Library.Email
{
    /// <summary>
    /// Offers several independent address checks that can give different results for the same
    /// input.
    /// </summary>
    public static class EmailAddressValidator
    {
        /// <summary>
        /// Returns true if address is valid.
        /// </summary>
        public static bool Msdn(string address)
        {
            return RegexUtilities.IsValidEmail(address);
        }

        /// <summary>
        /// Returns true if address is valid.
        /// </summary>
        public static bool ReferenceSource(string address)
        {
            // Valid means the parser accepted the address without a FormatException; other
            // exceptions still propagate.
            try
            {
                MailAddressParser.ParseAddress(address);
                return true;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if address is valid.
        /// </summary>
        public static bool Haacked(string address)
        {
            return HaackedRegex.Regex.IsMatch(address);
        }

        /// <summary>
        /// Returns true if address is valid.
        /// </summary>
        public static bool JStedfast(string address)
        {
            // Top-level-only domains are rejected and non-ASCII international addresses are
            // accepted.
            return JStedfastValidator.Validate(address, allowTopLevelDomains: false, allowInternational: true);
        }
        
    }
}
