/*
 * Maps a slice number 0 to 4 to its text key; show looks the key up, and start clears the text.
 */
using UnityEngine;
using UnityEngine.UI;

// The rating of the timing bar's tap.
public class BattleRate : MonoBehaviour
{
    public static readonly string[] rates = { "miss", "low", "normal", "high", "critical" };
    public Text text;

    public void start()
    {
        text.text = string.Empty;
    }

    public void show(int num)
    {
        text.text = TextLang.get(rates[num]);
    }
}
