using Library.Email;
using Library.Helpers;
using Library.Models;
using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// Prints the company code of each file argument, and the four validator verdicts of each
    /// other argument taken as an e-mail address.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (File.Exists(arg))
                {
                    KeyFiles key = new XMLHelper(File.ReadAllText(arg)).UniversalTransaction();
                    Console.WriteLine(key == null
                        ? arg + ": not a Universal Interchange message with a company code"
                        : arg + ": company code " + key.companycode);
                }
                else
                {
                    Console.WriteLine(string.Format("{0}: Msdn {1}, ReferenceSource {2}, Haacked {3}, JStedfast {4}", arg,
                        EmailAddressValidator.Msdn(arg), EmailAddressValidator.ReferenceSource(arg),
                        EmailAddressValidator.Haacked(arg), EmailAddressValidator.JStedfast(arg)));
                }
            }
        }
    }
}
