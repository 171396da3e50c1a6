using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the current room, highscore values, and sets decorations.
/// </summary>
public class PunkteuebersichtScreen : MonoBehaviour
{
    /// <summary>
    /// Start buttons; need to be updated to current mode and difficulty value.
    /// </summary>
    [SerializeField]
    private List<CylevexSpielStarter> m_SpielStartButtons = new List<CylevexSpielStarter>();

    /// <summary>
    /// Stars displays to update.
    /// </summary>
    [SerializeField]
    private List<SterneWertungAnzeige> m_SterneAnzeigen = new List<SterneWertungAnzeige>();

    /// <summary>
    /// Strings instrument decoration object, will be activated or deactivated to show to current room and its decorations.
    /// </summary>
    [SerializeField]
    private GameObject m_DecorationSaiten;

    /// <summary>
    /// Wind instrument decoration object, will be activated or deactivated to show to current room and its decorations.
    /// </summary>
    [SerializeField]
    private GameObject m_DecorationBlas;

    /// <summary>
    /// Percussion instrument decoration object, will be activated or deactivated to show to current room and its decorations.
    /// </summary>
    [SerializeField]
    private GameObject m_DecorationSchlag;

    /// <summary>
    /// Acoustics decoration object, will be activated or deactivated to show to current room and its decorations.
    /// </summary>
    [SerializeField]
    private GameObject m_DecorationAkustik;

    /// <summary>
    /// Shows the current room.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_HeaderText;

    /// <summary>
    /// Updates the shown room and highscore text.
    /// </summary>
    public void UpdateRaum()
    {
        // The outside view has no room page, so nothing is refreshed there. Decorations, button
        // texts, stars and header keep the last room's state. For the other rooms the header shows
        // the enum member name as is, so renaming a member changes the visible caption.
        if (Singleton<CylevexGameManager>.instance.currentRaum == CylevexGameManager.CylevexRaeume.Aussenansicht)
            return;

        //Set right decorations
        m_DecorationSaiten.SetActive(Singleton<CylevexGameManager>.instance.currentRaum == CylevexGameManager.CylevexRaeume.Saiteninstrumente);
        // The four comparisons exclude each other, so at most one room decoration is active at a
        // time.
        m_DecorationBlas.SetActive(Singleton<CylevexGameManager>.instance.currentRaum == CylevexGameManager.CylevexRaeume.Blasinstrumente);
        m_DecorationSchlag.SetActive(Singleton<CylevexGameManager>.instance.currentRaum == CylevexGameManager.CylevexRaeume.Schlaginstrumente);
        m_DecorationAkustik.SetActive(Singleton<CylevexGameManager>.instance.currentRaum == CylevexGameManager.CylevexRaeume.Akustik);

        //Update start buttons
        foreach (var v in m_SpielStartButtons)
        {
            // Runs on every room change and every time the panel is enabled, so the buttons follow
            // the current room.
            v.UpdateCaptionText();
            v.UpdateHighscoreText();
        }
        //Update star displays
        foreach (var v in m_SterneAnzeigen)
        {
            v.UpdateDisplay();
        }
        //Set room caption
        m_HeaderText.text = Singleton<CylevexGameManager>.instance.currentRaum.ToString();
    }

    /// <summary>
    /// Sets the current room to <see cref="CylevexGameManager.CylevexRaeume.Saiteninstrumente"/>
    /// </summary>
    public void OpenScreen()
    {
        // Opening always starts in the strings room, whatever room was visited last.
        Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Saiteninstrumente);
    }

    /// <summary>
    /// Sets the current room to <see cref="CylevexGameManager.CylevexRaeume.Aussenansicht"/>
    /// </summary>
    public void CloseScreen()
    {
        // Once the room is the outside view, UpdateRaum returns early and leaves this panel
        // untouched.
        Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Aussenansicht);
    }

    /// <summary>
    /// Proceeds one room.
    /// </summary>
    public void NextRoom()
    {
        // Forward cycle: Saiteninstrumente, Schlaginstrumente, Blasinstrumente, Akustik, then back
        // to Saiteninstrumente. From the outside view it enters at Saiteninstrumente. Any other
        // value leaves the room unchanged.
        switch (Singleton<CylevexGameManager>.instance.currentRaum)
        {
            case CylevexGameManager.CylevexRaeume.Akustik:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Saiteninstrumente);
                break;
            case CylevexGameManager.CylevexRaeume.Saiteninstrumente:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Schlaginstrumente);
                break;
            case CylevexGameManager.CylevexRaeume.Schlaginstrumente:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Blasinstrumente);
                break;
            case CylevexGameManager.CylevexRaeume.Blasinstrumente:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Akustik);
                break;
            case CylevexGameManager.CylevexRaeume.Aussenansicht:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Saiteninstrumente);
                break;
            default:
                break;
        }
        // Refresh after SetRaum so the panel reads the new room.
        UpdateRaum();
    }

    /// <summary>
    /// Goes one room backwards.
    /// </summary>
    public void PreviousRoom()
    {
        // Reverse of the NextRoom cycle. The outside view still enters at Saiteninstrumente, so
        // both directions start from the same room.
        switch (Singleton<CylevexGameManager>.instance.currentRaum)
        {
            case CylevexGameManager.CylevexRaeume.Akustik:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Blasinstrumente);
                break;
            case CylevexGameManager.CylevexRaeume.Saiteninstrumente:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Akustik);
                break;
            case CylevexGameManager.CylevexRaeume.Schlaginstrumente:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Saiteninstrumente);
                break;
            case CylevexGameManager.CylevexRaeume.Blasinstrumente:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Schlaginstrumente);
                break;
            case CylevexGameManager.CylevexRaeume.Aussenansicht:
                Singleton<CylevexGameManager>.instance.SetRaum(CylevexGameManager.CylevexRaeume.Saiteninstrumente);
                break;
            default:
                break;
        }
        UpdateRaum();
    }

    /// <summary>
    /// Call <see cref="UpdateRaum"/> every time the panel is shown.
    /// </summary>
    private void OnEnable()
    {
        // Also covers a room change made while the panel was hidden.
        UpdateRaum();
    }
}
