/*
 * A component marking its object with a powerup kind, HP or MP.
 */
using UnityEngine;

public enum PowerupType { HP, MP }

public class PowerupValues : MonoBehaviour
{
    public PowerupType type;
}
