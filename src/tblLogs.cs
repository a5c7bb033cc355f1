/*
 * A plain data record pairing a log file name with a purpose id and a timestamp.
 */
using System;
using System.Dynamic;

namespace Library {
    public class tblLogs {
        public long Id { get; set; }
        public string logfile { get; set; }
        public int msgpurpose_id { get; set; }
        public DateTime datestamp { get; set; }
    }
}
