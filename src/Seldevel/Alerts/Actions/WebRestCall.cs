/*
 * Sends HTTP requests built from the action's settings, with {{...}} templates rendered into query
 * values and the body. CreateRestRequestItem builds the address and content, and
 * PerformRestRequest sends them and formats the status plus the response text. PerformTestAlert
 * sends one request synchronously and returns that text. PerformAction instead queues requests for
 * RestCallServicer, a long-running loop started by PerformStart that sends the head of the queue
 * and, on an exception, waits RetrySeconds and retries the same item. PerformStart must run before
 * PerformAction because it creates the queue; PerformStop cancels the token and signals both
 * events so the loop exits from either wait.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using CoreLib;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class WebRestCall : AlertAction
    {
        /// <summary>
        /// Manual-reset, so it stays signaled while the queue has work; the servicer resets it only
        /// after finding the queue empty.
        /// </summary>
        private readonly ManualResetEvent _waitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Cuts a retry delay short; only PerformStop sets it.
        /// </summary>
        private readonly AutoResetEvent _retryEvent = new AutoResetEvent(false);
        private ConcurrentQueue<RestRequestIem> _restRequestQueue;
        private CancellationTokenSource _cancelToken = new CancellationTokenSource();

        public WebRestCall()
        {
        }

        public override string TypeID => "52231BDA-0166-4C8D-AC4F-9C837B4BEA11";
        public override string TypeName => "Web Rest Call";

        [Setting("https://api.rest-dummy.test/?hostname={{Host.PreferredName}}")]
        public string RestAddress { get; set; }

        [Setting("GET")]
        public string RestMethod { get; set; }

        [Setting("Form")]
        public string RestDataType { get; set; }

        [Setting("example_only=true\ntarget_description={{Host.FullDisplayName}}\nmessage=Alert on {{DestinationHost.PreferredName}}!")]
        public string Body { get; set; }

        [Setting("60")]
        public int RetrySeconds { get; set; }

        [Setting("true")]
        public bool DiscardDuplicateFailures { get; set; }

        public override string PerformTestAlert()
        {
            string results;
            try
            {
                // Runs the async request on the thread pool and blocks for the result, so the test
                // returns plain text.
                results = Task.Run(async () => await PerformRestRequest(CreateRestRequestItem())).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception so the message shown is that of the root
                // cause.
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                results = ex.Message;
            }

            // Caps the returned text at 1000 characters plus "...".
            if (results.Length > 1000)
                results = results.Substring(0, 1000) + "...";

            return results;
        }

        private RestRequestIem CreateRestRequestItem()
        {
            // pass through URL and calculate where templates are used, since they cannot contain URL control characters
            var uriWithTemplates = new UriBuilder(RestAddress);
            // Each query value is unescaped, rendered and re-escaped, so rendered text cannot add
            // separators: a host name rendered as "a&b" ends up as "a%26b". Pairs without '=', or
            // starting with '=', are kept verbatim, and the path and host are not rendered.
            var queries = uriWithTemplates.Query.TrimStart('?').Split('&');
            var query_sb = new StringBuilder();
            foreach (var query in queries)
            {
                if (string.IsNullOrEmpty(query))
                    continue;

                var equalIndex = query.IndexOf('=');
                if (query_sb.Length > 0)
                    query_sb.Append("&");

                if (equalIndex > 0)
                {
                    var value = Uri.UnescapeDataString(query.Substring(equalIndex + 1));
                    value = Uri.EscapeDataString(RenderTemplate(value));
                    query_sb.Append($"{query.Substring(0, equalIndex)}={value}");
                }
                else
                {
                    query_sb.Append(query);
                }
            }
            uriWithTemplates.Query = query_sb.ToString();
            var restAddress = uriWithTemplates.ToString();

            HttpContent restData = null;
            // Only non-GET requests get a body. The type comparisons are case-sensitive, and an
            // unrecognized RestDataType is used directly as the media type.
            if (!RestMethod.Equals("GET"))
            {
                if (string.IsNullOrEmpty(RestDataType) || RestDataType.Equals("Form"))
                {
                    restData = BodyAsFormContent(Body);
                }
                else if (RestDataType.Equals("JSON"))
                {
                    restData = BodyAsJson(Body);
                }
                else if (RestDataType.Equals("XML"))
                {
                    restData = BodyAsXML(Body);
                }
                else if (RestDataType.Equals("Plain Text"))
                {
                    restData = BodyAsStringType(Body, "text/plain");
                }
                else if (RestDataType.Equals("HTML"))
                {
                    restData = BodyAsStringType(Body, "text/html");
                }
                else
                {
                    restData = BodyAsStringType(Body, RestDataType);
                }
            }

            return new RestRequestIem
            {
                Address = restAddress,
                Data = restData
            };
        }

        private async Task<string> PerformRestRequest(RestRequestIem restRequestItem)
        {
            var request = new HttpRequestMessage(new HttpMethod(RestMethod), restRequestItem.Address);

            // Credentials written into the URL, such as "user:pass@host", become a Basic
            // Authorization header holding that text Base64-encoded.
            var userinfo = new Uri(restRequestItem.Address).UserInfo;
            if (!string.IsNullOrEmpty(userinfo))
            {
                var authBytes = Encoding.ASCII.GetBytes(userinfo);
                var authStr = Convert.ToBase64String(authBytes);
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authStr);
            }

            if (restRequestItem.Data != null)
                request.Content = restRequestItem.Data;

            var handler = new HttpClientHandler();
            var client = new HttpClient(handler);
            // A new client is created for each request. SendAsync throws for connection-level
            // failures but not for error status codes, so only the former make the servicer retry.
            var response = await client.SendAsync(request);

            // The result starts with the numeric and named status, e.g. "404-NotFound", followed
            // by a blank line and the response body.
            var responseResult = $"{(int)response.StatusCode}-{response.StatusCode.ToString()}{Environment.NewLine}{Environment.NewLine}";
            try
            {
                var contentResponse = await response.Content.ReadAsStringAsync();
                responseResult += contentResponse;
            }
            catch (Exception ex)
            {
                // A failure to read the body is reported in the text rather than thrown, so the
                // request still counts as sent.
                responseResult += $"Cannot Provide Results: Inner Exception - {ex.Message}";
            }

            return responseResult;
        }

        public FormUrlEncodedContent BodyAsFormContent(string body)
        {
            var bodyDictionary = new Dictionary<string, string>();

            // Expects one key=value pair per line; blank lines are skipped.
            var entries = body.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < entries.Length; i++)
            {
                var entry = entries[i];
                if (string.IsNullOrEmpty(entry.Trim()))
                    continue;

                // Splits at the first '=' only, so values may themselves contain '='. A line with
                // no '=' or nothing after it gets an empty value. Keys are trimmed and values are
                // not, and a repeated key keeps its last value.
                var keypairs = entry.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (keypairs.Length == 2)
                {
                    // Only values containing "{{" are rendered.
                    if (keypairs[1].Contains("{{"))
                    {
                        bodyDictionary[keypairs[0].Trim()] = RenderTemplate(keypairs[1]);
                    }
                    else
                    {
                        bodyDictionary[keypairs[0].Trim()] = keypairs[1];
                    }
                }
                else
                {
                    bodyDictionary[keypairs[0].Trim()] = "";
                }
            }

            return new FormUrlEncodedContent(bodyDictionary);
        }

        /// <summary>
        /// Walks the token tree in place, replacing any string property value that contains "{{"
        /// with its rendered text. Object and array property values are reached by recursing on the
        /// property itself, whose only child is that value; other children, such as array items,
        /// are recursed into directly.
        /// </summary>
        private void RenderJsonAsTemplates(JToken input)
        {
            foreach (var child in input)
            {
                if (child is JProperty childProperty)
                {
                    var jsonPropertytoken = childProperty;
                    if (jsonPropertytoken.Value.Type == JTokenType.String && jsonPropertytoken.Value.ToString().Contains("{{"))
                    {
                        jsonPropertytoken.Value = RenderTemplate(jsonPropertytoken.Value.ToString());
                        continue;
                    }

                    if (jsonPropertytoken.Value.Type == JTokenType.Object)
                    {
                        RenderJsonAsTemplates(childProperty);
                    }
                    else if (jsonPropertytoken.Value.Type == JTokenType.Array)
                    {
                        RenderJsonAsTemplates(childProperty);
                    }
                }
                else if (child != null)
                {
                    RenderJsonAsTemplates(child);
                }
            }
        }

        public StringContent BodyAsJson(string body)
        {
            // JObject.Parse needs an object at the top level; any other JSON throws out of
            // CreateRestRequestItem.
            var jsonObject = JObject.Parse(body);
            RenderJsonAsTemplates(jsonObject);
            return new StringContent(JsonConvert.SerializeObject(jsonObject), Encoding.UTF8, "application/json");
        }

        public StringContent BodyAsXML(string body)
        {
            // DTDs are ignored and no resolver is set, so parsing does not load external
            // resources.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.Load(XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(body)), readerSettings));
            XPathNavigator xmlNavigator = xmlDocument.CreateNavigator();
            // The first pass renders the text of leaf elements, those without child elements, when
            // it contains "{{".
            foreach (XPathNavigator node in xmlNavigator.Select("//*[not(*)]"))
            {
                if (node.Value?.Contains("{{") ?? false)
                {
                    node.SetValue(RenderTemplate(node.Value));
                }
            }
            // The second pass visits every element with attributes. A clone walks the attributes
            // so that the navigator used by the outer iteration is not moved.
            foreach (XPathNavigator node in xmlNavigator.Select("//*[@*]"))
            {
                if (node.HasAttributes)
                {
                    var childNavigator = node.Clone();
                    var move = childNavigator.MoveToFirstAttribute();
                    do
                    {
                        if (childNavigator.Value?.Contains("{{") ?? false)
                        {
                            childNavigator.SetValue(RenderTemplate(childNavigator.Value));
                        }
                    } while (childNavigator.MoveToNextAttribute());
                }
            }
            // The whole edited document is serialized back as the body.
            return new StringContent(xmlNavigator.OuterXml, Encoding.UTF8, "application/xml");
        }

        public StringContent BodyAsStringType(string body, string type)
        {
            // The whole body is rendered as one template when it contains "{{".
            if (body.Contains("{{"))
                body = RenderTemplate(body);

            return new StringContent(body, Encoding.UTF8, type);
        }

        private void RestCallServicer()
        {
            while (true)
            {
                // Blocks until PerformAction queues an item or PerformStop signals. It is reached
                // again after every retry delay, so cancellation is noticed there.
                _waitEvent.WaitOne();

                if (_cancelToken.IsCancellationRequested)
                    return;

                // Peeks rather than dequeues, so a failed request stays at the head and is retried
                // before anything queued after it.
                if (_restRequestQueue.TryPeek(out var queueItem))
                {
                    try
                    {
                        var result = PerformRestRequest(queueItem).GetAwaiter().GetResult();
                        // Success! If we get here, we succeeded, so dequeue the item
                        _restRequestQueue.TryDequeue(out queueItem); // should not fail, since we only have this as the item receiver at this time
                    }
                    catch (Exception)
                    {
                        // Waits RetrySeconds before retrying, or less if PerformStop sets the
                        // retry event.
                        _retryEvent.WaitOne(TimeSpan.FromSeconds(RetrySeconds));
                    }
                }
                else
                {
                    // Resets first and then checks again: otherwise an item enqueued between the
                    // empty TryPeek and the Reset would leave the event cleared with work waiting.
                    _waitEvent.Reset();
                    if (!_restRequestQueue.IsEmpty)
                        _waitEvent.Set();
                }
            }
        }

        public override void PerformAction(StubScope state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            LastPerformResultDescription = "Performing host stub testing. Queueing tun notification...";

            // While any request is pending or failing, new alerts are dropped instead of being
            // queued behind it.
            if (DiscardDuplicateFailures)
            {
                if (!_restRequestQueue.IsEmpty)
                    return;
            }

            // The request is built at alert time, so templates reflect the state at that moment.
            // An error while building it is thrown to the caller instead of being queued.
            var queueItem = CreateRestRequestItem();
            _restRequestQueue.Enqueue(queueItem);
            _waitEvent.Set();
        }

        protected override void PerformStart()
        {
            // Each start gets a fresh queue and token; items left from an earlier run are
            // discarded.
            _restRequestQueue = new ConcurrentQueue<RestRequestIem>();
            _cancelToken = new CancellationTokenSource();
            // The loop runs on its own long-running task until the token is cancelled.
            Task.Factory.StartNew(RestCallServicer, TaskCreationOptions.LongRunning);
        }

        protected override void PerformStop()
        {
            // Cancels first, so that when the servicer wakes from either event it sees the
            // cancellation and returns.
            _cancelToken.Cancel();

            _waitEvent.Set();
            _retryEvent.Set();
        }

        /// <summary>
        /// A queued request holds the already-rendered address and already-built content, both
        /// reused unchanged on each retry.
        /// </summary>
        private class RestRequestIem
        {
            public string Address { get; set; }
            public HttpContent Data { get; set; }

        }
    }
}
