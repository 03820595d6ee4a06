using UnityEngine;

/// <summary>
/// Moves the player. Speed balls change moveSpeed; 12 is the neutral speed.
/// </summary>
public class Controller : MonoBehaviour
{
    public static float moveSpeed = 12f;
}
