/*
 * Shows a titled input screen and passes the typed text to the callback given to show. submit
 * hides the screen before calling the callback, so the callback can open it again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Asks the player to type a text.
public class WriteTextScreen : MonoBehaviour
{
    public static WriteTextScreen instance;
    public Text title;
    private Action<string> action;

    void Awake()
    {
        instance = this;
    }

    public void show(string title, Action<string> action)
    {
        this.title.text = title;
        this.action = action;
        gameObject.SetActive(true);
    }

    public void submit(string text)
    {
        gameObject.SetActive(false);
        action(text);
    }
}
