/*
 * Sends text or form bodies over HttpClient and returns the response as a string, and also builds
 * a shipment request XML, compares files, renders an HTML error report and converts objects to and
 * from dictionaries by reflection. Every public send method forwards to one of three private
 * AsyncInvokeRequest overloads, chosen by whether the target is a Uri, a string URI or a list of
 * form fields. Each call creates and disposes its own client, adds at most one Authorization or
 * soapAction header, logs the description, body and URI, sends the request, then logs the
 * response. Exceptions raised inside the request are caught, logged and copied into the shared
 * GlobalVariables.msgerror, and the caller gets an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Library
{
    public static class Helper
    {
        /// <summary>
        /// This is the only public entry that passes soapAction through. That header is added only
        /// when password is blank, because AsyncInvokeRequest checks the password branch first.
        /// </summary>
        public static async Task<string> PostAsyncSoapData(string content, Uri uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", string token = "", string soapAction = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token, soapAction);
        }
        /// <summary>
        /// Posts a text body to an absolute Uri. A non-blank password with no token gives Basic
        /// auth, and a password with a token gives Bearer.
        /// </summary>
        public static async Task<string> PostAsyncData(string content, Uri uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token);
        }
        /// <summary>
        /// Works like the Uri overload but resolves to the string-URI AsyncInvokeRequest, which has
        /// no soapAction parameter.
        /// </summary>
        public static async Task<string> PostAsyncData(string content, string uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token);
        }
        /// <summary>
        /// Posts the pairs as a form-encoded body. contentType is passed on, but that overload
        /// takes the body's media type from FormUrlEncodedContent.
        /// </summary>
        public static async Task<string> PostAsyncData(List<KeyValuePair<string, string>> content, string uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token);
        }
        /// <summary>
        /// Follows the same flow as the post methods, with PUT as the method.
        /// </summary>
        public static async Task<string> PutAsyncData(string content, Uri uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Put, token);
        }
        /// <summary>
        /// Sends GET with content still attached as the request body, as every method here does.
        /// </summary>
        public static async Task<string> GetAsyncData(string content, Uri uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Get, token);
        }
        /// <summary>
        /// Passes no token, so the request carries Basic auth when a password is given and no
        /// Authorization header otherwise. GetAsyncData differs only in accepting a bearer token.
        /// </summary>
        public static async Task<string> getAsyncData(string content, Uri uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Get);
        }
        /// <summary>
        /// Core sender for Uri targets. The result stays empty unless a 2xx body is read, so a
        /// failure and a successful empty body both return "". Success leaves
        /// GlobalVariables.msgerror untouched, so it keeps whatever failure was last written by any
        /// call.
        /// </summary>
        private static async Task<string> AsyncInvokeRequest(string content, Uri uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", HttpMethod method = null , string token = "", string soapAction = "")
        {
            string result = string.Empty;
            try
            {
                using System.Net.Http.HttpClient _httpclient = new System.Net.Http.HttpClient();
                // The TimeSpan arguments are hours, minutes and seconds, so the limit is 90
                // seconds. When it elapses the send is cancelled with an exception that is not an
                // HttpRequestException, so the general catch handles it.
                _httpclient.Timeout = new TimeSpan(0,0,90);

                // Headers are chosen in priority order. A non-blank password means Basic with
                // username:password unless a token is given, in which case Bearer is used instead;
                // with no password, a soapAction header is tried next, then a bearer token. For
                // username "user" and password "pass" the header is "Basic dXNlcjpwYXNz". The
                // branches exclude each other, so at most one header is added. ASCII encoding
                // turns any non-ASCII character in the credentials into '?'.
                if (!string.IsNullOrWhiteSpace(password))
                {
                    if (string.IsNullOrWhiteSpace(token))
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password))));
                    else
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                else if (!string.IsNullOrEmpty(soapAction))
                {
                    // A token is ignored on this path even when given, because the soapAction
                    // branch excludes the bearer branch below it.
                    _httpclient.DefaultRequestHeaders.Add("soapAction", soapAction);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(token))
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                // Logging happens before sending, so the description, body and URI are recorded
                // even when the request then fails.
                log.Information(logsdescription);
                log.Information("Content: " + content);
                log.Information("URI: " + uri.ToString());
                // Both the request and its string body are disposed once the response has been
                // read.
                using (var request = new HttpRequestMessage(method, uri.ToString()))
                using (var stringContent = new StringContent(content, System.Text.Encoding.UTF8, contentType))
                {
                    request.Content = stringContent;
                    // ResponseHeadersRead lets SendAsync return as soon as headers arrive. The
                    // body is then streamed by ReadAsStringAsync inside this block, before the
                    // response is disposed.
                    using (var response = await _httpclient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        // A non-2xx status throws HttpRequestException here, so the body of an
                        // error response is never read or returned.
                        response.EnsureSuccessStatusCode();
                        result = await response.Content.ReadAsStringAsync();
                    }
                    log.Information("URLResponse: " + result);
                }
            }
            catch (HttpRequestException httpEx)
            {
                // Status failures and connection errors land here. The same text goes to the log
                // and to GlobalVariables.msgerror, which all callers share, so each failure
                // overwrites the one before.
                log.Error(string.Format("Someting wrong with the request. Unable to connect. {0} {1}",uri, httpEx.Message), httpEx);
                GlobalVariables.msgerror = string.Format("Someting wrong with the request. Unable to connect. {0} {1}",uri, httpEx.Message);

            }
            catch (Exception ex)
            {
                // Any other exception, such as the timeout above, is reported with the same
                // wording.
                log.Error(string.Format("Someting wrong with the request. Unable to connect. {0} {1}",uri, ex.Message), ex);
                GlobalVariables.msgerror = string.Format("Someting wrong with the request. Unable to connect. {0} {1}",uri, ex.Message);

            }
            return result;
        }

        /// <summary>
        /// Mirrors the Uri overload, but takes a string URI that HttpRequestMessage parses. Without
        /// a password, only a bearer token can add a header here.
        /// </summary>
        private static async Task<string> AsyncInvokeRequest(string content, string uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", HttpMethod method = null, string token = "")
        {
            string result = string.Empty;
            try
            {
                using System.Net.Http.HttpClient _httpclient = new System.Net.Http.HttpClient();
                _httpclient.Timeout = new TimeSpan(0,0,90);
                if (!string.IsNullOrWhiteSpace(password))
                {
                    if (string.IsNullOrWhiteSpace(token))
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password))));
                    else
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(token))
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                log.Information(logsdescription);
                log.Information("Content: " + content);
                log.Information("URI: " + uri);
                using (var request = new HttpRequestMessage(method, uri))
                using (var stringContent = new StringContent(content, System.Text.Encoding.UTF8, contentType))
                {
                    request.Content = stringContent;
                    using (var response = await _httpclient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        result = await response.Content.ReadAsStringAsync();
                    }
                    log.Information("URLResponse: " + result);
                }
            }
            catch (HttpRequestException httpEx)
            {
                log.Error("Someting wrong with the request. Unable to connect. " + uri + " " + httpEx.Message, httpEx);
                GlobalVariables.msgerror = "Someting wrong with the request. Unable to connect. " + uri + " " + httpEx.Message;

            }
            catch (Exception ex)
            {
                log.Error("Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message, ex);
                GlobalVariables.msgerror = "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message;

            }
            return result;
        }

        /// <summary>
        /// Form variant with the same headers, timeout, logging and error handling, but the body is
        /// built from key/value pairs.
        /// </summary>
        private static async Task<string> AsyncInvokeRequest(List<KeyValuePair<string, string>> content, string uri, string username, string password, Serilog.Core.Logger log, string logsdescription, string contentType = "application/xml", HttpMethod method = null, string token = "")
        {
            string result = string.Empty;
            try
            {
                using System.Net.Http.HttpClient _httpclient = new System.Net.Http.HttpClient();
                _httpclient.Timeout = new TimeSpan(0, 0, 90);
                if (!string.IsNullOrWhiteSpace(password))
                {
                    if (string.IsNullOrWhiteSpace(token))
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password))));
                    else
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(token))
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                log.Information(logsdescription);
                // The pairs are logged as JSON, e.g. [{"Key":"a","Value":"1"}], because a List's
                // ToString prints only its type name.
                log.Information("Content: " + Newtonsoft.Json.JsonConvert.SerializeObject(content));
                log.Information("URI: " + uri);
                using (var request = new HttpRequestMessage(method, uri))
                {
                    // Encodes the pairs as application/x-www-form-urlencoded, so ("a","1") and
                    // ("b","x y") become a=1&b=x+y. This content has no using block of its own and
                    // is released when the request is disposed.
                    request.Content = new FormUrlEncodedContent(content);
                    using (var response = await _httpclient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        result = await response.Content.ReadAsStringAsync();
                    }
                    log.Information("URLResponse: " + result);
                }
            }
            catch (HttpRequestException httpEx)
            {
                log.Error("Someting wrong with the request. Unable to connect. " + uri + " " + httpEx.Message, httpEx);
                GlobalVariables.msgerror = "Someting wrong with the request. Unable to connect. " + uri + " " + httpEx.Message;

            }
            catch (Exception ex)
            {
                log.Error("Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message, ex);
                GlobalVariables.msgerror = "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message;

            }
            return result;
        }



        /// <summary>
        /// Builds the XML by plain concatenation, so each argument is inserted verbatim and must
        /// already be XML-safe. A type of "T1" and key "K1" yield
        /// &lt;DataTarget&gt;&lt;Type&gt;T1&lt;/Type&gt;&lt;Key&gt;K1&lt;/Key&gt;&lt;/DataTarget&gt;,
        /// and the company, enterprise and server values fill their own elements the same way.
        /// </summary>
        public static string XMLXUSRequestString(string datatargettype,
                                          string datatargetkey,
                                          string companycode,
                                          string enterpriseid,
                                          string serverid)
        {
            var request = @"<UniversalShipmentRequest><ShipmentRequest><DataContext><DataTargetCollection><DataTarget><Type>"+ datatargettype + @"</Type><Key>"+ datatargetkey + @"</Key></DataTarget></DataTargetCollection><Company><Code>"+companycode+@"</Code></Company><EnterpriseID>"+enterpriseid+@"</EnterpriseID><ServerID>"+serverid+@"</ServerID></DataContext></ShipmentRequest></UniversalShipmentRequest>";
            return request;
        }

        // Returns true when both files hold the same bytes.
        public static bool AreFileContentsEqual(string path1, string path2) =>
                    System.IO.File.ReadAllBytes(path1).SequenceEqual(
                                       System.IO.File.ReadAllBytes(path2));
        /// <summary>
        /// Compares lengths first, so files of 10 and 12 bytes return false without reading either
        /// file, and two empty files return true without reading. Otherwise both files are read
        /// whole into memory and compared byte by byte.
        /// </summary>
        public static bool AreFileContentsEqual(System.IO.FileInfo fi1, System.IO.FileInfo fi2) =>
            (fi1.Length == fi2.Length) &&
                    (fi1.Length == 0 ||
                    System.IO.File.ReadAllBytes(fi1.FullName).SequenceEqual(
                                               System.IO.File.ReadAllBytes(fi2.FullName)));

        /// <summary>
        /// Renders the error list as an HTML report: a header table, one row of column titles, then
        /// one numbered row per entry showing the file's full path and its CreationTime. Each row
        /// is chosen from how much of the entry's model is present.
        /// </summary>
        public static string getBody(this  List<ErrorFile> ErrorFiles, Serilog.Core.Logger log) {
         
            string BODY = string.Empty;
            log.Information("Create email body");
            // A single empty header cell spans the seven columns that every createrow call fills.
            string HEAD = "<table style=\"border-collapse:collapse;border-color:#93a1a1;border-spacing:0;margin:0px auto;\">" + "<thead><tr>" + "<th style = \"background-color:#657b83;border-color:#93a1a1;border-style:solid;border-width:1px;color:#fdf6e3;font-family:Arial, sans-serif;font-size:22px;font-weight:normal;overflow:hidden;padding:5px 5px;word-break:normal;\" colspan=\"7\"><p><b> </b></p></th>" + "</tr></thead>";


            // Column titles follow the same order as createrow's arguments: number, integration
            // type, recipient, file, creation time, send target and error message. Their
            // backgrounds alternate in the same way as createrow's cells.
            string TABLE = @"<tbody>";
            TABLE += @"<td style=""text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:5px 5px;word-break:normal;"">#</td>";
            TABLE += @"<td style=""text-align:center;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;"">Integration Type</td>";
            TABLE += @"<td style=""text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;"">RecipientID</td>";
            TABLE += @"<td style=""text-align:center;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;"">File</td>";
          
            TABLE += @"<td style=""text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;"">Latest Creation Time UTC</td>";
            TABLE += @"<td style=""text-align:center;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;"">SendTo</td>";

            TABLE += @"<td style=""text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;"">Error Msg.</td>";

            // The row counter is incremented before use, so rows are numbered from 1.
            int j = 0; 
         
           foreach (var item in ErrorFiles)
            {
                System.IO.FileInfo file = new System.IO.FileInfo(item.filename);
                j++;
                // Without settings only the integration type cell says so; RecipientID, SendTo and
                // Error Msg stay empty.
                if (item.model == null) {
                    TABLE += createrow(j.ToString(),"Settings not found!", "", file.FullName, file.CreationTime.ToString(),"","");
                } else {
                    // With settings but no message purpose, the error column shows the entry's own
                    // errormsg, or "message purpose not found" when that is null or empty.
                    if (item.model.msgpurpose == null) {
                        if(string.IsNullOrEmpty(item.model.errormsg))
                            TABLE += createrow(j.ToString(),"", "", file.FullName, file.CreationTime.ToString(), "", "message purpose not found"); 
                        else
                            TABLE += createrow(j.ToString(),"", "", file.FullName, file.CreationTime.ToString(), "", item.model.errormsg);
                    } else if (item.model.sends.Any()) {
                        // For a purpose with at least one send target, the recipient column joins
                        // Id and RecipientId with a tilde, so 5 and "R1" give "5~R1". Only the
                        // first target's uri is shown.
                        TABLE += createrow(j.ToString(), item.model.msgpurpose.IntegrationType, string.Format("{0}~{1}", item.model.msgpurpose.Id, item.model.msgpurpose.RecipientId), file.FullName, file.CreationTime.ToString(), item.model.sends[0].uri, item.model.errormsg);
                    } else
                        TABLE += createrow(j.ToString(),item.model.msgpurpose.IntegrationType, string.Format("{0}~{1}",item.model.msgpurpose.Id,item.model.msgpurpose.RecipientId), file.FullName, file.CreationTime.ToString(), "", "settings not found");
                      
                }
            }
            TABLE += @"</tbody></table>";
            BODY = BODY + HEAD + TABLE;
            // The emptiness check runs after the table is built, so an empty list still assembles
            // the header and titles, logs that no files were found and returns "" instead of the
            // report.
            if (!ErrorFiles.Any())
            {
                log.Information("======> No files found");
                return string.Empty;
            }
            else
            {
                log.Information("Success creating email body.");
                // Only a non-empty report gets the greeting paragraph in front of the tables.
                return "<p><b>Hello,<br>This are the file that are pending or not being process/pickup by our integration.</b></p>" + BODY;
            }
        }
        /// <summary>
        /// Wraps each argument in a cell of one &lt;tr&gt;, inserting values as they are, without
        /// HTML encoding. Odd positions get the #fdf6e3 background and even positions #eee8d5, so
        /// seven values give four cells of the first colour and three of the second.
        /// </summary>
        static string createrow(params string[] value) {
            string row = @"<tr>";
           
            int k = 1;
            foreach (var item in value)
            {
                // k starts at 1, so the first cell takes the else branch.
                if ((k % 2) == 0)
                    row += @"<td style=""text-align:left;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:15px 10px;word-break:normal;"">" + item + @"</td>";
                else
                    row += @"<td style=""text-align:left;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:15px 10px;word-break:normal;"">" + item + @"</td>";
                k++;
            }
            row += @"</tr>";
            return row;
        }

        /// <summary>
        /// Walks the object's public properties by reflection and maps each name to its value. It
        /// recurses into class-typed properties and into class elements of collections, so an
        /// object graph becomes nested dictionaries and lists. With useLowerCaseForKeys, each key
        /// goes through ToSafeLowerString. Null values are stored as null.
        /// </summary>
        public static Dictionary<string,object> ConvertToDictionary<T>(this T obj, bool useLowerCaseForKeys) {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            var type = obj.GetType();
            var props = type.GetProperties();
            foreach (var prop in props)
            {
                var key = useLowerCaseForKeys == true ? prop.Name.ToSafeLowerString() : prop.Name;
                var val = prop.GetValue(obj);
                // Any non-string enumerable becomes a list with one item per element; class
                // elements become dictionaries of their own properties, while strings and value
                // types such as ints are kept as they are.
                if (val != null && val is System.Collections.IEnumerable && !(val is string))
                {
                    var list = new List<object>();

                    foreach (var v in (val as System.Collections.IEnumerable))
                    {
                        list.Add(v is string || !v.GetType().IsClass ? v : v.ConvertToDictionary(useLowerCaseForKeys));
                    }
                    val = list;
                }
                else if (val != null && prop.PropertyType.IsClass && prop.PropertyType != typeof(string)
                   && prop.PropertyType != typeof(byte)
                   && prop.PropertyType != typeof(int)
                   && prop.PropertyType != typeof(long)
                   && prop.PropertyType != typeof(float)
                   && prop.PropertyType != typeof(double)
                   && prop.PropertyType != typeof(decimal)
                   && prop.PropertyType != typeof(char)
                   && prop.PropertyType != typeof(bool)
                    ) val = val.ConvertToDictionary(useLowerCaseForKeys);
                // The indexer overwrites on a repeated key instead of throwing, so two names that
                // differ only in case leave one entry when keys are lowercased.
                dict[key] = val;
            }
            return dict;
        }
        /// <summary>
        /// Creates a T and fills its writable public instance properties from matching dictionary
        /// keys. The lookup ignores case, so lowercasing keys does not prevent a match. Keys with
        /// no such property, and read-only properties, are skipped. Values are converted with the
        /// invariant culture, so "3.5" becomes 3.5 for a double property whatever the machine's
        /// decimal separator.
        /// </summary>
        public static T ConvertToModel<T>(this Dictionary<string,object> dictionary, bool useLowerCaseForKeys = false) where T : new() {

            var obj = Activator.CreateInstance<T>();
            foreach (var item in dictionary)
            {
                var key = useLowerCaseForKeys == true ? item.Key.ToLowerInvariant() : item.Key;
                var property = typeof(T).GetProperty(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                {
                    // The value is either a rebuilt list or, for a scalar, the entry converted to
                    // the property type. A nullable type converts to its underlying type, so "42"
                    // set on an int? property becomes 42, and a null entry stays null.
                    object value;
                    // Any non-string collection property is rebuilt from the entry, which must
                    // itself be enumerable. Each element must be convertible by
                    // Convert.ChangeType, so a List<int> property fed ["1","2"] ends up holding 1
                    // and 2.
                    if (typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string))
                    {
                        // Only the first generic argument is used, and a non-generic collection
                        // type falls back to object elements.
                        var itemType = property.PropertyType.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                        var items = (System.Collections.IEnumerable)item.Value;
                        // The new list is always a List of itemType rather than the property's
                        // declared type, so SetValue succeeds only where that list is assignable
                        // to the property.
                        var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                        foreach (var listItem in items)
                        {
                            list.Add(Convert.ChangeType(listItem, itemType, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        value = list;
                    }
                    else
                        value = item.Value == null ? null : Convert.ChangeType(item.Value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
                    property.SetValue(obj, value, null);
                }
            }
            return obj;
        }
    }
}
