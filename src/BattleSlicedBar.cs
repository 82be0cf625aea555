using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The timing bar: a cursor runs over five slices, miss, low, normal, high and critical, from left
// to right. Tapping it ends the attack.
public class BattleSlicedBar : MonoBehaviour, IPointerClickHandler
{
    public Text text;
    // The widths of low, normal, high and critical (slices 1 to 4) for a monster with no agility;
    // miss takes the rest.
    public float[] widths = { 0.25f, 0.2f, 0.12f, 0.08f };
    private float[] ends = new float[4];
    private float speed;
    private float startTime;
    private bool playing;

    // The good slices narrow as the monster's agility grows; the cursor crosses the bar in
    // 0.1 / speed seconds and starts again.
    public void play(float agility, float speed)
    {
        float end = 1f;
        for (int i = 3; i >= 0; i--)
        {
            end -= i == 0 ? widths[i] : widths[i] * (1f - agility);
            ends[i] = end;
        }
        this.speed = speed;
        startTime = Time.unscaledTime;
        playing = true;
    }

    // The slice under the cursor.
    public int get()
    {
        float cursor = (Time.unscaledTime - startTime) * speed * 10f % 1f;
        int slice = 0;
        while (slice < 4 && cursor >= ends[slice])
        {
            slice++;
        }
        return slice;
    }

    public void stop()
    {
        playing = false;
    }

    void Update()
    {
        if (playing)
        {
            text.text = TextLang.get(BattleRate.rates[get()]);
        }
    }

    public void OnPointerClick(PointerEventData e)
    {
        MonsterCatchManager.endAttack();
    }
}
