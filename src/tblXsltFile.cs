/*
 * A plain record tying an XSLT file path and its description to a purpose id.
 */
using System.Dynamic;

namespace Library {
    public class tblXsltFile {
        public int Id { get; set; }
        public int msgpurpose_id { get; set; }

        public string xsltFullPath { get; set; }

        public string description { get; set; }
    }
}
