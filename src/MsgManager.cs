/*
 * Queues dialog lines and shows them one at a time on a single panel. show builds a line from an
 * optional title, the text, a [yes/no] or [ok] tag and a "! " mark for errors, then queues it with
 * its callback; it displays the line at once only when the queue was empty. answer removes the
 * head, shows the next line or hides the panel, and only then runs the callback, so a message the
 * callback shows queues behind any that are waiting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum MsgMode { Msg, Ask, Error }

// The message dialog: one message at a time, the others wait their turn; the answer calls back.
public class MsgManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, so a MsgManager must have awakened before any static method is called.
    /// </summary>
    private static MsgManager instance;
    public GameObject panel;
    public Text text;
    private List<KeyValuePair<string, Action<bool>>> queue = new List<KeyValuePair<string, Action<bool>>>();

    void Awake()
    {
        instance = this;
    }

    public static void show(string text, MsgMode mode = MsgMode.Msg, string title = null, Action<bool> action = null)
    {
        string line = (title != null ? title + ": " : string.Empty) + text + (mode == MsgMode.Ask ? " [yes/no]" : " [ok]");
        instance.queue.Add(new KeyValuePair<string, Action<bool>>(mode == MsgMode.Error ? "! " + line : line, action));
        if (instance.queue.Count == 1)
        {
            instance.next();
        }
    }

    public static void showError(string text)
    {
        show(text, MsgMode.Error);
    }

    public void answer(bool yes)
    {
        // An answer given while nothing is queued is ignored.
        if (queue.Count == 0)
        {
            return;
        }
        Action<bool> action = queue[0].Value;
        queue.RemoveAt(0);
        next();
        if (action != null)
        {
            action(yes);
        }
    }

    private void next()
    {
        if (queue.Count > 0)
        {
            text.text = queue[0].Key;
        }
        panel.SetActive(queue.Count > 0);
    }
}
