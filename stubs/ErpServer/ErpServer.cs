// Stand-in for the whole ERP back end: a plain SOAP endpoint with no business logic. It answers
// each numbered event with a reply file from its data folder and logs every call.
// Usage: mono ErpServer.exe PORT DATAFOLDER (PORT 0 picks a free port). It prints the URL base it
// listens on. A path ending in .asmx speaks the on-premise EventManager.ExecuteEvent(eventId,
// object[][] {key, value}, companyName) -> string; any other path speaks the Business Central
// WHI.ExecuteEvent(eventId, Entities, ref responseContent).
// Event N is answered by the first existing file of "N.<key>=<value>.xml" (parameters in ordinal
// key order), then "N.xml"; otherwise by "<ERROR>No reply for event N</ERROR>". A Business Central
// call looks in the data folder's subfolder "bc" first (its menus have other columns).
// Each call is one line of requests.log: the event id, key=value for each parameter, "@" and the
// URL path as it was sent (which holds the company on Business Central).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace ErpServer
{
    public static class Program
    {
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataFolder = Path.GetFullPath(args[1]);

            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            string urlBase = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(urlBase);
            listener.Start();
            Console.WriteLine(urlBase);

            while (true)
            {
                Answer(listener.GetContext(), dataFolder);
            }
        }

        static void Answer(HttpListenerContext context, string dataFolder)
        {
            string body;

            try
            {
                XDocument request = XDocument.Load(context.Request.InputStream);
                XElement call = Child(request.Root, "Body").Elements().First();
                bool onPremise = context.Request.Url.AbsolutePath.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase);
                int eventId = int.Parse(Child(call, "eventId").Value);

                var parameters = new List<KeyValuePair<string, string>>();
                if (onPremise)
                {
                    foreach (XElement pair in Child(call, "parameters").Elements())
                    {
                        XElement[] items = pair.Elements().ToArray();
                        parameters.Add(new KeyValuePair<string, string>(items[0].Value, (string)items[1].Attribute(Xsi + "nil") == "true" ? "" : items[1].Value));
                    }
                }
                else
                {
                    foreach (XElement entity in Child(call, "entities").Elements().Where(e => e.Name.LocalName == "Entity"))
                    {
                        parameters.Add(new KeyValuePair<string, string>(Child(entity, "Key").Value, Child(entity, "Value")?.Value ?? ""));
                    }
                }

                string line = string.Join(" ", new[] { eventId.ToString() }.Concat(parameters.Select(p => p.Key + "=" + p.Value))) + " @ " + context.Request.RawUrl;
                File.AppendAllText(Path.Combine(dataFolder, "requests.log"), line.Replace("\r", "\\r").Replace("\n", "\\n") + "\n");

                string reply = SecurityElement.Escape((onPremise ? null : FindReply(Path.Combine(dataFolder, "bc"), eventId, parameters))
                    ?? FindReply(dataFolder, eventId, parameters) ?? "<ERROR>No reply for event " + eventId + "</ERROR>");
                string ns = call.Name.NamespaceName;
                body = onPremise
                    ? "<ExecuteEventResponse xmlns=\"" + ns + "\"><ExecuteEventResult>" + reply + "</ExecuteEventResult></ExecuteEventResponse>"
                    : "<ExecuteEvent_Result xmlns=\"" + ns + "\"><responseContent>" + reply + "</responseContent></ExecuteEvent_Result>";
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                body = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(e.Message) + "</faultstring></soap:Fault>";
            }

            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string FindReply(string dataFolder, int eventId, List<KeyValuePair<string, string>> parameters)
        {
            foreach (var p in parameters.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                string name = eventId + "." + p.Key + "=" + p.Value + ".xml";
                if (name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(Path.Combine(dataFolder, name)))
                {
                    return File.ReadAllText(Path.Combine(dataFolder, name));
                }
            }

            string plain = Path.Combine(dataFolder, eventId + ".xml");
            return File.Exists(plain) ? File.ReadAllText(plain) : null;
        }

        static XElement Child(XElement parent, string localName)
        {
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }
    }
}
