// Stand-in for the Nancy web framework: modules that register routes with Get["/path"] = handler,
// the request they see, route parameters as a dynamic dictionary, and the engine that picks the
// best route for a request, runs it (awaiting a Task result) and turns its result into a response.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Nancy
{
    public abstract class NancyModule
    {
        internal readonly List<Route> Routes = new List<Route>();

        protected NancyModule() : this(string.Empty) { }

        protected NancyModule(string modulePath)
        {
            ModulePath = modulePath ?? string.Empty;
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            Put = new RouteBuilder("PUT", this);
            Patch = new RouteBuilder("PATCH", this);
            Delete = new RouteBuilder("DELETE", this);
        }

        public string ModulePath { get; }
        public RouteBuilder Get { get; }
        public RouteBuilder Post { get; }
        public RouteBuilder Put { get; }
        public RouteBuilder Patch { get; }
        public RouteBuilder Delete { get; }
        public NancyContext Context { get; set; }
        public Request Request => Context?.Request;

        public class RouteBuilder
        {
            private readonly string method;
            private readonly NancyModule module;

            public RouteBuilder(string method, NancyModule module)
            {
                this.method = method;
                this.module = module;
            }

            public Func<dynamic, dynamic> this[string path]
            {
                set { module.Routes.Add(new Route(method, "/" + (module.ModulePath.Trim('/') + "/" + path.Trim('/')).Trim('/'), value)); }
            }
        }
    }

    internal class Route
    {
        public readonly string Method;
        public readonly string[] Segments;
        public readonly Func<dynamic, dynamic> Action;

        public Route(string method, string path, Func<dynamic, dynamic> action)
        {
            Method = method;
            Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Action = action;
        }

        /// <summary>Number of literal segments matched, or -1 when the path does not fit.</summary>
        public int Match(string[] path, DynamicDictionary captures)
        {
            if (path.Length != Segments.Length) return -1;
            int literals = 0;
            for (int i = 0; i < path.Length; i++)
            {
                string s = Segments[i];
                if (s.StartsWith("{") && s.EndsWith("}")) captures[s.Substring(1, s.Length - 2)] = Uri.UnescapeDataString(path[i]);
                else if (string.Equals(s, path[i], StringComparison.OrdinalIgnoreCase)) literals++;
                else return -1;
            }
            return literals;
        }
    }

    public class NancyContext
    {
        public Request Request { get; set; }
    }

    public class Url
    {
        public string Path { get; set; }
        public string Query { get; set; }
    }

    public class Request
    {
        public Request(string method, string path, string query, IDictionary<string, IEnumerable<string>> headers, Stream body)
        {
            Method = method;
            Path = path;
            Url = new Url { Path = path, Query = query ?? string.Empty };
            Headers = new RequestHeaders(headers);
            Body = body ?? new MemoryStream();
        }

        public string Method { get; }
        public string Path { get; }
        public Url Url { get; }
        public RequestHeaders Headers { get; }
        public Stream Body { get; }
    }

    /// <summary>The request's headers; each name with its values.</summary>
    public class RequestHeaders : IEnumerable<KeyValuePair<string, IEnumerable<string>>>
    {
        private readonly IDictionary<string, IEnumerable<string>> headers;

        public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            this.headers = headers ?? new Dictionary<string, IEnumerable<string>>();
        }

        public IEnumerable<string> this[string name] =>
            headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).SelectMany(h => h.Value);

        public IEnumerator<KeyValuePair<string, IEnumerable<string>>> GetEnumerator() => headers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Route parameters by name; a name the route did not capture gives an empty value.</summary>
    public class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The indexer here can only be set, whereas Nancy's DynamicDictionary indexer can also be
        /// read, so route parameters in this stub are reachable only as dynamic members such as
        /// parameters.id.
        /// </summary>
        public object this[string name]
        {
            set { values[name] = value; }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            values.TryGetValue(binder.Name, out var value);
            result = new DynamicDictionaryValue(value);
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => values.Keys;
    }

    public class DynamicDictionaryValue : DynamicObject
    {
        private readonly object value;

        public DynamicDictionaryValue(object value) { this.value = value; }

        public bool HasValue => value != null;
        public object Value => value;

        public override string ToString() => value?.ToString() ?? string.Empty;

        public static implicit operator string(DynamicDictionaryValue v) => v?.value?.ToString();

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (binder.Type == typeof(string) || binder.Type == typeof(object)) { result = value?.ToString(); return true; }
            result = value == null ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(binder.Type) ?? binder.Type);
            return true;
        }

        public override bool TryBinaryOperation(BinaryOperationBinder binder, object arg, out object result)
        {
            string other = arg is DynamicDictionaryValue d ? d.value?.ToString() : arg?.ToString();
            switch (binder.Operation)
            {
                case System.Linq.Expressions.ExpressionType.Equal: result = value?.ToString() == other; return true;
                case System.Linq.Expressions.ExpressionType.NotEqual: result = value?.ToString() != other; return true;
                case System.Linq.Expressions.ExpressionType.Add: result = ToString() + other; return true;
            }
            result = null;
            return false;
        }

        public override bool Equals(object obj) => (obj is DynamicDictionaryValue d ? d.value?.ToString() : obj?.ToString()) == value?.ToString();
        public override int GetHashCode() => value?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Only four status codes exist in this stub, whereas Nancy's HttpStatusCode enum lists the
    /// full set of HTTP status codes, so a handler returning any other code will not compile
    /// against it.
    /// </summary>
    public enum HttpStatusCode
    {
        OK = 200,
        NotFound = 404,
        MethodNotAllowed = 405,
        InternalServerError = 500
    }

    /// <summary>
    /// The body is a plain byte array here, whereas Nancy's Response writes its body through a
    /// Contents delegate that takes the output stream and also carries Headers and Cookies, which
    /// this stub does not have.
    /// </summary>
    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html";
        public byte[] Body { get; set; } = new byte[0];
    }

    /// <summary>
    /// Finds the modules of the loaded assemblies, matches a request to the route with the most
    /// literal segments (first registered on a tie), runs it with a fresh module instance and
    /// makes a response: a string as text, any other model as JSON.
    /// </summary>
    public class NancyEngine
    {
        private List<Type> moduleTypes;

        private List<Type> ModuleTypes => moduleTypes ?? (moduleTypes = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .Where(t => typeof(NancyModule).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .ToList());

        public Response HandleRequest(Request request)
        {
            string[] path = request.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            NancyModule bestModule = null;
            Route best = null;
            DynamicDictionary bestCaptures = null;
            int bestScore = -1;
            bool pathKnown = false;

            foreach (var type in ModuleTypes)
            {
                var module = (NancyModule)Activator.CreateInstance(type);
                foreach (var route in module.Routes)
                {
                    var captures = new DynamicDictionary();
                    int score = route.Match(path, captures);
                    if (score < 0) continue;
                    pathKnown = true;
                    if (!string.Equals(route.Method, request.Method, StringComparison.OrdinalIgnoreCase) || score <= bestScore) continue;
                    bestModule = module; best = route; bestCaptures = captures; bestScore = score;
                }
            }

            if (best == null)
                return new Response { StatusCode = pathKnown ? HttpStatusCode.MethodNotAllowed : HttpStatusCode.NotFound };

            bestModule.Context = new NancyContext { Request = request };
            object result = best.Action(bestCaptures);
            if (result is Task task)
            {
                task.GetAwaiter().GetResult();
                var resultProperty = task.GetType().GetProperty("Result");
                result = resultProperty != null && resultProperty.PropertyType.Name != "VoidTaskResult" ? resultProperty.GetValue(task) : null;
            }

            if (result is Response response) return response;
            if (result is HttpStatusCode code) return new Response { StatusCode = code };
            if (result is string text) return new Response { ContentType = "text/html", Body = Encoding.UTF8.GetBytes(text) };
            return new Response { ContentType = "application/json", Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)) };
        }
    }
}

namespace Nancy.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>Reads the whole stream as text (UTF-8 unless told) from its start, leaving it readable again.</summary>
        public static string AsString(this Stream stream, Encoding encoding = null)
        {
            if (stream.CanSeek) stream.Position = 0;
            var reader = new StreamReader(stream, encoding ?? Encoding.UTF8);
            string text = reader.ReadToEnd();
            if (stream.CanSeek) stream.Position = 0;
            return text;
        }
    }
}

namespace Nancy.Hosting.Wcf
{
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    /// <summary>
    /// A WCF web service that takes every request under its address and hands it to the Nancy engine.
    /// </summary>
    [ServiceContract]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class NancyWcfGenericService
    {
        private readonly NancyEngine engine = new NancyEngine();

        [OperationContract]
        [WebInvoke(UriTemplate = "*", Method = "*")]
        public Stream HandleRequests(Stream requestBody)
        {
            var context = WebOperationContext.Current;
            var incoming = context.IncomingRequest;
            var match = incoming.UriTemplateMatch;
            string basePath = match.BaseUri.AbsolutePath.TrimEnd('/');
            string path = match.RequestUri.AbsolutePath.Substring(Math.Min(basePath.Length, match.RequestUri.AbsolutePath.Length));

            var headers = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in incoming.Headers.AllKeys)
                headers[name] = incoming.Headers.GetValues(name) ?? new string[0];

            var body = new MemoryStream();
            requestBody?.CopyTo(body);
            body.Position = 0;

            Response response;
            try
            {
                // The local relay sends methods this host does not take as POST, naming them in X-HTTP-Method-Override.
                string method = incoming.Headers["X-HTTP-Method-Override"] ?? incoming.Method;
                response = engine.HandleRequest(new Request(method, path, match.RequestUri.Query.TrimStart('?'), headers, body));
            }
            catch (Exception ex)
            {
                response = new Response { StatusCode = Nancy.HttpStatusCode.InternalServerError, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(ex.Message) };
            }

            context.OutgoingResponse.StatusCode = (System.Net.HttpStatusCode)(int)response.StatusCode;
            context.OutgoingResponse.ContentType = response.ContentType;
            return new MemoryStream(response.Body);
        }
    }
}
