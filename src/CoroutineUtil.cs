using System.Collections;
using UnityEngine;

public static class CoroutineUtil
{
    // Waits in real time, while Time.timeScale is 0 during a battle.
    public static IEnumerator WaitForRealSeconds(float seconds)
    {
        float end = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < end)
        {
            yield return null;
        }
    }
}
