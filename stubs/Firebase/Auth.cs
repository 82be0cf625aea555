// Stand-in for the Firebase SDK (a server and sign-in service that is not rebuilt here).
using System;
using System.Threading.Tasks;

namespace Firebase.Auth;

public class FirebaseAuth
{
    public static FirebaseAuth DefaultInstance { get; } = new();
    public FirebaseUser CurrentUser { get; private set; }

    public void SignOut() => CurrentUser = null;

    public Task<FirebaseUser> SignInAnonymouslyAsync() => Task.FromResult(CurrentUser = new FirebaseUser(Guid.NewGuid().ToString("N"), ""));

    public Task<FirebaseUser> SignInWithCredentialAsync(Credential c) => c.code is string s && s.StartsWith("play:") && s.Length > 5
        ? Task.FromResult(CurrentUser = new FirebaseUser("play-" + s[5..], s[5..]))
        : Task.FromException<FirebaseUser>(new Exception("invalid credential"));
}

public class FirebaseUser
{
    internal FirebaseUser(string id, string name) => (UserId, DisplayName) = (id, name);

    public string UserId { get; }
    public string DisplayName { get; }
}

public class Credential
{
    internal string code;
}

public static class PlayGamesAuthProvider
{
    public static Credential GetCredential(string authCode) => new() { code = authCode };
}
