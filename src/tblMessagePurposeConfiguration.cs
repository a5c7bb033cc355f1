/*
 * A plain record describing one message purpose, with its recipient, integration type and active
 * flag, plus a procedure id and user id that may be absent.
 */
using System.Dynamic;

namespace Library
{
    public class tblMessagePurposeConfiguration
    {

        public int Id { get; set; }
        public int? ProcedureId { get; set; }
        public string RecipientId { get; set; }
        public string MessagePurpose { get; set; }
        public bool IsActive { get; set; }
        public string IntegrationType { get; set; }
        public string xml_recipient_id { get; set; }

        public long? zalveria_user_id { get; set; }
    }
}
