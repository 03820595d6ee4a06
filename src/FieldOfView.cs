using UnityEngine;

/// <summary>
/// The player's view. Its radius is also the round clock: SpawnBall sets it to the time left.
/// </summary>
public class FieldOfView : MonoBehaviour
{
    public float viewRadius;
}
