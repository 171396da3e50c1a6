/*
 * Fades a full-screen CanvasGroup between transparent and black. Frame by frame it moves one lerp
 * value, which Update turns into the group's alpha. ToBlack and ToVisible set the direction flags
 * and store a callback. Update runs that callback once when the fade ends, and at the visible end
 * it also turns the overlay's object off. While any black shows, a separate loading indicator
 * fades in after a delay.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(CanvasGroup))]
public class LANLANEX_FadeToBlack : Singleton<LANLANEX_FadeToBlack>
{
    [SerializeField] CanvasGroup m_CanvasGroup;
    [SerializeField] CanvasGroup m_CanvasGroupLoadingIndicator;
    /// <summary>
    /// Seconds the screen must show some black before the loading indicator starts to appear.
    /// </summary>
    [SerializeField] float m_LoadingIndicatorTimeDelta = 1;

    bool fading;
    bool fadeToBlack;
    bool fadeToVisible;

    /// <summary>
    /// Fade progress: 0 is fully visible and 1 is fully black. One unit per second makes a full
    /// fade take about a second.
    /// </summary>
    float m_FadeToBlackLerper;
    float m_TimeShowingBlack;

    [SerializeField] bool m_DarkOnStart;

    UnityAction m_ToBlackCallback;
    UnityAction m_ToInvisibleCallback;

    void Awake()
    {
        if (m_CanvasGroup == null)
            m_CanvasGroup = GetComponent<CanvasGroup>();

        if(m_DarkOnStart)
            ToBlack(instant: true);
    }

    void Update()
    {
        // Mathf.Lerp clamps its t, so with a delta of 1 the indicator stays at 0 for the first
        // second. It reads 0.5 at 1.5 s and is full from 2 s. The timer also runs during fades,
        // not only when fully black.
        if (m_FadeToBlackLerper > 0 && m_CanvasGroupLoadingIndicator != null)
        {
            m_TimeShowingBlack += Time.deltaTime;
            m_CanvasGroupLoadingIndicator.alpha = Mathf.Lerp(0, 1, m_TimeShowingBlack - m_LoadingIndicatorTimeDelta);
        }

        if (!fading) return;

        m_FadeToBlackLerper += (fadeToBlack ? Time.deltaTime : -Time.deltaTime);
        // Clamping keeps the value in 0 to 1, so the end checks below fire exactly once.
        m_FadeToBlackLerper = Mathf.Clamp01(m_FadeToBlackLerper);

        m_CanvasGroup.alpha = Mathf.Lerp(0, 1, m_FadeToBlackLerper);

        if (m_FadeToBlackLerper >= 1 && fadeToBlack)
        {
            fadeToBlack = false;
            fading = false;
            if (m_ToBlackCallback != null)
            {
                m_ToBlackCallback.Invoke();
                // Cleared after the call so a later fade cannot run the same callback again.
                m_ToBlackCallback = null;
            }
        }
        if (m_FadeToBlackLerper <= 0 && fadeToVisible)
        {
            m_TimeShowingBlack = 0;
            if (m_CanvasGroupLoadingIndicator != null)
                m_CanvasGroupLoadingIndicator.alpha = 0;
            // Turning the overlay off lets input reach the UI behind it. ToBlack turns it back on.
            m_CanvasGroup.gameObject.SetActive(false);
            if (m_ToInvisibleCallback != null)
                m_ToInvisibleCallback.Invoke();
            m_ToInvisibleCallback = null;
            fadeToVisible = false;
            fading = false;
        }

    }

    public void ToBlack(bool blocksRaycasts = true, UnityAction callback = null, bool instant = false)
    {
        // Already black: the callback runs at once, no fade starts, a pending fade to visible is
        // cancelled, and any stored callback is left as it is.
        if(m_FadeToBlackLerper >= 1)
        {
            fadeToVisible = false;
            fading = false;
            if (callback != null)
                callback.Invoke();
            return;
        }

        // Replaces any callback still waiting; the older one is then never called.
        m_ToBlackCallback = callback;
        m_CanvasGroup.blocksRaycasts = blocksRaycasts;
        m_CanvasGroup.gameObject.SetActive(true);
        fadeToBlack = true;
        fadeToVisible = false;
        fading = true;

        if (instant)
        {
            m_FadeToBlackLerper = 1;
            // Setting the value to the end and running Update at once finishes the fade and fires
            // the callback in the same call, before ToBlack returns.
            Update();
        }
    }

    public void ToVisible(bool blocksRaycasts = true, UnityAction callback = null, bool instant = false)
    {
        // Already visible: the callback runs at once and the fade state is left unchanged.
        if (m_FadeToBlackLerper <= 0)
        {
            if (callback != null)
                callback.Invoke();
            return;
        }
        m_ToInvisibleCallback = callback;
        m_CanvasGroup.blocksRaycasts = blocksRaycasts;
        fadeToBlack = false;
        fadeToVisible = true;
        fading = true;
        if (instant)
        {
            m_FadeToBlackLerper = 0;
            Update();
        }
    }
}
