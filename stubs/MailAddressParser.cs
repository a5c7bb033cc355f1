// Stand-in for the outside MailAddressParser that this project carried in
// Email/Implementations; it hands the address on to the framework's own parser, MailAddress.
namespace Library.Email.Implementations.ReferenceSource.System.Net.Mail
{
    static class MailAddressParser
    {
        /// <summary>
        /// Parses one address; throws FormatException when it isn't valid, an empty one included.
        /// </summary>
        public static global::System.Net.Mail.MailAddress ParseAddress(string data)
        {
            if (string.IsNullOrEmpty(data))
                throw new global::System.FormatException("The address is empty.");
            return new global::System.Net.Mail.MailAddress(data);
        }
    }
}
