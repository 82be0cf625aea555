using System;
using System.Collections.Generic;

public enum EffectType { None, Normal, Burn, Poison, Stun, Heal }

public enum Element { None, Fire, Water, Plant }

public enum StrokeAnimType { None, Slash, Bite, Claw }

public class EffectTypesAttrs
{
    private static EffectTypesAttrs _instance;
    public static EffectTypesAttrs instance => _instance ?? (_instance = new EffectTypesAttrs());
    private Dictionary<EffectType, EffectTypeValues> effects = GameData.get<Dictionary<EffectType, EffectTypeValues>>("effects");

    public EffectTypeValues get(EffectType e)
    {
        return effects[e];
    }

    public EffectAttrs get(EffectType e, int level, bool isMonster)
    {
        EffectTypeValues values = get(e);
        List<EffectAttrs> levels = isMonster && values.monsterLevels != null ? values.monsterLevels : values.levels;
        return levels[Math.Min(level, levels.Count - 1)];
    }

    public EffectSnapshot getSnapshot(EffectType e, EffectAttrs a, float power, int anim)
    {
        return new EffectSnapshot
        {
            e = e,
            damage = a.damage * power,
            poisonDamage = a.poisonDamage * power,
            power = power,
            duration = a.duration,
            anim = anim
        };
    }

    public EffectSnapshot getSnapshot(EffectType e, int level, float power, bool isMonster, int anim)
    {
        return getSnapshot(e, get(e, level, isMonster), power, anim);
    }

    // A plain hit (None, Normal) damages the opponent too.
    public bool isOponentEffect(EffectType e)
    {
        return get(e).opponent;
    }

    public bool isSelfEffect(EffectType e)
    {
        return get(e).self;
    }
}

public class EffectTypeValues
{
    public string showName;
    public Element element;
    public int cooldown;
    public bool opponent;
    public bool self;
    // Holds its target: the target passes its turns while it lasts.
    public bool stun;
    public List<EffectAttrs> levels;
    public List<EffectAttrs> monsterLevels;
}

// An effect's values at one level; damage and poisonDamage are factors of the power.
public class EffectAttrs
{
    public float accuracy = 1;
    public float damage;
    public float poisonDamage;
    public int duration;
}

// An effect as it was cast: what it does, already scaled by the caster's power.
public struct EffectSnapshot
{
    public EffectType e;
    public float damage;
    public float poisonDamage;
    public float power;
    // Turns it lasts, counted at each end of turn.
    public int duration;
    public int anim;
}
