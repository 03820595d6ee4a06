using UnityEngine;

/// <summary>
/// Plays the player's animation that animIndex names; 0 is idle.
/// </summary>
public class AnimationScript : MonoBehaviour
{
    public static int animIndex;
}
