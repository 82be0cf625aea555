/*
 * Writes a monster's display name, looked up in the Monsters text table, and its star count into
 * the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterView : MonoBehaviour
{
    public Text text;

    public void Build(string monsterName)
    {
        MonsterValues monster = MonsterAttrs.instance.get(monsterName);
        text.text = TextLang.get("Monsters", ',', monster.showName) + ", " + monster.stars + " " + TextLang.get("stars");
    }
}
