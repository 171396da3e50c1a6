/*
 * Drives the persistent managers of the menu scene through the test host, which advances simulated
 * frames with a chosen time step. Each test builds the managers through a helper and sets room,
 * game and difficulty on the game manager. It then acts and checks popup children by name, stored
 * scores, audio source volumes and overlay alphas. Small helpers read a popup child's text or
 * sprite name, poll a condition frame by frame, or press Escape. The managers, scores and player
 * prefs are shared static state, so each test sets its game again before it acts.
 */
using System;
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
using Scores = CylevexGameManager.CylevexScores;
using Theme = LANLANEX_MusicTheme;

/// <summary>
/// Help popup, game end and scores, music, sound pool and fade to black: the persistent managers
/// of the menu scene and the game popups.
/// </summary>
public class CoreTests : GameTest
{
    /// <summary>
    /// Builds the persistent menu objects and lets one frame pass. It then takes the game manager
    /// from the singleton and sets its room, game and difficulty, so every test using it starts
    /// from a known game.
    /// </summary>
    static CylevexGameManager Manager(R raum, G spiel, S schwierigkeit)
    {
        MainMenuScene.BuildPersistent();
        Frames(1);
        var gm = Singleton<CylevexGameManager>.instance;
        gm.SetGame(raum, spiel, schwierigkeit);
        return gm;
    }

    /// <summary>
    /// Looks only among direct children by exact name, so a wrong name fails here with a null
    /// dereference rather than later in an assertion.
    /// </summary>
    static GameObject Child(UIPopup p, string name) { return p.transform.Find(name).gameObject; }
    static string Text(UIPopup p, string name) { return Child(p, name).GetComponent<TextMeshProUGUI>().text; }
    /// <summary>
    /// Stars are numbered from 1, so Star(p, 1) reads the child "Stern1"; tests compare its sprite
    /// name against the full and empty star sprites.
    /// </summary>
    static string Star(UIPopup p, int i) { return Child(p, "Stern" + i).GetComponent<Image>().sprite.name; }

    /// <summary>
    /// Polls the condition for at most 300 frames of 0.1 s, which is 30 simulated seconds, and
    /// stops early once it holds. The final assert makes a condition that is never met fail the
    /// test instead of hanging it.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++) Frames(1, 0.1f);
        Assert.True(condition());
    }

    static void Escape(int frames = 1) { Host.PressKey(KeyCode.Escape); Frames(frames); }

    // ---------------- help popup (job 20) ----------------

    [Fact]
    public void HelpPopupShowsEntryOfRoomAndDifficultyAndBackKeyRestoresPreviousAction()
    {
        var gm = StartGame("PUZZLE", R.Blasinstrumente, G.Puzzle, S.Fortgeschritten);
        int back = 0;
        // The back action is replaced by a counter, so the test can see the exact Escape press
        // that reaches it after the popups have closed.
        gm.currentAndroidBackButton = () => back++;
        Host.Click(GameObject.Find("Hilfe"));
        Frames(2);
        var help = Popup("PuzzleHilfe");
        Assert.Equal("Klarinette", Text(help, "Titel"));
        Assert.Equal("So funktioniert: Klarinette", Text(help, "Beschreibung"));
        Assert.Equal("Klarinette", Child(help, "Bild").GetComponent<Image>().sprite.name);
        Assert.True(Child(help, "PuzzleAnleitung").activeSelf);
        Assert.False(Child(help, "TonFindenAnleitung").activeSelf);

        Host.Click(Child(help, "Webseite"));
        Frames(2);
        Assert.Equal("musikmuseum.example/klarinette", gm.currentURL);
        Assert.Equal("musikmuseum.example/klarinette", Text(Popup("LinkZurWebseite"), "Adresse"));

        // Escape closes only the topmost popup: the first press closes the link popup, the second
        // closes help, and only the third reaches the earlier back action.
        Escape(2);
        Assert.Null(Popup("LinkZurWebseite"));
        Assert.NotNull(Popup("PuzzleHilfe"));
        Escape(2);
        Assert.Null(Popup("PuzzleHilfe"));
        Assert.Equal(0, back);
        Escape();
        Assert.Equal(1, back);
    }

    [Fact]
    public void HelpPopupTakesToeneFindenListHidesEmptyAddressAndKeepsTextsWithoutEntry()
    {
        // Shows the help popup directly on the manager's game, with no running game scene behind
        // it.
        var gm = Manager(R.Akustik, G.Tonhoehen, S.Fortgeschritten);
        UIPopup.GetPopup("PuzzleHilfe").Show();
        Frames(2);
        var help = Popup("PuzzleHilfe");
        Assert.Equal("Wassergläser", Text(help, "Titel"));
        Assert.False(Child(help, "Webseite").activeSelf);
        Assert.True(Child(help, "TonFindenAnleitung").activeSelf);
        Assert.False(Child(help, "PuzzleAnleitung").activeSelf);
        Host.Click(Child(help, "Schliessen"));
        Frames(1);
        Assert.Null(Popup("PuzzleHilfe"));
        // Closing through the button leaves no back action behind, because none was set before the
        // popup opened.
        Assert.Null(gm.currentAndroidBackButton);

        // The outside view has no entry: the built texts stay and the website button stays shown.
        gm.SetGame(R.Aussenansicht, G.Zuordnen, S.Einfach);
        UIPopup.GetPopup("PuzzleHilfe").Show();
        Frames(2);
        help = Popup("PuzzleHilfe");
        Assert.Equal("", Text(help, "Titel"));
        Assert.True(Child(help, "Webseite").activeSelf);
    }

    // ---------------- game end and scores (job 21) ----------------

    [Fact]
    public void EndGameStoresBestAndFinishedPopupCountsRevealsHighscoreAndStarsThenGoesToMenu()
    {
        var gm = Manager(R.Akustik, G.Puzzle, S.Fortgeschritten);
        // The first end stores 30 as best. The second end scores 65, which beats it, so that end
        // counts as a new highscore.
        gm.EndGame(30, R.Akustik);
        Popup("CylevexGameFinished").Hide();
        gm.EndGame(65, R.Akustik);
        Assert.Equal(65, Scores.GetHighscore(R.Akustik, G.Puzzle, S.Fortgeschritten));
        // 65 is at least 60, so three stars are stored.
        Assert.Equal(3, Scores.GetAnzSterne(R.Akustik, G.Puzzle, S.Fortgeschritten));

        var p = Popup("CylevexGameFinished");
        Assert.Equal("Puzzle\nAkustik\nLaserbass", Text(p, "SpielTyp"));
        // The points counter starts at 0 and counts up to the score. The highscore line keeps the
        // old best until the count reaches it.
        Assert.Equal("0", Text(p, "Punkte"));
        Assert.Equal("Highscore: 30", Text(p, "Highscore"));
        // The glow shows because 65 is more than half of the previous best of 30.
        Assert.True(Child(p, "Glow").activeSelf);
        Frames(10, 0.1f);
        // After one simulated second the count is partway, neither 0 nor the final 65.
        Assert.InRange(int.Parse(Text(p, "Punkte")), 1, 64);
        Until(() => Text(p, "Punkte") == "65");
        Assert.Equal("Highscore: 30", Text(p, "Highscore"));
        Until(() => Text(p, "NeuerHighscore") == "Neuer Highscore!");
        Assert.Equal("Highscore: 65", Text(p, "Highscore"));
        Assert.Equal("SternLeer", Star(p, 1));
        Until(() => Star(p, 1) == "SternVoll");
        Assert.Equal("SternLeer", Star(p, 2));
        Until(() => Star(p, 2) == "SternVoll");
        Assert.Equal("SternLeer", Star(p, 3));
        Until(() => Star(p, 3) == "SternVoll");

        Host.Click(Child(p, "Schliessen"));
        Frames(1);
        Assert.Null(Popup("CylevexGameFinished"));
        Assert.Contains("GAME_END", Host.GameEvents);
        // The scene changes to the main menu only some frames after the game-end event, here
        // within 1.5 simulated seconds.
        Frames(15, 0.1f);
        Assert.Equal("MAIN_MENU", Host.ActiveScene);
    }

    [Fact]
    public void LowerScoreKeepsBestAndStarsSkipsRevealAndBackKeyCloses()
    {
        var gm = Manager(R.Saiteninstrumente, G.Zuordnen, S.Einfach);
        // 50 lies between 40 and 60, so this stores a best of 50 with two stars.
        gm.EndGame(50, R.Saiteninstrumente);
        Popup("CylevexGameFinished").Hide();

        gm.EndGame(10, R.Saiteninstrumente);
        Assert.Equal(50, Scores.GetHighscore(R.Saiteninstrumente, G.Zuordnen, S.Einfach));
        Assert.Equal(2, Scores.GetAnzSterne(R.Saiteninstrumente, G.Zuordnen, S.Einfach));
        var p = Popup("CylevexGameFinished");
        Assert.Equal("Highscore: 50", Text(p, "Highscore"));
        // 10 is not more than half of 50, so there is no glow.
        Assert.False(Child(p, "Glow").activeSelf);
        // Ten simulated seconds pass and nothing changes. A lower score shows at once, with no
        // new-highscore reveal, and star 1 stays empty because 10 is below 20.
        Frames(100, 0.1f);
        Assert.Equal("10", Text(p, "Punkte"));
        Assert.Equal("Highscore: 50", Text(p, "Highscore"));
        Assert.Equal("", Text(p, "NeuerHighscore"));
        Assert.Equal("SternLeer", Star(p, 1));
        p.Hide();

        // More than half the best shows the glow; one star does not replace two.
        gm.EndGame(30, R.Saiteninstrumente);
        p = Popup("CylevexGameFinished");
        Assert.True(Child(p, "Glow").activeSelf);
        Assert.Equal(2, Scores.GetAnzSterne(R.Saiteninstrumente, G.Zuordnen, S.Einfach));
        Frames(100, 0.1f);
        // The popup shows the single star earned by 30, while the stored count stays at 2.
        Assert.Equal(new[] { "SternVoll", "SternLeer", "SternLeer" }, new[] { Star(p, 1), Star(p, 2), Star(p, 3) });
        Escape();
        Assert.Null(Popup("CylevexGameFinished"));
        Assert.Contains("GAME_END", Host.GameEvents);
    }

    [Fact]
    public void StarsStartAtTwentyFortyAndSixtyPointsPerRoomGameAndDifficulty()
    {
        var gm = Manager(R.Saiteninstrumente, G.Tonhoehen, S.Einfach);
        // Each case is (score, room, expected stars). It uses a different room so the scores do
        // not overwrite each other: 19 gives 0, 20 and 39 give 1, 40 gives 2.
        var cases = new[] { (19, R.Saiteninstrumente, 0), (20, R.Blasinstrumente, 1), (39, R.Schlaginstrumente, 1), (40, R.Akustik, 2) };
        foreach (var (score, raum, _) in cases) gm.EndGame(score, raum);
        // The third threshold is checked under another difficulty: 60 gives three stars there and
        // leaves the Einfach entries untouched.
        gm.SetGame(R.Akustik, G.Tonhoehen, S.Fortgeschritten);
        gm.EndGame(60, R.Akustik);
        foreach (var (score, raum, stars) in cases)
        {
            Assert.Equal(stars, Scores.GetAnzSterne(raum, G.Tonhoehen, S.Einfach));
            Assert.Equal(score, Scores.GetHighscore(raum, G.Tonhoehen, S.Einfach));
        }
        Assert.Equal(3, Scores.GetAnzSterne(R.Akustik, G.Tonhoehen, S.Fortgeschritten));
        // Scores are kept per game as well, so Puzzle in the same room and difficulty still reads
        // 0.
        Assert.Equal(0, Scores.GetHighscore(R.Akustik, G.Puzzle, S.Fortgeschritten));
    }

    [Fact]
    public void TutorialEndMarksDoneStoresNoScoreAndShowsThreeStars()
    {
        var gm = Manager(R.Blasinstrumente, G.Puzzle, S.Einfach);
        // With the tutorial flag set, the end marks the tutorial done in player prefs and stores
        // neither a score nor stars.
        gm.startTutorial = true;
        gm.EndGame(10, R.Blasinstrumente);
        Assert.Equal(1, PlayerPrefs.GetInt("done_tutorial", 0));
        Assert.Equal(0, Scores.GetHighscore(R.Blasinstrumente, G.Puzzle, S.Einfach));
        Assert.Equal(0, Scores.GetAnzSterne(R.Blasinstrumente, G.Puzzle, S.Einfach));
        var p = Popup("CylevexGameFinished");
        Assert.Equal("Anleitung", Text(p, "SpielTyp"));
        Assert.Equal("", Text(p, "Highscore"));
        Assert.False(Child(p, "Glow").activeSelf);
        // Stars fill one after another. Star 2 is still empty when star 1 has filled.
        Until(() => Star(p, 1) == "SternVoll");
        Assert.Equal("SternLeer", Star(p, 2));
        Until(() => Star(p, 3) == "SternVoll");
        Assert.Equal(("", ""), (Text(p, "Highscore"), Text(p, "NeuerHighscore")));
    }

    // ---------------- music (job 24) ----------------

    static LANLANEX_MusicManager Music()
    {
        Manager(R.Aussenansicht, G.Zuordnen, S.Einfach);
        return LANLANEX_GlobalReferencer.musicManager;
    }

    /// <summary>
    /// Reads the volume of the audio source behind one layer of a theme.
    /// </summary>
    static float Vol(Theme theme, int layer) { return theme.layers[layer].source.volume; }

    [Fact]
    public void MusicStatesCrossFadeLayersAndPausePlayResumesWhereItStopped()
    {
        var mm = Music();
        var theme = mm.themes[0];
        // Starts state 0, in which layer 0 plays at full volume and layer 2 is silent.
        mm.ChangeTheme(theme, 0);
        Frames(10, 0.1f);
        Assert.Equal(1f, Vol(theme, 0));
        Assert.Equal(0f, Vol(theme, 2));

        // Blends to state 2 over 2 s. After 1 s both layers sit near 0.5, and after 2.2 s the
        // blend is complete.
        mm.ChangeState(2, 2f);
        Frames(10, 0.1f);
        Assert.InRange(Vol(theme, 0), 0.4f, 0.6f);
        Assert.InRange(Vol(theme, 2), 0.4f, 0.6f);
        Frames(12, 0.1f);
        Assert.Equal(0f, Vol(theme, 0));
        Assert.Equal(1f, Vol(theme, 2));

        // The position is read before a 1 s pause fade. Playback keeps running through that fade,
        // so resuming continues from one second later, at + 1.
        float at = theme.layers[2].source.time;
        mm.Pause(1f);
        Frames(15, 0.1f);
        Assert.False(theme.isActive);
        Assert.False(theme.layers[2].source.isPlaying);
        Frames(20, 0.1f);
        mm.Play(1f);
        Assert.True(theme.isActive);
        Assert.Equal(at + 1f, theme.layers[2].source.time, 2);
        Frames(15, 0.1f);
        Assert.Equal(1f, Vol(theme, 2));
        Assert.Equal(0f, Vol(theme, 0));
        // The resumed state is still state 2, which is named "Blas".
        Assert.Equal("Blas", mm.GetCurrentState().name);
    }

    [Fact]
    public void ChangeThemeByNameCrossFadesThemesAndVFadeWaitsForSilence()
    {
        var mm = Music();
        var museum = mm.themes[0];
        // Builds a theme at runtime with one 30 s layer and one state, which sets that layer to
        // 0.5.
        var second = ScriptableObject.CreateInstance<Theme>();
        second.name = "Zweites";
        second.layers.Add(new Theme.LANLANEX_MusicLayer("Solo") { layerClip = Kit.Clip("Solo", 30) });
        second.states.Add(new Theme.LANLANEX_AudioState("Leise", 1));
        second.states[0].layerStates[0] = 0.5f;
        mm.themes.Add(second);

        mm.ChangeTheme("Museum", "Saiten");
        Frames(10, 0.1f);
        Assert.Equal(1f, Vol(museum, 1));
        // Crossfades the themes over 1 s. Halfway through, the old layer is near its middle and
        // the new layer is still rising toward its target of 0.5.
        mm.ChangeTheme("Zweites", "Leise", 1f);
        Frames(5, 0.1f);
        Assert.InRange(Vol(museum, 1), 0.3f, 0.7f);
        Assert.InRange(Vol(second, 0), 0.1f, 0.4f);
        Frames(8, 0.1f);
        Assert.False(museum.isActive);
        Assert.Equal(0.5f, Vol(second, 0));

        // Unknown theme or state names only log a message and leave the current theme as it was.
        mm.ChangeTheme("Gibtsnicht", "Leise");
        mm.ChangeTheme("Museum", "Gibtsnicht");
        Assert.Contains(Host.Log, l => l.Contains("Could not find music theme: Gibtsnicht"));
        Assert.Contains(Host.Log, l => l.Contains("Could not find music state: Gibtsnicht for theme Museum"));
        Assert.Same(second, mm.GetCurrentTheme());

        // Full fade: the old theme falls silent over half the blend before the new one rises.
        mm.ChangeTheme(museum, 4, 2f, true);
        Frames(5, 0.1f);
        Assert.InRange(Vol(second, 0), 0.1f, 0.4f);
        Assert.Equal(0f, Vol(museum, 4));
        // By 1.6 s the old theme has stopped, and the new one is partway through its rise in the
        // second half of the blend.
        Frames(11, 0.1f);
        Assert.False(second.isActive);
        Assert.InRange(Vol(museum, 4), 0.2f, 0.8f);
        Frames(10, 0.1f);
        Assert.Equal(1f, Vol(museum, 4));
        Assert.InRange(museum.layers[4].source.time, 1f, 2f);
    }

    [Fact]
    public void MusicIgnoresInvalidRequestsAndRoomStatesAndMixerFollowVolumes()
    {
        var mm = Music();
        var theme = mm.themes[0];
        // Before any theme is set, state changes, pause and play do nothing, and there is no
        // current theme.
        mm.ChangeState(2);
        mm.Pause(0);
        mm.Play(1f);
        Assert.Null(mm.GetCurrentTheme());

        mm.ChangeTheme(theme, 0);
        Frames(10, 0.1f);
        // State indices 9 and -1 are out of range and are ignored, so the state stays "Aussen"
        // with layer 0 at full volume.
        mm.ChangeState(9);
        mm.ChangeState(-1);
        Frames(10, 0.1f);
        Assert.Equal("Aussen", mm.GetCurrentState().name);
        Assert.Equal(1f, Vol(theme, 0));

        // At master volume 0.5, a fade from 1 to 0 sounds 0.4 after a fifth of it.
        theme.layers[0].UpdateVolume(0.5f);
        // The Akustik room maps to music state 4, whose layer 4 ends at full volume.
        Singleton<CylevexGameManager>.instance.ChangeMusicState(CylevexGameManager.GetRoomIngameMusicStateID(R.Akustik));
        Frames(1, 0.1f);
        Assert.Equal(0.4f, Vol(theme, 0), 3);
        Frames(10, 0.1f);
        Assert.Equal(1f, Vol(theme, 4));
        Assert.Equal(0, CylevexGameManager.GetRoomIngameMusicStateID(R.Aussenansicht));
        Assert.Equal(1, CylevexGameManager.GetRoomIngameMusicStateID(R.Saiteninstrumente));

        // A second pause while already paused does not overwrite the saved resume time. The state
        // to resume stays 4.
        mm.Pause(0);
        float saved = mm.resumeTime;
        Frames(30, 0.1f);
        mm.Pause(0);
        Assert.Equal(saved, mm.resumeTime);
        Assert.Equal(4, mm.stateIndexForPause);

        var mixer = mm.mixerGroup.audioMixer;
        // The mixer takes decibels: 0 maps to -80 and 1 to 0. A level of 0.5 gives 20·log10(0.5) ≈
        // -6.02, while the property still reads back 0.5.
        LANLANEX_AudioMixer.SoundVolume = 0;
        LANLANEX_AudioMixer.MusicVolume = 1;
        mixer.GetFloat("SoundVolume", out float sound);
        mixer.GetFloat("MusicVolume", out float music);
        Assert.Equal((-80f, 0f), (sound, music));
        LANLANEX_AudioMixer.SoundVolume = 0.5f;
        mixer.GetFloat("SoundVolume", out sound);
        Assert.Equal(-6.02f, sound, 2);
        Assert.Equal(0.5f, LANLANEX_AudioMixer.SoundVolume);
        // Sound volume is put back to full because the mixer values are static and outlive this
        // test.
        LANLANEX_AudioMixer.SoundVolume = 1;
    }

    // ---------------- sound pool (job 25) ----------------

    static LANLANEX_SimpleAudioSourcePool Pool()
    {
        Manager(R.Aussenansicht, G.Zuordnen, S.Einfach);
        return LANLANEX_GlobalReferencer.audioPool;
    }

    static AudioSource[] Sources(AudioClip clip)
    {
        // Finds every active audio source that currently holds the clip, so the tests can see
        // which pool sources play it.
        return UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.clip == clip).ToArray();
    }

    [Fact]
    public void PoolGivesOneShotsBackAfterTheClipAndLoopsStartOnceFadeAndStop()
    {
        var pool = Pool();
        var shot = Kit.Clip("Klick", 0.2f);
        // A one-shot of a 0.2 s clip at volume 0.5. The source is deactivated once the clip has
        // ended, here by 0.4 s.
        pool.PlayOneShot(shot, 0.5f);
        var source = Assert.Single(Sources(shot));
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f, source.volume);
        Assert.False(source.loop);
        Wait(0.4f);
        Assert.False(source.gameObject.activeSelf);

        var loop = Kit.Clip("Schleife", 0.5f);
        // The arguments are clip, delay, fade and volume. A second play of a clip already looping
        // reuses the one source.
        pool.PlayLoop(loop, 0, 0, 0.8f);
        pool.PlayLoop(loop);
        source = Assert.Single(Sources(loop));
        Assert.True(source.loop);
        Assert.Equal(0.8f, source.volume);
        Wait(0.7f);
        Assert.True(source.isPlaying);

        // Stops without delay but with a 0.3 s fade, so the volume is between its start and zero
        // at first. Afterwards no active source holds the clip.
        pool.StopLoop(loop, 0, 0.3f);
        Assert.InRange(source.volume, 0.1f, 0.7f);
        Wait(0.4f);
        Assert.False(source.isPlaying);
        Assert.Empty(Sources(loop));

        // Fading in over 0.3 s starts the source at once at a low volume and ends at the given
        // 0.6.
        pool.PlayLoop(loop, 0, 0.3f, 0.6f);
        source = Assert.Single(Sources(loop));
        Assert.True(source.isPlaying);
        Assert.InRange(source.volume, 0.1f, 0.5f);
        Wait(0.4f);
        Assert.Equal(0.6f, source.volume);
    }

    [Fact]
    public void PoolPlayCancelsDelayedStopStopCancelsDelayedPlayAndLoopVolumeSmooths()
    {
        var pool = Pool();
        var loop = Kit.Clip("Schleife", 0.5f);
        pool.PlayLoop(loop, 0, 0, 0.2f);
        var source = Sources(loop)[0];
        // A stop delayed by 0.2 s is cancelled by the play that follows it, so the loop is still
        // playing after 0.4 s.
        pool.StopLoop(loop, 0.2f);
        pool.PlayLoop(loop);
        Wait(0.4f);
        Assert.True(source.isPlaying);

        // With smoothing on, the volume moves part of the way toward the target per call. Here it
        // goes from 0.2 to 0.28, a tenth of the gap to 1. Passing false sets the target at once.
        pool.SetLoopingSoundVolume(loop, 1f);
        Assert.Equal(0.28f, source.volume, 4);
        pool.SetLoopingSoundVolume(loop, 0.9f, false);
        Assert.Equal(0.9f, source.volume);

        pool.StopLoop(loop);
        Assert.False(source.isPlaying);

        // A play request during the stop's fade-out keeps the loop at its volume.
        pool.PlayLoop(loop, 0, 0, 0.5f);
        source = Assert.Single(Sources(loop));
        pool.StopLoop(loop, 0, 0.2f);
        pool.PlayLoop(loop, 0, 0, 0.5f);
        Wait(0.4f);
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f, source.volume);
        pool.StopLoop(loop);
        // Likewise, a play delayed by 0.2 s is cancelled by an immediate stop, so the clip never
        // starts.
        var late = Kit.Clip("Spaet", 0.5f);
        pool.PlayLoop(late, 0.2f);
        pool.StopLoop(late);
        Wait(0.4f);
        Assert.DoesNotContain(Sources(late), s => s.isPlaying);
    }

    // ---------------- fade to black (job 26) ----------------

    static LANLANEX_FadeToBlack Fade(out CanvasGroup overlay, out CanvasGroup loading)
    {
        Manager(R.Aussenansicht, G.Zuordnen, S.Einfach);
        var fade = Singleton<LANLANEX_FadeToBlack>.instance;
        // The loading indicator is a child of the overlay, so it is found under the overlay and
        // hides with it.
        overlay = fade.transform.Find("Overlay").GetComponent<CanvasGroup>();
        loading = overlay.transform.Find("Loading").GetComponent<CanvasGroup>();
        return fade;
    }

    [Fact]
    public void FadeToBlackRunsCallbacksOnceAndShowsLoadingIndicatorAfterDelay()
    {
        var fade = Fade(out var overlay, out var loading);
        int black = 0, visible = 0;
        // The overlay is activated at once and reaches half alpha at 0.5 s. The callback runs only
        // when the overlay is fully black. The loading indicator starts fading in only after black
        // is reached.
        fade.ToBlack(callback: () => black++);
        Assert.True(overlay.gameObject.activeSelf);
        Frames(5, 0.1f);
        Assert.InRange(overlay.alpha, 0.4f, 0.6f);
        Assert.Equal(0, black);
        Assert.Equal(0f, loading.alpha);
        Frames(10, 0.1f);
        Assert.Equal(1f, overlay.alpha);
        Assert.Equal(1, black);
        Assert.InRange(loading.alpha, 0.1f, 0.9f);
        Frames(10, 0.1f);
        Assert.Equal(1, black);
        Assert.Equal(1f, loading.alpha);

        // Asking for black while already black runs the callback immediately.
        fade.ToBlack(callback: () => black++);
        Assert.Equal(2, black);
        // Fading back deactivates the overlay and resets the loading indicator. Its callback runs
        // once and is not repeated on later frames.
        fade.ToVisible(callback: () => visible++);
        Frames(12, 0.1f);
        Assert.Equal(1, visible);
        Assert.False(overlay.gameObject.activeSelf);
        Assert.Equal(0f, loading.alpha);
        Frames(5, 0.1f);
        Assert.Equal(1, visible);
    }

    [Fact]
    public void FadeInstantRunsCallbackAtOnceAndNewCallReplacesPendingCallback()
    {
        var fade = Fade(out var overlay, out _);
        int first = 0, second = 0, visible = 0;
        // A second request before the fade ends replaces the pending callback, so only the second
        // one runs.
        fade.ToBlack(callback: () => first++);
        fade.ToBlack(callback: () => second++);
        Frames(12, 0.1f);
        Assert.Equal((0, 1), (first, second));

        // An instant fade sets alpha and active state and runs the callback in the same call. A
        // later request for the state already reached also calls back at once.
        fade.ToVisible(callback: () => visible++, instant: true);
        Assert.Equal(1, visible);
        Assert.Equal(0f, overlay.alpha);
        Assert.False(overlay.gameObject.activeSelf);
        fade.ToVisible(callback: () => visible++);
        Assert.Equal(2, visible);

        fade.ToBlack(callback: () => first++, instant: true);
        Assert.Equal(1, first);
        Assert.Equal(1f, overlay.alpha);
        Assert.True(overlay.gameObject.activeSelf);
    }
}
