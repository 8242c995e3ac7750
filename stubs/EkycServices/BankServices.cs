// Part of the stand-in for the outside web services: bank account checks. Digio's bank account
// verification (Basic credentials), NSDL's penny drop (HMAC-SHA512 signature keyed by the partner
// token of the entity) and the IMPS status enquiry of a penny drop made before (token keyed by the
// maker scheme). Accounts come from the registry; nothing is answered that the registry does not hold.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace EkycServices
{
    internal static class BankServices
    {
        public static void Register(Dictionary<string, Func<Call, Reply>> routes)
        {
            routes["/digio/bank_account"] = Digio;
            routes["/nsdl/pennydrop"] = Nsdl;
            routes["/imps/status"] = ImpsStatus;
        }

        internal static string Hmac(string key, string data)
        {
            using (var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }

        private static Dictionary<string, object> Error(string code, string message)
        {
            return new Dictionary<string, object> { { "code", code }, { "message", message }, { "details", code + ": " + message } };
        }

        private static Reply Digio(Call call)
        {
            string[] basic = call.Basic();
            if (basic[0] != call.Registry.Setting("digio.user") || basic[1] != call.Registry.Setting("digio.password"))
                return Reply.Json(401, Error("UNAUTHORIZED", "Invalid credentials"));
            var request = call.Json();
            string account = Convert.ToString(request["beneficiary_account_no"]), ifsc = Convert.ToString(request["beneficiary_ifsc"]);
            string[] holder = call.Registry.Find("account", r => r[1] == account && r[2] == ifsc);
            if (holder == null)
                return Reply.Json(400, Error("ACCOUNT_NOT_FOUND", "Account " + account + " not found at " + ifsc));
            return Reply.Json(200, new Dictionary<string, object>
            {
                { "id", "BAV" + Guid.NewGuid().ToString("N").Substring(0, 12) },
                { "verified", "true" },
                { "beneficiary_name_with_bank", holder[3] },
                { "beneficiary_account_no", account },
                { "beneficiary_ifsc", ifsc },
            });
        }

        private static string Field(Dictionary<string, object> json, params string[] path)
        {
            object value = json;
            foreach (string name in path)
                value = ((Dictionary<string, object>)value)[name];
            return Convert.ToString(value);
        }

        private static Reply Nsdl(Call call)
        {
            var request = call.Json();
            string partnerToken = call.Registry.Setting("nsdl.partnertoken." + Field(request, "entityToken"));
            if (partnerToken == null)
                return Reply.Json(401, new Dictionary<string, object> { { "status", "FAILED" }, { "respCode", "INVALID_ENTITY" } });

            // the fields signed, in the order NSDL signs them
            string[] bank = { "channelDetails", "ridElecBlock", "bankDetails" };
            string signed = Field(request, "inputMode") + Field(request, "entityToken") + Field(request, "chanTranId") + Field(request, "reqId")
                + Field(request, "partnerRequestId") + Field(request, bank[0], bank[1], bank[2], "chanId") + Field(request, bank[0], bank[1], bank[2], "bnkActNum")
                + Field(request, bank[0], bank[1], bank[2], "clientName") + Field(request, bank[0], bank[1], bank[2], "ifscCode")
                + Field(request, bank[0], "chanTelTypeCsv") + Field(request, bank[0], "chanRelationCode") + Field(request, bank[0], "inqMachineIp")
                + Field(request, bank[0], bank[1], "ridElimiter") + Field(request, bank[0], bank[1], "transRelationType") + Field(request, bank[0], bank[1], "timestamp")
                + Field(request, bank[0], "chanTranSubTyp");
            if (Hmac(partnerToken, signed) != Field(request, bank[0], "ridElecSignature"))
                return Reply.Json(401, new Dictionary<string, object> { { "status", "FAILED" }, { "respCode", "SIGNATURE_MISMATCH" } });

            string reference = Field(request, "reqId"), account = Field(request, bank[0], bank[1], bank[2], "bnkActNum"), ifsc = Field(request, bank[0], bank[1], bank[2], "ifscCode");
            string[] holder = call.Registry.Find("account", r => r[1] == account && r[2] == ifsc);
            var reply = new Dictionary<string, object>
            {
                { "reqId", reference },
                { "status", holder == null ? "FAILED" : "SUCCESS" },
                { "respCode", holder == null ? "ACCOUNT_NOT_FOUND" : "00" },
                { "bnkActNum", account },
                { "ifscCode", ifsc },
                { "nameAsPerBank", holder == null ? "" : holder[3] },
            };
            lock (call.Host.Transactions)
                call.Host.Transactions[reference] = reply;
            return Reply.Json(200, reply);
        }

        private static Reply ImpsStatus(Call call)
        {
            var request = call.Json();
            // the maker scheme is the token's key, held by both sides and never sent
            string maker = call.Registry.Setting("imps.makerscheme");
            if (Field(request, "sourceSystemId") != call.Registry.Setting("imps.sourcesystem"))
                return Reply.Json(401, new Dictionary<string, object> { { "status", "FAILED" }, { "respCode", "UNKNOWN_SCHEME" } });
            string signed = Field(request, "sourceSystemId") + Field(request, "checkerScheme") + Field(request, "transTyp") + Field(request, "chanTxnRefId");
            if (Hmac(maker, signed) != Field(request, "token"))
                return Reply.Json(401, new Dictionary<string, object> { { "status", "FAILED" }, { "respCode", "TOKEN_MISMATCH" } });

            Dictionary<string, object> made;
            lock (call.Host.Transactions)
                call.Host.Transactions.TryGetValue(Field(request, "chanTxnRefId"), out made);
            return Reply.Json(200, new Dictionary<string, object>
            {
                { "chanTxnRefId", Field(request, "chanTxnRefId") },
                { "userTxnRefId", Field(request, "userTxnRefId") },
                { "status", made == null ? "NOT_FOUND" : Convert.ToString(made["status"]) },
                { "nameAsPerBank", made == null ? "" : Convert.ToString(made["nameAsPerBank"]) },
            });
        }
    }
}
