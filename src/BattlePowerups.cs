using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The potions the player owns, to use in a battle.
public class BattlePowerups : MonoBehaviour
{
    public Text text;

    public void build()
    {
        text.text = string.Join(", ", ItemsAttrs.instance.items.Where(i => i.type == ItemType.Potion && i.count > 0).Select(i => i.name + " x" + i.count));
    }

    // A potion is consumed only when the battle takes it.
    public void use(string name)
    {
        if (ItemsAttrs.instance.get(name).count > 0 && MonsterCatchManager.usePowerup(name))
        {
            ItemsAttrs.instance.add(name, -1);
            build();
        }
    }
}
