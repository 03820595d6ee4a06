using UnityEngine;

/// <summary>
/// Counts the round's score up on the end page while counting is on.
/// </summary>
public class ScoreCounting : MonoBehaviour
{
    public static bool counting;
    public static float timer;
}
