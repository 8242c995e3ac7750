// Part of the stand-in for the outside web services: e-stamping. A document sent (with the wallet's
// secret key) is kept under a new id; its download (with the wallet's access key) is that same PDF,
// stamped: a line marking the stamp, its number and date, appended after the document's own bytes.
using System;
using System.Collections.Generic;
using System.Text;

namespace EkycServices
{
    internal static class EStamp
    {
        public static void Register(Dictionary<string, Func<Call, Reply>> routes)
        {
            routes["/estamp/documents"] = Receive;
            routes["/estamp/document/*"] = Download;
        }

        private static Reply Receive(Call call)
        {
            if (call.Request.Headers["Authorization"] != call.Registry.Setting("estamp.secretkey"))
                return Reply.Json(401, new Dictionary<string, object> { { "responseMsg", "Invalid secret key" } });
            var details = (Dictionary<string, object>)call.Json()["documentDetails"];
            byte[] content = Convert.FromBase64String(Convert.ToString(details["documentContent"]));
            if (content.Length == 0 || string.IsNullOrWhiteSpace(Convert.ToString(details["signerName"])))
                return Reply.Json(400, new Dictionary<string, object> { { "responseMsg", "Document and signer are needed" } });
            string id = "DOC" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            lock (call.Host.Documents)
                call.Host.Documents[id] = content;
            return Reply.Json(200, new Dictionary<string, object> { { "documentId", id }, { "responseMsg", "Document " + details["documentName"] + " received for stamping" } });
        }

        private static Reply Download(Call call)
        {
            if (call.Request.Headers["AccessKey"] != call.Registry.Setting("estamp.accesskey"))
                return Reply.Json(401, new Dictionary<string, object> { { "responseMsg", "Invalid access key" } });
            string id = call.Request.Url.AbsolutePath.Substring("/estamp/document/".Length);
            byte[] document;
            lock (call.Host.Documents)
                call.Host.Documents.TryGetValue(id, out document);
            if (document == null)
                return Reply.Json(404, new Dictionary<string, object> { { "responseMsg", "No such document" } });

            string stamp = "\n% e-Stamp " + id + " stamped on " + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "\n%%EOF\n";
            var stamped = new byte[document.Length + stamp.Length];
            Buffer.BlockCopy(document, 0, stamped, 0, document.Length);
            Encoding.ASCII.GetBytes(stamp).CopyTo(stamped, document.Length);
            return Reply.Json(200, new Dictionary<string, object>
            {
                { "providerType", "ESTAMP" }, { "path", "/estamp/" + DateTime.Now.Year }, { "dir", "stamped" },
                { "file", id + ".pdf" }, { "data", Convert.ToBase64String(stamped) },
            });
        }
    }
}
