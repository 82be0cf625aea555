/*
 * Shows a weapon's name, looked up as a text key.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponView : MonoBehaviour
{
    public Text text;

    public void Build(Weapon weapon)
    {
        text.text = TextLang.get(weapon.name);
    }
}
