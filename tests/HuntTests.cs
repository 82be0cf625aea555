/*
 * Drives hunts through the console that GameTest sets up. Each test types commands with input,
 * which runs them at once on the loop, then steps the clock by whole 0.02 s frames so timers,
 * coroutines and queued continuations advance before the screen lines and the hunt's bars are
 * checked. Every test shares GameTest's fixed random seed, its 20 MP and a fresh save directory,
 * so expected numbers such as a 40 HP slime or 18 MP after one attack hold only under that setup.
 * Some tests write bars or effects straight into the hunt to reach a state without playing up to
 * it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class HuntTests : GameTest
{
    /// <summary>
    /// Counts whole screen lines equal to line: the text is escaped and anchored with ^ and $ in
    /// multiline mode, so the same words inside a longer line are not counted.
    /// </summary>
    static int count(string text, string line) => Regex.Matches(text, "^" + Regex.Escape(line) + "$", RegexOptions.Multiline).Count;

    [Fact]
    public void StartHuntBuildsBothSidesAndHidesTheMap()
    {
        // startHunt steps 1.1 s, which is 55 frames, before any screen line below is checked.
        startHunt("slime");
        // Removing \r lets the two consecutive lines match whichever line ending the console
        // writes.
        Assert.Contains("battle shown\nmap buttons hidden", shown.Replace("\r", ""));
        Assert.Contains("monster: Slime", shown);
        Assert.Equal(40, hunt.monster.hpBar.value);
        Assert.Contains("player turn shown", shown);
        Assert.Contains("attack buttons shown", shown);
        // A plain monster brings no battle music; the wolf test below shows the opposite case.
        Assert.DoesNotContain("battle music plays", shown);
    }

    [Fact]
    public void PlayerStartsWhileTheTutorialIsUnfinished()
    {
        // Both passes run in one session: exit closes the first hunt before the tutorial is marked
        // finished and the phoenix is hunted again.
        foreach (bool finished in new[] { false, true })
        {
            if (finished)
            {
                finishTutorial();
            }
            input("hunt phoenix");
            // The rolls are set between input and step, so both sides hold 0.5 before the frames
            // that open the battle run, and only the tutorial flag differs between the passes.
            hunt.player.info.rnd = hunt.monster.info.rnd = 0.5f;
            step(1.1f);
            // The turn mark is expected active while the tutorial is unfinished and inactive once
            // it is finished.
            Assert.Equal(!finished, hunt.player.turnMark.activeSelf);
            input("exit");
        }
    }

    [Fact]
    public void MissionBossScalesAndPlaysBattleMusicUntilCollected()
    {
        // The first wolf hunt gives Alpha Wolf at 120 max HP; once it is collected, the same
        // command gives a monster with 60.
        startHunt("wolf");
        Assert.Contains("monster: Alpha Wolf", shown);
        Assert.Equal(120, hunt.monster.hpBar.maxValue);
        Assert.Contains("battle music plays", shown);
        // fatal, then 3 s (150 frames), lets the win finish, stop the music and save the
        // collection count under the key spelled as the game spells it.
        hunt.monster.fatal();
        step(3);
        Assert.Equal(1, SecurePrefs.instance.getInt("SpecialMonsterColected: alpha_wolf", 0));
        Assert.Contains("battle music stops", shown);
        startHunt("wolf");
        Assert.Equal(60, hunt.monster.hpBar.maxValue);
    }

    [Fact]
    public void CriticalAttackDamagesTheMonsterOnceATurnForTwoMP()
    {
        startHunt("slime");
        attack();
        // pd is the critical hit: 12 by day or 10 at night, times 1.5, then rounded; by day that
        // is 18, at night 15.
        int pd = Mathf.RoundToInt((TimeSystem.isNight() ? 10 : 12) * 1.5f);
        // A critical may carry the weapon's Burn, super effective (x1.5) on a plant.
        int burn = shown.Contains("log: Hero Slash") ? 15 : 0;
        Assert.Contains("rate: Critical!", shown);
        // The slime loses round(pd * 0.9 + burn). By day with no burn that is 40 - round(16.2) =
        // 24 HP left; with burn it is 40 - round(31.2) = 9.
        Assert.Equal(40 - Mathf.RoundToInt(pd * 0.9f + burn), hunt.monster.hpBar.value);
        // The attack costs 2 of the 20 MP that GameTest gives.
        Assert.Equal(18, hunt.player.mpBar.value);
        // Clearing first means only the second attack's output is checked: no bar appears in the
        // same turn.
        clear();
        input("attack");
        Assert.DoesNotContain("bar shown", shown);
    }

    [Fact]
    public void BarRatesBySliceAndMissDoesNoDamage()
    {
        startHunt("slime");
        // A tap 0.1 s into the bar lands in the Miss slice, and the slime keeps all 40 HP.
        attack(0.1f);
        Assert.Contains("rate: Miss", shown);
        Assert.Contains("monster plays Miss", shown);
        Assert.Equal(40, hunt.monster.hpBar.value);
        // The bar is played by hand: get is 0 at once, 1 after 0.62 s (31 frames) and 3 after 0.3
        // s more.
        hunt.bar.play(0.5f, 0.1f);
        Assert.Equal(0, hunt.bar.get());
        step(0.62f);
        Assert.Equal(1, hunt.bar.get());
        step(0.3f);
        Assert.Equal(3, hunt.bar.get());
    }

    [Fact]
    public void AttackWithoutManaIsRefused()
    {
        startHunt("slime");
        // One MP is below the cost of two shown above, so no bar opens.
        hunt.player.mpBar.value = 1;
        input("attack");
        Assert.Contains("! Not enough mana", shown);
        Assert.DoesNotContain("bar shown", shown);
    }

    [Fact]
    public void SpellCastsOnceATurnAndChecksMana()
    {
        startHunt("slime");
        // Cure plays Heal and takes MP from 20 to 15. canUseSpell then answers false for the turn,
        // so a second cast leaves MP at 15.
        input("spell cure");
        step(1);
        Assert.Contains("player plays Heal", shown);
        Assert.Equal(15, hunt.player.mpBar.value);
        Assert.False(MonsterCatchManager.canUseSpell("cure"));
        input("spell cure");
        step(1);
        Assert.Equal(15, hunt.player.mpBar.value);
        // Two MP is too little for venom; the refusal shows at once, with no step.
        hunt.player.mpBar.value = 2;
        input("spell venom");
        Assert.Contains("Not enough mana", shown);
    }

    [Fact]
    public void PotionsHealOrRefillAndAreRefusedWhenFull()
    {
        startHunt("slime");
        input("potion hp_potion");
        Assert.Equal(2, ItemsAttrs.instance.get("hp_potion").count);
        // HP and MP are lowered by hand so the next two potions have something to restore: 50 HP
        // rises to 80 and 4 MP to 20.
        hunt.player.hpBar.value = 50;
        hunt.player.mpBar.value = 4;
        input("potion hp_potion");
        input("potion mp_potion");
        Assert.Equal(80, hunt.player.hpBar.value);
        Assert.Equal(20, hunt.player.mpBar.value);
        Assert.Contains("potions: hp_potion x1", shown);
        Assert.Equal(0, ItemsAttrs.instance.get("mp_potion").count);
        // After the pass and 1.2 s, usePowerup answers false for the HP potion.
        input("pass");
        step(1.2f);
        Assert.False(MonsterCatchManager.usePowerup("hp_potion"));
    }

    [Fact]
    public void PassGivesTheMonsterItsTurnThenBackWithManaRegen()
    {
        startHunt("slime");
        // A normal tap at 0.7 s spends the turn's attack, and pass hands the turn to the monster.
        attack(0.7f);
        input("pass");
        step(1.2f);
        Assert.Contains("monster turn shown", shown);
        step(8);
        Assert.Contains("player plays Bite", shown);
        // There are two player-turn lines, the opening one and the one after the monster's Bite
        // within 8 s (400 frames). MP is back from 18 to 20 by then.
        Assert.Equal(2, count(shown, "player turn shown"));
        Assert.Equal(20, hunt.player.mpBar.value);
    }

    [Fact]
    public void PoisonTicksEachTurnUntilItsDurationEnds()
    {
        startHunt("slime");
        // The monster line shows Poison 6. Six direct endTurn calls, with no frames stepped, take
        // 4 HP each: 40 - 24 = 16 HP left.
        hunt.monster.addEffect(EffectTypesAttrs.instance.getSnapshot(EffectType.Poison, 0, 8, false, 0));
        Assert.Contains("monster: Slime [Poison 6]", shown);
        // While the monster carries poison the player can't apply it again; once the poison ends
        // it drops from the last monster line and becomes usable.
        Assert.False(hunt.player.canUseEffect(EffectType.Poison));
        for (int i = 0; i < 6; i++)
        {
            hunt.endTurn();
        }
        Assert.Equal(40 - 6 * 4, hunt.monster.hpBar.value);
        Assert.Contains("monster: Slime", shown.Split('\n').Last(l => l.StartsWith("monster: ")));
        Assert.True(hunt.player.canUseEffect(EffectType.Poison));
    }

    [Fact]
    public void StunnedMonsterPassesItsTurn()
    {
        startHunt("wolf");
        hunt.monster.addEffect(EffectTypesAttrs.instance.getSnapshot(EffectType.Stun, 0, 1, false, 0));
        // Clearing after the stun is added means the lines counted come from this one exchange
        // only.
        clear();
        input("pass");
        step(3);
        // Its turn comes and goes back to the player at once, without an attack.
        Assert.Contains("monster turn shown", shown);
        Assert.Equal(1, count(shown, "player turn shown"));
        Assert.DoesNotContain("player plays", shown);
    }

    [Fact]
    public void ElementalMatchupScalesEffectDamage()
    {
        startHunt("phoenix");
        EffectSnapshot burn = EffectTypesAttrs.instance.getSnapshot(EffectType.Burn, 0, 10, false, 0);
        // Burn is not super effective on the phoenix: opponentEffect gives round(10 * 0.8 + 10 *
        // 0.7) = 15.
        Assert.False(hunt.monster.superEffective(EffectType.Burn));
        Assert.Equal(Mathf.RoundToInt(10 * 0.8f + 10 * 0.7f), hunt.monster.opponentEffect(10, 0, 0, burn, StrokeAnimType.None));
        // A new hunt replaces the phoenix; the slime is weak to burn, which matches the x1.5 burn
        // in the critical test.
        startHunt("slime");
        Assert.True(hunt.monster.superEffective(EffectType.Burn));
    }

    [Fact]
    public void MonsterHealsByItsHPThresholdAndWaitsOutItsCooldown()
    {
        finishTutorial();
        startHunt("phoenix");
        for (int turn = 0; turn < 3; turn++)
        {
            // HP is 90 on the first turn and 30 on the next two. Each pass plus 9 s (450 frames)
            // gives the monster its full turn.
            hunt.monster.hpBar.value = turn == 0 ? 90 : 30;
            input("pass");
            step(9);
        }
        // Full HP at the first turn, then a heal and a turn of cooldown.
        Assert.Equal(1, count(shown, "monster plays Heal"));
    }

    [Fact]
    public void WinningGivesStarsDropsAndTheNewMonsterScreen()
    {
        finishTutorial();
        startHunt("slime");
        // Killing the slime and stepping 3 s yields the rewards checked below: 10 stars, the HP
        // potion count up to 3, and the slime marked known with this battle's size as its record.
        hunt.monster.fatal();
        step(3);
        Assert.Contains("record window shown", shown);
        Assert.Equal(10, Stars.instance.get());
        Assert.Equal(3, ItemsAttrs.instance.get("hp_potion").count);
        MonsterValues slime = MonsterAttrs.instance.get("slime");
        Assert.True(slime.know);
        Assert.Equal(hunt.monster.battleMonsterSize.size, slime.sizeRecord);
        // Each check names consecutive lines, so the order of the screens is checked as well as
        // their text.
        Assert.Contains("new monster shown\nnew monster name: Slime, 10 stars", shown);
        Assert.Contains("battle hidden\nmap buttons shown\nstars: 10 stars", shown);
        input("close");
        Assert.Contains("new monster hidden", shown);
    }

    [Fact]
    public void LosingGivesStarsBackByTheHPRemovedAndFiveLossesOfferTheShop()
    {
        finishTutorial();
        // answer is set by the callback passed to startHunt, so after the loop it holds the fifth
        // battle's result.
        bool? answer = null;
        for (int i = 0; i < 5; i++)
        {
            // The hunt is started through Host.call rather than typed, so that the won callback
            // can be passed in.
            Host.call(() => MonsterCatchManager.startHunt("slime", won => answer = won));
            step(1.1f);
            // Only the first loss has HP removed from the slime (20 of 40); the other four leave
            // it full. The 2 stars asserted below track that one battle.
            hunt.monster.hpBar.value = i == 0 ? 20 : 40;
            hunt.player.fatal();
            step(3);
        }
        Assert.Contains("lose window shown", shown);
        Assert.False(answer);
        Assert.Equal(2, Stars.instance.get());
        // After the fifth loss the shop is offered; yes opens the sword shop menu.
        Assert.Contains("Lost again? A new weapon would help. Visit the shop? [yes/no]", shown);
        input("yes");
        Assert.Contains("menu: Shop Swords", shown);
    }

    [Fact]
    public void ForceExitClosesTheBattleWithoutRewards()
    {
        startHunt("slime");
        input("exit");
        Assert.Contains("battle hidden", shown);
        Assert.Equal(0, Stars.instance.get());
        // Leaving early restores timeScale to 1 and gives no stars.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ButtonPressPlaysItsSoundAndPulsesBackToItsScale()
    {
        // A bare GameObject with ButtonAnim, outside any hunt: sound 1, target size 2, a pulse of
        // 0.1 s.
        ButtonAnim button = new GameObject("b").AddComponent<ButtonAnim>();
        button.sound = 1;
        button.toSize = 2;
        button.duration = 0.1f;
        button.OnPointerClick(new PointerEventData());
        step(0.13f);
        // Partway through the pulse the scale lies between 1.3 and 2.
        Assert.True(button.transform.localScale.x > 1.3f && button.transform.localScale.x < 2);
        // A second click snaps the scale back to one, and it stays at one after 0.3 s. Each of the
        // two clicks plays the sound once.
        button.OnPointerClick(new PointerEventData());
        Assert.Equal(Vector3.one, button.transform.localScale);
        step(0.3f);
        Assert.Equal(Vector3.one, button.transform.localScale);
        Assert.Equal(2, count(shown, "button sound plays"));
        // Typed login plays the login button's Pressed animation.
        input("login");
        Assert.Contains("login button plays Pressed", shown);
    }
}
