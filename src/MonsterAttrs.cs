/*
 * Loads the monster data once and finds a monster by name, returning null when none matches.
 * MonsterValues keeps catch progress in SecurePrefs under "caught.<name>" and "size.<name>"; add
 * raises the count and keeps the largest size. Drops rolls each drop on its own, so one battle can
 * give several items or none.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterAttrs
{
    private static MonsterAttrs _instance;
    public static MonsterAttrs instance => _instance ?? (_instance = new MonsterAttrs());
    private List<MonsterValues> monsters = GameData.get<List<MonsterValues>>("monsters");

    public MonsterValues get(string name)
    {
        return monsters.Find(m => m.name == name);
    }
}

public class MonsterValues
{
    public string name;
    public string showName;
    public Element element;
    public int maxHP;
    public float defence;
    public float magicDefence;
    public float agility;
    public float speed;
    public int minNumber;
    public int maxNumber;
    public float missChance;
    public float criticalChance;
    public StrokeAnimType strokeAnim;
    public int stars;
    public bool boss;
    public bool legendary;
    public List<MonsterSkill> skills = new List<MonsterSkill>();
    public Drops drops = new Drops();

    public bool isLend()
    {
        return legendary;
    }

    // Progress: how many were caught and the biggest size.
    public bool know => SecurePrefs.instance.getInt("caught." + name, 0) > 0;
    public int sizeRecord => SecurePrefs.instance.getInt("size." + name, 0);

    public void add(int count, int size)
    {
        SecurePrefs.instance.set("caught." + name, SecurePrefs.instance.getInt("caught." + name, 0) + count);
        // The record changes only for a strictly larger size: with a record of 90, a size of 90
        // leaves it as it is.
        if (size > sizeRecord)
        {
            SecurePrefs.instance.set("size." + name, size);
        }
    }
}

public class MonsterSkill
{
    public EffectType effect;
    public float power;
    public float chance;
    public float activeHPLoss;
    public float disableHP;
    public int effectLevel;
    public EffectAttrs custom;
    public int anim;
}

public class Drops : List<Drop>
{
    public void process(bool twice, bool track)
    {
        foreach (Drop drop in this)
        {
            // Each drop gets a fresh roll: with a chance of 0.25, about a quarter of the calls
            // give the item.
            if (Random.value < drop.chance)
            {
                // Doubling applies to the drop's count, e.g. 3 becomes 6, and the doubled amount
                // is also what gets logged.
                int count = twice ? drop.count * 2 : drop.count;
                ItemsAttrs.instance.add(drop.item, count);
                if (track)
                {
                    // The analytics event carries the item name and the count actually added.
                    Analytics.LogEvent("Drop", drop.item, count);
                }
            }
        }
    }
}

public class Drop
{
    public string item;
    public float chance;
    public int count;
}
