// Stand-in for the Facebook SDK for Unity (Facebook.Unity): Init succeeds, login makes the local
// user from the settings FB_USER_ID / FB_USER_NAME the current user, and the graph calls the game
// makes (name, picture, app scores, posting and deleting my score) are answered from what this
// stand-in holds. Share and app requests report success.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult { Texture2D Texture { get; } }
    public interface ILoginResult : IResult { }
    public interface IShareResult : IResult { string PostId { get; } }

    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions.ToList();
        }

        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    internal class Result : IGraphResult, ILoginResult, IShareResult, IAppRequestResult
    {
        public Result(Dictionary<string, object> dictionary, string error = null)
        {
            ResultDictionary = dictionary;
            RawResult = JsonConvert.SerializeObject(dictionary);
            Error = error;
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        /// <summary>
        /// Always false here; the real result is cancelled when the user backs out of the dialog.
        /// </summary>
        public bool Cancelled { get { return false; } }
        public Texture2D Texture { get; set; }
        public string PostId { get; set; }
        public string RequestID { get; set; }
        public IEnumerable<string> To { get; set; }
    }

    public static class FB
    {
        private static readonly string UserId = Environment.GetEnvironmentVariable("FB_USER_ID") ?? "100000000000001";
        private static readonly string UserName = Environment.GetEnvironmentVariable("FB_USER_NAME") ?? "Local Player";
        private static readonly Dictionary<string, long> scores = new Dictionary<string, long>();
        private static int lastId;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// Marks the SDK ready and calls onInitComplete before returning, ignoring onHideUnity and
        /// authResponse; the real Init completes asynchronously.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void ActivateApp() { Debug.Log("[Facebook] activate app"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            LogIn(permissions, callback);
        }

        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // There is no login dialog: each call succeeds and grants every permission asked for,
            // on top of those already held, whereas a real user can decline the login or some of
            // the permissions.
            var granted = IsLoggedIn ? AccessToken.CurrentAccessToken.Permissions : Enumerable.Empty<string>();
            AccessToken.CurrentAccessToken = new AccessToken(UserId, granted.Union(permissions ?? Enumerable.Empty<string>()));
            Debug.Log("[Facebook] logged in as " + UserName + " (" + UserId + ")");
            if (callback != null) callback(new Result(new Dictionary<string, object> { { "user_id", UserId } }));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Debug.Log("[Facebook] logged out");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Debug.Log("[Facebook] " + method + " " + query);
            string[] parts = query.TrimStart('/').Split('?');
            string[] path = parts[0].Split('/');
            string id = path[0] == "me" ? UserId : path[0];
            Result result;
            if (path.Length == 2 && path[1] == "scores" && id == UserId && method != HttpMethod.GET)
            {
                if (method == HttpMethod.POST) scores[UserId] = long.Parse(formData["score"]);
                else scores.Remove(UserId);
                result = new Result(new Dictionary<string, object> { { "success", true } });
            }
            else if (path.Length == 2 && path[1] == "scores" && id == "app")
            {
                // Lists at most the local user's own score, posted through this stub during the
                // run, while the real app scores call returns the scores of the player and of
                // friends who use the app.
                var data = scores.OrderByDescending(s => s.Value).Select(s => (object)new Dictionary<string, object>
                {
                    { "score", s.Value },
                    { "user", new Dictionary<string, object> { { "id", s.Key }, { "name", UserName } } },
                }).ToList();
                result = new Result(new Dictionary<string, object> { { "data", data } });
            }
            else if (id != UserId)
            {
                var error = new Dictionary<string, object> { { "message", "Unknown id " + id }, { "type", "GraphMethodException" } };
                result = new Result(new Dictionary<string, object> { { "error", error } }, "Unknown id " + id);
            }
            else if (path.Length == 1)
            {
                result = new Result(new Dictionary<string, object> { { "id", UserId }, { "name", UserName } });
            }
            else if (parts.Length > 1 && parts[1].Contains("redirect=false"))
            {
                var data = new Dictionary<string, object> { { "url", "http://graph.example/" + UserId + "/picture" } };
                result = new Result(new Dictionary<string, object> { { "data", data } });
            }
            else
            {
                result = new Result(new Dictionary<string, object>()) { Texture = new Texture2D() };
            }
            if (callback != null) callback(result);
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("[Facebook] share " + contentURL + " " + contentTitle);
            // There is no share dialog; every call reports success with a post id built from the
            // user id and a counter that AppRequest also advances.
            string postId = UserId + "_" + (++lastId);
            if (callback != null) callback(new Result(new Dictionary<string, object> { { "post_id", postId } }) { PostId = postId });
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Debug.Log("[Facebook] app request " + title + ": " + message);
            string requestId = (++lastId).ToString();
            if (callback != null) callback(new Result(new Dictionary<string, object> { { "request", requestId } }) { RequestID = requestId, To = new string[0] });
        }
    }
}
