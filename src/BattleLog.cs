/*
 * Shows one battle line as "name effect: damage kind", where type indexes the kinds 0 to 3; type 0
 * adds no word, and Trim drops the gaps that empty parts leave.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleLog : MonoBehaviour
{
    private static readonly string[] types = { string.Empty, "critical", "miss", "fatal" };
    public Text text;

    public void show(string name, string effect, int type, int dp)
    {
        gameObject.SetActive(true);
        text.text = ((name + " " + effect).Trim() + ": " + dp + " " + TextLang.get(types[type])).Trim();
    }
}
