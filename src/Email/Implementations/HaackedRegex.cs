/*
 * Holds one shared case-insensitive regex that must match the whole string: local part, @, dotted
 * domain.
 */
using System.Text.RegularExpressions;

namespace Library.Email.Implementations
{
    static class HaackedRegex
    {
        public static readonly Regex Regex = new Regex(@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|"
            + @"([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)"
            + @"@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase);
        
    }
}
