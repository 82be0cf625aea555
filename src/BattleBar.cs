/*
 * Keeps a value clamped to 0..maxValue and writes it as rounded "value/max" text; maxValue has to
 * be set before value, because the clamp uses it.
 */
using UnityEngine;
using UnityEngine.UI;

// An HP or MP bar.
public class BattleBar : MonoBehaviour
{
    public Text text;
    public float maxValue;
    private float _value;

    public float value
    {
        get { return _value; }
        set
        {
            _value = Mathf.Clamp(value, 0f, maxValue);
            text.text = Mathf.RoundToInt(_value) + "/" + maxValue;
        }
    }

    public float factor()
    {
        return _value / maxValue;
    }
}
