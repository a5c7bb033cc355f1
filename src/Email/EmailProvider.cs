/*
 * Sends mail through one SmtpClient that each constructor sets up once: library defaults, a host
 * with optional port using credentials and SSL, or a pickup directory where messages are written
 * as files. Each string-based Send overload builds a MailMessage and hands it to
 * Send(MailMessage), the one place that checks state and calls the client. Send(MailMessage) logs
 * SMTP failures instead of throwing them, and the two attachment overloads also log their own
 * build errors, so their callers see no exception. Dispose releases the client once, after which
 * Send(MailMessage) throws ObjectDisposedException.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace Library.Email
{
    public class EmailProvider : IEmailProvider, IDisposable
    {
        private readonly SmtpClient smtpClient = null;
        /// <summary>
        /// Null when built with the parameterless constructor; every use here goes through ?. so
        /// logging is then just skipped.
        /// </summary>
        private Serilog.Core.Logger log = null;
        /// <summary>
        /// Set once by Dispose(true) and checked by Send(MailMessage) before any other validation.
        /// </summary>
        private bool disposed = false;

        public EmailProvider()
        {
            smtpClient = new SmtpClient();
        }

        public EmailProvider(string smtpAddress, int portNumber, string userName, string password,Serilog.Core.Logger _log)
        {
            log = _log;
            // EnableSsl makes SmtpClient negotiate TLS on the connection; a server that refuses it
            // makes each send fail, which is then only logged.
            smtpClient = new SmtpClient(smtpAddress, portNumber)
            {
                Credentials = new NetworkCredential(userName, password),
                EnableSsl = true
            };
        }
        public EmailProvider(string smtpAddress, string userName, string password, Serilog.Core.Logger _log)//network
        {
            log = _log;
            // Same setup as the port constructor, but the port is left to SmtpClient's default.
            smtpClient = new SmtpClient(smtpAddress)
            {
                Credentials = new NetworkCredential(userName, password),
                EnableSsl = true
            };
        }
        public EmailProvider(string smtpAddress, string PickupDirectoryLocation, Serilog.Core.Logger _log)//pickup
        {
            log = _log;
            // Messages are written as files into the given directory rather than sent over the
            // network, so no credentials are set.
            smtpClient = new SmtpClient()
            {
                DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
                PickupDirectoryLocation = PickupDirectoryLocation
            };
        }

        public void Send(MailMessage message)
        {
            if (disposed)
                throw new ObjectDisposedException("Email Provider not able to send email after dispose");

            // These checks sit outside the try, so their exceptions reach the caller while
            // failures from the client itself do not.
            if (message == null)
                throw new ArgumentNullException("Email message argument can't be null");

            if (message.To == null || !message.To.Any())
                throw new Exception("Recipients are not specified");

            try
            {
                // Errors here, for example an unreachable host or rejected credentials, are logged
                // and swallowed, so the caller cannot tell a failed send from a successful one.
                smtpClient.Send(message);
            }
            catch (Exception ex)
            {
                log?.Error(ex, "Unable to send email. send public child");
            }
        }

        public void Send( string to, string from, string subject, string body = "", bool isHtml = true)
        {
            // Throws only when both are empty; an empty to with a subject goes on to new
            // MailAddress(""), which throws ArgumentException to the caller.
            if (string.IsNullOrEmpty(to) && string.IsNullOrEmpty(subject))
                throw new Exception("Recipient or subject can't be null or empty");

            MailMessage message = new MailMessage();
            MailAddress toMailAddress = new MailAddress(to);
            message.From = new MailAddress(from);
            message.To.Add(toMailAddress);
            message.Subject = subject;
            message.Body = body;
            message.IsBodyHtml = isHtml;
            
            Send(message);
        }
        /// <summary>
        /// send to multiple address
        /// </summary>
        public void Send(List<string> to, string from, string subject, string body = "",  bool isHtml = true)
        {
            // A null list throws NullReferenceException here. With an empty list and a subject the
            // message gets no recipients, so Send(MailMessage) throws "Recipients are not
            // specified" to the caller.
            if (to.Count == 0 && string.IsNullOrEmpty(subject))
                throw new Exception("Recipient or subject can't be null or empty");

            MailMessage message = new MailMessage();
            message.From = new MailAddress(from);
            // Each address is parsed on its own; one malformed entry throws FormatException and
            // nothing is sent.
            foreach (string _to in to)
                message.To.Add(new MailAddress(_to));
            message.Subject = subject;
            message.Body = body;
            message.IsBodyHtml = isHtml;
            Send(message);
        }
        public void Send(List<string> to, string from, string subject, string filename, string body = "", bool isHtml = true)
        {
            // Everything, including the argument check and reading the attachment file, is inside
            // the try, so every failure, such as a missing file, is only logged.
            try
            {
                if (to.Count == 0 && string.IsNullOrEmpty(subject))
                    throw new Exception("Recipient or subject can't be null or empty");

                using MailMessage message = new MailMessage();
                message.From = new MailAddress(from);
                foreach (string _to in to)
                    message.To.Add(new MailAddress(_to));
                message.Subject = subject;
                message.Body = body;
                message.IsBodyHtml = isHtml;
                // Disposing the message at the end of the try also closes the attachment's file.
                Attachment at = new Attachment(filename);
                message.Attachments.Add(at);
                Send(message);
            }
            catch(Exception ex)
            {
                log?.Error(ex, "Unable to send email. send public main");
            }
        }
        /// <summary>
        /// Single-recipient form of the list overload above, with the same catch-all logging.
        /// </summary>
        public void Send( string to, string from, string subject,string filename, string body = "", bool isHtml = true)
        {
            try
            {
                if (string.IsNullOrEmpty(to) && string.IsNullOrEmpty(subject))
                    throw new Exception("Recipient or subject can't be null or empty");

                using MailMessage message = new MailMessage();
                MailAddress toMailAddress = new MailAddress(to);
                message.From = new MailAddress(from);
                message.To.Add(toMailAddress);
                message.Subject = subject;
                message.Body = body;
                message.IsBodyHtml = isHtml;
                Attachment at = new Attachment(filename);
                message.Attachments.Add(at);
                Send(message);
            }
            catch(Exception ex)
            {
                log?.Error(ex, "Unable to send email. send public main");
            }
        }

        /// <summary>
        /// Cleanup runs only on the Dispose() path; the finalizer passes false and leaves the
        /// SmtpClient to its own finalization. The flag turns repeated Dispose calls into no-ops.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    if (smtpClient != null)
                        smtpClient.Dispose();

                    disposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do once the client is released.
            GC.SuppressFinalize(this);
        }

        ~EmailProvider()
        {
            Dispose(false);
        }
    }
}
