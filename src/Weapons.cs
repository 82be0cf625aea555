/*
 * Loads the weapon list once from game data. get always returns the first entry as the equipped
 * weapon and throws when the list is empty. A Weapon holds separate day and night minimum and
 * maximum values, plus its primary skill.
 */
using System.Collections.Generic;

public class Weapons
{
    private static Weapons _instance;
    public static Weapons instance => _instance ?? (_instance = new Weapons());
    private List<Weapon> weapons = GameData.get<List<Weapon>>("weapons");

    // The equipped weapon.
    public Weapon get()
    {
        return weapons[0];
    }
}

public class Weapon
{
    public string name;
    public string analyticsName;
    public StrokeAnimType strokeAnim;
    public int dayMin;
    public int dayMax;
    public int nightMin;
    public int nightMax;
    public WeaponSkill primary;
}

public class WeaponSkill
{
    public string name;
    public int power;
    public float accuracy;
    public EffectType effect;
    public int effectLevel;
    public EffectAttrs custom;
    public int anim;
}
