// Part of the stand-in for the outside web services: PAN checks. vasLibrary's check takes a detached
// CMS signature of "<user id>|<PAN>" and answers eleven '|' fields for a PAN holder in the registry, or an
// error code; Digio's check (Basic credentials) compares the name and date of birth given with the registry.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Web;

namespace EkycServices
{
    internal static class PanServices
    {
        public static void Register(Dictionary<string, Func<Call, Reply>> routes)
        {
            routes["/vaslibrary/pan"] = VasLibrary;
            routes["/digio/pan"] = DigioPan;
        }

        private static Reply Text(string text)
        {
            return new Reply { ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(text) };
        }

        private static Reply VasLibrary(Call call)
        {
            var form = HttpUtility.ParseQueryString(call.Text);
            string user = form["gcUserId"], pan = (form["gcPanNumber"] ?? "").Trim().ToUpperInvariant();
            if (user != call.Registry.Setting("vaslibrary.user"))
                return Text("INVALIDUSER");
            try
            {
                var cms = new SignedCms(new ContentInfo(Encoding.ASCII.GetBytes(user + "|" + form["gcPanNumber"])), true);
                cms.Decode(Convert.FromBase64String(form["gcXmlString"]));
                cms.CheckSignature(true);
            }
            catch (Exception)
            {
                return Text("SIGNATUREINVALID");
            }

            // pan|number|name|dob|status|city code
            string[] holder = call.Registry.Find("pan", r => r[1] == pan);
            if (holder == null)
                return Text("NOTFOUND");
            return Text(string.Join("|", "Y", pan, holder[5], holder[3], holder[2], holder[4], "", "", "", "", DateTime.Today.ToString("dd/MM/yyyy")));
        }

        private static Reply DigioPan(Call call)
        {
            string[] basic = call.Basic();
            if (basic[0] != call.Registry.Setting("digio.pan.user") || basic[1] != call.Registry.Setting("digio.pan.key"))
                return Reply.Json(401, new Dictionary<string, object> { { "code", "UNAUTHORIZED" }, { "message", "Invalid credentials" } });
            var request = call.Json();
            string pan = Convert.ToString(request["id_no"]).Trim().ToUpperInvariant();
            string[] holder = call.Registry.Find("pan", r => r[1] == pan);
            bool nameMatched = holder != null && string.Equals(holder[2], Convert.ToString(request["name"]).Trim(), StringComparison.OrdinalIgnoreCase);
            bool dobMatched = holder != null && holder[3] == Convert.ToString(request["dob"]).Trim();
            return Reply.Json(200, new Dictionary<string, object>
            {
                { "id_no", pan },
                { "pan_status", holder == null ? "INVALID" : holder[4] },
                { "name_matched", nameMatched ? "true" : "false" },
                { "dob_matched", dobMatched ? "true" : "false" },
            });
        }
    }
}
