/*
 * Checks the four e-mail validators on cases they share and cases where they part, then sends mail
 * through EmailProvider into a pickup folder and searches the written .eml text. The send tests
 * share SendToPickup, which builds a provider on a fresh temporary folder, runs one send and reads
 * back the single file written. The failure test instead points the pickup at a folder that does
 * not exist and counts the events caught by a Serilog sink.
 */
using Library.Email;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Xunit;

namespace Library.Tests
{
    public class EmailTests
    {
        /// <summary>
        /// Method groups converted to Func&lt;string, bool&gt;, so the shared test can run the same
        /// asserts over all four in turn.
        /// </summary>
        static readonly Func<string, bool>[] Validators =
        {
            EmailAddressValidator.Msdn, EmailAddressValidator.ReferenceSource, EmailAddressValidator.Haacked, EmailAddressValidator.JStedfast
        };

        [Fact]
        public void Each_validator_accepts_a_plain_address_and_rejects_a_missing_at_or_an_empty_one()
        {
            // Assert.All runs the lambda for every validator and reports which one failed; the
            // empty string is among the shared rejects because each of the four is expected to
            // refuse it.
            Assert.All(Validators, validate =>
            {
                Assert.True(validate("john.doe@example.com"));
                Assert.False(validate("plain.example.com"));
                Assert.False(validate(""));
            });
        }

        [Fact]
        public void Validators_differ_where_their_rules_differ()
        {
            // JStedfast is expected to need a dot in the host name, to take non-ASCII parts, a
            // quoted local part with a space and an IPv4 literal, and to refuse an empty atom
            // between two dots.
            Assert.False(EmailAddressValidator.JStedfast("user@localhost"));
            Assert.True(EmailAddressValidator.JStedfast("用户@例子.广告"));
            Assert.True(EmailAddressValidator.JStedfast("\"john doe\"@[127.0.0.1]"));
            Assert.False(EmailAddressValidator.JStedfast("john..doe@example.com"));

            // A leading dot in the local part is the case that splits Haacked from Msdn.
            Assert.False(EmailAddressValidator.Haacked(".john@example.com"));
            Assert.True(EmailAddressValidator.Msdn(".john@example.com"));

            // ReferenceSource is expected to take a display name in front of an address in angle
            // brackets, while Haacked refuses the same text.
            Assert.True(EmailAddressValidator.ReferenceSource("John Doe <john@example.com>"));
            Assert.False(EmailAddressValidator.Haacked("John Doe <john@example.com>"));
        }

        /// <summary>
        /// Builds a provider on a new temporary folder, lets the caller send through it, disposes
        /// it, then reads the only .eml file there; Single throws when the send wrote none or more
        /// than one, so each call must send exactly one message.
        /// </summary>
        static string SendToPickup(Action<EmailProvider> send)
        {
            string pickup = Directory.CreateTempSubdirectory().FullName;
            using (var provider = new EmailProvider("localhost", pickup, null))
                send(provider);
            return File.ReadAllText(Directory.GetFiles(pickup, "*.eml").Single());
        }

        [Fact]
        public void Send_to_one_address_writes_the_message_to_the_pickup_folder()
        {
            // The final false asks for a plain-text body, which shows up as text/plain in the
            // written message.
            string eml = SendToPickup(provider => provider.Send("to@example.com", "from@example.com", "Pending files", "Plain body", false));
            Assert.Contains("To: to@example.com", eml);
            Assert.Contains("Subject: Pending files", eml);
            Assert.Contains("text/plain", eml);
            Assert.Contains("Plain body", eml);
        }

        [Fact]
        public void Send_to_a_list_with_an_attachment_writes_recipients_and_the_attachment()
        {
            // The attachment lives in its own temporary folder, apart from the pickup folder, so
            // the .eml search in SendToPickup finds only the message.
            string attachment = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.txt");
            File.WriteAllText(attachment, "report");
            string eml = SendToPickup(provider => provider.Send(new List<string> { "a@example.com", "b@example.com" }, "from@example.com", "Report", attachment, "See attached"));
            // Both list entries are expected on one To header, comma separated, and the
            // attachment's file name is expected somewhere in the message.
            Assert.Contains("To: a@example.com, b@example.com", eml);
            Assert.Contains("Subject: Report", eml);
            Assert.Contains("See attached", eml);
            Assert.Contains("report.txt", eml);
            // The attachment's file is closed once the message is sent, by either overload.
            using (File.Open(attachment, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            // The same attachment goes out again through the single-address overload; the
            // exclusive open after it would throw if that send left the file open.
            SendToPickup(provider => provider.Send("a@example.com", "from@example.com", "Report", attachment, "See attached"));
            using (File.Open(attachment, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        /// <summary>
        /// Sink that keeps every event it is given, so the test can count them and inspect each
        /// one's Exception.
        /// </summary>
        sealed class Events : ILogEventSink
        {
            public readonly List<LogEvent> All = new List<LogEvent>();
            public void Emit(LogEvent logEvent) => All.Add(logEvent);
        }

        [Fact]
        public void Send_failures_are_logged_with_their_exception()
        {
            var events = new Events();
            // One missing path serves twice: as a pickup folder that does not exist and as an
            // attachment file that does not exist.
            string missing = Path.Combine(Directory.CreateTempSubdirectory().FullName, "missing");
            // A logger writing to the collecting sink replaces the null logger the other tests
            // pass, and each failing Send is expected to log rather than throw.
            using (var provider = new EmailProvider("localhost", missing, new LoggerConfiguration().WriteTo.Sink(events).CreateLogger()))
            {
                provider.Send("to@example.com", "from@example.com", "No pickup folder");
                provider.Send(new List<string> { "to@example.com" }, "from@example.com", "No attachment", missing, "");
                provider.Send("to@example.com", "from@example.com", "No attachment", missing, "");
            }
            // Three sends give exactly three events, in call order: the unusable pickup folder as
            // SmtpException and the absent attachment as FileNotFoundException for both overloads.
            Assert.Equal(3, events.All.Count);
            Assert.IsType<SmtpException>(events.All[0].Exception);
            Assert.IsType<FileNotFoundException>(events.All[1].Exception);
            Assert.IsType<FileNotFoundException>(events.All[2].Exception);
        }

        [Fact]
        public void Send_without_a_To_recipient_throws()
        {
            using var provider = new EmailProvider("localhost", Directory.CreateTempSubdirectory().FullName, null);
            // The message has a sender and a CC but no To address; Assert.Throws matches the exact
            // type, so Send must throw Exception itself, not a subclass.
            var message = new MailMessage { From = new MailAddress("from@example.com") };
            message.CC.Add("cc@example.com");
            Assert.Throws<Exception>(() => provider.Send(message));
        }
    }
}
