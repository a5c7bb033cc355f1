using System.Collections.Generic;
using System.Net.Mail;

namespace Library.Email
{
    /// <summary>
    /// Sends mail messages, to one address or to a list, with or without an attached file.
    /// </summary>
    public interface IEmailProvider
    {
        void Send(MailMessage message);
        void Send(string to, string from, string subject, string body = "", bool isHtml = true);
        void Send(List<string> to, string from, string subject, string body = "", bool isHtml = true);
        void Send(List<string> to, string from, string subject, string filename, string body = "", bool isHtml = true);
        void Send(string to, string from, string subject, string filename, string body = "", bool isHtml = true);
    }
}
