// Part of the stand-in for the outside web services: the file server. PUT /upload/<folder>/<file> stores
// the body under the registry's upload.folder, which stands for the database server's import directory.
using System;
using System.Collections.Generic;
using System.IO;

namespace EkycServices
{
    internal static class FileUpload
    {
        public static void Register(Dictionary<string, Func<Call, Reply>> routes)
        {
            routes["/upload/*"] = Put;
        }

        private static Reply Put(Call call)
        {
            if (call.Request.HttpMethod != "PUT")
                return Reply.Json(405, new Dictionary<string, object> { { "message", "PUT only" } });
            string root = Path.GetFullPath(call.Registry.Setting("upload.folder"));
            string relative = Uri.UnescapeDataString(call.Request.Url.AbsolutePath.Substring("/upload/".Length));
            string target = Path.GetFullPath(Path.Combine(root, relative));
            if (!target.StartsWith(root.TrimEnd('/') + "/", StringComparison.Ordinal) || relative.Length == 0)
                return Reply.Json(400, new Dictionary<string, object> { { "message", "Path outside the upload folder" } });
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllBytes(target, call.Body);
            return Reply.Json(201, new Dictionary<string, object> { { "message", "Stored " + relative }, { "length", call.Body.Length } });
        }
    }
}
