/*
 * Plain data holder of five settable strings for an OAuth token request.
 */
namespace Library.Models
{
    public class DORRATEC_oAuth
    {
        public string  uri { get; set; }
        public string  client_id { get; set; }
        public string  scope { get; set; }
        public string  client_secret { get; set; }
        public string  grant_type { get; set; }
    }
}
