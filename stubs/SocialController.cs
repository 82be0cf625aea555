// Stand-in for Google Play Games sign-in (a sign-in service, not rebuilt here): the signed-in Play
// Games player is the one the setting PLAY_GAMES_PLAYER names; none when it is unset.
using System;

public class SocialController
{
    public static SocialController instance = new SocialController();

    // The code the Firebase stand-in turns into that player's user.
    public void getAuthCode(Action<string> action)
    {
        string player = getUID();
        action(string.IsNullOrEmpty(player) ? null : "play:" + player);
    }

    public string getUID()
    {
        return Environment.GetEnvironmentVariable("PLAY_GAMES_PLAYER");
    }
}
