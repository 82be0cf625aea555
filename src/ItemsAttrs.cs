/*
 * Loads the item list from the game data once and keeps item counts in SecurePrefs under
 * "item.<name>", falling back to each item's start value. The constructor gives every item its own
 * GameObject and adds a PowerupValues with the item's powerup type to potions. add writes the
 * current count plus the change, so a negative change spends items; get returns null for an
 * unknown name, which makes add throw.
 */
using System.Collections.Generic;
using UnityEngine;

public enum ItemType { Weapon, Potion, Material }

public class ItemsAttrs
{
    private static ItemsAttrs _instance;
    public static ItemsAttrs instance => _instance ?? (_instance = new ItemsAttrs());
    public List<ItemValues> items = GameData.get<List<ItemValues>>("items");

    private ItemsAttrs()
    {
        foreach (ItemValues item in items)
        {
            item.o = new GameObject(item.name);
            if (item.type == ItemType.Potion)
            {
                item.o.AddComponent<PowerupValues>().type = item.powerup;
            }
        }
    }

    public ItemValues get(string name)
    {
        return items.Find(i => i.name == name);
    }

    // How many different items of a type the player owns.
    public int countAvailables(ItemType type)
    {
        return items.FindAll(i => i.type == type && i.count > 0).Count;
    }

    public void add(string name, int count)
    {
        SecurePrefs.instance.set("item." + name, get(name).count + count);
    }
}

public class ItemValues
{
    public string name;
    public ItemType type;
    public PowerupType powerup;
    public int start;
    public GameObject o;

    public int count => SecurePrefs.instance.getInt("item." + name, start);
}
