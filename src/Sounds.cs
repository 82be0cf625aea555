/*
 * Plays a button sound by index from the array on the instance that Awake registers.
 */
using UnityEngine;

public class Sounds : MonoBehaviour
{
    private static Sounds instance;
    public AudioSource[] buttons;

    void Awake()
    {
        instance = this;
    }

    public static void PlayButton(int index)
    {
        instance.buttons[index].Play();
    }
}
