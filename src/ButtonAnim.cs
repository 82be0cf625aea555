/*
 * Plays an optional button sound on click, then either plays the Animator's "Pressed" state or
 * scales the object out to toSize and back over twice duration.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonAnim : MonoBehaviour, IPointerClickHandler
{
    public int sound;

    /// <summary>
    /// Анимация нажатия этой кнопки
    /// </summary>
    [Space]
    public float toSize;
    public float duration;
    bool anim;
    float t;
    Vector3 startScale;
    
    Animator animator;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        if (anim)
        {
            // Unscaled time keeps the pulse running when timeScale is zero.
            t += Time.unscaledDeltaTime;
            float t1 = t / duration;
            if (t1 > 1f)
            {
                // Past the halfway point the value mirrors back; with duration 0.2 and t 0.3, t1
                // 1.5 becomes 0.5.
                t1 = 2f - t1;
            }

            transform.localScale = Vector3.Lerp(startScale, Vector3.one * toSize, t1);
            if (t / duration > 2f)
            {
                anim = false;
            }
        }
    }

    public void OnPointerClick(PointerEventData e)
    {
        if(sound > 0)
        {
            // A sound of 0 means silent, so 3 plays index 2.
            Sounds.PlayButton(sound-1);
        }

        if (animator != null)
        {
            animator.StopPlayback();
            animator.Play("Pressed");
            return;
        }

        anim = duration > 0f;
        t = 0f;

        // The first click records the resting scale; later clicks reset to it, so an interrupted
        // pulse never becomes the new base.
        if (startScale == Vector3.zero)
        {
            startScale = transform.localScale;
        }
        else
        {
            transform.localScale = startScale;
        }
    }
}
