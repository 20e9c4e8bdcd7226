// Stand-in for Unity Gaming Services Core and Authentication: initialization that does nothing and a local sign-in handing out random player ids.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        internal string Profile { get; set; }

        public InitializationOptions SetProfile(string profile)
        {
            Profile = profile;
            return this;
        }
    }

    public static class UnityServices
    {
        /// <summary>
        /// Completes at once and ignores the options, the profile included; the real call
        /// initializes the services and can fail.
        /// </summary>
        public static Task InitializeAsync(InitializationOptions options = null) => Task.CompletedTask;
    }

    // The services' calls: done at once under the store's lock, their errors handed back in the task.
    internal static class ServiceCall
    {
        internal static Task<T> Run<T>(object store, Func<T> work)
        {
            try
            {
                lock (store) return Task.FromResult(work());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        internal static string Code() => new string(Random.Shared.GetItems<char>("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 6));
    }
}

namespace Unity.Services.Authentication
{
    public class SignInOptions
    {
        public bool CreateAccount { get; set; }
    }

    public class AuthenticationService
    {
        readonly object gate = new();
        string playerId;

        public static AuthenticationService Instance { get; } = new();
        public string PlayerId { get { lock (gate) return playerId; } }
        public event Action SignedIn;
        public event Action SignedOut;

        /// <summary>
        /// Every sign-in method here ignores its credentials and options and always succeeds with a
        /// new random id, while the real service checks the credentials with its backend and can
        /// fail.
        /// </summary>
        public Task SignInAnonymouslyAsync(SignInOptions options = null) => SignIn();
        public Task SignInWithAppleAsync(string idToken, SignInOptions options = null) => SignIn();
        public Task SignInWithAppleGameCenterAsync(string signature, string teamPlayerId, string publicKeyURL, string salt, ulong timestamp, SignInOptions options = null) => SignIn();
        public Task SignInWithFacebookAsync(string accessToken, SignInOptions options = null) => SignIn();
        public Task SignInWithGoogleAsync(string idToken, SignInOptions options = null) => SignIn();
        public Task SignInWithGooglePlayGamesAsync(string authCode, SignInOptions options = null) => SignIn();
        public Task SignInWithOculusAsync(string nonce, string userId, SignInOptions options = null) => SignIn();
        public Task SignInWithOpenIdConnectAsync(string idProviderName, string idToken, SignInOptions options = null) => SignIn();
        public Task SignInWithSteamAsync(string sessionTicket, SignInOptions options = null) => SignIn();
        public Task SignInWithUnityAsync(string token, SignInOptions options = null) => SignIn();

        public void SignOut(bool clearCredentials = false)
        {
            lock (gate) playerId = null;
            SignedOut?.Invoke();
        }

        Task SignIn()
        {
            lock (gate) playerId = Guid.NewGuid().ToString("N");
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }
    }
}
