// Stand-in for the hosted Kinvey backend, run in-process. Each collection is a JSON file in the
// data folder (the KINVEY_DATA_DIR environment variable, by default "caldalor-data" under the
// system temp folder), so records and accounts survive a restart of the app. Uploaded files are
// kept in the same folder and served over HTTP on 127.0.0.1. One lock guards it all, so the
// app's UI thread and thread-pool threads may call it at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: InternalsVisibleTo("Device")]

namespace Kinvey.Core
{
    static class Backend
    {
        static readonly object Gate = new object();
        static HttpListener fileServer;
        static int filePort;

        /// <summary>Reads records as stored: a list that an initializer or setter filled is replaced, not added to.</summary>
        internal static readonly JsonSerializer Reader = JsonSerializer.Create(new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });

        /// <summary>How many requests are being served now.</summary>
        internal static int InFlight;

        /// <summary>The phone has no network (the device's `network off`): every request fails.</summary>
        internal static bool Offline;

        /// <summary>Serves a request on the thread pool, as a network call would come back.</summary>
        internal static async Task<T> Run<T>(Func<T> request)
        {
            Interlocked.Increment(ref InFlight);
            try
            {
                return await Task.Run(() =>
                {
                    if (Offline)
                        throw new System.Net.Http.HttpRequestException("Network is unreachable");
                    return request();
                }).ConfigureAwait(false);
            }
            finally { Interlocked.Decrement(ref InFlight); }
        }

        internal static Task Run(Action request)
        {
            return Run(() => { request(); return true; });
        }

        /// <summary>The id of the signed-in user, or null.</summary>
        internal static string ActiveUserId;

        internal static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("KINVEY_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Path.GetTempPath(), "caldalor-data");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static string CollectionOf(Type type)
        {
            var attribute = type.GetCustomAttribute<KinveyCollectionAttribute>(true);
            if (attribute == null)
                throw new KinveyServiceException(type.Name + " names no collection");
            return attribute.Name;
        }

        /// <summary>Runs the action on the records of a collection and stores them again when asked.</summary>
        internal static TResult Change<TResult>(string collection, Func<JArray, TResult> action, bool write = true)
        {
            lock (Gate)
            {
                var path = Path.Combine(DataFolder, collection + ".json");
                var records = File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
                var result = action(records);
                if (write)
                    File.WriteAllText(path, records.ToString());
                return result;
            }
        }

        internal static List<JObject> All(string collection)
        {
            return Change(collection, records => records.Cast<JObject>().ToList(), false);
        }

        /// <summary>The access rule: a record with a read list goes to its creator and that list only.</summary>
        internal static bool Readable(JObject record)
        {
            var acl = record["_acl"] as JObject;
            var readers = acl?["r"] as JArray;
            if (readers == null)
                return true;
            return ActiveUserId != null
                && ((string)acl["creator"] == ActiveUserId || readers.Any(r => (string)r == ActiveUserId));
        }

        internal static JObject ToRecord(object value, string id, JObject oldAcl)
        {
            var record = JObject.FromObject(value);
            record["_id"] = id;
            var acl = record["_acl"] as JObject ?? new JObject();
            record.Remove("_acl");
            acl["creator"] = (string)oldAcl?["creator"] ?? ActiveUserId;
            if (acl["r"] == null && oldAcl?["r"] != null)
                acl["r"] = oldAcl["r"];
            if (acl["w"] == null && oldAcl?["w"] != null)
                acl["w"] = oldAcl["w"];
            // Written last, so on reading the stored list wins over what a setter built.
            record["_acl"] = acl;
            return record;
        }

        internal static object FromRecord(JObject record, Type type)
        {
            var value = record.ToObject(type, Reader);
            Resolve(value, new Dictionary<string, List<JObject>>());
            return value;
        }

        internal static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 24);
        }

        /// <summary>
        /// Fills the values of references and the addresses of files, two levels deep. Each
        /// referenced collection is read once for all the records resolved with the same
        /// <paramref name="loaded"/>.
        /// </summary>
        internal static void Resolve(object value, Dictionary<string, List<JObject>> loaded, int depth = 0)
        {
            if (value == null || depth > 2)
                return;
            foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || property.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                    continue;
                var field = property.GetValue(value);
                if (field is IKinveyReference reference && reference.Id != null && depth < 2)
                {
                    var collection = CollectionOf(reference.ValueType);
                    List<JObject> records;
                    if (!loaded.TryGetValue(collection, out records))
                        loaded[collection] = records = All(collection);
                    var target = records.FirstOrDefault(r => (string)r["_id"] == reference.Id);
                    if (target != null && Readable(target))
                    {
                        var resolved = target.ToObject(reference.ValueType, Reader);
                        Resolve(resolved, loaded, depth + 1);
                        reference.SetValue(resolved);
                    }
                }
                else if (field is KinveyFileReference file)
                    FillUrl(file);
                else if (field is IEnumerable<KinveyFileReference> files)
                    foreach (var f in files)
                        FillUrl(f);
                else if (field is KinveyObject inner)
                    Resolve(inner, loaded, depth + 1);
            }
        }

        static void FillUrl(KinveyFileReference file)
        {
            if (file != null && file.Id != null)
                file.DownloadUrl = string.Format("http://127.0.0.1:{0}/files/{1}", FilePort(), file.Id);
        }

        internal static string FilesFolder
        {
            get { return Directory.CreateDirectory(Path.Combine(DataFolder, "files")).FullName; }
        }

        /// <summary>Starts the file server on first use, on a free port of 127.0.0.1.</summary>
        static int FilePort()
        {
            lock (Gate)
            {
                if (fileServer != null)
                    return filePort;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                filePort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                fileServer = new HttpListener();
                fileServer.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", filePort));
                fileServer.Start();
                fileServer.BeginGetContext(Serve, null);
                return filePort;
            }
        }

        static void Serve(IAsyncResult result)
        {
            var context = fileServer.EndGetContext(result);
            fileServer.BeginGetContext(Serve, null);
            using (var response = context.Response)
            {
                var id = Path.GetFileName(context.Request.Url.AbsolutePath);
                var path = Path.Combine(FilesFolder, id);
                if (id.Length == 0 || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }
                var bytes = File.ReadAllBytes(path);
                response.ContentType = "image/" + File.ReadAllText(path + ".type");
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
