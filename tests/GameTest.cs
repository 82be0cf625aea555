using System;
using System.IO;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The scene of the start, a new player on a new device, the screen's lines and a stepped clock.
public abstract class GameTest : IDisposable
{
    protected StringWriter screen = new StringWriter();
    protected MonsterCatchManager hunt => Scene.hunt;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("FIREBASE_FILE", Path.Combine(Directory.CreateTempSubdirectory().FullName, "firebase.json"));
        Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER", null);
        MultiplayerBattleManager.instance.active = false;
        UnityEngine.Random.InitState(7);
        Player.instance.mp = 20;
        Console.SetOut(screen);
        Host.scene = Scene.build;
        start("device-1", Directory.CreateTempSubdirectory().FullName);
    }

    // The game starts on a device with its local save; the database is the same server.
    protected void start(string device, string saveDir)
    {
        Environment.SetEnvironmentVariable("GAME_DEVICE", device);
        Environment.SetEnvironmentVariable("GAME_SAVE_DIR", saveDir);
        FirebaseDatabase.reset();
        FirebaseAuth.DefaultInstance.SignOut();
        SecurePrefs.instance.preload(null, true);
        Host.load();
        step(0.1f);
    }

    public void Dispose()
    {
        step(0.1f);
    }

    protected void input(string line)
    {
        Host.call(() => Scene.input(line));
    }

    protected void step(float seconds)
    {
        Host.step(seconds);
    }

    protected string shown => screen.ToString();

    // What the screen shows from now on.
    protected void clear()
    {
        screen.GetStringBuilder().Clear();
    }

    protected void startHunt(string monster)
    {
        input("hunt " + monster);
        step(1.1f);
    }

    // Taps the timing bar `at` seconds after it starts: 0.96 is critical, 0.7 normal, 0.1 miss.
    protected void attack(float at = 0.96f)
    {
        input("attack");
        step(at);
        input("tap");
        step(1.3f);
    }

    protected void finishTutorial()
    {
        SecurePrefs.instance.set("tutorial", 3);
    }
}
