using UnityEngine;

/// <summary>
/// Eats the balls that the player touches. countBall is the number eaten this round.
/// </summary>
public class DestroyBall : MonoBehaviour
{
    public static int countBall;
}
