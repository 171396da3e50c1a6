/*
 * Holds scene references to the shared audio source pool and the music manager. Static properties
 * reach them through the singleton instance.
 */
using UnityEngine;

public class LANLANEX_GlobalReferencer : Singleton<LANLANEX_GlobalReferencer>
{
    [SerializeField] LANLANEX_SimpleAudioSourcePool m_AudioSources;
    [SerializeField] LANLANEX_MusicManager m_MusicManager;

    public LANLANEX_SimpleAudioSourcePool GetAudioSourcePool()
    {
        return m_AudioSources;
    }
    public LANLANEX_MusicManager GetMusicManager()
    {
        return m_MusicManager;
    }

    public static LANLANEX_SimpleAudioSourcePool audioPool { get { return instance.GetAudioSourcePool(); } }
    public static LANLANEX_MusicManager musicManager { get { return instance.GetMusicManager(); } }
}
