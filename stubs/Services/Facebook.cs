// Stand-in for the Facebook SDK (Facebook.Unity): logs in the account named in the host's settings.
using System.Collections.Generic;
using Stubs;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET, POST, DELETE }

    public interface ILoginResult { bool Cancelled { get; } AccessToken AccessToken { get; } }
    public interface IGraphResult { IDictionary<string, object> ResultDictionary { get; } }

    public class AccessToken
    {
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public static AccessToken CurrentAccessToken { get { return World.Current.Service<FacebookState>().token; } }

        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions;
        }
    }

    class LoginResult : ILoginResult
    {
        public bool Cancelled { get { return AccessToken == null; } }
        public AccessToken AccessToken { get; set; }
    }

    class GraphResult : IGraphResult
    {
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    class FacebookState
    {
        public bool initialized;
        public AccessToken token;
    }

    /// <summary>
    /// Callbacks come on a later frame, as the SDK answers asynchronously.
    /// </summary>
    public static class FB
    {
        static FacebookState State { get { return World.Current.Service<FacebookState>(); } }

        public static bool IsInitialized { get { return State.initialized; } }
        public static bool IsLoggedIn { get { return State.token != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            State.initialized = true;
            World.Current.Post(() => onInitComplete());
        }

        /// <summary>
        /// Only logs here, whereas the SDK also logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("FB.ActivateApp");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            World world = World.Current;
            string id;
            world.Settings.TryGetValue("account.id", out id);
            // No login dialog appears. The account id comes from the host's settings and every
            // requested permission is granted, unlike the SDK, which asks the user.
            State.token = string.IsNullOrEmpty(id) ? null : new AccessToken(id, new List<string>(permissions));
            LoginResult result = new LoginResult() { AccessToken = State.token };
            world.Post(() => callback(result));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            World world = World.Current;
            // The Graph path and method are ignored. The result holds only id and, when the query
            // mentions name, the name from settings.
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (State.token != null)
            {
                values["id"] = State.token.UserId;
                string name;
                if (query.Contains("name") && world.Settings.TryGetValue("account.name", out name))
                {
                    values["name"] = name;
                }
            }
            world.Post(() => callback(new GraphResult() { ResultDictionary = values }));
        }

        public static class Android
        {
            public static string KeyHash { get { return "stand-in-key-hash"; } }
        }
    }
}
