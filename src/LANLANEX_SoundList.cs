using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of clips handed out in turn.
/// </summary>
[CreateAssetMenu(menuName = "LANLANEX/Sound/Sound List", fileName = "New Sound List")]
public class LANLANEX_SoundList : ScriptableObject
{
    public List<AudioClip> clips = new List<AudioClip>();

    int next;

    /// <summary>
    /// The next clip, starting again at the first after the last; null for an empty list.
    /// </summary>
    public AudioClip GetNext()
    {
        if (clips.Count == 0) return null;
        next %= clips.Count;
        return clips[next++];
    }
}
