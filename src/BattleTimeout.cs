using UnityEngine;
using UnityEngine.UI;

// The time the player has for a turn in a PvP battle.
public class BattleTimeout : MonoBehaviour
{
    public Text text;
    public float seconds = 20f;
    private float end = Mathf.Infinity;

    public void build()
    {
        stop();
    }

    public void start()
    {
        end = Time.unscaledTime + seconds;
        text.text = seconds + "s";
    }

    public void stop()
    {
        end = Mathf.Infinity;
        text.text = string.Empty;
    }

    // True once when the turn's time has run out.
    public bool timeout()
    {
        if (Time.unscaledTime < end)
        {
            return false;
        }
        stop();
        text.text = TextLang.get("time_out");
        return true;
    }
}
