/*
 * A xylophone bar that plays its named tone on the instrument when a collider enters its 2D
 * trigger. It reacts only during a downward mallet swing, while the game runs and no tone is
 * playing. Confetti follows a correct play once a sound has played before, and dust follows a
 * wrong one. Afterwards the instrument marks sound as played and hides its arrow and motes.
 */
using UnityEngine;

public class TonFindenXylophonTon : MonoBehaviour
{
    [SerializeField] private string m_TonName = "c";
    [SerializeField] private ParticleSystem m_PlayingParticleSystem;
    [SerializeField] private ParticleSystem m_PlayingParticleSystemKonfetti;
    [SerializeField] private ParticleSystem m_PlayingParticleSystemDust;
    [SerializeField] private TonFindenInstrument m_Instrument;
    [SerializeField] private TonFindenXylophon m_Schlaeger;
    [SerializeField] private ToeneFindenGameManager m_GameManager;
    [SerializeField] private Animator m_TargetAnimation;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(m_Schlaeger == null || !m_Schlaeger.IsDownward())
        {
            return;
        }
        if(m_GameManager.IsPlayingTon)
        {
            return;
        }

        if(!m_GameManager.GameRunning)
        {
            return;
        }

        m_GameManager.ResetInteractionTimer();

        if (m_PlayingParticleSystem != null)
        {
            m_PlayingParticleSystem.Play();
        }

        m_Schlaeger.SoundPlayed();

        if(m_TargetAnimation != null)
        {
            m_TargetAnimation.SetTrigger("play");
        }

        
        // SpieleTon also returns true for a name absent from the instrument's list, which shows
        // confetti instead of dust.
        if(m_Instrument.SpieleTon(m_TonName))
        {
            if(m_Instrument.hasPlayedSound)
            {
                m_PlayingParticleSystemKonfetti.Play();
            }
        }
        else 
        {
            m_PlayingParticleSystemDust.Play();
        }

        // Set after SpieleTon, so on the very first strike both confetti here and the instrument's
        // outcome particles are skipped.
        m_Instrument.hasPlayedSound = true;
        m_Instrument.ActivateArrow(false);
        m_Instrument.ActivateMotes(false);
        

    }
}
