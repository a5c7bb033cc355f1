// Stand-in for the outside RegexUtilities e-mail check that this project carried in
// Email/Implementations; it follows the approach given in .NET's documentation.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Library.Email.Implementations
{
    static class RegexUtilities
    {
        /// <summary>
        /// True for local@domain.tld once the domain is normalised to ASCII; false on a timeout
        /// or a domain IdnMapping rejects.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            try
            {
                email = Regex.Replace(email, @"(@)(.+)$", m => m.Groups[1].Value + new IdnMapping().GetAscii(m.Groups[2].Value),
                    RegexOptions.None, TimeSpan.FromMilliseconds(200));
                return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
