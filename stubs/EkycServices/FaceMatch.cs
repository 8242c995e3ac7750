// Part of the stand-in for the outside web services: the face match. It takes two images as multipart
// form data (Image1, Image2) with its id and token headers, compares their pixels and scores each feature
// region of the face, as the library reads them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace EkycServices
{
    internal static class FaceMatch
    {
        public static void Register(Dictionary<string, Func<Call, Reply>> routes)
        {
            routes["/facematch"] = Compare;
        }

        /// <summary>The files of a multipart/form-data body, by their field name.</summary>
        internal static Dictionary<string, byte[]> Parts(Call call)
        {
            string type = call.Request.ContentType ?? "";
            int at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            string boundary = "--" + type.Substring(at + 9).Trim('"');
            var parts = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            string latin = Encoding.GetEncoding("ISO-8859-1").GetString(call.Body);
            foreach (string piece in latin.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headersEnd = piece.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headersEnd < 0)
                    continue;
                string headers = piece.Substring(0, headersEnd);
                int nameAt = headers.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
                if (nameAt < 0)
                    continue;
                string name = headers.Substring(nameAt + 5).Split(';', '\r')[0].Trim().Trim('"');
                string content = piece.Substring(headersEnd + 4);
                if (content.EndsWith("\r\n", StringComparison.Ordinal))
                    content = content.Substring(0, content.Length - 2);
                parts[name] = Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
            }
            return parts;
        }

        private static double[,] Gray(byte[] image)
        {
            const int size = 64;
            using (var source = new Bitmap(new MemoryStream(image)))
            using (var scaled = new Bitmap(source, new Size(size, size)))
            {
                var gray = new double[size, size];
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                    {
                        Color c = scaled.GetPixel(x, y);
                        gray[y, x] = (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
                    }
                return gray;
            }
        }

        /// <summary>1 minus the mean difference of two images over the rows [top, bottom) and columns [left, right).</summary>
        private static double Similarity(double[,] a, double[,] b, int top, int bottom, int left, int right)
        {
            double difference = 0;
            for (int y = top; y < bottom; y++)
                for (int x = left; x < right; x++)
                    difference += Math.Abs(a[y, x] - b[y, x]);
            return 1 - difference / ((bottom - top) * (right - left));
        }

        private static double Spread(double[,] a)
        {
            double min = 1, max = 0;
            foreach (double v in a) { min = Math.Min(min, v); max = Math.Max(max, v); }
            return max - min;
        }

        private static Reply Compare(Call call)
        {
            if (call.Request.Headers["id"] != call.Registry.Setting("facematch.id") || call.Request.Headers["token"] != call.Registry.Setting("facematch.token"))
                return Reply.Json(200, new Dictionary<string, object> { { "Error", "Invalid id or token" } });
            var parts = Parts(call);
            if (!parts.ContainsKey("Image1") || !parts.ContainsKey("Image2"))
                return Reply.Json(200, new Dictionary<string, object> { { "Error", "Two images are needed" } });

            double[,] a = Gray(parts["Image1"]), b = Gray(parts["Image2"]);
            Func<double, string> score = v => Math.Round(v, 4).ToString(CultureInfo.InvariantCulture);
            var features = new Dictionary<string, object>
            {
                { "Response", Math.Round(100 * Similarity(a, b, 0, 64, 0, 64), 2).ToString(CultureInfo.InvariantCulture) + "%" },
                { "Hair", score(Similarity(a, b, 0, 12, 0, 64)) },
                { "Eyebrows", score(Similarity(a, b, 14, 20, 12, 52)) },
                { "Glasses", score(Similarity(a, b, 20, 28, 12, 52)) },
                { "Nose", score(Similarity(a, b, 28, 40, 24, 40)) },
                { "Moustache", score(Similarity(a, b, 40, 44, 18, 46)) },
                { "Mouth", score(Similarity(a, b, 44, 50, 18, 46)) },
                { "Beard", score(Similarity(a, b, 50, 64, 12, 52)) },
                { "Accessories", score((Similarity(a, b, 0, 64, 0, 8) + Similarity(a, b, 0, 64, 56, 64)) / 2) },
                { "Model", score(Similarity(a, b, 8, 56, 8, 56)) },
                { "ModelLevel2", score(Similarity(a, b, 16, 48, 16, 48)) },
                { "NoFace", Spread(a) < 0.05 || Spread(b) < 0.05 ? "1" : "0" },
            };
            return Reply.Json(200, features);
        }
    }
}
