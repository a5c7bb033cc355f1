/*
 * Holds an XML string and pulls identifying values out of it. UniversalTransaction returns a new
 * KeyFiles only when the document has a /UniversalInterchange/Body element and a company code node
 * under TransactionInfo/DataContext/Company/Code; it then turns the whole XML into JSON and
 * deserializes it into the interchange model to read that code. In every other case it returns
 * null, and it never fills the key property.
 */
using Library.Models;
using Library.Models.XMLModel.UniversalInterChange.UniversalTransaction;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Library.Helpers
{
    public class XMLHelper
    {
        public string _xml { get; set; }
        public KeyFiles key { get; set; } = new KeyFiles();
        public XMLHelper(string xml)
        {
            _xml = xml;
        }
        public void SetKey()
        {
            string xml = _xml.StringRemoveAllNamespaces();
        }
        public KeyFiles UniversalTransaction()
        {
            KeyFiles keys = null;
            XmlNode xn = null;
            if (isUniversalInterchangeFormat())
            {
                xn = _xml.XMLGetNode("/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/Company/Code");
                if (xn != null)
                {
                    string temp_xml = _xml.XMLToJson();
                    Universalinterchange ui = JsonConvert.DeserializeObject<Universalinterchange>(temp_xml);
                    keys = new KeyFiles();
                    keys.companycode = ui.Body.UniversalTransaction.TransactionInfo.DataContext.Company.Code;
                }
                xn = _xml.XMLGetNode("/UniversalInterchange/Body/UniversalTransaction/TransactionInfo/DataContext/Company/Code");
                if (xn != null)
                {

                }
            }
            else
            {

            }
            return keys;
        }
        private bool isUniversalInterchangeFormat()
        {
            // A present Body node is the only test for the interchange format.
            return _xml.XMLGetNode("/UniversalInterchange/Body") != null;
        }
    }
}
