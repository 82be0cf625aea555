/*
 * Finds mission bosses by monster name from a list loaded once from game data. getBoss returns the
 * first boss for that monster whose SpecialMonsterColected flag in SecurePrefs is still 0, or null
 * when there is none.
 */
using System.Collections.Generic;

public class NPCS
{
    private static NPCS _instance;
    public static NPCS instance => _instance ?? (_instance = new NPCS());
    private List<MissionBossInfo> bosses = GameData.get<List<MissionBossInfo>>("bosses");

    // The mission boss of a monster, until it is collected.
    public MissionBossInfo getBoss(string monsterName)
    {
        return bosses.Find(b => b.monster == monsterName && SecurePrefs.instance.getInt("SpecialMonsterColected: " + b.showName, 0) == 0);
    }
}

public class MissionBossInfo
{
    public string monster;
    public string showName;
    public float HPFactor;
    public float powerFactor;
    public float damageFactor;
}
