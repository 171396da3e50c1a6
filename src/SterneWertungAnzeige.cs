using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the star count for the desired mode.
/// </summary>
public class SterneWertungAnzeige : MonoBehaviour
{
    /// <summary>
    /// Star images, first star.
    /// </summary>
    [SerializeField]
    private Image m_Star1;


    /// <summary>
    /// Star images, second star.
    /// </summary>
    [SerializeField]
    private Image m_Star2;

    /// <summary>
    /// Star images, third star.
    /// </summary>
    [SerializeField]
    private Image m_Star3;

    /// <summary>
    /// Star image when earned.
    /// </summary>
    [SerializeField]
    private Sprite m_StarOn;

    /// <summary>
    /// Star image when not earned.
    /// </summary>
    [SerializeField]
    private Sprite m_StarOff;

    /// <summary>
    /// Difficulty to display.
    /// </summary>
    [SerializeField]
    private CylevexGameManager.CylevexSchwierigkeit m_Schwierigkeit;

    /// <summary>
    /// Mode to display.
    /// </summary>
    [SerializeField]
    private CylevexGameManager.CylevexSpiele m_Spiel;

    /// <summary>
    /// Updates the star count to display.
    /// </summary>
    public void UpdateDisplay()
    {
        // Stars come from the current room together with this display's configured game and
        // difficulty.
        var sterne = CylevexGameManager.CylevexScores.GetAnzSterne(Singleton<CylevexGameManager>.instance.currentRaum, m_Spiel, m_Schwierigkeit);

        // Thresholds: 0 stars shows all off, 2 shows the first two on, and 3 or more shows all on.
        m_Star1.sprite = sterne > 0 ? m_StarOn : m_StarOff;
        m_Star2.sprite = sterne > 1 ? m_StarOn : m_StarOff;
        m_Star3.sprite = sterne > 2 ? m_StarOn : m_StarOff;
    }

    /// <summary>
    /// Updates the display for star count every time the panel is shown, e.g when switching rooms.
    /// </summary>
    private void OnEnable()
    {
        // Keeps the stars current when a room page is shown again.
        UpdateDisplay();
    }
}
