/*
 * Plays a clip through the shared audio pool at a set volume, with an optional particle burst.
 * OnDestroy stops the clip so it does not outlive the object.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{
    [SerializeField] AudioClip m_AudioClip = default;
    [SerializeField] float m_Volume = 1;
    [SerializeField] ParticleSystem m_ParticleSystem = default;

    public void StopSound()
    {
        LANLANEX_GlobalReferencer.audioPool.StopOneShot(m_AudioClip);
    }
    public void PlaySingleSound()
    {
        LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_AudioClip, m_Volume);
        if (m_ParticleSystem != null)
        {
            m_ParticleSystem.Play();
        }
    }

    private void OnDestroy()
    {
        StopSound();
    }
}
