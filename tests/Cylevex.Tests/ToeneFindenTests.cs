/*
 * Plays the note-finding minigame from pointer input, one instrument per game, and checks scoring,
 * the parrot, the hints, the round time and each instrument's way of sounding a note. Play builds
 * the persistent menu objects, sets the instrument on the global game manager before the scene
 * starts, and keeps the scene's manager for later asserts. Tap sends a press and a release at a
 * named object's world position, while P gives screen points for hand-built drags. Until and Sing
 * poll by running frames and real time, because the game waits on timed tasks; Target holds the
 * current task's caption that most asserts compare with.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using I = ToeneFindenGameManager.ToeneFindenInstrument;
using R = CylevexGameManager.CylevexRaeume;

/// <summary>
/// Töne finden (jobs 8–12 and its parts of 27): each instrument played from pointer input in the
/// example's TOENE_FINDEN scene. There a screen point is the world point plus (960, 540); the
/// inputs of an instrument stand in a row 120 apart from x = -420 (c) to 420 (c').
/// </summary>
public class ToeneFindenTests : GameTest
{
    /// <summary>
    /// The order matches the row of inputs, so a TargetIndex below 4 means the target is in the
    /// left half.
    /// </summary>
    static readonly string[] Notes = { "c", "d", "e", "f", "g", "a", "h", "c'" };
    ToeneFindenGameManager gm;

    void Play(I instrument, R raum = R.Saiteninstrumente)
    {
        // The persistent objects must exist before the instrument can be set on the global
        // manager.
        MainMenuScene.BuildPersistent();
        // Set before the scene loads, because the scene shows only the chosen instrument.
        Singleton<CylevexGameManager>.instance.SetInstrument(instrument);
        StartGame("TOENE_FINDEN", raum, CylevexGameManager.CylevexSpiele.Tonhoehen, CylevexGameManager.CylevexSchwierigkeit.Einfach);
        gm = Find<ToeneFindenGameManager>();
    }

    static GameObject Go(string name) => GameObject.Find(name);
    static T Get<T>(string name) => Go(name).GetComponent<T>();
    /// <summary>
    /// The arrow image is the first child, and that child is the transform the bob animation moves.
    /// </summary>
    static Image ArrowImage(string name) => Go(name).transform.GetChild(0).GetComponent<Image>();
    static Vector2 P(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
    static void Tap(string name)
    {
        var g = Go(name);
        Vector2 p = Camera.main.WorldToScreenPoint(g.transform.position);
        Host.PointerDown(g, p);
        Host.PointerUp(g, p);
    }
    static bool Sounding(string clip) => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == clip);
    static Animator Papagei => Get<Animator>("Papagei");
    /// <summary>
    /// Counts how often the trigger name appears in the animator's log of fired triggers.
    /// </summary>
    static int Count(Animator a, string trigger) => a.TriggerLog.Count(t => t == trigger);
    static string Score => Get<TextMeshProUGUI>("Punkte").text;
    string Target => gm.currentAufgabe.caption;
    /// <summary>
    /// Array.IndexOf gives -1 for a caption that is not in Notes.
    /// </summary>
    int TargetIndex => Array.IndexOf(Notes, Target);
    /// <summary>Runs frames, letting real time pass too (the game awaits Task.Delay), until done or 6 s passed.</summary>
    static void Until(Func<bool> done)
    {
        // Returns as soon as the condition holds. It does not fail on timeout, so callers assert
        // afterwards.
        for (int i = 0; i < 300 && !done(); i++) { Wait(0.02f); Frames(4); }
    }
    /// <summary>Waits until the parrot starts singing again: after 1.6 s without input it sings the target.</summary>
    static void Sing()
    {
        // Counts songs before waiting, so a song already under way does not end the wait early.
        int n = Count(Papagei, "singnow");
        Until(() => Count(Papagei, "singnow") > n);
    }

    [Fact]
    public void Tapping_FirstTapStarts_ParrotSingsTheTarget_RightNoteScoresFive()
    {
        Play(I.Harfe);
        // The first tap starts the game and wakes the parrot but scores nothing. The target it
        // then picks is not the tapped note.
        Tap("Harfe_e");
        Assert.True(gm.GameStarted);
        Assert.Contains("wakeup", Papagei.TriggerLog);
        Assert.Equal("0", Score);
        Assert.NotEqual("e", Target);

        // While singing, the name text shows the target in upper case and the target's clip
        // sounds. The speech bubble stays hidden.
        Sing();
        Assert.True(Papagei.GetBool("sing"));
        Assert.Equal(Target.ToUpper(), Get<TextMeshProUGUI>("Tonname").text);
        Until(() => Sounding("Harfe_" + Target));
        Assert.True(Sounding("Harfe_" + Target));
        Assert.False(Get<Animator>("SprechblaseTonname").GetBool("visible"));

        // A hit without earlier misses scores 5 and shows a "+5" label.
        Tap("Harfe_" + Target);
        Assert.Equal("5", Score);
        Assert.Contains("yes", Papagei.TriggerLog);
        Assert.Equal("+5", Find<PunktzahlTextAnimation>().GetComponentInChildren<TextMeshProUGUI>().text);
        // Until the parrot sings the next note, taps sound but neither score nor count as misses.
        Tap("Harfe_" + Notes[(TargetIndex + 1) % 8]);
        Assert.Equal("5", Score);
        Assert.DoesNotContain("no", Papagei.TriggerLog);
    }

    [Fact]
    public void Tapping_AfterMissesScoresTwo_HintArrowFromTheThirdMissPointsTowardTheTarget()
    {
        Play(I.Harfe);
        Tap("Harfe_e");
        Sing();
        int t = TargetIndex;
        // The miss note sits at the far end from the target: c' for targets in the left half and c
        // otherwise, so it can never be the target.
        string wrong = "Harfe_" + Notes[t < 4 ? 7 : 0];
        var pfeil = ArrowImage("HinweisPfeil");

        Tap(wrong);
        // A miss raises dust.
        Assert.True(Get<ParticleSystem>("Staub").isPlaying);
        Frames(6);
        Tap(wrong); // the parrot's "no" is asked for (it sounds after 0.25 s): not again
        Assert.Equal(1, Count(Papagei, "no"));
        Until(() => Sounding("Papagei_Nein"));
        // Two misses leave the hint arrow hidden.
        Frames(30);
        Assert.Equal(0f, pfeil.color.a);

        // The third miss fades the arrow in: half after 15 frames and full after 30.
        Tap(wrong);
        Frames(15);
        Assert.Equal(0.5f, pfeil.color.a, 2);
        Frames(15);
        Assert.Equal(1f, pfeil.color.a);
        // On the harp a target to the left gives the left arrow.
        Assert.Equal(t < 4 ? "PfeilLinks" : "PfeilRechts", pfeil.sprite.name);
        // Starting both bounds at 0 checks that the bob rests at x 0 and swings only to the side
        // the arrow points.
        float lo = 0, hi = 0;
        for (int k = 0; k < 90; k++)
        {
            Frames(1);
            lo = Math.Min(lo, pfeil.transform.localPosition.x);
            hi = Math.Max(hi, pfeil.transform.localPosition.x);
        }
        Assert.True(t < 4 ? lo < -35 && hi == 0 : hi > 35 && lo == 0); // it bobs the way it points

        Until(() => Get<Animator>("SprechblaseTonname").GetBool("visible")); // idle: the parrot sings again
        Assert.True(Get<Animator>("SprechblaseTonname").GetBool("visible"));
        Tap("Harfe_" + Target);
        // A hit after misses scores 2 instead of 5.
        Assert.Equal("2", Score);
        Frames(30);
        // A hit fades the arrow out again.
        Assert.Equal(0f, pfeil.color.a);
    }

    [Fact]
    public void Posaune_HintFollowsTheSlideThatRunsRightToLeft()
    {
        Play(I.Posaune, R.Blasinstrumente);
        Tap("Posaune_e");
        int t = TargetIndex;
        // Three misses at the far end raise the arrow.
        for (int k = 0; k < 3; k++) Tap("Posaune_" + Notes[t < 4 ? 7 : 0]);
        // The slide's notes run right to left, so the arrow is mirrored: a left-half target gets
        // the right arrow.
        Assert.Equal(t < 4 ? "PfeilRechts" : "PfeilLinks", ArrowImage("HinweisPfeil").sprite.name);
    }

    [Fact]
    public void NextNote_IsWithinFourPlacesOfTheLastAndNeverTheSame()
    {
        Play(I.Blockfloete, R.Blasinstrumente);
        Tap("Blockfloete_c'");
        // last starts at 7 because the opening tap was c'. Each new target is 1 to 4 places from
        // the previous one, and four hits at 5 points total 20.
        for (int k = 0, last = 7; k < 4; k++)
        {
            Assert.InRange(Math.Abs(TargetIndex - last), 1, 4);
            last = TargetIndex;
            Tap("Blockfloete_" + Target);
            Sing();
        }
        Assert.Equal("20", Score);

        // With one note in the list, that note is set again.
        Play(I.Blockfloete, R.Blasinstrumente);
        // Leaves only c' in the instrument's private note list, so c' can be picked again.
        Host.GetField<TonFindenInstrument>(gm, "instrumentObject").tonListe.RemoveAll(t => t.caption != "c'");
        Tap("Blockfloete_c'");
        Assert.Equal("c'", Target);
    }

    [Fact]
    public void NoteButtons_ShowThePress_TargetSparklesUntilTapped_ConfettiFromTheSecondTap()
    {
        Play(I.Harfe);
        var e = Get<Image>("Harfe_e");
        Tap("Harfe_e");
        // A press swaps in the pressed sprite at once, and the sprite is back 60 frames later.
        Assert.Equal("Harfe_e_gedrueckt", e.sprite.name);
        Assert.False(Get<ParticleSystem>("Konfetti").isPlaying);
        Frames(1);
        // One frame after the game starts, the target's sparkle child is playing.
        var sparkle = Go("Harfe_" + Target).transform.Find("Erstmals").GetComponent<ParticleSystem>();
        Assert.True(sparkle.isPlaying);
        Frames(60);
        Assert.Equal("Harfe_e", e.sprite.name);
        Tap("Harfe_" + Target);
        // Hitting the target stops its sparkle and fires confetti. The opening tap had fired none.
        Assert.False(sparkle.isPlaying);
        Assert.True(Get<ParticleSystem>("Konfetti").isPlaying);

        // The drums animate instead of swapping sprites; without note names the bubble shows the caption.
        Play(I.Schlagzeug, R.Schlaginstrumente);
        Tap("Schlagzeug_c");
        Frames(1);
        Assert.Equal("Schlagzeug_c", Get<Image>("Schlagzeug_c").sprite.name);
        Assert.Contains("play", Get<Animator>("Schlagzeug_c").TriggerLog);
        Sing();
        // The bubble shows the drum caption exactly as given, without upper-casing.
        Assert.Equal(Target, Get<TextMeshProUGUI>("Tonname").text);
    }

    [Fact]
    public void Parrot_TapStartsTheGame_ReplaysTheNoteOnlyAfterItsSongFaded()
    {
        Play(I.Harfe);
        // Tapping the parrot also starts the game and plays its neutral sound.
        Tap("Papagei");
        Assert.True(gm.GameStarted);
        Until(() => Sounding("Papagei_Neutral"));
        Assert.True(Sounding("Papagei_Neutral"));
        Sing();
        Assert.NotNull(Go("SpielstartBlende")); // darkened while it sings
        // A tap while the parrot still sings does not start another song. After the darkening
        // object is gone, the song count is still 1.
        Tap("Papagei");
        Until(() => Go("SpielstartBlende") == null);
        Assert.Null(Go("SpielstartBlende"));
        Assert.Equal(1, Count(Papagei, "singnow"));
        // A note without a clip: the song still ends.
        gm.currentAufgabe.audioClip = null;
        Tap("Papagei");
        Sing();
        Assert.Equal(2, Count(Papagei, "singnow"));
        // The song ends even without a clip.
        Until(() => !gm.IsPlayingTon);
        Assert.False(gm.IsPlayingTon);
    }

    [Fact]
    public void RoundTime_RunsFromTheFirstTap_WarnsInTheLastTenSeconds_ThenEnds()
    {
        Play(I.Harfe);
        var slider = Get<Slider>("Zeit");
        // For 30 s before the first tap, the slider stays full, so the round clock waits for that
        // tap.
        Frames(30, 1f);
        Assert.Equal(1f, slider.value);
        Tap("Harfe_c");
        Frames(45, 1f);
        // Half the slider is gone after 45 s.
        Assert.Equal(0.5f, slider.value, 2);
        Assert.False(Sounding("ZeitLaeuftAb"));
        // At 82 s the warning sound plays and the slider grows. By 91 s the round has ended.
        Frames(37, 1f);
        Assert.True(Sounding("ZeitLaeuftAb"));
        Assert.True(Go("Zeit").transform.localScale.x > 1.05f);
        Frames(9, 1f);
        Assert.False(gm.GameRunning);
        Assert.NotNull(Popup("CylevexGameFinished"));
    }

    [Fact]
    public void EndButton_EndsTheRound_KeepsTheScore_LaterTapsDoNothing()
    {
        Play(I.Harfe);
        // With the tutorial open, the back key closes only the tutorial and the game keeps
        // running.
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.Null(Popup("Tutorial3")); // the back key first closes the tutorial
        Assert.True(gm.GameRunning);
        Tap("Harfe_e");
        Tap("Harfe_" + Target);
        // Ending after one hit stores 5 as the highscore.
        Tap("Beenden");
        Assert.False(gm.GameRunning);
        Assert.NotNull(Popup("CylevexGameFinished"));
        Assert.Equal(5, CylevexGameManager.CylevexScores.GetHighscore(R.Saiteninstrumente, CylevexGameManager.CylevexSpiele.Tonhoehen, CylevexGameManager.CylevexSchwierigkeit.Einfach));
        // Once the round has ended, a tap on the target no longer scores.
        Tap("Harfe_" + Target);
        Assert.Equal("5", Score);
    }

    [Fact]
    public void Setup_ShowsOnlyTheChosenInstrument_TutorialTheFirstTimeOnly_BackKeyEnds()
    {
        // Only the chosen instrument's object exists, and its name is centred for this instrument.
        Play(I.Ukulele);
        Assert.NotNull(Go("Ukulele"));
        Assert.Null(Go("Harfe"));
        var name = Get<TextMeshProUGUI>("InstrumentenName");
        Assert.Equal("Ukulele", name.text);
        Assert.Equal(TextAlignmentOptions.Center, name.alignment);
        Assert.Equal(540f, Camera.main.orthographicSize, 1);
        // The tutorial shows in the first game only.
        Assert.NotNull(Popup("Tutorial3"));

        Play(I.Posaune, R.Blasinstrumente);
        Assert.Null(Popup("Tutorial3"));
        Assert.NotNull(Go("Posaune"));
        Assert.Null(Go("Ukulele"));
        // The trombone's name is right-aligned.
        Assert.Equal(TextAlignmentOptions.Right, Get<TextMeshProUGUI>("InstrumentenName").alignment);
        // Without a tutorial open, the back key ends the game.
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.False(gm.GameRunning);
        Assert.NotNull(Popup("CylevexGameFinished"));
    }

    [Fact]
    public void Xylophone_MalletDraggedDownAcrossABar_PlaysThatBar()
    {
        Play(I.Xylophon, R.Schlaginstrumente);
        var mallet = Go("Schlaegel"); // held by the handle, 100 above its head
        // A press on the handle and a short drag above the bars do not start the game.
        Host.PointerDown(mallet, P(60, 350));
        Host.Drag(mallet, P(60, 340));
        Frames(1);
        Assert.False(gm.GameStarted);
        Host.Drag(mallet, P(60, 50)); // the head comes down onto bar g (top at -50)
        Frames(1);
        Assert.True(gm.GameStarted);
        // The hit plays bar g and fires the "play" trigger on the bar and the "schlag" trigger on
        // the mallet.
        Assert.True(Sounding("Xylophon_g"));
        Assert.Contains("play", Get<Animator>("Xylophon_g").TriggerLog);
        Assert.Contains("schlag", mallet.GetComponent<Animator>().TriggerLog);
        Host.PointerUp(mallet, P(60, 50));
    }

    [Fact]
    public void Xylophone_UpwardOrSidewaysHitsDoNotCount_MalletRestsWhileTheParrotSings()
    {
        Play(I.Xylophon, R.Schlaginstrumente);
        var mallet = Go("Schlaegel");
        // The head starts 100 below the pointer, under the row of bars.
        Host.PointerDown(mallet, P(-420, -400));
        Host.Drag(mallet, P(-420, -390));
        Frames(1);
        Host.Drag(mallet, P(-420, -50)); // up into bar c
        Frames(1);
        Host.Drag(mallet, P(-300, -50)); // sideways into bar d
        Frames(1);
        Assert.False(gm.GameStarted);
        // Raising the pointer to 150 lifts the head above bar d, so the next drag enters the bar
        // from above.
        Host.Drag(mallet, P(-300, 150));
        Frames(1);
        Host.Drag(mallet, P(-300, 50)); // down into bar d
        Frames(1);
        Assert.True(gm.GameStarted);

        Sing();
        // While the parrot sings, a drag leaves the mallet where it is.
        var pos = mallet.transform.position;
        Host.Drag(mallet, P(300, 300));
        Assert.Equal(pos, mallet.transform.position);
    }

    [Fact]
    public void Fork_StruckFastAgainstThePad_SetDownPlaysItsNote()
    {
        Play(I.Stimmgabel, R.Akustik);
        var fork = Go("Stimmgabel_e"); // stands at (-180, -250), held 105 right of and 60 below its grip
        var glow = fork.transform.Find("Gabel/Schwingen").GetComponent<Image>();
        // Press on the fork's stand and nudge it, so the next drag measures one fast stroke.
        Host.PointerDown(fork, P(-180, -250));
        Host.Drag(fork, P(-170, -250));
        Frames(1);
        Host.Drag(fork, P(705, 90)); // one fast stroke onto the pad at (600, 150)
        Frames(1);
        // The strike lights the glow and plays the strike sound but does not play a note yet.
        Assert.Equal(1f, glow.color.a);
        Assert.True(Sounding("Stimmgabel_Anschlag"));
        Assert.False(gm.GameStarted);

        // Setting the fork down plays its note and starts the game. The glow goes out and the
        // trembling image shows.
        Host.PointerUp(fork, P(705, 90));
        Frames(1);
        Assert.True(gm.GameStarted);
        Assert.True(Sounding("Stimmgabel_e"));
        Assert.Equal(0f, glow.color.a);
        Assert.Equal(1f, fork.transform.Find("Zittern").GetComponent<Image>().color.a);
    }

    [Fact]
    public void Fork_SlowDragDoesNotStrike_ArrowsGuideTheStroke_SetDownCountsOnce()
    {
        Play(I.Stimmgabel, R.Akustik);
        var fork = Go("Stimmgabel_h"); // stands at (300, -250)
        Host.PointerDown(fork, P(300, -250));
        Frames(1);
        // Picking up the fork shows the arrow to the pad. The set-down arrow sits at the fork's
        // stand, x 300.
        Assert.Equal(1f, ArrowImage("PfeilZumKlotz").color.a);
        Assert.Equal(300f, Go("PfeilZuruecklegen").transform.position.x);
        // The same path in 60 small steps is too slow to count as a strike, so setting it down
        // plays nothing.
        for (int k = 1; k <= 60; k++)
        {
            Host.Drag(fork, Vector2.Lerp(P(300, -250), P(705, 90), k / 60f));
            Frames(1);
        }
        Host.PointerUp(fork, P(705, 90));
        Assert.False(gm.GameStarted);

        // After a fast stroke the pad arrow hides and the set-down arrow shows.
        Host.PointerDown(fork, P(300, -250));
        Host.Drag(fork, P(310, -250));
        Frames(1);
        Host.Drag(fork, P(705, 90));
        Frames(2);
        Assert.Equal(0f, ArrowImage("PfeilZumKlotz").color.a);
        Assert.Equal(1f, ArrowImage("PfeilZuruecklegen").color.a);
        // One set-down sounds the note once and counts no miss.
        Host.PointerUp(fork, P(705, 90));
        Frames(1);
        Assert.Equal(0f, ArrowImage("PfeilZuruecklegen").color.a);
        Assert.True(gm.GameStarted);
        Assert.DoesNotContain("no", Papagei.TriggerLog); // one set-down is one note
    }

    [Fact]
    public void Glass_PressAndRub_PlaysItsNote_OrbitAndVolumeFollowTheMotion()
    {
        Play(I.Glaeser, R.Akustik);
        var glas = Go("Glaeser_g"); // at (60, -150)
        // A press with a small drag on a glass starts the game, loops its note and lights its
        // sprite.
        Host.PointerDown(glas, P(60, -150));
        Host.Drag(glas, P(62, -150));
        Assert.True(gm.GameStarted);
        Assert.True(Sounding("Glas_g_Schleife"));
        Assert.Equal("Glaeser_g_leuchtend", glas.GetComponent<Image>().sprite.name);
        var loop = UnityEngine.Object.FindObjectsOfType<AudioSource>().First(s => s.clip != null && s.clip.name == "Glas_g_Schleife");
        var orbit = Go("Funkenbahn").transform;

        Frames(20); // held still: the rub is measured from the press, 2 units away
        // Held still, the volume falls from between 0.2 and 0.5 to below 0.1, and the orbit barely
        // moves.
        Assert.InRange(loop.volume, 0.2f, 0.5f);
        Frames(100);
        Assert.True(loop.volume < 0.1f);
        var p = orbit.position;
        Frames(1);
        Assert.True((orbit.position - p).magnitude < 1);

        // The pointer jumps one radian per frame around a 40-unit circle about the glass. The
        // volume rises above 0.5 and the orbit moves more than 10 units a frame.
        for (int k = 0; k < 20; k++)
        {
            Host.Drag(glas, P(60 + 40 * Mathf.Cos(k), -150 + 40 * Mathf.Sin(k)));
            Frames(1);
        }
        Assert.True(loop.volume > 0.5f);
        p = orbit.position;
        Frames(1);
        Assert.True((orbit.position - p).magnitude > 10);
        // The orbit stays within 70 units of the glass's x of 60, that is from -10 to 130.
        Assert.InRange(orbit.position.x, -10.1f, 130.1f);

        // Release stops the loop, restores the sprite and stops the orbit particles.
        Host.PointerUp(glas, P(60, -150));
        Assert.False(Sounding("Glas_g_Schleife"));
        Assert.Equal("Glaeser_g", glas.GetComponent<Image>().sprite.name);
        Assert.False(orbit.GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void Glass_PressWithoutRubbing_SparklesAroundItForTwoAndAHalfSeconds()
    {
        Play(I.Glaeser, R.Akustik);
        // A press without rubbing does not start the game but plays the hint sparkles.
        Tap("Glaeser_c");
        var sparkles = Get<ParticleSystem>("Funkenhinweis");
        Assert.False(gm.GameStarted);
        Assert.True(sparkles.isPlaying);
        // The two waits fall on either side of the point where the sparkles stop.
        Frames(145);
        Assert.True(sparkles.isPlaying);
        Frames(10);
        Assert.False(sparkles.isPlaying);
    }

    [Fact]
    public void Ukulele_TapOrSwipePlaysAString_AtMostOnceASecond()
    {
        Play(I.Ukulele);
        Frames(60);
        Tap("Ukulele_c"); // release and click both fire: one play
        Assert.True(gm.GameStarted);
        Assert.Equal(1, Count(Get<Animator>("Ukulele_c"), "play"));

        var d = Go("Ukulele_d");
        var e = Go("Ukulele_e");
        // A swipe that starts on d and passes over e plays each string once.
        Host.PointerDown(d, P(-300, 0));
        Host.PointerExit(d, P(-240, 0));
        Host.PointerEnter(e, P(-180, 0));
        Host.PointerExit(e, P(-120, 0));
        Host.PointerUp(d, P(-120, 0));
        Assert.Equal(1, Count(d.GetComponent<Animator>(), "play"));
        Assert.Equal(1, Count(e.GetComponent<Animator>(), "play"));
        Host.PointerExit(Go("Ukulele_f"), P(0, 0)); // no button held: passing over is not a swipe
        Assert.Empty(Get<Animator>("Ukulele_f").TriggerLog);

        // A tap 30 frames after the last play of c is ignored. Another tap after 31 more frames
        // plays c again.
        Frames(30);
        Tap("Ukulele_c");
        Assert.Equal(1, Count(Get<Animator>("Ukulele_c"), "play"));
        Frames(31);
        Tap("Ukulele_c");
        Assert.Equal(2, Count(Get<Animator>("Ukulele_c"), "play"));
    }

    [Fact]
    public void SmallParts_OrbitTracesAnEllipse_MirrorCopiesTheMallet_TutorialArrowBobsAtPickUp()
    {
        Play(I.Glaeser, R.Akustik);
        Tap("Glaeser_c"); // at (-420, -150); the sparkles orbit 70 wide and 35 high
        var orbit = Go("Funkenhinweis").transform;
        // Each frame the orbit moves and stays on the ellipse ((x+420)/70)² + ((y+150)/35)² = 1.
        for (int k = 0; k < 30; k++)
        {
            var p = orbit.position;
            Frames(1);
            Assert.NotEqual(p, orbit.position);
            float x = (orbit.position.x + 420) / 70, y = (orbit.position.y + 150) / 35;
            Assert.Equal(1f, x * x + y * y, 3);
        }
        // At 9 rad/s, 0.9 rad a frame for 45 s: past 360 rad the turn stays the same each frame.
        float last = Mathf.Atan2((orbit.position.y + 150) / 35, (orbit.position.x + 420) / 70);
        for (int k = 0; k < 450; k++)
        {
            Frames(1, 0.1f);
            float now = Mathf.Atan2((orbit.position.y + 150) / 35, (orbit.position.x + 420) / 70);
            // Mathf.Repeat maps the angle step into [0, 2π), so steps that wrap past ±π still read
            // as 0.9.
            Assert.Equal(0.9f, Mathf.Repeat(now - last, 2 * Mathf.PI), 2);
            last = now;
        }

        Play(I.Xylophon, R.Schlaginstrumente);
        var mallet = Go("Schlaegel");
        var pfeil = ArrowImage("PfeilSchlagen");
        Assert.Equal(0f, pfeil.color.a);
        // Pressing at (200,300) puts the head 100 below, at (200,200). The gloss copy follows to
        // the same position.
        Host.PointerDown(mallet, P(200, 300));
        Frames(1);
        Assert.Equal(mallet.transform.position, Go("SchlaegelGlanz").transform.position);
        Assert.True((mallet.transform.position - new Vector3(200, 200, 0)).magnitude < 0.01f);
        Assert.Equal(1f, pfeil.color.a); // shown at the first pick-up
        // The bob reaches more than 35 units to the right and rests at x 0.
        float lo = 0, hi = 0;
        for (int k = 0; k < 40; k++)
        {
            Frames(1);
            lo = Math.Min(lo, pfeil.transform.localPosition.x);
            hi = Math.Max(hi, pfeil.transform.localPosition.x);
        }
        Assert.True(hi > 35 && lo == 0);
    }
}
