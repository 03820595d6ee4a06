using UnityEngine;

/// <summary>
/// Holds the game's sound-effect AudioSource, whose pitch follows the player's speed as the music's does.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static AudioSource effects;

    void Awake()
    {
        effects = GetComponent<AudioSource>();
    }

    public static void Faster()
    {
        effects.pitch = 1.5f;
    }

    public static void Slower()
    {
        effects.pitch = 0.5f;
    }

    public static void Normal()
    {
        effects.pitch = 1;
    }

    public static void StopSound()
    {
        effects.Stop();
    }

    /// <summary>
    /// Pauses the sound effects while the game is paused, and lets them go on otherwise.
    /// </summary>
    public static void EffectsPause()
    {
        if (Time.timeScale == 0)
            effects.Pause();
        else
            effects.UnPause();
    }
}
