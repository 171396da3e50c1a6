/*
 * Drives a game-start button for one game and difficulty in the room stored by CylevexGameManager.
 * Awake hooks the click handler and fills the caption, and UpdateHighscoreText reads the stored
 * highscore on demand. A click either reloads the manager's current game, as a tutorial or not, or
 * starts this button's game. For pitch games it first sets the room's instrument. Before a first
 * puzzle run it records the chosen game and shows the tutorial prompt instead of loading. Captions
 * and instrument choices follow the same room and difficulty mapping.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Doozy.Engine.UI;

[RequireComponent(typeof(Button))]
public class CylevexSpielStarter : MonoBehaviour
{
    Button m_MyButton;

    [SerializeField] CylevexGameManager.CylevexSchwierigkeit m_Schwierigkeit;
    [SerializeField] CylevexGameManager.CylevexSpiele m_Spiel;
    [SerializeField] TextMeshProUGUI m_Caption;
    [SerializeField] TextMeshProUGUI m_Highscore;
    [SerializeField] bool m_StartTutorial;
    [SerializeField] bool m_IsStartTutorialNo;

    /// <summary>
    /// Does nothing when no highscore label is assigned. The score is looked up for the manager's
    /// current room, not a room stored on this button.
    /// </summary>
    public void UpdateHighscoreText()
    {
        if (m_Highscore == null) return;

        var highscore = CylevexGameManager.CylevexScores.GetHighscore(Singleton<CylevexGameManager>.instance.currentRaum, m_Spiel, m_Schwierigkeit);
        m_Highscore.text = "Highscore: " + highscore;
    }

    /// <summary>
    /// Maps difficulty, game and room to a button label. Pitch games have two labels per room:
    /// Einfach gets the first, and every other difficulty gets the second. For example, Tonhoehen,
    /// Saiteninstrumente and Endlos gives "Ukulele". Puzzle games have one label for each of the
    /// three difficulties, so Puzzle, Akustik and Endlos gives "Flaschophon". Any combination with
    /// no match falls through to the generic difficulty name.
    /// </summary>
    public static string GetSpielCaptionText(CylevexGameManager.CylevexSchwierigkeit schwierigkeit, CylevexGameManager.CylevexSpiele spiel, CylevexGameManager.CylevexRaeume raum)
    {
        if (spiel == CylevexGameManager.CylevexSpiele.Tonhoehen)
        {
            switch (raum)
            {
                case CylevexGameManager.CylevexRaeume.Saiteninstrumente:
                    return (schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? "Harfe" : "Ukulele");
                case CylevexGameManager.CylevexRaeume.Blasinstrumente:
                    return (schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? "Blockflöte" : "Posaune");
                case CylevexGameManager.CylevexRaeume.Schlaginstrumente:
                    return (schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? "Xylophon" : "Schlagzeug");
                case CylevexGameManager.CylevexRaeume.Akustik:
                    return (schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? "Stimmgabeln" : "Wassergläser");
            }
        }
        else
        if (spiel == CylevexGameManager.CylevexSpiele.Puzzle)
        {
            switch (raum)
            {
                case CylevexGameManager.CylevexRaeume.Saiteninstrumente:
                    switch (schwierigkeit)
                    {
                        case CylevexGameManager.CylevexSchwierigkeit.Einfach:
                            return "Flügel";
                        case CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten:
                            return "Akustik-Gitarre";
                        case CylevexGameManager.CylevexSchwierigkeit.Endlos:
                            return "Violine";
                    }
                    // Reached only when the difficulty has no case here; the generic names below
                    // then supply the label.
                    break;
                case CylevexGameManager.CylevexRaeume.Blasinstrumente:
                    switch (schwierigkeit)
                    {
                        case CylevexGameManager.CylevexSchwierigkeit.Einfach:
                            return "Blockflöte";
                        case CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten:
                            return "Klarinette";
                        case CylevexGameManager.CylevexSchwierigkeit.Endlos:
                            return "Trompete";
                    }
                    break;
                case CylevexGameManager.CylevexRaeume.Schlaginstrumente:
                    switch (schwierigkeit)
                    {
                        case CylevexGameManager.CylevexSchwierigkeit.Einfach:
                            return "Kalimba";
                        case CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten:
                            return "Xylophon";
                        case CylevexGameManager.CylevexSchwierigkeit.Endlos:
                            return "Pauke";
                    }
                    break;
                case CylevexGameManager.CylevexRaeume.Akustik:
                    switch (schwierigkeit)
                    {
                        case CylevexGameManager.CylevexSchwierigkeit.Einfach:
                            return "Ohrmodell";
                        case CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten:
                            return "Laserbass";
                        case CylevexGameManager.CylevexSchwierigkeit.Endlos:
                            return "Flaschophon";
                    }
                    break;
            }
            
        }

        // Fallback label: Fortgeschritten and Einfach get their own names, and any other value
        // becomes "Endlos".
        switch (schwierigkeit)
        {
            case CylevexGameManager.CylevexSchwierigkeit.Fortgeschritten:
                return "Fortgeschritten";
            case CylevexGameManager.CylevexSchwierigkeit.Einfach:
                return "Einfach";
        }

        return "Endlos";
    }

    public void UpdateCaptionText()
    {
        if (m_Caption == null) return;
        m_Caption.text = GetSpielCaptionText(m_Schwierigkeit, m_Spiel, Singleton<CylevexGameManager>.instance.currentRaum);
    }

    private void Awake()
    {
        // A tutorial "No" button hides itself while the PUZZLE scene is loaded and shows itself in
        // every other scene.
        if (m_IsStartTutorialNo)
        {
            gameObject.SetActive(Singleton<LANLANEX_SceneLoadManager>.instance.curScene != LANLANEX_SceneLoadManager.LANLANEX_Scenes.PUZZLE);
        }
        m_MyButton = gameObject.GetComponent<Button>();
        m_MyButton.onClick.AddListener(StartGame);

        // The caption is set once here from the current room; if the room changes later,
        // UpdateCaptionText must be called again.
        UpdateCaptionText();
    }

    void StartGame()
    {
        // Tutorial-choice buttons ignore this component's own game and difficulty. They reload the
        // game, room and difficulty held by the manager, and pass m_StartTutorial to say whether
        // the tutorial runs.
        if (m_StartTutorial || m_IsStartTutorialNo)
        {
            Singleton<CylevexGameManager>.instance.LoadGame(Singleton<CylevexGameManager>.instance.currentRaum, Singleton<CylevexGameManager>.instance.currentGame, Singleton<CylevexGameManager>.instance.currentSchwierigkeit, m_StartTutorial);
        }
        else
        {
            // Sets the instrument before either the tutorial prompt or the load, so both paths see
            // the room's instrument. The choice follows the same Einfach-or-not split as the
            // captions.
            if (m_Spiel == CylevexGameManager.CylevexSpiele.Tonhoehen)
            {
                switch (Singleton<CylevexGameManager>.instance.currentRaum)
                {
                    case CylevexGameManager.CylevexRaeume.Saiteninstrumente:
                        Singleton<CylevexGameManager>.instance.SetInstrument(m_Schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? ToeneFindenGameManager.ToeneFindenInstrument.Harfe : ToeneFindenGameManager.ToeneFindenInstrument.Ukulele);
                        break;
                    case CylevexGameManager.CylevexRaeume.Blasinstrumente:
                        Singleton<CylevexGameManager>.instance.SetInstrument(m_Schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? ToeneFindenGameManager.ToeneFindenInstrument.Blockfloete : ToeneFindenGameManager.ToeneFindenInstrument.Posaune);
                        break;
                    case CylevexGameManager.CylevexRaeume.Schlaginstrumente:
                        Singleton<CylevexGameManager>.instance.SetInstrument(m_Schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? ToeneFindenGameManager.ToeneFindenInstrument.Xylophon : ToeneFindenGameManager.ToeneFindenInstrument.Schlagzeug);
                        break;
                    case CylevexGameManager.CylevexRaeume.Akustik:
                        Singleton<CylevexGameManager>.instance.SetInstrument(m_Schwierigkeit == CylevexGameManager.CylevexSchwierigkeit.Einfach ? ToeneFindenGameManager.ToeneFindenInstrument.Stimmgabel : ToeneFindenGameManager.ToeneFindenInstrument.Glaeser);
                        break;
                }
            }
            // Instead of loading, this stores the game through SetGame and opens the
            // "StartTutorial" popup, so the tutorial-choice buttons can read it back from the
            // manager.
            if (ShouldStartTutorial())
            {
                Singleton<CylevexGameManager>.instance.SetGame(Singleton<CylevexGameManager>.instance.currentRaum, m_Spiel, m_Schwierigkeit);
                UIPopup.GetPopup("StartTutorial").Show();
            }
            else
            {
                Singleton<CylevexGameManager>.instance.LoadGame(Singleton<CylevexGameManager>.instance.currentRaum, m_Spiel, m_Schwierigkeit);
            }
        }
    }

    /// <summary>
    /// Returns true only for the puzzle game, while the "done_tutorial" preference is still 0, and
    /// when every one of the twelve room and difficulty combinations checked has zero stars.
    /// </summary>
    bool ShouldStartTutorial()
    {
        if (m_Spiel != CylevexGameManager.CylevexSpiele.Puzzle)
            return false;

        if (PlayerPrefs.GetInt("done_tutorial", 0) != 0)
            return false;

        // Casts the integers 0 to 3 to rooms and 0 to 2 to difficulties. A single star anywhere
        // counts as prior play, so no tutorial is offered.
        for (int raeume = 0; raeume <= 3; raeume++)
        {
            for (int schw = 0; schw <= 2; schw++)
            {
                if (CylevexGameManager.CylevexScores.GetAnzSterne((CylevexGameManager.CylevexRaeume)raeume, CylevexGameManager.CylevexSpiele.Puzzle, (CylevexGameManager.CylevexSchwierigkeit)schw) > 0)
                {
                    return false;
                }
            }
        }
        
        return true;
    }

}
