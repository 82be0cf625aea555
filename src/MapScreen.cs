/*
 * Awake stores the component in a static field so that the static showButtons and hideButtons can
 * reach it; showButtons also refreshes the star count text.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapScreen : MonoBehaviour
{
    private static MapScreen instance;
    public GameObject buttons;
    public Text stars;

    void Awake()
    {
        instance = this;
    }

    public static void showButtons()
    {
        instance.buttons.SetActive(true);
        instance.stars.text = Stars.instance.get() + " " + TextLang.get("stars");
    }

    public static void hideButtons()
    {
        instance.buttons.SetActive(false);
    }
}
