/*
 * Update hides the panel once unscaled time passes the end that show set, so the panel stays up at
 * most the given seconds; hide can close it sooner. Awake publishes the instance.
 */
using UnityEngine;

// The loading screen: shown for at most the given seconds.
public class LoadingManager : MonoBehaviour
{
    public static LoadingManager instance;
    public GameObject panel;
    private float end;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        if (panel.activeSelf && Time.unscaledTime > end)
        {
            hide();
        }
    }

    public void show(float seconds)
    {
        end = Time.unscaledTime + seconds;
        panel.SetActive(true);
    }

    public void hide()
    {
        panel.SetActive(false);
    }
}
