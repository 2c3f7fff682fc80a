// Stand-in for the Kinvey client library and its hosted backend: the entry points the app calls (settings, the data
// service of a collection, users, files), each doing its work on the in-process Backend.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Kinvey.Core
{
    /// <summary>The application's key and credential, as Init sets them.</summary>
    public class KinveySettings
    {
        static readonly KinveySettings Instance = new KinveySettings();

        public static KinveySettings Get()
        {
            return Instance;
        }

        public string AppKey { get; set; }

        public string AppAuthToken { get; set; }
    }

    public enum KinveyFileAccess
    {
        PUBLIC,
        PRIVATE
    }

    public static class KinveyFactory
    {
        public static KinveyService<T> GetService<T>() where T : KinveyObject
        {
            return new KinveyService<T>();
        }

        public static IKinveyUserService GetUserService()
        {
            return new KinveyUserService();
        }

        public static IKinveyFileService GetFileService()
        {
            return new KinveyFileService();
        }
    }

    /// <summary>Create, read, update and delete on the collection of T.</summary>
    public class KinveyService<T> where T : KinveyObject
    {
        readonly string collection = Backend.CollectionOf(typeof(T));

        public Task<T> Create(T value)
        {
            return Backend.Run(() => Store(value, Backend.NewId()));
        }

        /// <summary>Replaces the record of the same id; creates one when there is no id.</summary>
        public Task<T> Update(T value)
        {
            return Backend.Run(() => Store(value, value.Id ?? Backend.NewId()));
        }

        public Task<int> Delete(T value)
        {
            return Backend.Run(() => Backend.Change(collection,
                records => Remove(records, r => (string)r["_id"] == value.Id)));
        }

        public Task<int> Delete(KinveyConstraints<T> query)
        {
            return Backend.Run(() => Backend.Change(collection,
                records => Remove(records, r => Backend.Readable(r) && query.Matches(r.ToObject<T>(Backend.Reader)))));
        }

        public Task<T> Read(string id)
        {
            return Backend.Run(() =>
            {
                var record = Backend.All(collection).FirstOrDefault(r => (string)r["_id"] == id);
                if (record == null || !Backend.Readable(record))
                    throw new KinveyServiceException("EntityNotFound: " + collection + "/" + id);
                return (T)Backend.FromRecord(record, typeof(T));
            });
        }

        /// <summary>The readable records that match, nearest first after a Near condition, then paged.</summary>
        public Task<IEnumerable<T>> Read(KinveyConstraints<T> query, KinveyModifiers<T> modifiers)
        {
            return Backend.Run(() =>
            {
                IEnumerable<T> found = Matching(query);
                if (query.Distance != null)
                    found = found.OrderBy(query.Distance);
                found = found.Skip(modifiers.Skip);
                if (modifiers.Limit > 0)
                    found = found.Take(modifiers.Limit);
                var page = found.ToList();
                var loaded = new Dictionary<string, List<JObject>>();
                foreach (var record in page)
                    Backend.Resolve(record, loaded);
                return (IEnumerable<T>)page;
            });
        }

        public Task<int> Count(KinveyConstraints<T> query)
        {
            return Backend.Run(() => Matching(query).Count);
        }

        List<T> Matching(KinveyConstraints<T> query)
        {
            return Backend.All(collection).Where(Backend.Readable)
                .Select(r => r.ToObject<T>(Backend.Reader)).Where(query.Matches).ToList();
        }

        T Store(T value, string id)
        {
            var stored = Backend.Change(collection, records =>
            {
                var old = records.Cast<JObject>().FirstOrDefault(r => (string)r["_id"] == id);
                var record = Backend.ToRecord(value, id, old?["_acl"] as JObject);
                if (old != null)
                    old.Replace(record);
                else
                    records.Add(record);
                return record;
            });
            return (T)Backend.FromRecord(stored, typeof(T));
        }

        static int Remove(JArray records, Func<JObject, bool> which)
        {
            var gone = records.Cast<JObject>().Where(which).ToList();
            foreach (var record in gone)
                record.Remove();
            return gone.Count;
        }
    }

    /// <summary>A backend account.</summary>
    public class KinveyUser
    {
        public string Id { get; set; }

        public string Username { get; set; }

        public string Email { get; set; }
    }

    public interface IKinveyUserService
    {
        Task<KinveyUser> SignUp(string username, string password, string email);
        Task<KinveyUser> LogIn(string username, string password);
        void LogOut();
        KinveyUser CurrentUser { get; }
        Task<IEnumerable<KinveyUser>> Read();
        Task ResetPassword(string username);
        Task<string> RegisterDeviceForPush(string platform, string deviceId, string userId);
    }

    /// <summary>
    /// Accounts are the records of the "user" collection, beside the members' own fields: destroying
    /// one ends the account. Their passwords, hashed, are in "_credentials". Password resets and push
    /// devices are recorded, nothing is sent.
    /// </summary>
    class KinveyUserService : IKinveyUserService
    {
        const string Users = "user";

        public Task<KinveyUser> SignUp(string username, string password, string email)
        {
            return Backend.Run(() =>
            {
                var id = Backend.NewId();
                Backend.Change("_credentials", records =>
                {
                    if (Backend.All(Users).Any(r => (string)r["username"] == username))
                        throw new KinveyServiceException("UserAlreadyExists: " + username);
                    foreach (var stale in records.Where(r => (string)r["username"] == username).ToList())
                        stale.Remove();
                    records.Add(new JObject { ["_id"] = id, ["username"] = username, ["hash"] = Hash(password) });
                    return id;
                });
                Backend.ActiveUserId = id;
                var user = new JObject { ["username"] = username, ["email"] = email };
                Backend.Change(Users, records => { records.Add(Backend.ToRecord(user, id, null)); return id; });
                return new KinveyUser { Id = id, Username = username, Email = email };
            });
        }

        public Task<KinveyUser> LogIn(string username, string password)
        {
            return Backend.Run(() =>
            {
                var account = Backend.All("_credentials").FirstOrDefault(r => (string)r["username"] == username);
                if (account == null || (string)account["hash"] != Hash(password) || !Backend.All(Users).Any(r => (string)r["_id"] == (string)account["_id"]))
                    throw new KinveyServiceException("InvalidCredentials: wrong username or password");
                Backend.ActiveUserId = (string)account["_id"];
                return CurrentUser;
            });
        }

        public void LogOut()
        {
            Backend.ActiveUserId = null;
        }

        public KinveyUser CurrentUser
        {
            get
            {
                var id = Backend.ActiveUserId;
                var record = id == null ? null : Backend.All(Users).FirstOrDefault(r => (string)r["_id"] == id);
                return record == null ? null : ToUser(record);
            }
        }

        public Task<IEnumerable<KinveyUser>> Read()
        {
            return Backend.Run(() => (IEnumerable<KinveyUser>)Backend.All(Users).Select(ToUser).ToList());
        }

        public Task ResetPassword(string username)
        {
            return Backend.Run(() => Record("_password_resets", new JObject { ["username"] = username }));
        }

        public Task<string> RegisterDeviceForPush(string platform, string deviceId, string userId)
        {
            return Backend.Run(() => Record("_push_devices",
                new JObject { ["platform"] = platform, ["deviceId"] = deviceId, ["userId"] = userId }));
        }

        static string Record(string collection, JObject entry)
        {
            entry["_id"] = Backend.NewId();
            entry["when"] = DateTime.UtcNow;
            return Backend.Change(collection, records => { records.Add(entry); return (string)entry["_id"]; });
        }

        static KinveyUser ToUser(JObject record)
        {
            return new KinveyUser { Id = (string)record["_id"], Username = (string)record["username"], Email = (string)record["email"] };
        }

        static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }
    }

    public interface IKinveyFileService
    {
        Task<string> Upload(string fileType, KinveyFileAccess access, byte[] data);
    }

    /// <summary>Keeps uploaded bytes in the data folder, where the file server finds them by id.</summary>
    class KinveyFileService : IKinveyFileService
    {
        /// <summary>
        /// The access argument is ignored in this stub: the file is stored the same way for PUBLIC
        /// and PRIVATE. In Kinvey, this choice decides whether the file is public or private.
        /// </summary>
        public Task<string> Upload(string fileType, KinveyFileAccess access, byte[] data)
        {
            return Backend.Run(() =>
            {
                var id = Backend.NewId();
                var path = Path.Combine(Backend.FilesFolder, id);
                File.WriteAllBytes(path, data);
                File.WriteAllText(path + ".type", fileType);
                return id;
            });
        }
    }
}
