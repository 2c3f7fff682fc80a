// Replacement of the Google Places web service that the app's venue search calls: it serves text
// search by the words of a name or an address (textsearch) and nearby search ranked by distance
// (nearbysearch) on 127.0.0.1, from the small venue list venues.csv, in the JSON shape the app reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace Device
{
    static class PlacesService
    {
        static HttpListener listener;
        static List<Dictionary<string, object>> venues;

        /// <summary>Starts the service once and returns its base address.</summary>
        internal static string Start()
        {
            if (listener == null)
            {
                venues = Load();
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener = new HttpListener();
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                listener.Start();
                listener.BeginGetContext(Serve, null);
            }
            return listener.Prefixes.First();
        }

        static List<Dictionary<string, object>> Load()
        {
            var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "venues.csv")).Skip(1);
            return lines.Where(l => l.Trim().Length > 0).Select((line, index) =>
            {
                var f = Fields(line);
                var lat = double.Parse(f[4], CultureInfo.InvariantCulture);
                var lng = double.Parse(f[5], CultureInfo.InvariantCulture);
                return new Dictionary<string, object>
                {
                    ["id"] = "venue" + index,
                    ["name"] = f[0],
                    ["formatted_address"] = f[1],
                    ["vicinity"] = f[1].Split(',')[0],
                    ["types"] = f[2].Split('|'),
                    ["rating"] = double.Parse(f[3], CultureInfo.InvariantCulture),
                    ["geometry"] = new { location = new { lat, lng } }
                };
            }).ToList();
        }

        /// <summary>The comma-separated fields of a line; a quoted field may hold commas.</summary>
        static string[] Fields(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            foreach (var c in line)
            {
                if (c == '"')
                    quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        static void Serve(IAsyncResult result)
        {
            var context = listener.EndGetContext(result);
            listener.BeginGetContext(Serve, null);
            using (var response = context.Response)
            {
                var request = context.Request;
                IEnumerable<Dictionary<string, object>> found;
                if (request.Url.AbsolutePath.EndsWith("/textsearch/json"))
                {
                    var words = Plain(request.QueryString["query"] ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Google's text search matches loosely and ranks by relevance. Here a venue is
                    // found only when every query word appears as a substring of its plain name
                    // and address, and results keep the order of venues.csv. For example, "cafe"
                    // also finds a "Cafeteria".
                    found = venues.Where(v => words.Length > 0 && Plain(v["name"] + " " + v["formatted_address"]) is var text && words.All(text.Contains));
                }
                else if (request.Url.AbsolutePath.EndsWith("/nearbysearch/json"))
                {
                    var point = request.QueryString["location"].Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                    // The real nearby search needs a radius or rankby=distance, filters by it and
                    // by type or keyword, and pages 20 results at a time. Here the other
                    // parameters are ignored and every venue is returned, ordered by squared
                    // degree differences of latitude and longitude.
                    found = venues.OrderBy(v => Distance(v, point[0], point[1]));
                }
                else
                {
                    response.StatusCode = 404;
                    return;
                }
                var list = found.ToList();
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { results = list, status = list.Count > 0 ? "OK" : "ZERO_RESULTS" }));
                response.ContentType = "application/json";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        /// <summary>The text in lower case, with punctuation such as commas and plus signs as spaces.</summary>
        static string Plain(string text)
        {
            return new string(text.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray());
        }

        static double Distance(Dictionary<string, object> venue, double lat, double lng)
        {
            dynamic geometry = venue["geometry"];
            return Math.Pow(geometry.location.lat - lat, 2) + Math.Pow(geometry.location.lng - lng, 2);
        }
    }
}
