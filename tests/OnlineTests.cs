/*
 * Exercises the online side over the database and storage that GameTest's start reconnects:
 * nickname login, cloud saves, player search, viewing another player, and moving an account
 * between devices by code or by Play Games. A test changes device by calling start again with a
 * device name and save directory; the scene reloads, but what one device wrote to the server is
 * still there for the next. Writes and reads go through tasks, so tests step frames before
 * asserting to let their continuations run on the loop.
 */
using System;
using System.IO;
using System.Text;
using Firebase.Database;
using Firebase.Storage;
using UnityEngine;
using Xunit;

public class OnlineTests : GameTest
{
    MultiplayerSocial social => MultiplayerSocial.instance;
    /// <summary>
    /// This is the node where player records are kept, one child per uid.
    /// </summary>
    DatabaseReference users => FirebaseDatabase.DefaultInstance.RootReference.Child("Users");

    /// <summary>
    /// A new account's login asks for a nickname: ok closes the message, nick gives the name, and
    /// 0.3 s lets the writes finish.
    /// </summary>
    void makePlayer(string nick)
    {
        input("login");
        step(0.1f);
        input("ok");
        input("nick " + nick);
        step(0.3f);
    }

    /// <summary>
    /// Empty when this device holds no account.
    /// </summary>
    string uid => SecurePrefs.instance.getString("uid", string.Empty);

    /// <summary>
    /// Writes another player straight to the server on device "other". When data is given, its
    /// packed text is stored under UsersData/d&lt;uid&gt;/data.dat, so that player has data to
    /// view.
    /// </summary>
    void addUser(string uid, string name, long relevance, long date, string data = null)
    {
        social.saveUser(new PlayerInfo { uid = uid, name = name, data_src = "d" + uid, device = "other", relevance = relevance, date = date });
        if (data != null)
        {
            FirebaseStorage.DefaultInstance.RootReference.Child("UsersData/d" + uid + "/data.dat").PutBytesAsync(Encoding.ASCII.GetBytes(SecurePrefs.packString(data)));
        }
    }

    [Fact]
    public void StartUpWatchesTheServerAndASavedUserLogsInByItself()
    {
        Assert.Equal(999, social.config.pvpFilter);
        Assert.True(social.isMaxVersion());
        // Setting MaxBattleVersion to 2 on the server turns isMaxVersion false after one step, so
        // the client watches that value.
        FirebaseDatabase.DefaultInstance.RootReference.Child("MaxBattleVersion").SetValueAsync(2);
        step(0.1f);
        Assert.False(social.isMaxVersion());
        makePlayer("Bob");
        // Restarting on the same device and save directory logs the saved user in by itself, and
        // its nickname becomes the player's name.
        start("device-1", Environment.GetEnvironmentVariable("GAME_SAVE_DIR"));
        step(0.2f);
        Assert.Equal("Bob", social.getNickName());
        Assert.Equal("Bob", Player.instance.getName());
    }

    [Fact]
    public void LoginMakesANicknameAfterACancelledOne()
    {
        bool? first = null, second = null;
        // Two logins in one loop call: the second answers false at once while the first waits for
        // its nickname.
        Host.call(() =>
        {
            social.login(ok => first = ok);
            social.login(ok => second = ok);
        });
        Assert.False(second);
        step(0.1f);
        Assert.Contains("message text: Choose a nickname to play online [ok]", shown);
        input("ok");
        // Giving "cancel" as the nickname ends the first login with false; loginAndShowScreen then
        // starts over.
        input("nick cancel");
        Assert.False(first);
        social.loginAndShowScreen();
        step(0.1f);
        input("ok");
        input("nick Bob");
        step(0.3f);
        Assert.Contains("players menu shown", shown);
        // The lookup ignores case, so "bob" finds "Bob".
        Assert.True(social.hasNickName("bob"));
        Assert.False(social.hasNickName("rob"));
        Assert.Equal("Bob", (string)users.Child(uid).GetValueAsync().Result.Child("name").Value);
    }

    [Fact]
    public void CloudSaveWritesTheUserAndTheDataAfterLoginAndEveryDelay()
    {
        // Stars earned before login are written at login: 7 shows as relevance 7 (long) and stars
        // 7.0 (double).
        Stars.instance.addStars(7, "test");
        makePlayer("Bob");
        DataSnapshot user = users.Child(uid).GetValueAsync().Result;
        Assert.Equal(7L, user.Child("relevance").Value);
        Assert.Equal(7.0, user.Child("stars").Value);
        Stars.instance.addStars(1, "test");
        // After one more star, 61 s (3050 frames) of play leads to a stored data file that holds
        // stars 8.
        step(61);
        byte[] data = FirebaseStorage.DefaultInstance.RootReference.Child("UsersData").Child((string)user.Child("data_src").Value).Child("data.dat").GetBytesAsync(0).Result;
        Assert.Contains("\"stars\":\"8\"", SecurePrefs.unpackString(Encoding.ASCII.GetString(data)));
    }

    [Fact]
    public void SearchFindsByNameRecentByRelevanceAndTopByStars()
    {
        addUser("a", "Alice", 30, 5);
        addUser("b", "Alicia", 0, 9);
        addUser("c", "Bert", 50, 7);
        // Two letters give no list; "ALI" finds Alice and Alicia regardless of case.
        input("search al");
        Assert.DoesNotContain("players:", shown);
        input("search ALI");
        Assert.Contains("players: 0. Alice 30 stars | 1. Alicia 0 stars", shown);
        // Bert comes before Alice, by relevance 50 over 30, even though Alicia has the newest date
        // (9).
        input("recent");
        Assert.Contains("players: 0. Bert 50 stars | 1. Alice 30 stars", shown);
        // Twenty-six more players with relevance 100 to 125 are added. Top starts with T25, and T1
        // at index 24 ends its line, so the list holds 25 entries and T0 is left out.
        for (int i = 0; i < 26; i++)
        {
            addUser("t" + i, "T" + i, 100 + i, 1);
        }
        input("top");
        Assert.Contains("players: 0. T25 125 stars", shown);
        Assert.Contains("24. T1 101 stars\n", shown);
    }

    [Fact]
    public void ViewAnotherPlayerAndComeBack()
    {
        // Carol has packed data with 99 stars and Dave has none. Viewing Dave gives a message;
        // viewing Carol shows her name and stars until back restores this player's 3.
        addUser("c", "Carol", 99, 1, "{\"stars\":\"99\"}");
        addUser("d", "Dave", 1, 1);
        Stars.instance.addStars(3, "test");
        input("search dav");
        input("view 0");
        step(0.1f);
        Assert.Contains("message text: This player has no data to view [ok]", shown);
        input("search car");
        input("view 0");
        step(0.1f);
        Assert.True(social.isView());
        Assert.Equal("Carol", social.getNickName());
        Assert.Equal(99, Stars.instance.get());
        input("back");
        step(0.1f);
        Assert.False(social.isView());
        Assert.Equal(3, Stars.instance.get());
    }

    [Fact]
    public void CloudCodeMovesThePlayerToAnotherDeviceWhichTakesTheAccount()
    {
        // The save directory is kept so the test can return to device 1 later.
        string saveDir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
        makePlayer("Bob");
        Stars.instance.addStars(4, "test");
        input("save");
        input("code");
        // The code is everything after the last "Your code: " (11 characters) to the end of the
        // screen.
        string code = shown.Substring(shown.LastIndexOf("Your code: ") + 11).Trim();
        start("device-2", Directory.CreateTempSubdirectory().FullName);
        input("code");
        // Random text, a packed unknown name and an empty string are each refused as invalid.
        foreach (string wrong in new[] { "nonsense", SecurePrefs.packString("nobody"), string.Empty })
        {
            input("redeem");
            input("type " + wrong);
            Assert.Contains("message text: Invalid code [ok]", shown);
            input("ok");
        }
        input("redeem");
        input("type " + code);
        step(0.3f);
        Assert.Equal("Bob", social.getNickName());
        Assert.Equal(4, Stars.instance.get());
        // Back on device 1 with its old save, the account now belongs to device 2, so this
        // device's data goes: 0 stars and no uid.
        start("device-1", saveDir);
        step(0.2f);
        Assert.Contains("Your account was opened on another device; this device's data is removed [ok]", shown);
        input("ok");
        Assert.Equal(0, Stars.instance.get());
        Assert.Equal(string.Empty, uid);
    }

    [Fact]
    public void RedeemingAnotherAccountStopsWatchingTheOldOne()
    {
        string saveDir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
        makePlayer("Bob");
        string bob = uid;
        start("device-2", Directory.CreateTempSubdirectory().FullName);
        makePlayer("Carol");
        Stars.instance.addStars(5, "test");
        input("save");
        input("code");
        string code = shown.Substring(shown.LastIndexOf("Your code: ") + 11).Trim();
        start("device-1", saveDir);
        input("code");
        input("redeem");
        input("type " + code);
        step(0.3f);
        clear();
        // Bob's record moves to another device, but device 1 now holds Carol, so no warning
        // appears and Carol's 5 stars stay.
        users.Child(bob).Child("device").SetValueAsync("device-3");
        step(0.2f);
        Assert.DoesNotContain("Your account was opened on another device", shown);
        Assert.Equal("Carol", social.getNickName());
        Assert.Equal(5, Stars.instance.get());
    }

    [Fact]
    public void PlayGamesLoginTakesTheAccountToANewDeviceAfterAsking()
    {
        // The environment variable supplies the Play Games player, whose uid becomes "play-Alice".
        Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER", "Alice");
        input("login play");
        step(0.2f);
        Assert.Equal("Alice", social.getNickName());
        Stars.instance.addStars(6, "test");
        input("save");
        start("device-2", Directory.CreateTempSubdirectory().FullName);
        input("login play");
        step(0.1f);
        // On a second device the account is in use elsewhere; ok moves it here, bringing its 6
        // stars and setting the record's device to device-2.
        Assert.Contains("message text: This account is used on another device. Move it to this device? [ok]", shown);
        input("ok");
        step(0.3f);
        Assert.Equal("play-Alice", uid);
        Assert.Equal(6, Stars.instance.get());
        Assert.Equal("device-2", (string)users.Child(uid).GetValueAsync().Result.Child("device").Value);
    }

    [Fact]
    public void GetDataAnswersADatabaseValueAsJson()
    {
        // getData answers the Config node as JSON indexed by key; PvP_filter is the same 999 that
        // config.pvpFilter holds.
        Assert.Equal(999, (int)social.getData("Config/.json")["PvP_filter"]);
    }

    [Fact]
    public void PackedStringsAreAsciiAndComeBack()
    {
        // A name with a non-ASCII letter is packed. Encoding the packed text to ASCII and back
        // leaves it unchanged, so it is pure ASCII, and unpacking restores the "ë".
        string packed = SecurePrefs.packString("Zoë 1");
        Assert.Equal(packed, Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(packed)));
        Assert.Equal("Zoë 1", SecurePrefs.unpackString(packed));
    }
}
