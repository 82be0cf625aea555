/*
 * Plays PvP matches and replays through GameTest's step, input and clear helpers, then checks the
 * text gathered in shown and the state of the battle, record and social managers. Won matches are
 * read back from BattleRecordsManager and from the shared BattleRecord data, and their serialized
 * bytes are compared and replayed. Replays are checked for matching log lines, their end timing, a
 * version check and a world list sorted by duration.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class ReplayTests : GameTest
{
    // A PvP battle won by critical hits, the opponent passing back each turn.
    void winPvP(int mode)
    {
        MultiplayerBattleManager.instance.startMatch(mode, "Rival");
        step(1.1f);
        // Each round attacks and then has the opponent pass, so the loop ends only once the
        // monster is dead.
        while (!hunt.monster.isDead())
        {
            attack();
            input("pass");
            step(2.5f);
        }
        step(3);
    }

    [Fact]
    public void PvPBattleIsKeptSharedAndPostedToTheArena()
    {
        winPvP(2);
        Assert.False(MultiplayerBattleManager.instance.active);
        BattleReplay record = BattleRecordsManager.instance.records.Last();
        Assert.Equal(1, record.winner);
        Assert.Contains("arena text: Rival fell in the arena (event)", shown);
        // The query orders by day and keeps the last 100 entries; First.First takes the value of
        // the first property in the result.
        JObject shared = (JObject)MultiplayerSocial.instance.getData("BattleRecord/.json?orderBy=\"day\"&limitToLast=100").First.First;
        // The shared entry holds the serialized record as Base64, so decoding it must give the
        // same bytes.
        Assert.Equal(record.serialize(), System.Convert.FromBase64String((string)shared["data"]));
        // The duration is stored as whole seconds, so 12.7 is stored as 12.
        Assert.Equal(UnityEngine.Mathf.FloorToInt(record.getDuration()), (int)shared["duration"]);
    }

    [Fact]
    public void PvPTurnTimeoutPassesForThePlayer()
    {
        MultiplayerBattleManager.instance.startMatch(0, "Rival");
        step(1.1f);
        Assert.Contains("timeout: 20s", shown);
        Assert.False(MonsterCatchManager.usePowerup("hp_potion"));
        step(22);
        Assert.Contains("timeout: Time is up", shown);
        // Exactly two such lines are required, so the turn must come back to the player after the
        // timed-out pass.
        Assert.Equal(2, shown.Split('\n').Count(l => l == "player turn shown"));
        Assert.Contains(MonsterCatchManager.getRecord().actions, a => a.action.pass && a.action.isSelf == false);
    }

    [Fact]
    public void ReplayPlaysTheSameBattleToTheSameEndAndCloses()
    {
        winPvP(1);
        // Only lines starting with "log: " are compared, so other text may differ between the live
        // battle and the replay.
        string live = string.Join("\n", shown.Split('\n').Where(l => l.StartsWith("log: ")));
        BattleReplay replay = BattleReplay.deserialize(BattleRecordsManager.instance.records.Last().serialize());
        // Clearing here leaves only the replay's own output for the checks below.
        clear();
        input("replay 0");
        step(replay.getDuration() + 3);
        Assert.Contains("replay shown", shown);
        Assert.Equal(live, string.Join("\n", shown.Split('\n').Where(l => l.StartsWith("log: "))));
        Assert.Contains("win text: Hero wins", shown);
        Assert.Contains("battle hidden", shown);
    }

    [Fact]
    public void ReplayStopsAfterItsLastActionAndWaitsItsTime()
    {
        BattleReplay replay = new BattleReplay();
        replay.StartRecord(BattleEntityInfo.getDefault(), BattleEntityInfo.getDefault());
        step(1);
        replay.addAction(new BattleAction { pass = true });
        // The round trip gives a replay that has been serialized and read back, as a stored one
        // would be.
        replay = BattleReplay.deserialize(replay.serialize());
        replay.startTurn = 2;
        MonsterCatchManager.replayHunt(replay);
        // The single action was added after one second, so the replay has not ended at 0.9 s but
        // has by 1.1 s.
        step(0.9f);
        Assert.False(replay.isEnd());
        step(0.2f);
        Assert.True(replay.isEnd());
        step(5.2f);
        Assert.Contains("battle hidden", shown);
        // Empty input deserializes to null.
        Assert.Null(BattleReplay.deserialize(new byte[0]));
    }

    [Fact]
    public void NewerReplayAsksToUpdateTheApp()
    {
        MonsterCatchManager.replayHunt(new BattleReplay { v = BattleReplay.version + 1 });
        Assert.Contains("message text: ! Update the app to watch this battle [ok]", shown);
        Assert.DoesNotContain("battle shown", shown);
    }

    [Fact]
    public void WorldRecordsListTheAllowedVersionsLongestFirstAndReplay()
    {
        var records = Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("BattleRecord");
        foreach (var (duration, version) in new[] { (5, 1), (9, 1), (7, 2) })
        {
            var r = records.Push();
            BattleReplay replay = new BattleReplay();
            replay.StartRecord(BattleEntityInfo.getDefault(), BattleEntityInfo.getDefault());
            replay.v = version;
            r.Child("data").SetValueAsync(System.Convert.ToBase64String(replay.serialize()));
            r.Child("day").SetValueAsync(1);
            r.Child("date").SetValueAsync(0L);
            r.Child("version").SetValueAsync(version);
            r.Child("duration").SetValueAsync(duration);
        }
        input("records");
        // Only the two version-1 entries appear, 9s before 5s; the regex's closing newline rules
        // out a third line, so the 7s version-2 entry must be absent.
        Assert.Matches("players: 0. 9s, [^|]+ \\| 1. 5s, [^|]+\n", shown);
        input("replay world 0");
        Assert.Contains("replay shown", shown);
    }
}
