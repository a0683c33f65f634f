/*
 * An asset holding a set of clips, with one chosen at random on each request.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SOAudioPool", menuName = "SO/AudioPool")]
public class SOAudioPool : ScriptableObject
{
    public AudioClip[] Sounds;

    public AudioClip GetRandomSound()
    {
        // The integer Range excludes its maximum, so the index runs from 0 to Length - 1. Sounds
        // therefore needs at least one clip.
        return Sounds[UnityEngine.Random.Range(0, Sounds.Length)];
    }
}
