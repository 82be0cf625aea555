/*
 * Looks up texts in the texts table, which is loaded on first use; an unknown or null key is
 * returned unchanged.
 */
using System.Collections.Generic;

public static class TextLang
{
    private static Dictionary<string, string> texts;

    public static string get(string key)
    {
        if (texts == null)
        {
            texts = GameData.get<Dictionary<string, string>>("texts");
        }
        return key != null && texts.TryGetValue(key, out string text) ? text : key;
    }

    // A table is one text of lines "key<separator>text".
    public static string get(string table, char separator, string key)
    {
        foreach (string line in get(table).Split('\n'))
        {
            string[] parts = line.Split(separator);
            // With lines "a,1" and "b,2,3" and separator ',', key b gives "2"; a line without the
            // separator never matches.
            if (parts[0] == key && parts.Length > 1)
            {
                return parts[1];
            }
        }
        return key;
    }
}
