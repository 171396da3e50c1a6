using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Class that displays an animated +points / -points message.
/// </summary>
public class PunktzahlTextAnimation : MonoBehaviour
{
    /// <summary>
    /// Speed of the displayed animation, the higher the faster.
    /// </summary>
    [SerializeField]
    private float m_LerpSpeed = 1f;

    /// <summary>
    /// How high the point message is offset from its original point (e.g. where the screw landed).
    /// </summary>
    [SerializeField]
    private float m_MovementHeight = 1f;

    /// <summary>
    /// Canvas group to fade out in the animation.
    /// </summary>
    [SerializeField]
    private CanvasGroup m_CanvasGroup;

    /// <summary>
    /// Text mesh pro instance to display the points.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_TextField;

    /// <summary>
    /// Rect transform of the canvas containing the animation.
    /// </summary>
    [SerializeField]
    private RectTransform m_RectTransform;

    [SerializeField]
    private Color m_RedFull;
    [SerializeField]
    private Color m_LightFull;
    [SerializeField]
    private AnimationCurve m_AnimationCurve;

    private float m_LerpCurrent = 0f;
    private Vector3 m_StartMovement = Vector3.zero;
    private bool moving = false;
    private UnityAction callback;

    /// <summary>
    /// Show the desired message.
    /// </summary>
    /// <param name="points">Points to display (+-).</param>
    public void Setup(Vector3 worldPos, int points, UnityAction cb = null)
    {
        callback = cb;

        //set position
        m_RectTransform.position = worldPos;
        // Setting the world position first and then forcing local z to -90 keeps the on-screen
        // point but fixes the depth inside the canvas.
        Vector3 pos = m_RectTransform.localPosition;
        pos.z = -90;
        m_RectTransform.localPosition = pos;
        // Stored after the z change so the upward lerp keeps z at -90.
        m_StartMovement = pos;

        // Reset so a reused instance replays from the start.
        m_LerpCurrent = 0f;

        //set text message
        m_TextField.text = (points > 0 ? "+" : "") + points.ToString();
        // Zero counts as not positive: it shows as "0" in the red colour, without a plus sign.
        m_TextField.color = points > 0 ? m_LightFull : m_RedFull;


        //reset canvas alpha
        m_CanvasGroup.alpha = 1f;

        moving = true;
    }


    /// <summary>
    /// Updates the animation.
    /// </summary>
    private void Update()
    {
        if (!moving)
            return;

        // With m_LerpSpeed 1 the animation takes about one second; with 2, about half a second.
        m_LerpCurrent += Time.deltaTime * m_LerpSpeed;

        //fade text
        m_CanvasGroup.alpha = Mathf.Lerp(1f, 0f, m_AnimationCurve.Evaluate(m_LerpCurrent));

        //move and set position
        m_RectTransform.localPosition = Vector3.Lerp(m_StartMovement, m_StartMovement + Vector3.up * m_MovementHeight, m_AnimationCurve.Evaluate(m_LerpCurrent));   

        // The callback runs once per Setup. Afterwards Update idles until Setup is called again,
        // and a null callback simply skips the notification.
        if (m_LerpCurrent >= 1f)
        {
            moving = false;
            callback?.Invoke();
        }
    }
}
