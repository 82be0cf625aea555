/*
 * A serializable record of one battle side, copied into replays. getDefault starts from a shallow
 * copy of the player's stats, so setting fields on the copy leaves the stats object as it was; it
 * then fills in the name, the carried MP and a new random roll.
 */
using System;

[Serializable]
public class BattleEntityInfo
{
    public string playerName;
    public int playerSkin;
    public Element e;
    public int maxHP;
    public float maxMP;
    public float mp;
    public float mpRegen;
    public bool isMonster;
    public string monsterName;
    public string specialName;
    public float damage;
    public float power;
    public float defence;
    public float magicDefence;
    public float agility;
    public float speed;
    public float rnd;

    // The player's side: their name, stats and current MP, and a fresh roll.
    public static BattleEntityInfo getDefault()
    {
        BattleEntityInfo info = (BattleEntityInfo)Player.instance.stats.MemberwiseClone();
        info.playerName = Player.instance.getName();
        info.mp = Player.instance.mp;
        info.rnd = UnityEngine.Random.value;
        return info;
    }
}
