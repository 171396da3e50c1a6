/*
 * Makes a tappable note key that forwards taps to the instrument and shows visual feedback. A
 * timer holds the pressed sprites for a while after each tap, and particle systems mark a hit or a
 * miss. A first-time effect plays while this key's note is the game manager's current task and the
 * key hasn't been tapped since it was enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TonFindenClickAusloeser : MonoBehaviour
{
    [SerializeField]
	private ParticleSystem m_PlayingParticleSystem;
    [SerializeField]
	private ParticleSystem m_PlayingParticleSystemKonfetti;
    [SerializeField]
	private ParticleSystem m_PlayingParticleSystemDust;
    [SerializeField]
    private TonFindenInstrument m_Instrument;
    /// <summary>
    /// Note name sent to the instrument and compared with the current task's caption.
    /// </summary>
    [SerializeField]
    private string m_TonName = "c";
    [SerializeField]
    private Image m_TargetImage;
    [SerializeField]
    private Sprite m_RegularSprite;
    [SerializeField]
    private Sprite m_PressedSprite;
    [SerializeField]
    private Image m_TargetImage2;
    [SerializeField]
    private Sprite m_RegularSprite2;
    [SerializeField]
    private Sprite m_PressedSprite2;
    [SerializeField]
    private float m_PressedTime = 1;
    /// <summary>
    /// When false, Update leaves the sprites alone, so a tap's pressed sprite stays.
    /// </summary>
    [SerializeField]
    private bool m_SwitchBackTargetImage = true;

    [SerializeField]
    private bool m_PlayAnimation;
    [SerializeField]
    private Animator m_Animator;

    [SerializeField]
    private ToeneFindenGameManager m_GameManager;

    [SerializeField]
    private ParticleSystem m_FirstTimeActivator;
    
    /// <summary>
    /// Reset on every enable, so the first-time hint can return when the instrument is shown again.
    /// </summary>
    private bool hasBeenPlayed = false;

    private void OnEnable()
    {
        hasBeenPlayed = false;
        if (m_FirstTimeActivator != null)
        {
            m_FirstTimeActivator.Stop();
        }
    }

    private void Update()
    {
        // Fires once per enable, the first time this key's note becomes the task before it is
        // tapped.
        if (!hasBeenPlayed && m_GameManager.currentAufgabe.caption.Equals(m_TonName))
        {
            if (m_FirstTimeActivator != null)
            {
                m_FirstTimeActivator.Play();
            }

            hasBeenPlayed = true;
        }

        // Counts down from m_PressedTime after a tap; the pressed sprites show until it drops
        // below zero.
        timePressed -= Time.deltaTime;

        if (m_TargetImage != null && m_SwitchBackTargetImage)
        {
            m_TargetImage.sprite = timePressed < 0 ? m_RegularSprite : m_PressedSprite;
        }
        
        if (m_TargetImage2 != null && m_SwitchBackTargetImage)
        {
            m_TargetImage2.sprite = timePressed < 0 ? m_RegularSprite2 : m_PressedSprite2;
        }
    }

    private float timePressed = 0;

    public void SpieleTon()
    {
        if (!m_GameManager.GameRunning)
        {
            return;
        }

        if (m_PlayingParticleSystem != null)
        {
            m_PlayingParticleSystem.Play();
        }

        // Also restarts the parrot's idle wait in the game manager.
        m_GameManager.ResetInteractionTimer();
        timePressed = m_PressedTime;

        hasBeenPlayed = true;
        if (m_FirstTimeActivator != null)
        {
            m_FirstTimeActivator.Stop();
        }

		// With an animation, the animator handles the press; otherwise the pressed sprites are set
		// at once and Update reverts them later.
		if (m_PlayAnimation && m_Animator != null) 
		{
			m_Animator.SetTrigger("play");
		}
		else 
		{
		    if (m_TargetImage != null)
		    {
		        m_TargetImage.sprite = m_PressedSprite;
		    }
		    if (m_TargetImage2 != null)
		    {
		        m_TargetImage2.sprite = m_PressedSprite2;
		    }
		}

        // Confetti on success needs hasPlayedSound to be set already; this method sets it after
        // each tap, so with the flag cleared the first successful tap shows none.
        if (m_Instrument.SpieleTon(m_TonName))
        {
            if (m_PlayingParticleSystemKonfetti != null && m_Instrument.hasPlayedSound) 
            {
				m_PlayingParticleSystemKonfetti.Play();
            }
		}
		else 
		{
			if (m_PlayingParticleSystemDust != null) 
			{
				m_PlayingParticleSystemDust.Play();
			} 
		}

		m_Instrument.hasPlayedSound = true;
		m_Instrument.ActivateMotes(false);
    }
}
