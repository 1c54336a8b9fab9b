// Stand-in for the Facebook SDK (sign-in and the graph): it signs in the user that the settings file
// "facebook-user.json" under the persistent data names (id, first_name, last_name, friends), and
// fails when there is no such file. The sign-in is kept between launches until logout, in
// "facebook-login.txt" under the persistent data (the user's id). The graph answers for that user
// and their friends. App requests are kept in "facebook-requests.json" under the persistent data,
// read and deleted through the graph.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IShareResult : IResult { }

    public interface IAppRequestResult : IResult
    {
        bool Cancelled { get; }
    }

    class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
        public bool Cancelled { get; set; }
        public Texture2D Texture { get; set; }
    }

    public class AccessToken
    {
        static string LoginPath { get { return Path.Combine(Application.persistentDataPath, "facebook-login.txt"); } }

        public string UserId { get; internal set; }

        public static AccessToken CurrentAccessToken
        {
            get { return File.Exists(LoginPath) ? new AccessToken { UserId = File.ReadAllText(LoginPath) } : null; }
            internal set
            {
                if (value == null) File.Delete(LoginPath);
                else File.WriteAllText(LoginPath, value.UserId);
            }
        }
    }

    public static class FB
    {
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        static JObject Settings
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "facebook-user.json");
                return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
            }
        }

        /// <summary>
        /// The permissions are ignored and no dialog appears, unlike the SDK's login: the user
        /// comes from the settings file, and the callback runs at once, before this method returns.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            JObject user = Settings;
            if (user != null) AccessToken.CurrentAccessToken = new AccessToken { UserId = (string)user["id"] };
            callback?.Invoke(new Result { Error = user == null ? "no Facebook user on this device" : null, ResultDictionary = new Dictionary<string, object>() });
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        /// <summary>
        /// Only writes the event name to the log, and the value and parameters are ignored, unlike
        /// the SDK, which sends the event to Facebook.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("[Facebook] app event " + logEvent);
        }

        static string RequestsPath { get { return Path.Combine(Application.persistentDataPath, "facebook-requests.json"); } }

        static JArray Requests
        {
            get { return File.Exists(RequestsPath) ? JArray.Parse(File.ReadAllText(RequestsPath)) : new JArray(); }
            set { File.WriteAllText(RequestsPath, value.ToString()); }
        }

        /// <summary>Sends a request from the signed-in user to each of the users.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            // No request dialog appears, unlike the SDK: recipients come only from to, while
            // filters, excludeIds, maxRecipients and title are ignored, and the requests are
            // written to the file at once.
            if (!IsLoggedIn)
            {
                callback?.Invoke(new Result { Error = "not logged in", ResultDictionary = new Dictionary<string, object>() });
                return;
            }
            JArray requests = Requests;
            string requestId = "request-" + (requests.Count + 1) + "-" + DateTime.UtcNow.Ticks;
            foreach (string recipient in to ?? Enumerable.Empty<string>())
            {
                requests.Add(new JObject { { "id", requestId + "_" + recipient }, { "from", AccessToken.CurrentAccessToken.UserId }, { "to", recipient }, { "data", data }, { "message", message } });
            }
            Requests = requests;
            callback?.Invoke(new Result { ResultDictionary = new Dictionary<string, object> { { "request", requestId } } });
        }

        /// <summary>
        /// Answers "/me", "/{id}" (with fields), "/{id}/picture" (a blank picture), "/me/friends" and "/me/apprequests" for the
        /// signed-in user; DELETE "/{request id}" deletes an app request.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            JObject user = IsLoggedIn ? Settings : null;
            if (user == null)
            {
                callback(new Result { Error = "not logged in", ResultDictionary = new Dictionary<string, object>() });
                return;
            }
            string path = query.Split('?')[0].Trim('/');
            if (method == HttpMethod.DELETE)
            {
                JArray kept = new JArray(Requests.Where(r => (string)r["id"] != path));
                Requests = kept;
                callback(new Result { ResultDictionary = new Dictionary<string, object> { { "success", true } } });
                return;
            }
            if (path == "me/apprequests")
            {
                var mine = Requests.Where(r => (string)r["to"] == (string)user["id"]).Select(r => (object)new Dictionary<string, object>
                {
                    { "id", (string)r["id"] }, { "data", (string)r["data"] }, { "message", (string)r["message"] },
                    { "from", new Dictionary<string, object> { { "id", (string)r["from"] } } },
                }).ToList();
                callback(new Result { ResultDictionary = new Dictionary<string, object> { { "data", mine } } });
                return;
            }
            var people = new[] { user }.Concat(user["friends"]?.Children<JObject>() ?? Enumerable.Empty<JObject>()).ToList();
            if (path == "me/friends")
            {
                var friends = people.Skip(1).Select(f => (object)new Dictionary<string, object> { { "id", (string)f["id"] }, { "name", (string)f["name"] } }).ToList();
                callback(new Result { ResultDictionary = new Dictionary<string, object> { { "data", friends } } });
                return;
            }
            if (path.EndsWith("/picture"))
            {
                string id = path.Substring(0, path.Length - "/picture".Length);
                bool known = people.Any(p => (string)p["id"] == id);
                // Unlike the graph's picture edge, the texture here is a new blank 50 by 50 image,
                // not the user's photo.
                callback(new Result { Error = known ? null : "no such user", Texture = known ? new Texture2D(50, 50, TextureFormat.RGBA32, false) : null, ResultDictionary = new Dictionary<string, object>() });
                return;
            }
            JObject person = path == "me" ? user : people.FirstOrDefault(p => (string)p["id"] == path);
            if (person == null)
            {
                callback(new Result { Error = "no such user", ResultDictionary = new Dictionary<string, object>() });
                return;
            }
            string[] names = ((string)person["name"] ?? "").Split(' ');
            callback(new Result
            {
                ResultDictionary = new Dictionary<string, object>
                {
                    { "id", (string)person["id"] },
                    { "first_name", (string)person["first_name"] ?? names[0] },
                    { "last_name", (string)person["last_name"] ?? names.Last() },
                },
            });
        }
    }
}
