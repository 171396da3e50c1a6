using UnityEngine;
using UnityEngine.Events;
using Doozy.Engine.UI;

/// <summary>
/// Keeps the player's choice of room, game and difficulty across scene loads, starts games, keeps
/// scores and stars, and runs the current Android back button action.
/// </summary>
public class CylevexGameManager : Singleton<CylevexGameManager>
{
    /// <summary>
    /// The four rooms (0 to 3) and the outside view.
    /// </summary>
    public enum CylevexRaeume
    {
        Saiteninstrumente,
        Blasinstrumente,
        Schlaginstrumente,
        Akustik,
        Aussenansicht
    }

    public enum CylevexSpiele
    {
        Zuordnen,
        Puzzle,
        Tonhoehen
    }

    /// <summary>
    /// Standard is the Zuordnen game's name for Einfach.
    /// </summary>
    public enum CylevexSchwierigkeit
    {
        Einfach,
        Fortgeschritten,
        Endlos,
        Standard = Einfach
    }

    public string currentURL = "";
    public CylevexRaeume currentRaum = CylevexRaeume.Aussenansicht;
    public CylevexSpiele currentGame;
    public CylevexSchwierigkeit currentSchwierigkeit;
    public ToeneFindenGameManager.ToeneFindenInstrument currentInstrumentToeneFinden;
    public bool startTutorial;
    /// <summary>
    /// Runs when Escape (Android's back key) is pressed.
    /// </summary>
    public UnityAction currentAndroidBackButton;

    /// <summary>
    /// Highscores and stars per room, game and difficulty, kept in PlayerPrefs.
    /// </summary>
    public static class CylevexScores
    {
        internal static string Key(string prefix, CylevexRaeume raum, CylevexSpiele spiel, CylevexSchwierigkeit schwierigkeit)
        {
            return prefix + "_" + raum + "_" + spiel + "_" + schwierigkeit;
        }

        public static int GetAnzSterne(CylevexRaeume raum, CylevexSpiele spiel, CylevexSchwierigkeit schwierigkeit)
        {
            return PlayerPrefs.GetInt(Key("stars", raum, spiel, schwierigkeit), 0);
        }

        public static int GetHighscore(CylevexRaeume raum, CylevexSpiele spiel, CylevexSchwierigkeit schwierigkeit)
        {
            return PlayerPrefs.GetInt(Key("highscore", raum, spiel, schwierigkeit), 0);
        }

        /// <summary>
        /// 1 star from 20 points, 2 from 40, 3 from 60.
        /// </summary>
        internal static int SterneFuerPunkte(int score)
        {
            return score >= 60 ? 3 : score >= 40 ? 2 : score >= 20 ? 1 : 0;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && currentAndroidBackButton != null)
            currentAndroidBackButton.Invoke();
    }

    public void SetRaum(CylevexRaeume raum)
    {
        currentRaum = raum;
    }

    public void SetGame(CylevexRaeume raum, CylevexSpiele spiel, CylevexSchwierigkeit schwierigkeit)
    {
        currentRaum = raum;
        currentGame = spiel;
        currentSchwierigkeit = schwierigkeit;
    }

    public void SetInstrument(ToeneFindenGameManager.ToeneFindenInstrument instrument)
    {
        currentInstrumentToeneFinden = instrument;
    }

    public void LoadGame(CylevexRaeume raum, CylevexSpiele spiel, CylevexSchwierigkeit schwierigkeit, bool startTutorial = false)
    {
        SetGame(raum, spiel, schwierigkeit);
        this.startTutorial = startTutorial;
        Singleton<LANLANEX_SceneLoadManager>.instance.SwitchScene(
            spiel == CylevexSpiele.Zuordnen ? LANLANEX_SceneLoadManager.LANLANEX_Scenes.ZUORDNEN :
            spiel == CylevexSpiele.Puzzle ? LANLANEX_SceneLoadManager.LANLANEX_Scenes.PUZZLE :
            LANLANEX_SceneLoadManager.LANLANEX_Scenes.TOENE_FINDEN);
    }

    /// <summary>
    /// True when the tutorial was asked for, or the current game is started for the first time.
    /// </summary>
    public bool ShouldShowTutorial()
    {
        string key = "tutorial_shown_" + currentGame;
        bool firstTime = PlayerPrefs.GetInt(key, 0) == 0;
        PlayerPrefs.SetInt(key, 1);
        return startTutorial || firstTime;
    }

    /// <summary>
    /// Stores the better highscore and stars (not in the tutorial, which instead marks
    /// "done_tutorial") and shows the finished popup.
    /// </summary>
    public void EndGame(int score, CylevexRaeume raum)
    {
        int stars = CylevexScores.SterneFuerPunkte(score);
        int oldHighscore = CylevexScores.GetHighscore(raum, currentGame, currentSchwierigkeit);

        if (startTutorial)
        {
            PlayerPrefs.SetInt("done_tutorial", 1);
        }
        else
        {
            if (score > oldHighscore)
                PlayerPrefs.SetInt(CylevexScores.Key("highscore", raum, currentGame, currentSchwierigkeit), score);
            if (stars > CylevexScores.GetAnzSterne(raum, currentGame, currentSchwierigkeit))
                PlayerPrefs.SetInt(CylevexScores.Key("stars", raum, currentGame, currentSchwierigkeit), stars);
        }

        var popup = UIPopupManager.GetPopup("CylevexGameFinished");
        popup.Show(false);
        popup.GetComponent<GameCompletePopup>().UpdateValues(currentGame + "\n" + raum + "\n" + CylevexSpielStarter.GetSpielCaptionText(currentSchwierigkeit, currentGame, raum), score, oldHighscore, stars);
    }

    public void ChangeMusicState(int id)
    {
        LANLANEX_GlobalReferencer.musicManager.ChangeState(id);
    }

    /// <summary>
    /// 0 for the outside view, else the room's number + 1.
    /// </summary>
    public static int GetRoomIngameMusicStateID(CylevexRaeume raum)
    {
        return raum == CylevexRaeume.Aussenansicht ? 0 : (int)raum + 1;
    }
}
