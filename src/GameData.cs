using Newtonsoft.Json.Linq;
using UnityEngine;

// The game's data (Resources/data.json): monsters, effects, weapons, spells, items, bosses, the
// player's stats and the English texts.
public static class GameData
{
    private static JObject data;

    public static T get<T>(string section)
    {
        if (data == null)
        {
            data = JObject.Parse(Resources.Load<TextAsset>("data").text);
        }
        return data[section].ToObject<T>();
    }
}
