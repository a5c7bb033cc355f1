// Stand-in for the outside JStedfast e-mail validator that this project carried in
// Email/Implementations: an RFC 5321 check of one address.
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Library.Email.Implementations
{
    static class JStedfastValidator
    {
        const string AtomSpecials = "!#$%&'*+-/=?^_`{|}~";

        /// <summary>
        /// True when address is local@domain with a dot-atom or quoted local part and a host name
        /// or address literal domain.
        /// </summary>
        public static bool Validate(string email, bool allowTopLevelDomains = false, bool allowInternational = false)
        {
            if (string.IsNullOrEmpty(email) || email.Length > 254)
                return false;
            if (!allowInternational && email.Any(c => c > 127))
                return false;
            int at = email.LastIndexOf('@');
            if (at < 1 || at > 64 || at == email.Length - 1)
                return false;
            string local = email.Substring(0, at);
            string domain = email.Substring(at + 1);
            return IsLocalPart(local) && (IsAddressLiteral(domain) || IsHostName(domain, allowTopLevelDomains));
        }

        static bool IsLocalPart(string local)
        {
            if (local.Length >= 2 && local[0] == '"' && local[local.Length - 1] == '"')
            {
                string inner = local.Substring(1, local.Length - 2);
                for (int i = 0; i < inner.Length; i++)
                {
                    char c = inner[i];
                    if (c == '\\')
                    {
                        if (++i == inner.Length || inner[i] < 32 || inner[i] == 127)
                            return false;
                    }
                    else if (c == '"' || c < 32 || c == 127)
                        return false;
                }
                return true;
            }
            return local.Split('.').All(atom => atom.Length > 0 && atom.All(c => c > 127 || char.IsAsciiLetterOrDigit(c) || AtomSpecials.IndexOf(c) >= 0));
        }

        static bool IsAddressLiteral(string domain)
        {
            if (domain.Length < 3 || domain[0] != '[' || domain[domain.Length - 1] != ']')
                return false;
            string literal = domain.Substring(1, domain.Length - 2);
            IPAddress address;
            if (literal.StartsWith("IPv6:"))
                return IPAddress.TryParse(literal.Substring(5), out address) && address.AddressFamily == AddressFamily.InterNetworkV6;
            return literal.Split('.').Length == 4 && literal.All(c => c == '.' || char.IsAsciiDigit(c))
                && IPAddress.TryParse(literal, out address) && address.AddressFamily == AddressFamily.InterNetwork;
        }

        static bool IsHostName(string domain, bool allowTopLevelDomains)
        {
            string[] labels = domain.Split('.');
            if (labels.Length < 2 && !allowTopLevelDomains)
                return false;
            return labels.All(label => label.Length > 0 && label.Length <= 63 && label[0] != '-' && label[label.Length - 1] != '-'
                && label.All(c => c > 127 || char.IsAsciiLetterOrDigit(c) || c == '-'));
        }
    }
}
