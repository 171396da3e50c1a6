/*
 * Fills a help popup with the entry for the current game, room and difficulty, and routes the
 * Android back button to close it. Start saves the manager's current back action in oldAndroidBack
 * and installs one that calls ClosePopup, which hides the popup and puts the saved action back.
 * Start also shows the puzzle tutorial only for the Puzzle game and the other tutorial otherwise,
 * then picks its lookup list by the same test.
 */
using Doozy.Engine.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleHilfsPopup : MonoBehaviour
{
    /// <summary>
    /// Struct to define the right help captions and sprites depending on the room and difficulty.
    /// </summary>
    [System.Serializable]
    public struct PuzzleInstrumentHilfe
    {
        [SerializeField]
        public CylevexGameManager.CylevexRaeume m_Room;
        [SerializeField]
        public CylevexGameManager.CylevexSchwierigkeit m_Difficulty;
        [SerializeField]
        public Sprite image;
        [SerializeField]
        public string caption;
        [SerializeField]
        public string url;
        [SerializeField]
        public string beschreibung;

        /// <summary>
        /// ToString method to show in inspector.
        /// </summary>
        /// <returns>Help caption of the instrument.</returns>
        public override string ToString()
        {
            return caption;
        }
    }

    [SerializeField]
    private List<PuzzleInstrumentHilfe> m_InstrumentDef = new List<PuzzleInstrumentHilfe>();

    [SerializeField]
    private List<PuzzleInstrumentHilfe> m_InstrumentDefTonFinden = new List<PuzzleInstrumentHilfe>();

    [SerializeField]
    private TextMeshProUGUI m_InstrumentTitel;
    [SerializeField]
    private TextMeshProUGUI m_InstrumentBeschreibung;
    [SerializeField]
    private Image m_InstrumentImage;
    [SerializeField]
    private OpenWebsitePopup m_WebsitePopup;

    [SerializeField]
    private GameObject m_PuzzleTutorial;
    [SerializeField]
    private GameObject m_TonfeindenTutorial;

    /// <summary>
    /// Back action that was in place before Start ran; ClosePopup restores it without checking what
    /// is currently installed.
    /// </summary>
    private UnityEngine.Events.UnityAction oldAndroidBack;

    /// <summary>
    /// Closes the help popup.
    /// </summary>
    public void ClosePopup()
    {
        gameObject.GetComponent<UIPopup>().Hide(false);

        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = oldAndroidBack;
    }

    /// <summary>
    /// Shows the help popup, displays the help for the current instrument and its current difficulty. Also implements a new Android back button action.
    /// </summary>
    private void Start()
    {
        oldAndroidBack = Singleton<CylevexGameManager>.instance.currentAndroidBackButton;

        // While installed, the back action closes this popup and, through ClosePopup, hands the
        // back button to the saved action.
        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = () =>
        {
            ClosePopup();
        };

        m_PuzzleTutorial.SetActive(Singleton<CylevexGameManager>.instance.currentGame == CylevexGameManager.CylevexSpiele.Puzzle);
        m_TonfeindenTutorial.SetActive(!(Singleton<CylevexGameManager>.instance.currentGame == CylevexGameManager.CylevexSpiele.Puzzle));

        // The Puzzle game reads m_InstrumentDef, and any other game reads
        // m_InstrumentDefTonFinden.
        foreach (var v in (Singleton<CylevexGameManager>.instance.currentGame == CylevexGameManager.CylevexSpiele.Puzzle ? m_InstrumentDef : m_InstrumentDefTonFinden))
        {
            // The loop does not stop at a match, so with several entries for one room and
            // difficulty the last one wins; with none, the texts, image and link keep their
            // previous values.
            if (v.m_Room == Singleton<CylevexGameManager>.instance.currentRaum && v.m_Difficulty == Singleton<CylevexGameManager>.instance.currentSchwierigkeit)
            {
                m_InstrumentImage.sprite = v.image;
                m_InstrumentTitel.text = v.caption;
                m_InstrumentBeschreibung.text = v.beschreibung;
                m_WebsitePopup.m_WebsiteAddress = v.url;
                // A url equal to the empty string hides the website popup, and any other url shows
                // it.
                if (v.url == "")
                    m_WebsitePopup.gameObject.SetActive(false);
                else
                    m_WebsitePopup.gameObject.SetActive(true);
            }
        }
    }
}
