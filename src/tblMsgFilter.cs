/*
 * A plain record linking a recipient id to an optional purpose id, with an on/off status.
 */
using System.Dynamic;

namespace Library {
    public class tblMsgFilter {
        public int id { get; set; }
        public int? msgpurpose_id { get; set; }
        public string recipient_id { get; set; }
        public bool status { get; set; }
    }
}
