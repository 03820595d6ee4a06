using UnityEngine;

/// <summary>
/// Counts the saved total of balls up from timer while totalCounting is on.
/// </summary>
public class totalBallCounter : MonoBehaviour
{
    public static float timer;
    public static bool totalCounting;
}
