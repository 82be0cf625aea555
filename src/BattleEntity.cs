using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// One side of a battle. Applying an action rolls nothing, so a replay gives the same battle.
public class BattleEntity : MonoBehaviour
{
    public BattleBar hpBar;
    public BattleBar mpBar;
    public Text text;
    public GameObject turnMark;
    public Animator animator;
    public float animDuration = 0.6f;
    [NonSerialized]
    public BattleEntityInfo info;
    public MonsterSize battleMonsterSize = new MonsterSize();
    private BattleEntity opponent;
    private string entityName;
    private List<EffectSnapshot> effects = new List<EffectSnapshot>();
    private float animEnd;

    // keepMP: start with the info's MP (the player's carried MP, a replayed side's) instead of full.
    public void build(BattleEntityInfo info, BattleEntity opponent, bool keepMP)
    {
        this.info = info;
        this.opponent = opponent;
        effects.Clear();
        animEnd = 0;
        hpBar.maxValue = info.maxHP;
        hpBar.value = info.maxHP;
        mpBar.maxValue = info.maxMP;
        mpBar.value = keepMP ? info.mp : info.maxMP;
        battleMonsterSize.size = info.isMonster ? UnityEngine.Random.Range(80, 121) : 0;
        entityName = info.isMonster ? TextLang.get("Monsters", ',', MonsterAttrs.instance.get(info.monsterName).showName) : info.playerName;
        if (!string.IsNullOrEmpty(info.specialName))
        {
            entityName = TextLang.get(info.specialName);
        }
        showEffects();
    }

    public bool isDead()
    {
        return hpBar.value <= 0;
    }

    public bool canUseMP(float cost)
    {
        return mpBar.value >= cost;
    }

    public void useMP(float mp)
    {
        mpBar.value -= mp;
    }

    public bool fullHP()
    {
        return hpBar.value >= hpBar.maxValue;
    }

    public void cure(int hp)
    {
        hpBar.value += hp;
    }

    public bool fullMP()
    {
        return mpBar.value >= mpBar.maxValue;
    }

    public void restoreMP(float mp)
    {
        mpBar.value += mp;
    }

    public float getAgility()
    {
        return info.agility;
    }

    // The bars give way to the timing bar while the player attacks.
    public void showBars(bool show, float agility)
    {
        hpBar.gameObject.SetActive(show);
        mpBar.gameObject.SetActive(show);
    }

    public void setTurn(bool turn)
    {
        turnMark.SetActive(turn);
    }

    // A stun-type effect makes it pass its turn.
    public bool isEntityTurn()
    {
        return !effects.Any(s => EffectTypesAttrs.instance.get(s.e).stun);
    }

    // An effect can't be cast again while it still runs, on this side or the other.
    public bool canUseEffect(EffectType e)
    {
        return !hasEffect(e) && !opponent.hasEffect(e);
    }

    private bool hasEffect(EffectType e)
    {
        return effects.Any(s => s.e == e);
    }

    public bool superEffective(EffectType e)
    {
        return beats(EffectTypesAttrs.instance.get(e).element, info.e);
    }

    public bool underEffective(EffectType e)
    {
        return beats(info.e, EffectTypesAttrs.instance.get(e).element);
    }

    // Fire burns plant, plant drinks water, water puts out fire.
    private static bool beats(Element a, Element b)
    {
        return (a == Element.Fire && b == Element.Plant) || (a == Element.Plant && b == Element.Water) || (a == Element.Water && b == Element.Fire);
    }

    // Defence takes its share of the weapon's damage, magic defence of the effect's; matchup 1 is
    // super effective, 2 low effective.
    public int opponentEffect(int pd, int type, int matchup, EffectSnapshot snapshot, StrokeAnimType strokeAnim)
    {
        int dp = Mathf.RoundToInt(pd * (1f - info.defence) + snapshot.damage * (1f - info.magicDefence));
        hpBar.value -= dp;
        animate(strokeAnim == StrokeAnimType.None ? "Hit" : strokeAnim.ToString());
        if (matchup != 0)
        {
            animate(matchup == 1 ? "SuperEffective" : "LowEffective");
        }
        return dp;
    }

    public void selfEffect(int dp, EffectSnapshot snapshot)
    {
        cure(Mathf.RoundToInt(snapshot.damage));
        animate(snapshot.e.ToString());
    }

    // Lasting effects: a new one replaces the same effect.
    public void addEffect(EffectSnapshot snapshot)
    {
        if (snapshot.duration > 0)
        {
            effects.RemoveAll(s => s.e == snapshot.e);
            effects.Add(snapshot);
            showEffects();
        }
    }

    // Poison ticks.
    public void damageTurn()
    {
        foreach (EffectSnapshot s in effects)
        {
            hpBar.value -= Mathf.RoundToInt(s.poisonDamage);
        }
    }

    public void nextTurn()
    {
        effects = effects.Select(s => { s.duration--; return s; }).Where(s => s.duration > 0).ToList();
        showEffects();
    }

    public void miss()
    {
        animate("Miss");
    }

    public void fatal()
    {
        hpBar.value = 0;
        animate("Fatal");
    }

    public void cast()
    {
        animate("Cast");
    }

    public bool isAnim()
    {
        return Time.unscaledTime < animEnd;
    }

    private void animate(string state)
    {
        animator.Play(state);
        animEnd = Time.unscaledTime + animDuration;
    }

    private void showEffects()
    {
        text.text = entityName + string.Concat(effects.Select(s => " [" + TextLang.get(EffectTypesAttrs.instance.get(s.e).showName) + " " + s.duration + "]"));
    }
}

public class MonsterSize
{
    public int size;
}
