using UnityEngine;
using UnityEngine.UI;

// The arena: who fell in the last battle, and its replay.
public class PVPArena : MonoBehaviour
{
    public static PVPArena instance;
    public Text text;
    public BattleReplay lastReplay;

    void Awake()
    {
        instance = this;
    }

    public void playerDeath(bool isEvent, string player2, BattleReplay replay)
    {
        text.text = player2 + " " + TextLang.get("fell") + (isEvent ? " (event)" : string.Empty);
        lastReplay = replay;
    }
}
