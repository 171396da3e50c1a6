/*
 * Drives one animal slot of the main menu for a fixed room and game. On enable it picks an
 * animator controller and label from the game and feeds the star rating into the animator's
 * happiness parameter. Star counts per difficulty come from CylevexScores.GetAnzSterne.
 * GetTierFinishedState rates them 1 to 3, and StarCountToTierState maps that rating to a
 * MenuTierState. The static GetSollteAufwachen is also used by HauptmenuFensterTrigger. Clicking
 * the animal stores the room on the game manager and opens the game's popup.
 */
using UnityEngine;
using Doozy.Engine;
using Doozy.Engine.UI;
using DG.Tweening;
using TMPro;

public class HauptmenuSpielanzeige : MonoBehaviour
{
    [SerializeField, Header("Sternanzeige")] private TextMeshProUGUI m_Textfield;
    [SerializeField, Header("Tieranimation")] private Animator m_TierAnimator;
    [SerializeField] RuntimeAnimatorController m_AffenAnimator;
    [SerializeField] RuntimeAnimatorController m_ElefantAnimator;
    [SerializeField] RuntimeAnimatorController m_PapageiAnimator;
    [SerializeField, Header("Spieldefinition")] private CylevexGameManager.CylevexRaeume m_DieserRaum;
    [SerializeField] private CylevexGameManager.CylevexSpiele m_TargetSpiel;

    /// <summary>
    /// Declaration order fixes the integers sent to the animator: FROH is 0, NORMAL is 1 and
    /// UNRUHIG is 2.
    /// </summary>
    public enum MenuTierState
    {
        FROH,
        NORMAL,
        UNRUHIG
    }

    /// <summary>
    /// Requires at least two stars on every difficulty that counts for the game; Puzzle adds Endlos
    /// to Einfach and Fortgeschritten. Example: a non-Puzzle game with 2 and 3 stars returns true,
    /// while 2 and 1 returns false.
    /// </summary>
    public static bool GetSollteAufwachen(CylevexGameManager.CylevexSpiele spiel, CylevexGameManager.CylevexRaeume raum)
    {
        if (spiel == CylevexGameManager.CylevexSpiele.Puzzle)
        {
            return (CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Einfach) >= 2)
            && (CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten) >= 2)
            && (CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Endlos) >= 2);
        }
        else
        {
            return (CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Einfach) >= 2)
            && (CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten) >= 2);
        }
    }

    /// <summary>
    /// Returns 3 when every counted difficulty has more than two stars, 2 when each has at least
    /// one, and 1 otherwise; Endlos is read for every game but counts only for Puzzle. Example for
    /// Puzzle: 3, 3, 1 stars gives 2, and 3, 0, 3 gives 1.
    /// </summary>
    public static int GetTierFinishedState(CylevexGameManager.CylevexSpiele spiel, CylevexGameManager.CylevexRaeume raum)
    {
        int sterneEinfach = CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Einfach);
        int sterneFortgeschritten = CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten);
        int sterneEndlos = CylevexGameManager.CylevexScores.GetAnzSterne(raum, spiel, CylevexGameManager.CylevexSchwierigkeit.Endlos);

        if (spiel == CylevexGameManager.CylevexSpiele.Puzzle)
        {
            if (sterneEinfach > 2 && sterneFortgeschritten > 2 && sterneEndlos > 2)
            {
                return 3;
            }
            else if (sterneEinfach > 0 && sterneFortgeschritten > 0 && sterneEndlos > 0)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
        else
        {
            if (sterneEinfach > 2 && sterneFortgeschritten > 2)
            {
                return 3;
            }
            else if (sterneEinfach > 0 && sterneFortgeschritten > 0)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
    }

    private void OnEnable()
    {
        // Zuordnen uses m_AffenAnimator, Puzzle uses m_ElefantAnimator and any other game uses
        // m_PapageiAnimator. The label follows the same three-way split.
        m_TierAnimator.runtimeAnimatorController = m_TargetSpiel == CylevexGameManager.CylevexSpiele.Zuordnen ? m_AffenAnimator : m_TargetSpiel == CylevexGameManager.CylevexSpiele.Puzzle ? m_ElefantAnimator : m_PapageiAnimator;
        m_Textfield.text = m_TargetSpiel == CylevexGameManager.CylevexSpiele.Zuordnen ? "Zuordnen" : m_TargetSpiel == CylevexGameManager.CylevexSpiele.Puzzle ? "Zusammenbauen" : "Töne finden";
        // Example: a rating of 3 becomes FROH and is sent as 0, and a rating of 1 becomes UNRUHIG
        // and is sent as 2.
        m_TierAnimator.SetInteger("happiness", (int)StarCountToTierState(m_TargetSpiel, m_DieserRaum));
    }
    
    public void OnAnimalClicked()
    {
        // Records this room on the game manager before any popup is shown.
        Singleton<CylevexGameManager>.instance.SetRaum(m_DieserRaum);

        // A game value without a case here still sets the room but opens no popup.
        switch (m_TargetSpiel)
        {            
            case CylevexGameManager.CylevexSpiele.Zuordnen:
                UIPopup.GetPopup("ZuordnenDifficulty").Show();
                break;
            
            case CylevexGameManager.CylevexSpiele.Puzzle:
                UIPopup.GetPopup("PuzzleInstrumentSelection").Show();
                break;

            case CylevexGameManager.CylevexSpiele.Tonhoehen:
                UIPopup.GetPopup("TonFindenDifiiculty").Show();
                break;
        }    
    }

    /// <summary>
    /// Example: a rating of 2 gives NORMAL, and any value other than 3 or 2 falls through to
    /// UNRUHIG.
    /// </summary>
    private MenuTierState StarCountToTierState(CylevexGameManager.CylevexSpiele spiel, CylevexGameManager.CylevexRaeume raum)
    {
        int tierState = GetTierFinishedState(spiel, raum);

        if (tierState == 3)
        {
            return MenuTierState.FROH;
        }
        else if (tierState == 2)
        {
            return MenuTierState.NORMAL;
        }
        else
        {
            return MenuTierState.UNRUHIG;
        }
    }
}
