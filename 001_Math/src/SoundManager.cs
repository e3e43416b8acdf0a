using UnityEngine;

/// <summary>
/// Plays the game's sounds on one audio source (added to this object when none is set): the
/// launcher's movement loop, and the scored sound over it.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private AudioClip launcherMovementClip;
    [SerializeField]
    private AudioClip scoredClip;

    private void Awake()
    {
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        audioSource.clip = launcherMovementClip;
        audioSource.loop = true;
    }

    public void StartLauncherMovement()
    {
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }
    }

    public void StopLauncherMovement()
    {
        audioSource.Stop();
    }

    /// <summary>
    /// Volume from 0 to 1, e.g. the ball's speed over the limb's maximum speed.
    /// </summary>
    public void PlayScoredSound(float volume)
    {
        audioSource.PlayOneShot(scoredClip, volume);
    }
}
