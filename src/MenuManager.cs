/*
 * goDirect parses the "screen,shop" numbers into the Screen and ShopType enums and writes their
 * names to the text, e.g. "1,0" gives "Shop Swords"; goPlayersMenu opens the players panel, and
 * Awake publishes the instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenManager
{
    public enum Screen { Map, Shop }
}

public enum ShopType { Swords }

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public Text text;
    public GameObject playersMenu;

    void Awake()
    {
        instance = this;
    }

    // "screen,args": opens that screen.
    public void goDirect(string screen)
    {
        string[] args = screen.Split(',');
        text.text = (ScreenManager.Screen)int.Parse(args[0]) + (args.Length > 1 ? " " + (ShopType)int.Parse(args[1]) : string.Empty);
    }

    public void goPlayersMenu()
    {
        playersMenu.SetActive(true);
    }
}
