/*
 * Shows a bouncing arrow that points toward the right note after a miss. UpdateHinweisAnzeige sets
 * the arrow's direction and visibility, and Update fades and animates it. A larger error value
 * gives a shorter, faster bounce.
 */
using UnityEngine;
using UnityEngine.UI;

public class TonFindenHilfePfeil : MonoBehaviour
{
    [SerializeField]
    private Image m_PfeilHinweis;
    [SerializeField]
    private Sprite m_PfeilLinks;
    [SerializeField]
    private Sprite m_PfeilRechts;

    [SerializeField]
    private Color m_PfeilSichtbar;
    [SerializeField]
    private Color m_PfeilUnsichtbar;

    [SerializeField]
    private AnimationCurve m_PfeilSpeedCurve;

    /// <summary>
    /// The sign picks the arrow side, and the size sets the bounce speed.
    /// </summary>
    public int fehlerRichtung;

    private float timeSinceHinweis;
    public bool zeigeHinweis;
    private Vector3 pfeilStartPosition;

    void Start()
    {
        m_PfeilHinweis.color = m_PfeilUnsichtbar;
        // Starting at 1 makes the first frame show the hidden colour without a fade.
        timeSinceHinweis = 1;
        pfeilStartPosition = m_PfeilHinweis.transform.localPosition;
    }

    void Update()
    {   
        timeSinceHinweis += Time.deltaTime;
        // Fades toward the new state over 0.5 s after each change, because timeSinceHinweis is
        // doubled.
        m_PfeilHinweis.color = Color.Lerp(zeigeHinweis ? m_PfeilUnsichtbar : m_PfeilSichtbar, !zeigeHinweis ? m_PfeilUnsichtbar : m_PfeilSichtbar, timeSinceHinweis * 2);

        // One bounce lasts 0.5 s plus one over the error size: an error of 2 gives 1 s, and an
        // error of 1 gives 1.5 s.
        float visibleTime = 0.5f + 1.0f / Mathf.Abs(fehlerRichtung);
        float delta = (timeSinceHinweis % visibleTime) / visibleTime;

        // A positive error moves the arrow up to 40 units right, matching the right-pointing
        // sprite; a negative one moves it left.
        m_PfeilHinweis.transform.localPosition = pfeilStartPosition + ((fehlerRichtung > 0 ? -1 : 1) * 40.0f) * m_PfeilSpeedCurve.Evaluate(delta) * Vector3.left;
    }

    public void UpdateHinweisAnzeige(int fehler, bool sollZeigeHinweis)
    {
        // Hiding keeps the last sprite and direction, so the arrow fades out unchanged.
        if (sollZeigeHinweis)
        {
            m_PfeilHinweis.sprite = fehler > 0 ? m_PfeilRechts : m_PfeilLinks;
            fehlerRichtung = fehler;
        }

        // The fade restarts only when visibility actually changes.
        if (sollZeigeHinweis != zeigeHinweis)
        {
            zeigeHinweis = sollZeigeHinweis;
            timeSinceHinweis = 0;
        }
    }
}
