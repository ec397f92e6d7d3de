/*
 * Plays the OK sound and the replay music as one-shot clips at this object's position through one
 * static instance, which each Awake replaces and OnDestroy clears only while it still points at
 * the object being destroyed.
 */
using UnityEngine;

/// <summary>
/// Plays the game's interface sounds at its own position.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [SerializeField] private AudioClip _OkSound;
    [SerializeField] private AudioClip _ReplayMusic;
    [SerializeField] private float _Volume = 1f;

    private static SoundManager _instance;

    public static SoundManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        // A newer instance set by its own Awake is kept.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void PlayOKSound()
    {
        Play(_OkSound);
    }

    public void PlayReplayMusic()
    {
        Play(_ReplayMusic);
    }

    private void Play(AudioClip clip)
    {
        // An unassigned clip plays nothing.
        if (clip != null)
        {
            AudioSource.PlayClipAtPoint(clip, transform.position, _Volume);
        }
    }
}
