using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Class that implements the movement behaviour of the rotating glass on the Glass instrument.
/// </summary>
public class ToeneFindenGlasRudern : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Particle system that is rotated around the glass during the rotation.
    /// Needs a <see cref="RotateAroundEllipsis"/> class on it to work.
    /// </summary>
    [SerializeField]
    private RotateAroundEllipsis m_ParticleRotator;

    /// <summary>
    /// Particle rotator for interaction bonus notification.
    /// </summary>
    [SerializeField]
    private RotateAroundEllipsis m_ParticleRotatorSemi;

    /// <summary>
    /// Image of the glass.
    /// </summary>
    [SerializeField]
    private Image m_TargetImageGlas;

    /// <summary>
    /// Image of the glass, normal sprite.
    /// </summary>
    [SerializeField]
    private Sprite m_GlassNormal;

    /// <summary>
    /// Image of the glass, highlighted sprite.
    /// </summary>
    [SerializeField]
    private Sprite m_GlassHighlight;

    [SerializeField]
    private string m_TonName = "c";

    /// <summary>
    /// Sound to play when spinning the glass.
    /// </summary>
    [SerializeField]
    private AudioClip m_TargetSound;

    /// <summary>
    /// Instrument manager to talk to for ringing the instrument.
    /// </summary>
    [SerializeField]
    private TonFindenInstrument m_InstrumentManager;

    /// <summary>
    /// World camera.
    /// </summary>
    [SerializeField]
    private Camera m_WorldCamera;

    /// <summary>
    /// Particle system that indicates which key has already been played correctly.
    /// </summary>
    [SerializeField]
    private ParticleSystem m_ParticlesPlaying;

    /// <summary>
    /// Confetti particle system that is played on a correct glass action.
    /// </summary>
    [SerializeField]
    private ParticleSystem m_ParticlesConfetti;

    /// <summary>
    /// Dust particle system that is played on a wrong glass action.
    /// </summary>
    [SerializeField]
    private ParticleSystem m_ParticlesDust;

    /// <summary>
    /// Game manager of the tone finding mode.
    /// </summary>
    [SerializeField]
    private ToeneFindenGameManager m_TonFindenManager;

    /// <summary>
    /// Set on press, so the first OnDrag of a rub measures from where the rub begins.
    /// </summary>
    private Vector3 dragPos = Vector2.zero;
    /// <summary>
    /// World distance moved since the last drag event. Update decays it and uses it as orbit speed
    /// and volume.
    /// </summary>
    private float movement = 0f;
    private bool active = false;
    /// <summary>
    /// Set on press and cleared when StartPlaying goes through. On release it is still set only if
    /// no play started.
    /// </summary>
    private bool shouldPlay;



    /// <summary>
    /// Event that is called when dragging is starting.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnBeginDrag(PointerEventData eventData)
    {
        StartPlaying();

        // Resets the timer even when StartPlaying returned early.
        m_TonFindenManager.ResetInteractionTimer();
    }

    /// <summary>
    /// Tick event that is called rapidly while the user is dragging on the UI element.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnDrag(PointerEventData eventData)
    {
        // While a tone plays, drag distance isn't measured, so movement only decays.
        if (m_TonFindenManager.IsPlayingTon)
            return;

        Vector3 dragposition = m_WorldCamera.ScreenToWorldPoint(Input.mousePosition);
        movement = (dragPos - dragposition).magnitude;
        dragPos = dragposition;
    }

    /// <summary>
    /// Event that is called when dragging is stopped.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnEndDrag(PointerEventData eventData)
    {
        StopPlaying();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!shouldPlay)
        {
            return;
        }

        // No restart while the hint particles run, so only one DeactivateSparkles coroutine is
        // pending at a time.
        if (m_ParticleRotatorSemi.particles.isPlaying)
            return;

        m_ParticleRotatorSemi.SetTargetTransform(transform);
        m_ParticleRotatorSemi.particles.Play();
        m_ParticleRotatorSemi.SetSpeed(3);
        StartCoroutine(DeactivateSparkles());
    }

    /// <summary>
    /// Event that is called when the user begins interaction with the instrument.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        shouldPlay = true;
        dragPos = m_WorldCamera.ScreenToWorldPoint(Input.mousePosition);
    }

    /// <summary>
    /// Coroutine for stopping the ui particle indicator
    /// </summary>
    /// <returns></returns>
    private IEnumerator DeactivateSparkles()
    {
        // The hint particles run for 2.5 seconds after release.
        yield return new WaitForSeconds(2.5f);
        m_ParticleRotatorSemi.particles.Stop();
    }

    /// <summary>
    /// Activates the gameplay feel of a correct action: e.g. Rotate instrument.
    /// If the instrument has not been played at all yet, everything else gets muted via the instrument manager.
    /// </summary>
    public void StartPlaying()
    {
        // On either early return nothing starts: active stays false and shouldPlay stays set.
        if (!m_TonFindenManager.GameRunning)
            return;

        //Abort if a tone has already been played
        if (m_TonFindenManager.IsPlayingTon)
        {
            return;
        }

        shouldPlay = false;

        LANLANEX_GlobalReferencer.audioPool.PlayLoop(m_TargetSound);
        m_TargetImageGlas.sprite = m_GlassHighlight;
        m_ParticleRotator.SetTargetTransform(transform);
        m_ParticleRotator.particles.Play();
        m_ParticlesPlaying.Play();

        m_InstrumentManager.ActivateMotes(false); //delete motes
        // hasPlayedSound is read before it is set below, so the very first interaction never shows
        // confetti, even when it is correct.
        if (m_InstrumentManager.SpieleTon(m_TonName))
        { //correct play
            //play collected sound, if any game interaction has been already done before
            if (m_InstrumentManager.hasPlayedSound)
                m_ParticlesConfetti.Play();
        }
        else
        { //wrong play
            m_ParticlesDust.Play();
        }

        // Set after the check on every play, correct or wrong.
        m_InstrumentManager.hasPlayedSound = true;

        active = true;
    }

    /// <summary>
    /// Deactivates the active-gameplay, reverse from <see cref="StartPlaying"/>
    /// </summary>
    public void StopPlaying()
    {
        // Also runs when StartPlaying returned early, so stops may be issued for effects that
        // never started.
        LANLANEX_GlobalReferencer.audioPool.StopLoop(m_TargetSound);

        m_TargetImageGlas.sprite = m_GlassNormal;
        m_ParticleRotator.particles.Stop();
        m_ParticlesPlaying.Stop();
        m_ParticlesConfetti.Stop();
        m_ParticlesDust.Stop();
        active = false;
    }

    /// <summary>
    /// Update loop: rotates the particle around the instrument and sets sound source to a feeling volume.
    /// </summary>
    private void Update()
    {
        // Runs only while playing and no tone is playing.
        if (!active || m_TonFindenManager.IsPlayingTon)
            return;

        // Holding the glass counts as interaction every frame.
        m_TonFindenManager.ResetInteractionTimer();

        // Decays per frame, so the fade depends on frame rate: at 60 fps a movement of 1 falls to
        // about 0.0018 after one second.
        movement *= 0.9f;
        m_ParticleRotator.SetSpeed(movement);
        // Volume is half the movement, e.g. 0.5 gives 0.25.
        LANLANEX_GlobalReferencer.audioPool.SetLoopingSoundVolume(m_TargetSound, movement / 2, true);
    }
}
