/*
 * Drives the main menu scene through the host: each test seeds PlayerPrefs with stars or
 * highscores before loading, clicks objects found by hierarchy path or presses Escape, and then
 * reads back the camera, the music state, popup contents, mixer values and the events the host
 * recorded. Every click or key press is followed by one frame, so handlers have run before the
 * assertions. Timed effects are reached either by counting fixed 1/60 s frames or by polling real
 * time with WaitUntil, because the fade and the menu event come from awaited delays.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using R = CylevexGameManager.CylevexRaeume;
using G = CylevexGameManager.CylevexSpiele;
using S = CylevexGameManager.CylevexSchwierigkeit;

public class MenuTests : GameTest
{
    /// <summary>
    /// The three difficulty names in one fixed order, used both as child names inside the
    /// difficulty popups and as suffixes of the overview's buttons, so expected arrays line up with
    /// this order.
    /// </summary>
    static readonly string[] Levels = { "Einfach", "Fortgeschritten", "Endlos" };
    static CylevexGameManager Manager => Singleton<CylevexGameManager>.instance;
    static LANLANEX_MusicManager Music => LANLANEX_GlobalReferencer.musicManager;
    static Vector3 CameraAt => Camera.main.transform.position;

    static GameObject Go(string path)
    {
        // Splitting with a count of 2 keeps everything after the first slash together:
        // "UI/Punkteuebersicht/Weiter" finds the root "UI" by name and then the nested
        // "Punkteuebersicht/Weiter" below it; a path without a slash has no p[1] and throws.
        var p = path.Split('/', 2);
        return GameObject.Find(p[0]).transform.Find(p[1]).gameObject;
    }

    static GameObject In(UIPopup popup, string child) => popup.transform.Find(child).gameObject;
    static string Text(GameObject go, string child) => go.transform.Find(child).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// The key joins the enum names, so Stars(R.Akustik, G.Puzzle, S.Endlos, 1) writes
    /// stars_Akustik_Puzzle_Endlos = 1; it has to be written before the scene loads for the menu to
    /// read it at start.
    /// </summary>
    static void Stars(R r, G g, S s, int n) => PlayerPrefs.SetInt("stars_" + r + "_" + g + "_" + s, n);
    /// <summary>
    /// The frame after the click lets the handlers' changes show before the caller asserts.
    /// </summary>
    static void Click(GameObject go) { Host.Click(go); Frames(1); }
    static void Click(string path) => Click(Go(path));
    static void Back() { Host.PressKey(KeyCode.Escape); Frames(1); }

    static float Mixer(string parameter)
    {
        // The mixer value is in decibels; callers compare it with 20·log10 of the slider's linear
        // value.
        Music.mixerGroup.audioMixer.GetFloat(parameter, out var db);
        return db;
    }

    /// <summary>
    /// The fade counts as finished once the overlay object is deactivated, not when its alpha
    /// reaches zero.
    /// </summary>
    static bool FadedIn() => !Go("Persistent/FadeToBlack/Overlay").activeSelf;

    /// <summary>The menu after MainMenuSwitcher's event, with the events cleared.</summary>
    static void Menu()
    {
        // No fixed frame count here: the MAIN_MENU event comes from an awaited delay, so WaitUntil
        // polls in real time for up to 3 s.
        Host.LoadScene("MAIN_MENU");
        WaitUntil(() => Host.GameEvents.Contains("MAIN_MENU"));
        // Clearing leaves later event lists holding only what the test itself caused.
        Host.GameEvents.Clear();
    }

    [Fact]
    public void StartOpensTheMenuAndFadesInOnTheOutsideView()
    {
        Load("MAIN_MENU");
        var overlay = Go("Persistent/FadeToBlack/Overlay");
        // Three frames after loading, the overlay is still fully opaque; the fade-in finishes only
        // after real time has passed.
        Assert.Equal(1f, overlay.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0.8f, Go("UI/Optionen/Musik").GetComponent<Slider>().value);
        Assert.Equal(("Museum", "Aussen"), (Music.GetCurrentTheme().name, Music.GetCurrentState().name));
        Assert.Equal((new Vector3(0, 0, -10), 9f), (CameraAt, Camera.main.orthographicSize));
        WaitUntil(FadedIn);
        Assert.Equal(new[] { "MAIN_MENU" }, Host.GameEvents);
        Assert.Equal(1f, Music.themes[0].layers[0].source.volume);
    }

    [Fact]
    public void MenuReopensInTheRememberedRoom()
    {
        // Building the persistent managers first lets the room be stored before the menu scene
        // loads, so the menu opens in that room instead of outside.
        MainMenuScene.BuildPersistent();
        Manager.SetRaum(R.Akustik);
        Host.LoadScene("MAIN_MENU");
        // The room event and ENTER_ROOM arrive through delays, so the test waits until a second
        // event exists.
        WaitUntil(() => Host.GameEvents.Count > 1);
        Assert.Equal(new[] { "ROOM_AKUSTIK", "ENTER_ROOM" }, Host.GameEvents);
        Assert.Equal(new Vector3(10, -5, -10), CameraAt);
        Assert.Equal("Akustik", Music.GetCurrentState().name);
    }

    [Fact]
    public void RoomButtonMovesTheCameraBehindTheFadeAndBackKeyLeaves()
    {
        Menu();
        WaitUntil(FadedIn);
        // Two stars in both Einfach and Fortgeschritten wake the Zuordnen window, which shows
        // through its Licht child being active.
        Stars(R.Saiteninstrumente, G.Zuordnen, S.Einfach, 2);
        Stars(R.Saiteninstrumente, G.Zuordnen, S.Fortgeschritten, 2);
        Click("UI/ButtonSaiteninstrumente");
        Assert.Equal("Saiten", Music.GetCurrentState().name);
        Assert.True(Go("Museum/Saiteninstrumente/FensterZuordnen/Licht").activeSelf);
        // Right after the click the camera has not moved yet; the move happens behind the fade.
        Assert.Equal(new Vector3(0, 0, -10), CameraAt);
        // 62 frames at 1/60 s is just over one second of game time, enough for fade and move; the
        // size 3.375 is 0.375 of the outside view's 9.
        Frames(62);
        Assert.Equal((new Vector3(-10, 5, -10), 3.375f), (CameraAt, Camera.main.orthographicSize));
        Assert.Equal(new[] { "ROOM_SAITENINSTRUMENTE" }, Host.GameEvents);
        // The first Escape leaves the room for the outside view; only the second, pressed outside,
        // emits MAIN_MENU.
        Back();
        Frames(62);
        Assert.Equal(new Vector3(0, 0, -10), CameraAt);
        Assert.Equal("Aussen", Music.GetCurrentState().name);
        Back();
        Assert.Equal(new[] { "ROOM_SAITENINSTRUMENTE", "MAIN_MENU" }, Host.GameEvents);
    }

    [Fact]
    public void AnimalShowsItsStarsAndOpensItsDifficulties()
    {
        // All three difficulties at three stars give the elephant a happiness of 0.
        foreach (S s in new[] { S.Einfach, S.Fortgeschritten, S.Endlos }) Stars(R.Akustik, G.Puzzle, s, 3);
        Load("MAIN_MENU");
        var tile = Go("Museum/Akustik/TierPuzzle");
        var animator = tile.GetComponent<Animator>();
        Assert.Equal(("Elefant", 0), (animator.runtimeAnimatorController.name, animator.GetInteger("happiness")));
        Assert.Equal("Zusammenbauen", Text(tile, "Label"));
        Click(tile);
        Assert.Equal(R.Akustik, Manager.currentRaum);
        var popup = Popup("PuzzleInstrumentSelection");
        // In this popup each difficulty's title names an instrument instead of the difficulty.
        Assert.Equal(new[] { "Ohrmodell", "Laserbass", "Flaschophon" }, Levels.Select(l => Text(In(popup, l), "Titel")));
    }

    [Fact]
    public void ScoreOverviewShowsEachRoomsCaptionsHighscoresAndStars()
    {
        // Highscores use the same room_game_difficulty key as stars, with the prefix highscore_.
        PlayerPrefs.SetInt("highscore_Schlaginstrumente_Puzzle_Fortgeschritten", 55);
        Stars(R.Schlaginstrumente, G.Puzzle, S.Fortgeschritten, 2);
        Load("MAIN_MENU");
        Click("UI/Punkte");
        var screen = Go("UI/Punkteuebersicht");
        // Opened from the outside view, the overview starts at Saiteninstrumente; Weiter moves on
        // to Schlaginstrumente.
        Assert.Equal("Saiteninstrumente", Text(screen, "Titel"));
        Click("UI/Punkteuebersicht/Weiter");
        Assert.Equal("Schlaginstrumente", Text(screen, "Titel"));
        // Only the decoration of the shown room is active.
        Assert.Equal(new[] { false, false, true, false }, new[] { "Saiten", "Blas", "Schlag", "Akustik" }.Select(d => Go("UI/Punkteuebersicht/Deko" + d).activeSelf));
        var button = Go("UI/Punkteuebersicht/Puzzle_Fortgeschritten");
        Assert.Equal(("Xylophon", "Highscore: 55"), (Text(button, "Titel"), Text(button, "Highscore")));
        // The on-sprite is read from a private field so that each star image can be compared with
        // it; two stars light the first two of three images.
        var on = Host.GetField<Sprite>(button.GetComponentInChildren<SterneWertungAnzeige>(), "m_StarOn");
        Assert.Equal(new[] { true, true, false }, button.GetComponentsInChildren<Image>().Select(i => i.sprite == on));
        Click("UI/Punkteuebersicht/Zurueck");
        // The same button object now shows Saiteninstrumente's unset highscore, 0, so the buttons
        // are refilled for each room instead of being kept per room.
        Assert.Equal(("Saiteninstrumente", "Highscore: 0"), (Text(screen, "Titel"), Text(button, "Highscore")));
    }

    [Fact]
    public void StartButtonPicksTheInstrumentAndLoadsTheGameBehindTheFade()
    {
        Load("MAIN_MENU");
        Click("Museum/Blasinstrumente/TierTonhoehen");
        // Tonhoehen is not a puzzle, so no tutorial prompt appears and the scene change follows
        // within two frames.
        Click(In(Popup("TonFindenDifiiculty"), "Fortgeschritten"));
        Assert.Null(Popup("StartTutorial"));
        Frames(2);
        Assert.Equal("TOENE_FINDEN", Host.ActiveScene);
        Assert.Equal(LANLANEX_SceneLoadManager.LANLANEX_Scenes.TOENE_FINDEN, Singleton<LANLANEX_SceneLoadManager>.instance.curScene);
        // The instrument follows from room and difficulty: Blasinstrumente with Fortgeschritten
        // gives Posaune.
        Assert.Equal(ToeneFindenGameManager.ToeneFindenInstrument.Posaune, Manager.currentInstrumentToeneFinden);
        Assert.Equal((R.Blasinstrumente, G.Tonhoehen, S.Fortgeschritten, false), (Manager.currentRaum, Manager.currentGame, Manager.currentSchwierigkeit, Manager.startTutorial));
    }

    [Fact]
    public void SoundSliderStoresTheVolumeWarnsAndPlaysTheExampleOnce()
    {
        Load("MAIN_MENU");
        var slider = Go("UI/Optionen/Toene").GetComponent<Slider>();
        var warning = Go("UI/Optionen/LeiseWarnung");
        Assert.False(warning.activeSelf);
        // Two changes in separate frames, yet only one AudioSource plays the example clip at the
        // end.
        slider.value = 0.4f;
        Frames(1);
        slider.value = 0.3f;
        Frames(1);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("soundVolume"));
        // 0.3 is stored as 20·log10(0.3), about −10.46 dB, compared to three decimal places; below
        // one half the warning is shown.
        Assert.Equal(20 * (float)System.Math.Log10(0.3f), Mixer("SoundVolume"), 3);
        Assert.True(warning.activeSelf);
        var clip = Host.GetField<AudioClip>(Find<OptionsScreen>(), "m_SoundsExampleSound");
        Assert.Single(Object.FindObjectsOfType<AudioSource>(), s => s.clip == clip && s.isPlaying);
    }

    [Fact]
    public void WebsiteLinkShowsItsCaptionAndOpensTheAddress()
    {
        Load("MAIN_MENU");
        Click("UI/Webseite/Link");
        var popup = Popup("LinkZurWebseite");
        Assert.Equal("cylevex-museum.example", Text(popup.gameObject, "Adresse"));
        Click(In(popup, "Oeffnen"));
        // The Impressum popup is taken as the last visible one instead of by name.
        Click("UI/Impressum/Link");
        popup = UIPopup.VisiblePopups.Last();
        Assert.Equal("Impressum", Text(popup.gameObject, "Adresse"));
        Click(In(popup, "Oeffnen"));
        // The host records the opened addresses in click order, one per Oeffnen.
        Assert.Equal(new[] { "https://www.cylevex-museum.example", "https://www.cylevex-museum.example/impressum" }, Host.OpenedUrls);
    }

    [Fact]
    public void BackKeyClosesThePopupAndGivesBackTheMenusAction()
    {
        Menu();
        Click("Museum/Saiteninstrumente/TierZuordnen");
        // Escape closes the open popup and is used up by it, so no MAIN_MENU event is recorded.
        Back();
        Assert.Null(Popup("ZuordnenDifficulty"));
        Assert.Empty(Host.GameEvents);
        Click("Museum/Saiteninstrumente/TierZuordnen");
        Click(In(Popup("ZuordnenDifficulty"), "Schliessen")); // closed by its own button: the menu's action is back too
        Assert.Null(Popup("ZuordnenDifficulty"));
        // Once the popup is gone, whichever way it was closed, Escape acts on the menu again.
        Back();
        Assert.Equal(new[] { "MAIN_MENU" }, Host.GameEvents);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAsksForASelection()
    {
        Load("MAIN_MENU");
        // With neither dropdown chosen, evaluating reports an error instead of values.
        Click("UI/Debug/Auswerten");
        Assert.Equal("Error: Please make a selection", Text(Go("UI/Debug"), "Ergebnis"));
        Go("UI/Debug/Ohne").GetComponent<TMP_Dropdown>().value = 1;
        Go("UI/Debug/Mit").GetComponent<TMP_Dropdown>().value = 2;
        Click("UI/Debug/Auswerten");
        Assert.Equal("Selected values:\n1 - 2", Text(Go("UI/Debug"), "Ergebnis"));
    }

    [Fact]
    public void TestPopupShowsTheFinishedPopupWithSampleValues()
    {
        Load("MAIN_MENU");
        Click("UI/Debug/TestPopup");
        var popup = Popup("CylevexGameFinished").gameObject;
        Assert.Equal("Zuordnen\nSaiteninstrumente\nSchwer", Text(popup, "SpielTyp"));
        // 60 frames of 0.1 s give six seconds of game time, enough for the shown points to count
        // up to the sample's final value.
        Frames(60, 0.1f);
        Assert.Equal("518", Text(popup, "Punkte"));
    }

    // ---- rules and branches ----

    [Fact]
    public void OverviewCyclesTheRoomsBothWaysAndEntersFromOutsideAtTheStrings()
    {
        Load("MAIN_MENU");
        Click("UI/Punkte");
        var screen = Go("UI/Punkteuebersicht");
        var seen = new List<string>();
        // Four steps forward then four back: the rooms run Saiten, Schlag, Blas, Akustik and wrap
        // around both ways.
        foreach (var b in new[] { "Weiter", "Weiter", "Weiter", "Weiter", "Zurueck", "Zurueck", "Zurueck", "Zurueck" })
        {
            Click("UI/Punkteuebersicht/" + b);
            seen.Add(Text(screen, "Titel"));
        }
        Assert.Equal(new[] { "Schlaginstrumente", "Blasinstrumente", "Akustik", "Saiteninstrumente", "Akustik", "Blasinstrumente", "Schlaginstrumente", "Saiteninstrumente" }, seen);
        // With the room set to outside while the overview is open, Zurueck lands on
        // Saiteninstrumente, not on the room before it.
        Manager.SetRaum(R.Aussenansicht);
        Click("UI/Punkteuebersicht/Zurueck");
        Assert.Equal(R.Saiteninstrumente, Manager.currentRaum);
        // Closing the overview puts the current room back to Aussenansicht.
        Click("UI/Punkteuebersicht/Schliessen");
        Assert.False(screen.activeSelf);
        Assert.Equal(R.Aussenansicht, Manager.currentRaum);
    }

    [Fact]
    public void OverviewKeepsTheBestHighscoreAndStarsAndShowsTheThresholds()
    {
        Load("MAIN_MENU");
        // Einfach gets 65 and then 25, so the overview must keep the better score; 65 earns three
        // stars, 40 two, and Endlos's 19 none.
        foreach (var (s, score) in new[] { (S.Einfach, 65), (S.Einfach, 25), (S.Fortgeschritten, 40), (S.Endlos, 19) })
        {
            Manager.SetGame(R.Saiteninstrumente, G.Zuordnen, s);
            Manager.EndGame(score, R.Saiteninstrumente);
        }
        Click("UI/Punkte");
        var on = Host.GetField<Sprite>(Find<SterneWertungAnzeige>(), "m_StarOn");
        string Shown(string level)
        {
            var b = Go("UI/Punkteuebersicht/Zuordnen_" + level);
            // Renders each star image as "*" when lit and "-" otherwise, e.g. "Highscore: 40 **-".
            return Text(b, "Highscore") + " " + string.Concat(b.GetComponentsInChildren<Image>().Select(i => i.sprite == on ? "*" : "-"));
        }
        Assert.Equal(new[] { "Highscore: 65 ***", "Highscore: 40 **-", "Highscore: 19 ---" }, Levels.Select(Shown));
    }

    [Fact]
    public void WindowsWakeAtTwoStarsInEveryCountedDifficultyPuzzleCountingEndlos()
    {
        Stars(R.Saiteninstrumente, G.Puzzle, S.Einfach, 2);
        Stars(R.Saiteninstrumente, G.Puzzle, S.Fortgeschritten, 2);
        foreach (S s in new[] { S.Einfach, S.Fortgeschritten, S.Endlos }) Stars(R.Blasinstrumente, G.Puzzle, s, 2);
        Stars(R.Saiteninstrumente, G.Zuordnen, S.Einfach, 3);
        Stars(R.Saiteninstrumente, G.Zuordnen, S.Fortgeschritten, 1);
        Stars(R.Saiteninstrumente, G.Tonhoehen, S.Einfach, 2);
        Stars(R.Saiteninstrumente, G.Tonhoehen, S.Fortgeschritten, 2);
        Load("MAIN_MENU");
        // Asserts that the three signs of a woken window agree: Licht active, the window's own
        // Image disabled and Schlaf inactive.
        bool Awake(string window)
        {
            var go = Go("Museum/" + window);
            bool awake = go.transform.Find("Licht").gameObject.activeSelf;
            Assert.Equal(awake, !go.GetComponent<Image>().enabled);
            Assert.Equal(awake, !go.transform.Find("Schlaf").gameObject.activeSelf);
            return awake;
        }
        // Saiteninstrumente's puzzle sleeps because its Endlos has no stars; Blasinstrumente's
        // puzzle, with two stars in all three, wakes; Zuordnen sleeps at one star in
        // Fortgeschritten; Tonhoehen wakes at two and two.
        Assert.Equal(new[] { false, true, false, true },
            new[] { "Saiteninstrumente/FensterPuzzle", "Blasinstrumente/FensterPuzzle", "Saiteninstrumente/FensterZuordnen", "Saiteninstrumente/FensterTonhoehen" }.Select(Awake));
        // A window with no stars at all still runs its sleeping animation at speed 1.
        Assert.Equal(1f, Go("Museum/Akustik/FensterPuzzle/Schlaf").GetComponent<Animator>().GetFloat("speed"));
    }

    [Fact]
    public void AnimalMoodFollowsTheWeakestCountedDifficulty()
    {
        Stars(R.Saiteninstrumente, G.Zuordnen, S.Einfach, 3);
        Stars(R.Saiteninstrumente, G.Zuordnen, S.Fortgeschritten, 3);
        Stars(R.Saiteninstrumente, G.Tonhoehen, S.Einfach, 3);
        Stars(R.Saiteninstrumente, G.Tonhoehen, S.Fortgeschritten, 1);
        Stars(R.Saiteninstrumente, G.Puzzle, S.Einfach, 3);
        Stars(R.Saiteninstrumente, G.Puzzle, S.Fortgeschritten, 3);
        Stars(R.Blasinstrumente, G.Puzzle, S.Einfach, 1);
        Stars(R.Blasinstrumente, G.Puzzle, S.Fortgeschritten, 1);
        Stars(R.Blasinstrumente, G.Puzzle, S.Endlos, 1);
        Load("MAIN_MENU");
        string Tile(string path)
        {
            var go = Go("Museum/" + path);
            var a = go.GetComponent<Animator>();
            return Text(go, "Label") + " " + a.runtimeAnimatorController.name + " " + a.GetInteger("happiness");
        }
        // The weakest counted difficulty sets the mood: three stars give 0, one star gives 1, and
        // the puzzle's unset Endlos gives 2.
        Assert.Equal(new[] { "Zuordnen Affe 0", "Töne finden Papagei 1", "Zusammenbauen Elefant 2", "Zusammenbauen Elefant 1" },
            new[] { "Saiteninstrumente/TierZuordnen", "Saiteninstrumente/TierTonhoehen", "Saiteninstrumente/TierPuzzle", "Blasinstrumente/TierPuzzle" }.Select(Tile));
    }

    [Fact]
    public void CaptionsNameTheInstrumentOrFallBackToTheDifficulty()
    {
        Load("MAIN_MENU");
        Click("Museum/Schlaginstrumente/TierZuordnen");
        // Schlaginstrumente's Zuordnen titles fall back to the difficulty names themselves.
        Assert.Equal(Levels, Levels.Select(l => Text(In(Popup("ZuordnenDifficulty"), l), "Titel")));
        Click("Museum/Akustik/TierTonhoehen");
        Assert.Equal(new[] { "Stimmgabeln", "Wassergläser" }, Levels.Take(2).Select(l => Text(In(Popup("TonFindenDifiiculty"), l), "Titel")));
        // The static caption method also falls back to the difficulty name for the outside view.
        Assert.Equal("Fortgeschritten", CylevexSpielStarter.GetSpielCaptionText(S.Fortgeschritten, G.Puzzle, R.Aussenansicht));
    }

    [Fact]
    public void FirstPuzzleAsksForTheTutorialAndYesStartsIt()
    {
        Load("MAIN_MENU");
        // With no done_tutorial flag and no puzzle stars, choosing a difficulty opens the tutorial
        // prompt and the scene stays the menu.
        Click("Museum/Akustik/TierPuzzle");
        Click(In(Popup("PuzzleInstrumentSelection"), "Fortgeschritten"));
        Assert.Equal("MAIN_MENU", Host.ActiveScene);
        Click(In(Popup("StartTutorial"), "Ja"));
        Frames(1);
        Assert.Equal("PUZZLE", Host.ActiveScene);
        Assert.Equal((R.Akustik, G.Puzzle, S.Fortgeschritten, true), (Manager.currentRaum, Manager.currentGame, Manager.currentSchwierigkeit, Manager.startTutorial));
        // After the scene change the prompt is fetched by name; its Nein button is inactive.
        var popup = UIPopup.GetPopup("StartTutorial");
        Assert.False(In(popup, "Nein").activeSelf);
    }

    [Fact]
    public void NoToTheTutorialStartsTheChosenSet()
    {
        Load("MAIN_MENU");
        Click("Museum/Saiteninstrumente/TierPuzzle");
        Click(In(Popup("PuzzleInstrumentSelection"), "Endlos"));
        Click(In(Popup("StartTutorial"), "Nein"));
        Frames(1);
        Assert.Equal("PUZZLE", Host.ActiveScene);
        Assert.Equal((R.Saiteninstrumente, G.Puzzle, S.Endlos, false), (Manager.currentRaum, Manager.currentGame, Manager.currentSchwierigkeit, Manager.startTutorial));
    }

    [Fact]
    public void DoneTutorialOrAnyPuzzleStarSkipsTheTutorialPrompt()
    {
        // Each setup starts from cleared prefs: either the done flag or a single puzzle star in
        // any room, here Akustik, is enough to skip the prompt for Blasinstrumente.
        foreach (var setup in new System.Action[] { () => PlayerPrefs.SetInt("done_tutorial", 1), () => Stars(R.Akustik, G.Puzzle, S.Endlos, 1) })
        {
            PlayerPrefs.DeleteAll();
            setup();
            Load("MAIN_MENU");
            Click("Museum/Blasinstrumente/TierPuzzle");
            Click(In(Popup("PuzzleInstrumentSelection"), "Einfach"));
            Frames(1);
            Assert.Null(Popup("StartTutorial"));
            Assert.Equal("PUZZLE", Host.ActiveScene);
        }
    }

    [Fact]
    public void OptionsLoadStoredVolumesWarnOnlyBelowHalfAndMusicPlaysNoExample()
    {
        PlayerPrefs.SetFloat("musicVolume", 0.3f);
        PlayerPrefs.SetFloat("soundVolume", 0.5f);
        Load("MAIN_MENU");
        var music = Go("UI/Optionen/Musik").GetComponent<Slider>();
        var warning = Go("UI/Optionen/LeiseWarnung");
        // Master stays at 0 dB while the stored music volume 0.3 feeds only the music parameter.
        Assert.Equal((0.3f, 0f), (music.value, Mixer("MasterVolume")));
        Assert.Equal(20 * (float)System.Math.Log10(0.3f), Mixer("MusicVolume"), 3);
        Assert.False(warning.activeSelf);
        music.value = 0;
        // A zero slider stores 0 and sets −80 dB, a finite floor, since the log of zero would be
        // minus infinity.
        Assert.Equal((0f, -80f), (PlayerPrefs.GetFloat("musicVolume"), Mixer("MusicVolume")));
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "Klangbeispiel");
        // 0.49 is below one half and shows the warning; the stored 0.5 did not.
        Go("UI/Optionen/Toene").GetComponent<Slider>().value = 0.49f;
        Assert.True(warning.activeSelf);
    }

    [Fact]
    public void StackedPopupsGiveTheBackKeyBackInReverseOrder()
    {
        Menu();
        Click("Museum/Akustik/TierPuzzle");
        Click(In(Popup("PuzzleInstrumentSelection"), "Einfach"));
        // Escape closes only the topmost popup, leaving the difficulty selection open underneath.
        Back();
        Assert.Equal((false, true), (Popup("StartTutorial") != null, Popup("PuzzleInstrumentSelection") != null));
        Back();
        Assert.Empty(UIPopup.VisiblePopups);
        Back();
        Assert.Equal(new[] { "MAIN_MENU" }, Host.GameEvents);
    }
}
