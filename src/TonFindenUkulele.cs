using UnityEngine;

/// <summary>
/// One ukulele string. Play strikes its note on the instrument the way a note button does.
/// </summary>
public class TonFindenUkulele : MonoBehaviour
{
    [SerializeField] private string m_TonName = "c";
    [SerializeField] private TonFindenInstrument m_Instrument;
    [SerializeField] private ToeneFindenGameManager m_GameManager;
    [SerializeField] private Animator m_Animator;
    [SerializeField] private ParticleSystem m_PlayingParticleSystem;
    [SerializeField] private ParticleSystem m_PlayingParticleSystemKonfetti;
    [SerializeField] private ParticleSystem m_PlayingParticleSystemDust;

    public void Play()
    {
        if (!m_GameManager.GameRunning)
        {
            return;
        }

        m_GameManager.ResetInteractionTimer();

        if (m_PlayingParticleSystem != null)
        {
            m_PlayingParticleSystem.Play();
        }

        if (m_Animator != null)
        {
            m_Animator.SetTrigger("play");
        }

        // As with the note buttons, confetti needs a right note and an earlier strike.
        if (m_Instrument.SpieleTon(m_TonName))
        {
            if (m_PlayingParticleSystemKonfetti != null && m_Instrument.hasPlayedSound)
            {
                m_PlayingParticleSystemKonfetti.Play();
            }
        }
        else if (m_PlayingParticleSystemDust != null)
        {
            m_PlayingParticleSystemDust.Play();
        }

        m_Instrument.hasPlayedSound = true;
        m_Instrument.ActivateMotes(false);
    }
}
