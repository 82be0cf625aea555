/*
 * Finds spells by exact name in a list loaded once from game data. get returns null when no spell
 * matches and the first match when names repeat. Spell's getters return its fields, and each spell
 * gets its own SpellLevel instance by default.
 */
using System.Collections.Generic;

public class Spells
{
    private static Spells _instance;
    public static Spells instance => _instance ?? (_instance = new Spells());
    private List<Spell> spells = GameData.get<List<Spell>>("spells");

    public Spell get(string name)
    {
        return spells.Find(s => s.name == name);
    }
}

public class Spell
{
    public string name;
    public EffectType effect;
    public int power;
    public string analyticsName;
    public int mana;
    public float accuracy;
    public SpellLevel level = new SpellLevel();

    public int getMana()
    {
        return mana;
    }

    public float getAccuracy()
    {
        return accuracy;
    }

    public SpellLevel getLevel()
    {
        return level;
    }
}

public class SpellLevel
{
    public int effectLevel;
}
