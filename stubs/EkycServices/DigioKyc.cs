// Part of the stand-in for the outside web services: Digio's DigiLocker KYC requests. A request raised
// (Basic client id and API key) gets an id and an access token; the token refresh replaces that token;
// the response, the manager's approval and the download (a zip of what the request gathered) all act on
// the request raised. Every call checks its credentials against the registry's settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace EkycServices
{
    internal static class DigioKyc
    {
        public static void Register(Dictionary<string, Func<Call, Reply>> routes)
        {
            routes["/digio/kyc/request"] = Raise;
            routes["/digio/token"] = Refresh;
            routes["/digio/kyc/*"] = Response;
            routes["/digio/client/v3/kyc/request/*"] = ManagerOrDownload;
        }

        private static Reply Error(int status, string code, string message)
        {
            return Reply.Json(status, new Dictionary<string, object> { { "code", code }, { "message", message } });
        }

        private static bool Allowed(Call call, string user, string password)
        {
            string[] basic = call.Basic();
            return basic[0] != null && basic[0] == call.Registry.Setting(user) && basic[1] == call.Registry.Setting(password);
        }

        private static Dictionary<string, object> Find(Call call, string id)
        {
            Dictionary<string, object> request;
            lock (call.Host.KycRequests)
                call.Host.KycRequests.TryGetValue(id, out request);
            return request;
        }

        private static Reply Raise(Call call)
        {
            if (!Allowed(call, "digio.kyc.client", "digio.kyc.key"))
                return Error(401, "UNAUTHORIZED", "Invalid client id or API key");
            var body = call.Json();
            string identifier = Convert.ToString(body["identifier"]);
            if (identifier.Length == 0 || (identifier.All(char.IsDigit) ? identifier.Length != 10 : !identifier.Contains("@")))
                return Error(400, "INVALID_IDENTIFIER", "Identifier must be a mobile number or an e-mail address");
            string id = "KID" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
            var request = new Dictionary<string, object>
            {
                { "id", id }, { "code", id }, { "identifier", identifier }, { "purpose", Convert.ToString(body["purpose"]) },
                { "redirect_url", Convert.ToString(body["redirect_url"]) }, { "status", "requested" },
                { "access_token", Guid.NewGuid().ToString("N") }, { "created_at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
            };
            lock (call.Host.KycRequests)
                call.Host.KycRequests[id] = request;
            return Reply.Json(200, request);
        }

        private static Reply Refresh(Call call)
        {
            if (!Allowed(call, "digio.user", "digio.password"))
                return Error(401, "UNAUTHORIZED", "Invalid credentials");
            var form = HttpUtility.ParseQueryString(call.Text);
            if (form["grant_type"] != "refresh_token")
                return Error(400, "UNSUPPORTED_GRANT", "grant_type must be refresh_token");
            lock (call.Host.KycRequests)
            {
                var request = call.Host.KycRequests.Values.FirstOrDefault(r => (string)r["access_token"] == form["access_token"]);
                if (request == null)
                    return Error(401, "INVALID_TOKEN", "Access token is not valid");
                request["access_token"] = Guid.NewGuid().ToString("N");
                // The reply always gives expires_in as "3600", but nothing here expires a token: a
                // token stays valid until a refresh replaces it. Under OAuth 2.0, expires_in is
                // the token's lifetime in seconds, after which the token stops working.
                return Reply.Json(200, new Dictionary<string, object> { { "access_token", request["access_token"] }, { "token_type", "bearer" }, { "expires_in", "3600" } });
            }
        }

        // POST /digio/kyc/{id}/response
        private static Reply Response(Call call)
        {
            if (!Allowed(call, "digio.user", "digio.password"))
                return Error(401, "UNAUTHORIZED", "Invalid credentials");
            string[] path = call.Request.Url.AbsolutePath.Trim('/').Split('/');
            var request = path.Length == 4 && path[3] == "response" ? Find(call, path[2]) : null;
            if (request == null)
                return Error(404, "NOT_FOUND", "No such KYC request");
            return Reply.Json(200, new Dictionary<string, object>
            {
                { "id", request["id"] }, { "status", request["status"] }, { "identifier", request["identifier"] }, { "purpose", request["purpose"] },
            });
        }

        // POST .../client/v3/kyc/request/{id}/update (the manager's action) and GET .../client/v3/kyc/request/{id} (the zip)
        private static Reply ManagerOrDownload(Call call)
        {
            if (!Allowed(call, "digio.pan.user", "digio.pan.key"))
                return Error(401, "UNAUTHORIZED", "Invalid credentials");
            string[] path = call.Request.Url.AbsolutePath.Trim('/').Split('/');
            var request = Find(call, path[5]);
            if (request == null)
                return Error(404, "NOT_FOUND", "No such KYC request");

            if (path.Length == 7 && path[6] == "update")
            {
                string action = Convert.ToString(call.Json()["action_status"]);
                if (action != "approved" && action != "rejected")
                    return Error(400, "INVALID_ACTION", "action_status must be approved or rejected");
                lock (call.Host.KycRequests)
                    request["status"] = action;
                return Reply.Json(200, new Dictionary<string, object> { { "id", request["id"] }, { "status", action } });
            }

            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry(request["id"] + ".json").Open(), Encoding.UTF8))
                writer.Write(new JavaScriptSerializer().Serialize(request));
            return new Reply { ContentType = "application/zip", Body = zip.ToArray() };
        }
    }
}
