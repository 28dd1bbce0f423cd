// Stand-in for a VMware ESXi or vCenter 5.x server, so that the sensor can be run and tested here: it is not
// that server and commands no machine. It listens on 127.0.0.1 only, serves HTTPS with a self-signed
// certificate made at start, and answers at /sdk the SOAP calls (urn:vim25) that stubs/VimService sends,
// from an inventory file read at start.
//
// Started as: dotnet run --project stubs/EsxiStandIn -- <port> <inventory file>
//
// The inventory file is JSON:
// {
//   "about": "VMware ESXi 5.5.0",   the service content's about.name
//   "user": "root",                 the one user name and password that Login accepts
//   "password": "...",
//   "objects": [                    every managed object; the first Folder, PropertyCollector, PerfManager and
//     {                             SessionManager are the service content's rootFolder, propertyCollector,
//       "type": "HostSystem",       perfManager and sessionManager
//       "moid": "ha-host",
//       "name": "...",              every other member is a property; a property path "a.b" reads "b" in "a"
//       "summary": { ... },
//       "samples": { "cpu.usage": 1500, ... }   the entity's latest sample of each counter, by group.name
//     }
//   ]
// }
// A property value is sent as XML: an object's members become elements, an array repeats its element,
// "@xsi:type" is the value's type, another "@name" an attribute, "#text" the text. A number is sent as an
// xsd:int and a string as an xsd:string. The PerfManager's "perfCounter" lists the counters, and their keys
// are the counterIds of QueryAvailablePerfMetric and QueryPerf.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace EsxiStandIn
{
    class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly XNamespace Vim = "urn:vim25";

        static JsonObject inventory;
        static List<JsonObject> objects;

        static void Main(string[] args)
        {
            int port = Convert.ToInt32(args[0]);
            inventory = JsonNode.Parse(File.ReadAllText(args[1])).AsObject();
            objects = inventory["objects"].AsArray().Select(o => o.AsObject()).ToList();

            RSA key = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
            WebApplication app = builder.Build();
            app.MapPost("/sdk", Answer);
            app.Run();
        }

        static async Task Answer(HttpContext context)
        {
            // No session is checked: any call is answered without a prior Login, unlike a real
            // ESXi or vCenter server, which faults calls other than RetrieveServiceContent when no
            // session is logged in.
            XElement call = (await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted)).Root.Element(Soap + "Body").Elements().First();
            XElement body;
            try
            {
                body = new XElement(Vim + (call.Name.LocalName + "Response"), Returnvals(call));
            }
            catch (InvalidOperationException ex)
            {
                // The fault has only faultcode and faultstring and no detail element naming the
                // fault type, as a real server sends (for example InvalidLogin for a refused
                // login).
                body = new XElement(Soap + "Fault", new XElement("faultcode", "ServerFaultCode"), new XElement("faultstring", ex.Message));
                context.Response.StatusCode = 500;
            }
            XElement envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soapenv", Soap),
                new XAttribute(XNamespace.Xmlns + "xsd", Xsd),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XElement(Soap + "Body", body));
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(envelope.ToString(SaveOptions.DisableFormatting));
        }

        static IEnumerable<XElement> Returnvals(XElement call)
        {
            switch (call.Name.LocalName)
            {
                case "RetrieveServiceContent":
                    return new XElement[] { new XElement(Vim + "returnval",
                        Reference(Vim + "rootFolder", First("Folder")),
                        Reference(Vim + "propertyCollector", First("PropertyCollector")),
                        new XElement(Vim + "about", new XElement(Vim + "name", (string)inventory["about"])),
                        Reference(Vim + "sessionManager", First("SessionManager")),
                        Reference(Vim + "perfManager", First("PerfManager"))) };
                case "Login":
                    if (Text(call, "userName") != (string)inventory["user"] || Text(call, "password") != (string)inventory["password"])
                    {
                        throw new InvalidOperationException("Cannot complete login due to an incorrect user name or password.");
                    }
                    return new XElement[] { new XElement(Vim + "returnval", new XElement(Vim + "userName", Text(call, "userName"))) };
                case "Logout":
                    // Nothing is ended here, since no session is kept.
                    return new XElement[0];
                case "RetrieveProperties":
                    return RetrieveProperties(call);
                case "CurrentTime":
                    return new XElement[] { new XElement(Vim + "returnval", DateTime.UtcNow) };
                case "QueryAvailablePerfMetric":
                    // The time range and interval in the call are ignored, and each sampled
                    // counter is listed once with an empty instance; a real server also lists
                    // per-instance metrics such as each CPU or disk.
                    return Samples(Find(call.Element(Vim + "entity"))).Select(s => new XElement(Vim + "returnval", MetricId(CounterKey(s.Key))));
                case "QueryPerf":
                    return call.Elements(Vim + "querySpec").Select(QueryPerf);
                default:
                    throw new InvalidOperationException(String.Format("Unknown method: {0}", call.Name.LocalName));
            }
        }

        static IEnumerable<XElement> RetrieveProperties(XElement call)
        {
            List<XElement> found = new List<XElement>();
            foreach (XElement spec in call.Elements(Vim + "specSet"))
            {
                foreach (XElement objectSpec in spec.Elements(Vim + "objectSet"))
                {
                    // With a selectSet, the spec traverses the inventory from its root: every object is reached.
                    IEnumerable<JsonObject> reached = objectSpec.Element(Vim + "selectSet") != null ? objects : new JsonObject[] { Find(objectSpec.Element(Vim + "obj")) };
                    foreach (JsonObject o in reached)
                    {
                        foreach (XElement propSpec in spec.Elements(Vim + "propSet").Where(p => Text(p, "type") == (string)o["type"]))
                        {
                            XElement content = new XElement(Vim + "returnval", Reference(Vim + "obj", o));
                            foreach (string path in propSpec.Elements(Vim + "pathSet").Select(p => p.Value))
                            {
                                JsonNode value = path.Split('.').Aggregate((JsonNode)o, (node, name) => node is JsonObject ? node[name] : null);
                                if (value != null)
                                {
                                    content.Add(new XElement(Vim + "propSet", new XElement(Vim + "name", path), new XElement(Vim + "val", TypeOf(value), Content(value))));
                                }
                            }
                            found.Add(content);
                        }
                    }
                }
            }
            return found;
        }

        static XElement QueryPerf(XElement querySpec)
        {
            JsonObject entity = Find(querySpec.Element(Vim + "entity"));
            // The metric has no sampleInfo, and each series holds exactly one value, whatever
            // maxSample or intervalId ask for. A real server sends sampleInfo with a timestamp and
            // interval per sample.
            XElement metric = new XElement(Vim + "returnval", new XAttribute(Xsi + "type", "PerfEntityMetric"), Reference(Vim + "entity", entity));
            foreach (XElement metricId in querySpec.Elements(Vim + "metricId"))
            {
                int counterId = Convert.ToInt32(Text(metricId, "counterId"));
                JsonNode sample = Samples(entity).Where(s => CounterKey(s.Key) == counterId).Select(s => s.Value).FirstOrDefault();
                if (sample != null)
                {
                    metric.Add(new XElement(Vim + "value", new XAttribute(Xsi + "type", "PerfMetricIntSeries"),
                        new XElement(Vim + "id", MetricId(counterId)), new XElement(Vim + "value", (long)sample)));
                }
            }
            return metric;
        }

        static IEnumerable<KeyValuePair<string, JsonNode>> Samples(JsonObject entity)
        {
            return entity["samples"] is JsonObject samples ? samples : new JsonObject();
        }

        static int CounterKey(string groupAndName)
        {
            foreach (JsonNode counter in First("PerfManager")["perfCounter"]["PerfCounterInfo"].AsArray())
            {
                if (String.Format("{0}.{1}", counter["groupInfo"]["key"], counter["nameInfo"]["key"]) == groupAndName)
                {
                    return (int)counter["key"];
                }
            }
            throw new InvalidOperationException(String.Format("No counter {0} in the inventory", groupAndName));
        }

        static object[] MetricId(int counterId)
        {
            return new object[] { new XElement(Vim + "counterId", counterId), new XElement(Vim + "instance", "") };
        }

        static JsonObject First(string type)
        {
            return objects.First(o => (string)o["type"] == type);
        }

        static JsonObject Find(XElement reference)
        {
            JsonObject found = objects.FirstOrDefault(o => (string)o["moid"] == reference.Value);
            if (found == null)
            {
                throw new InvalidOperationException(String.Format("The object has already been deleted or has not been completely created: {0}", reference.Value));
            }
            return found;
        }

        static XElement Reference(XName name, JsonObject o)
        {
            return new XElement(name, new XAttribute("type", (string)o["type"]), (string)o["moid"]);
        }

        static string Text(XElement parent, string name)
        {
            return (string)parent.Element(Vim + name);
        }

        static XAttribute TypeOf(JsonNode value)
        {
            if (value is JsonObject)
            {
                return null;
            }
            return new XAttribute(Xsi + "type", value.GetValueKind() == System.Text.Json.JsonValueKind.Number ? "xsd:int" : "xsd:string");
        }

        static IEnumerable<object> Content(JsonNode value)
        {
            if (!(value is JsonObject o))
            {
                return new object[] { value.ToString() };
            }
            List<object> content = new List<object>();
            foreach (KeyValuePair<string, JsonNode> member in o)
            {
                if (member.Key == "#text")
                {
                    content.Add(member.Value.ToString());
                }
                else if (member.Key.StartsWith("@"))
                {
                    content.Add(new XAttribute(member.Key == "@xsi:type" ? Xsi + "type" : (XName)member.Key.Substring(1), member.Value.ToString()));
                }
                else
                {
                    IEnumerable<JsonNode> items = member.Value is JsonArray array ? array : new JsonNode[] { member.Value };
                    content.AddRange(items.Select(item => new XElement(Vim + member.Key, Content(item))));
                }
            }
            return content;
        }
    }
}
