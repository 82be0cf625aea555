// Stand-in for the Firebase SDK (a server and sign-in service that is not rebuilt here): sign-in.
using System;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();
        public FirebaseUser CurrentUser { get; private set; }

        public void SignOut() => CurrentUser = null;

        /// <summary>
        /// The task returned here has already completed, whereas the real SDK's sign-in completes
        /// only after the server answers.
        /// </summary>
        public Task<FirebaseUser> SignInAnonymouslyAsync() => Task.FromResult(CurrentUser = new FirebaseUser(Guid.NewGuid().ToString("N"), string.Empty));

        // A Play Games code "play:<name>" is that player's user, on every device.
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            string code = credential.code ?? string.Empty;
            return code.StartsWith("play:") && code.Length > 5
                ? Task.FromResult(CurrentUser = new FirebaseUser("play-" + code.Substring(5), code.Substring(5)))
                : Task.FromException<FirebaseUser>(new Exception("invalid credential"));
        }
    }

    public class FirebaseUser
    {
        internal FirebaseUser(string id, string name)
        {
            UserId = id;
            DisplayName = name;
        }

        public string UserId { get; }
        public string DisplayName { get; }
    }

    public class Credential
    {
        internal string code;
    }

    public static class PlayGamesAuthProvider
    {
        public static Credential GetCredential(string authCode) => new Credential { code = authCode };
    }
}
