using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Library
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lower-case copy of the string; null gives an empty string.
        /// </summary>
        public static string ToSafeLowerString(this string value)
        {
            return value == null ? string.Empty : value.ToLower();
        }

        /// <summary>
        /// Makes sure the folder exists, creating it when missing, and returns the same path.
        /// </summary>
        public static string isDirectoryExist(this string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The same XML with every namespace declaration and prefix removed.
        /// </summary>
        public static string StringRemoveAllNamespaces(this string xml)
        {
            XElement root = XElement.Parse(xml);
            foreach (XElement element in root.DescendantsAndSelf())
            {
                element.Name = element.Name.LocalName;
                element.ReplaceAttributes(element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)));
            }
            return root.ToString();
        }

        /// <summary>
        /// The node that xpath selects in the namespace-free XML, or null when none does.
        /// </summary>
        public static XmlNode XMLGetNode(this string xml, string xpath)
        {
            return LoadWithoutNamespaces(xml).SelectSingleNode(xpath);
        }

        /// <summary>
        /// JSON of the namespace-free XML without its root element, so the root's children are
        /// the top-level properties.
        /// </summary>
        public static string XMLToJson(this string xml)
        {
            return JsonConvert.SerializeXmlNode(LoadWithoutNamespaces(xml).DocumentElement, Newtonsoft.Json.Formatting.None, true);
        }

        private static XmlDocument LoadWithoutNamespaces(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml.StringRemoveAllNamespaces());
            return doc;
        }
    }
}
