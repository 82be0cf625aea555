/*
 * A single instance, created on first use, keeps the player's replays in the order they were
 * added; the replay command's number indexes this list from 0.
 */
using System.Collections.Generic;

// The player's own battle records, for replay.
public class BattleRecordsManager
{
    private static BattleRecordsManager _instance;
    public static BattleRecordsManager instance => _instance ?? (_instance = new BattleRecordsManager());
    public List<BattleReplay> records = new List<BattleReplay>();

    public void addRecord(BattleReplay replay)
    {
        records.Add(replay);
    }
}
