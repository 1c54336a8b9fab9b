// Stand-in for the Facebook SDK (sign-in and the graph): it signs in the user that the settings file
// "facebook-user.json" under the persistent data names (id, first_name, last_name, friends), and
// fails when there is no such file. The graph answers for that user and their friends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET, POST }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public interface IShareResult : IResult { }

    class Result : ILoginResult, IGraphResult, IShareResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    public class AccessToken
    {
        public string UserId { get; internal set; }
        public static AccessToken CurrentAccessToken { get; internal set; }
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

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            JObject user = Settings;
            if (user != null) AccessToken.CurrentAccessToken = new AccessToken { UserId = (string)user["id"] };
            callback?.Invoke(new Result { Error = user == null ? "no Facebook user on this device" : null, ResultDictionary = new Dictionary<string, object>() });
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        /// <summary>Answers "/me", "/{id}" (with fields) and "/me/friends" for the signed-in user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            JObject user = IsLoggedIn ? Settings : null;
            if (user == null)
            {
                callback(new Result { Error = "not logged in", ResultDictionary = new Dictionary<string, object>() });
                return;
            }
            string path = query.Split('?')[0].Trim('/');
            var people = new[] { user }.Concat(user["friends"]?.Children<JObject>() ?? Enumerable.Empty<JObject>()).ToList();
            if (path == "me/friends")
            {
                var friends = people.Skip(1).Select(f => (object)new Dictionary<string, object> { { "id", (string)f["id"] }, { "name", (string)f["name"] } }).ToList();
                callback(new Result { ResultDictionary = new Dictionary<string, object> { { "data", friends } } });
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
