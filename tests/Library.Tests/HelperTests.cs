/*
 * Tests Helper's HTTP calls against an in-process HttpListener that echoes each request back as
 * its reply, so each assert compares the text the request produced, then covers Helper's XML,
 * file, dictionary and HTML table helpers without the network. The constructor starts the listener
 * and a background Serve loop, and Dispose closes the listener, which ends that loop. Failure
 * cases report through GlobalVariables.msgerror, a static shared by all tests, so those asserts
 * reset it before each call.
 */
using Library.Models;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Library.Tests
{
    public class HelperTests : IDisposable
    {
        static readonly Logger Log = new LoggerConfiguration().CreateLogger();
        readonly HttpListener listener = new HttpListener();
        readonly string baseUri;

        // Each test gets a listener on 127.0.0.1 that answers with what it got, one value a line:
        // method, Authorization, soapAction, content type and body; the path /fail answers 500.
        public HelperTests()
        {
            // A TcpListener bound to port 0 gets a free port from the system; it is stopped again
            // so HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            baseUri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(baseUri);
            listener.Start();
            // Serve runs on the thread pool without being awaited; returning right away is enough
            // because Start already accepts requests that queue until GetContextAsync picks them
            // up.
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, and that catch is the
                // loop's only way out.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var request = context.Request;
                string body = new StreamReader(request.InputStream).ReadToEnd();
                // string.Join writes a missing header (null) as an empty line, so the line count
                // of the echo stays the same whether or not a header was sent.
                byte[] reply = Encoding.UTF8.GetBytes(string.Join("\n", request.HttpMethod, request.Headers["Authorization"], request.Headers["soapAction"], request.ContentType, body));
                // Only the path decides the status; a /fail request is still echoed in full, with
                // status 500.
                context.Response.StatusCode = request.Url.AbsolutePath == "/fail" ? 500 : 200;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();

        [Fact]
        public async Task PostAsyncData_sends_Basic_from_username_and_password_and_Bearer_from_a_token()
        {
            // The expected echo shows a Basic header when only user and password are given,
            // application/xml with a UTF-8 charset as the default type, and an empty soapAction
            // line.
            string basic = await Helper.PostAsyncData("<a/>", new Uri(baseUri), "user", "pass", Log, "post");
            Assert.Equal("POST\nBasic dXNlcjpwYXNz\n\napplication/xml; charset=utf-8\n<a/>", basic);
            // Once a token is given the same user and password no longer appear: the header is
            // Bearer with the token, and the content type passed is used.
            string bearer = await Helper.PostAsyncData("{}", baseUri, "user", "pass", Log, "post", "application/json", "tok");
            Assert.Equal("POST\nBearer tok\n\napplication/json; charset=utf-8\n{}", bearer);
        }

        [Fact]
        public async Task PutAsyncData_and_GetAsyncData_use_their_methods()
        {
            Assert.StartsWith("PUT\n", await Helper.PutAsyncData("<a/>", new Uri(baseUri), "", "", Log, "put"));
            Assert.StartsWith("GET\n\n", await Helper.GetAsyncData("", new Uri(baseUri), "", "", Log, "get"));
        }

        [Fact]
        public async Task PostAsyncData_sends_form_fields_url_encoded()
        {
            // The space in "a b" is expected to reach the server as + under form encoding.
            var fields = new List<KeyValuePair<string, string>> { new("grant_type", "client_credentials"), new("scope", "a b") };
            string reply = await Helper.PostAsyncData(fields, baseUri, "", "", Log, "form", "application/xml", "tok");
            // application/xml is passed, yet the echo shows application/x-www-form-urlencoded with
            // no charset, so form fields set their own content type.
            Assert.Equal("POST\nBearer tok\n\napplication/x-www-form-urlencoded\ngrant_type=client_credentials&scope=a+b", reply);
        }

        [Fact]
        public async Task PostAsyncSoapData_sends_the_soapAction_header()
        {
            // The last argument becomes the soapAction header, the third line of the echo.
            string reply = await Helper.PostAsyncSoapData("<s/>", new Uri(baseUri), "", "", Log, "soap", "text/xml", "", "urn:Submit");
            Assert.Equal("POST\n\nurn:Submit\ntext/xml; charset=utf-8\n<s/>", reply);
        }

        [Fact]
        public async Task Failed_requests_return_empty_and_set_msgerror()
        {
            GlobalVariables.msgerror = null;
            // A 500 reply is expected to give an empty string rather than an exception, with the
            // status code in msgerror.
            Assert.Equal("", await Helper.PostAsyncData("<a/>", new Uri(baseUri + "fail"), "", "", Log, "fail"));
            Assert.Contains("500", GlobalVariables.msgerror);

            GlobalVariables.msgerror = null;
            // A relative string with no scheme or host is expected to fail the same way, naming
            // the path in msgerror.
            Assert.Equal("", await Helper.PostAsyncData("<a/>", "relative/path", "", "", Log, "relative"));
            Assert.Contains("relative/path", GlobalVariables.msgerror);
        }

        [Fact]
        public void XMLXUSRequestString_puts_each_value_in_its_element()
        {
            // The five arguments are, in order, the target's Type and Key, the company code, the
            // EnterpriseID and the ServerID; Element returns null for an absent name, so a
            // misplaced value ends in a NullReferenceException rather than a value mismatch.
            var context = XElement.Parse(Helper.XMLXUSRequestString("ForwardingShipment", "S0001", "SYD", "ENT", "SRV")).Element("ShipmentRequest").Element("DataContext");
            var target = context.Element("DataTargetCollection").Element("DataTarget");
            Assert.Equal(new[] { "ForwardingShipment", "S0001", "SYD", "ENT", "SRV" },
                new[] { target.Element("Type"), target.Element("Key"), context.Element("Company").Element("Code"), context.Element("EnterpriseID"), context.Element("ServerID") }.Select(e => e.Value));
        }

        [Fact]
        public void AreFileContentsEqual_compares_bytes_by_path_and_by_FileInfo()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string a = Path.Combine(folder, "a"), b = Path.Combine(folder, "b"), c = Path.Combine(folder, "c");
            // All three files have the same length, so only a byte comparison, not a size check,
            // can tell c apart from a.
            File.WriteAllText(a, "abc");
            File.WriteAllText(b, "abc");
            File.WriteAllText(c, "abd");
            Assert.True(Helper.AreFileContentsEqual(a, b));
            Assert.False(Helper.AreFileContentsEqual(a, c));
            Assert.True(Helper.AreFileContentsEqual(new FileInfo(a), new FileInfo(b)));
            Assert.False(Helper.AreFileContentsEqual(new FileInfo(a), new FileInfo(c)));
        }

        [Fact]
        public void ConvertToModel_gives_back_what_ConvertToDictionary_took()
        {
            // ProcedureId stays null so the round trip also covers a null value, not only set
            // ones.
            var purpose = new tblMessagePurposeConfiguration { Id = 12, ProcedureId = null, RecipientId = "ABC", IsActive = true, zalveria_user_id = 9 };
            Dictionary<string, object> dictionary = purpose.ConvertToDictionary(true);
            // With true the keys are expected lower-cased, so RecipientId comes out as
            // recipientid.
            Assert.Equal("ABC", dictionary["recipientid"]);

            var back = dictionary.ConvertToModel<tblMessagePurposeConfiguration>(true);
            // Comparing the JSON of both objects checks every serialized property at once without
            // relying on the type's Equals.
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(purpose), Newtonsoft.Json.JsonConvert.SerializeObject(back));

            // With false the key keeps its case, and a list value is expected back as a sequence
            // holding the same items.
            var tags = new { Tags = new List<string> { "a", "b" } }.ConvertToDictionary(false);
            Assert.Equal(new object[] { "a", "b" }, (System.Collections.IEnumerable)tags["Tags"]);
        }

        [Fact]
        public void getBody_gives_a_row_of_seven_cells_per_file()
        {
            var purpose = new tblMessagePurposeConfiguration { Id = 12, RecipientId = "ABC", IntegrationType = "FTP" };
            // The five files cover each case: no settings at all, settings without a purpose,
            // settings with an error, a purpose with one send, and a purpose with an empty send
            // list.
            var files = new List<ErrorFile>
            {
                new ErrorFile { filename = "/tmp/none.xml" },
                new ErrorFile { filename = "/tmp/nopurpose.xml", model = new FileSettings() },
                new ErrorFile { filename = "/tmp/failed.xml", model = new FileSettings { errormsg = "parse failed" } },
                new ErrorFile { filename = "/tmp/sent.xml", model = new FileSettings { msgpurpose = purpose, sends = new List<tblSend> { new tblSend { uri = "sftp://host/in" } } } },
                new ErrorFile { filename = "/tmp/nosends.xml", model = new FileSettings { msgpurpose = purpose, sends = new List<tblSend>() } },
            };
            string body = files.getBody(Log);

            // Without RegexOptions.Singleline a row must sit on one line to match; cells are the
            // text between > and </td>, so a cell containing a tag is not counted.
            var rows = Regex.Matches(body, "<tr><td.*?</tr>").Select(m => Regex.Matches(m.Value, @">([^<]*)</td>").Select(c => c.Groups[1].Value).ToArray()).ToList();
            Assert.Equal(5, rows.Count);
            Assert.All(rows, cells => Assert.Equal(7, cells.Length));
            // Row 3 shows the layout: number, integration type, Id~RecipientId, file name, an
            // unchecked fifth cell, the send uri and the error text; with no settings the second
            // cell holds the notice and the third is empty.
            Assert.Equal(new[] { "1", "Settings not found!", "", "/tmp/none.xml" }, rows[0].Take(4));
            Assert.Equal("message purpose not found", rows[1][6]);
            Assert.Equal("parse failed", rows[2][6]);
            Assert.Equal(new[] { "FTP", "12~ABC", "/tmp/sent.xml" }, rows[3].Skip(1).Take(3));
            Assert.Equal("sftp://host/in", rows[3][5]);
            // An empty send list is reported as settings not found, while a null purpose has its
            // own text.
            Assert.Equal("settings not found", rows[4][6]);
            // No files give an empty string, not an empty table.
            Assert.Equal("", new List<ErrorFile>().getBody(Log));
        }
    }
}
