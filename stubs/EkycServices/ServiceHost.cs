// Part of the stand-in for the outside web services: the HttpListener on 127.0.0.1 and its routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace EkycServices
{
    /// <summary>One request, with what the handler needs to answer it.</summary>
    public sealed class Call
    {
        public HttpListenerRequest Request;
        public byte[] Body;
        public Registry Registry;
        public ServiceHost Host;

        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        public Dictionary<string, object> Json()
        {
            return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(Text);
        }

        /// <summary>The user and password of a Basic Authorization header, or nulls.</summary>
        public string[] Basic()
        {
            string header = Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return new string[2];
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            return colon < 0 ? new string[2] : new[] { pair.Substring(0, colon), pair.Substring(colon + 1) };
        }
    }

    /// <summary>An answer: status, content type and body.</summary>
    public sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];

        public static Reply Json(int status, object value)
        {
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(value)) };
        }
    }

    public sealed class ServiceHost : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string registryFile;
        private readonly Dictionary<string, Func<Call, Reply>> routes = new Dictionary<string, Func<Call, Reply>>(StringComparer.OrdinalIgnoreCase);
        private Thread thread;

        /// <summary>Documents sent for e-stamping, by their id.</summary>
        internal readonly Dictionary<string, byte[]> Documents = new Dictionary<string, byte[]>();

        /// <summary>KYC requests raised, by their id (each a field map the Digio endpoints read and change).</summary>
        internal readonly Dictionary<string, Dictionary<string, object>> KycRequests = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>Penny drops made, by their transaction reference (the IMPS status enquiry reads them).</summary>
        internal readonly Dictionary<string, Dictionary<string, object>> Transactions = new Dictionary<string, Dictionary<string, object>>();

        public ServiceHost(int port, string registryFile)
        {
            this.registryFile = registryFile;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            BankServices.Register(routes);
            PanServices.Register(routes);
            FaceMatch.Register(routes);
            DigioKyc.Register(routes);
            EStamp.Register(routes);
            FileUpload.Register(routes);
        }

        public string BaseUrl { get; private set; }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var call = new Call { Request = context.Request, Body = body.ToArray(), Registry = new Registry(registryFile), Host = this };
                Func<Call, Reply> handler;
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (!routes.TryGetValue(path, out handler))
                    foreach (var route in routes)   // "/a/*" serves every path under /a/
                        if (route.Key.EndsWith("/*") && path.StartsWith(route.Key.TrimEnd('*'), StringComparison.OrdinalIgnoreCase))
                            handler = route.Value;
                reply = handler != null
                    ? handler(call)
                    : Reply.Json(404, new Dictionary<string, object> { { "code", "NOT_FOUND" }, { "message", "No such service" } });
            }
            catch (Exception e)
            {
                reply = Reply.Json(400, new Dictionary<string, object> { { "code", "BAD_REQUEST" }, { "message", e.Message } });
            }
            context.Response.StatusCode = reply.Status;
            context.Response.KeepAlive = false;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = reply.Body.Length;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }
    }
}
