using UnityEngine;
using UnityEngine.UI;

// The weapon skill and the range of its hits.
public class BattleSkillView : MonoBehaviour
{
    public Text text;

    public void build(Weapon weapon, WeaponSkill skill, int boost)
    {
        bool night = TimeSystem.isNight();
        int min = (night ? weapon.nightMin : weapon.dayMin) + boost;
        int max = (night ? weapon.nightMax : weapon.dayMax) + boost;
        text.text = TextLang.get(skill.name) + " " + min + "-" + max;
    }
}
