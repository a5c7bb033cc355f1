/*
 * A plain counter record for one purpose: total, failed and successful message counts, plus a
 * procedure count and their names held in a single string.
 */
using System.Dynamic;

namespace Library {
    public class tblRecipientCountMsg {
        public int Id { get; set; }
        public int msgpurposeid { get; set; }
        public int totalmsgcount { get; set; }
        public int sendfail_msgcount { get; set; }
        public int sendsuccess_msgcount { get; set; }

        public int total_procedures { get; set; }

        public string procedures_name_collection { get; set; }
    }

}
