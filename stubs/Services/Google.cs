// Stand-in for Google Sign-In (namespace Google): signs in the account named in the host's settings.
using System;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace Google
{
    public class GoogleSignInConfiguration
    {
        public string WebClientId;
        public bool RequestIdToken;
        public bool UseGameSignIn;
        public bool RequestProfile;
    }

    public class GoogleSignInUser
    {
        public string DisplayName { get; internal set; }
        public string UserId { get; internal set; }
        public Uri ImageUrl { get; internal set; }
    }

    public class GoogleSignIn
    {
        class State
        {
            public GoogleSignInConfiguration configuration;
            public GoogleSignIn instance = new GoogleSignIn();
        }

        public class SignInException : Exception
        {
            public string Status { get; private set; }

            public SignInException(string status, string message) : base(message)
            {
                Status = status;
            }
        }

        public static GoogleSignInConfiguration Configuration
        {
            get { return World.Current.Service<State>().configuration; }
            set { World.Current.Service<State>().configuration = value; }
        }

        public static GoogleSignIn DefaultInstance { get { return World.Current.Service<State>().instance; } }

        /// <summary>
        /// Cancelled when the host names no account.
        /// </summary>
        public Task<GoogleSignInUser> SignIn()
        {
            // Returns an already finished task without the plugin's account picker, and
            // Configuration is never read here.
            var settings = World.Current.Settings;
            string id, name, picture;
            if (!settings.TryGetValue("account.id", out id) || string.IsNullOrEmpty(id))
            {
                return Task.FromCanceled<GoogleSignInUser>(new CancellationToken(true));
            }
            settings.TryGetValue("account.name", out name);
            settings.TryGetValue("account.picture", out picture);
            return Task.FromResult(new GoogleSignInUser()
            {
                UserId = id,
                DisplayName = name ?? string.Empty,
                ImageUrl = new Uri(picture ?? string.Empty, UriKind.RelativeOrAbsolute)
            });
        }
    }
}
