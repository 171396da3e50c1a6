/*
 * Tests for the Zuordnen matching game. Each test starts a round for one room and difficulty
 * through Play, which caches the draggable card and the score text. It then drives pointer, click
 * and key events through Host and advances frames, asserting on score, sounds, particle systems,
 * animator triggers, the timer slider and popups. Drop, DropOn and DropRight build on one another,
 * and Deal repeats DropRight. Play must run before any helper that reads card or score.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using R = CylevexGameManager.CylevexRaeume;
using S = CylevexGameManager.CylevexSchwierigkeit;

public class ZuordnenTests : GameTest
{
    /// <summary>
    /// Set by Play. The same card object stays in use while only its sprite and definition change,
    /// so a test can keep using it after drops.
    /// </summary>
    KarteDragSource card;
    TMP_Text score;

    /// <summary>
    /// Difficulty defaults to Einfach; Endlos and Fortgeschritten tests pass it explicitly.
    /// </summary>
    void Play(R raum, S schwierigkeit = S.Einfach)
    {
        StartGame("ZUORDNEN", raum, CylevexGameManager.CylevexSpiele.Zuordnen, schwierigkeit);
        card = Find<KarteDragSource>();
        score = Obj("Punkte").GetComponent<TMP_Text>();
    }

    static GameObject Obj(string name) => GameObject.Find(name);
    static Vector2 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
    /// <summary>
    /// Obj returns null for a missing or inactive object, so this throws rather than returning
    /// false in that case.
    /// </summary>
    static bool Playing(string name) => Obj(name).GetComponent<ParticleSystem>().isPlaying;
    /// <summary>
    /// Yields the first AudioSource currently playing a clip with that name, or null when none is.
    /// Assert.Null on it therefore means the clip is not playing anywhere.
    /// </summary>
    static AudioSource Sound(string clip) => Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip.name == clip);
    /// <summary>
    /// The last trigger the monkey's animator received, as recorded in its TriggerLog. Last throws
    /// if nothing was triggered yet.
    /// </summary>
    static string Monkey => Obj("Affe").GetComponent<Animator>().TriggerLog.Last();
    string CardSprite => card.currentSprite.name;
    /// <summary>
    /// Reads the card's non-public "definition" field, the instrument the current card belongs to.
    /// </summary>
    ZuordnenInstrumentDefinition CardDef => Host.GetField<ZuordnenInstrumentDefinition>(card, "definition");
    /// <summary>
    /// Target(true) is the first target whose definition equals the card's; Target(false) is the
    /// first one whose definition differs.
    /// </summary>
    InstrumentDragTarget Target(bool right) => Object.FindObjectsOfType<InstrumentDragTarget>().First(t => (t.instrumentDefinition == CardDef) == right);

    /// <summary>Presses on the card, drags it to the world point, holds a frame, releases.</summary>
    void Drop(Vector3 world)
    {
        // Presses where the card is now, so repeated drops still work after the card snaps back
        // home.
        var c = card.gameObject;
        Host.PointerDown(c, OnScreen(c.transform.position));
        Host.Drag(c, OnScreen(world));
        // The frame between drag and release lets hover feedback, such as the highlighted
        // instrument sprite, appear before the drop.
        Frames(1);
        Host.PointerUp(c, OnScreen(world));
        // This second frame lets the drop's scoring and the dealing of the next card take effect
        // before callers assert.
        Frames(1);
    }

    void DropOn(InstrumentDragTarget target) => Drop(target.transform.position);
    void DropRight() => DropOn(Target(true));

    /// <summary>Drops n cards on their instruments; each next card as "instrument/picture/title".</summary>
    List<string> Deal(int n)
    {
        // Each entry describes the card dealt after a drop, not the one dropped. A card with no
        // title text yields a trailing slash, e.g. "Gitarre/Klangbeispiel/".
        var cards = new List<string>();
        for (int i = 0; i < n; i++)
        {
            DropRight();
            cards.Add(CardDef.name + "/" + CardSprite + "/" + Obj("Titel").GetComponent<TMP_Text>().text);
        }
        return cards;
    }

    [Fact]
    public void RightCardScoresFiveWithPointsPopupAndNextCard()
    {
        Play(R.Saiteninstrumente);
        Assert.NotNull(Popup("Tutorial1"));
        Assert.Equal("Anleitung Gitarre", CardSprite);
        Assert.Equal("Gitarre", Obj("Titel").GetComponent<TMP_Text>().text);
        var home = card.transform.position;
        var gitarre = Obj("Gitarre");
        var at = OnScreen(gitarre.transform.position);
        Host.PointerDown(card.gameObject, OnScreen(home));
        Host.Drag(card.gameObject, at);
        Frames(1);
        // The highlight is checked after the frame but before the pointer is released, while the
        // card still hovers over the guitar.
        Assert.Equal("Gitarre hervorgehoben", gitarre.GetComponent<Image>().sprite.name);
        Host.PointerUp(card.gameObject, at);
        Frames(1);

        Assert.Equal("5", score.text);
        Assert.Equal("+5", Find<PunktzahlTextAnimation>().GetComponentInChildren<TMP_Text>().text);
        Assert.NotNull(Sound("Gitarre richtig"));
        Assert.True(Playing("Konfetti"));
        // Only x and y are compared because of the Vector2 casts, so the confetti may sit at a
        // different depth.
        Assert.True((Vector2)gitarre.transform.position == (Vector2)Obj("Konfetti").transform.position);
        Assert.Equal(home, card.transform.position);
        Assert.NotEqual("Anleitung Gitarre", CardSprite);
        Assert.Equal("richtig", Monkey);
        Assert.Equal("Gitarre Ziel", gitarre.GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void MissRaisesDustAndMonkeyAndTheNextHitScoresTwo()
    {
        Play(R.Saiteninstrumente);
        var home = card.transform.position;
        // This point is not on any target. The card returns home without dust, so a drop that
        // misses every target is not counted as a miss.
        Drop(new Vector3(-2.5f, -1.5f));
        Assert.Equal(home, card.transform.position);
        Assert.False(Playing("Staub"));

        DropOn(Target(false));
        Assert.True(Playing("Staub"));
        Assert.Equal("falsch", Monkey);
        Assert.NotNull(Sound("Fehler"));
        // After a miss, the same card stays in play and the score is unchanged.
        Assert.Equal("Anleitung Gitarre", CardSprite);
        Assert.Equal("0", score.text);

        // The first hit after a miss scores 2, and the following hit is back to 5: 0 + 2 = 2, then
        // 2 + 5 = 7.
        DropRight();
        Assert.Equal("2", score.text);
        Assert.Equal("+2", Find<PunktzahlTextAnimation>().GetComponentInChildren<TMP_Text>().text);
        DropRight();
        Assert.Equal("7", score.text);
    }

    [Fact]
    public void SoundExampleCardLoopsItsSoundUntilPlaced()
    {
        Play(R.Blasinstrumente);
        Assert.Equal("Klangbeispiel", CardSprite);
        Assert.True(Playing("Noten"));
        // It starts after a second (real time: the pool awaits Task.Delay).
        WaitUntil(() => Sound("Blockflöte Klang") != null);
        Assert.True(Sound("Blockflöte Klang").loop);

        DropRight();
        // Placing the card stops the looping sample.
        Assert.Null(Sound("Blockflöte Klang"));
    }

    [Fact]
    public void RoundRunsNinetySecondsFromTheFirstDragWithWarningAtTheEnd()
    {
        Play(R.Saiteninstrumente);
        var slider = Find<Slider>();
        var background = Obj("Hintergrund").GetComponent<Image>();
        Assert.Equal(0.15f, background.color.r, 3);
        // Ten simulated seconds before any card is dragged leave the slider full, so the countdown
        // has not started yet.
        Frames(10, 1f);
        Assert.Equal(1f, slider.value);

        DropRight();
        Frames(79, 1f);
        Assert.Equal(0.85f, background.color.r, 3);
        // After 79 of 90 seconds, (90 − 79) / 90 ≈ 0.122 of the bar remains.
        Assert.InRange(slider.value, 0.11f, 0.13f);
        Assert.Null(Sound("Zeit läuft ab"));
        Assert.Equal(Vector3.one, slider.transform.localScale);

        // Two more seconds put the round at 81 s, 9 s left. By then the looping warning, the
        // enlarged slider and the reddened fill must all be active.
        Frames(2, 1f);
        Assert.True(Sound("Zeit läuft ab").loop);
        Assert.True(slider.transform.localScale.x > 1f);
        Assert.True(Obj("Fuellung").GetComponent<Image>().color.r > 0.5f);

        // This reaches 91 s, past the limit. The single 5-point hit must then be stored as the
        // Einfach highscore.
        Frames(10, 1f);
        Assert.NotNull(Popup("CylevexGameFinished"));
        Assert.False(card.gameObject.activeSelf);
        Assert.Equal(5, CylevexGameManager.CylevexScores.GetHighscore(R.Saiteninstrumente, CylevexGameManager.CylevexSpiele.Zuordnen, S.Einfach));
    }

    [Fact]
    public void EndlosHasNoTimer()
    {
        Play(R.Saiteninstrumente, S.Endlos);
        // In Endlos there is no "Zeit" object, and 100 seconds pass without the finish popup.
        Assert.Null(Obj("Zeit"));
        DropRight();
        Frames(100, 1f);
        Assert.Null(Popup("CylevexGameFinished"));
        Assert.True(card.gameObject.activeInHierarchy);
    }

    [Fact]
    public void EndButtonEndsTheGame()
    {
        Play(R.Saiteninstrumente);
        DropRight();
        Host.Click(Obj("Beenden"));
        Frames(1);
        Assert.NotNull(Popup("CylevexGameFinished"));
        Assert.False(card.gameObject.activeSelf);
        // Ending the game also removes the "Hand mit Karte" object.
        Assert.Null(Obj("Hand mit Karte"));
        Assert.Equal(5, CylevexGameManager.CylevexScores.GetHighscore(R.Saiteninstrumente, CylevexGameManager.CylevexSpiele.Zuordnen, S.Einfach));
    }

    [Fact]
    public void BackKeyEndsTheGame()
    {
        Play(R.Saiteninstrumente);
        // The first Escape only closes the Tutorial1 popup and leaves the card active. The second
        // Escape ends the round.
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.Null(Popup("Tutorial1"));
        Assert.True(card.gameObject.activeSelf);
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.NotNull(Popup("CylevexGameFinished"));
        Assert.False(card.gameObject.activeSelf);
    }

    [Fact]
    public void AkustikHelpPausesTheRound()
    {
        Play(R.Akustik);
        Assert.Equal("Klangbeispiel Akustik", CardSprite);
        Assert.True(Playing("Sterne"));
        Assert.False(Playing("Noten"));
        var slider = Find<Slider>();
        // A drop on the wrong target also starts the countdown, which the later comparison of
        // slider values relies on.
        DropOn(Target(false));

        Host.Click(Obj("Hilfe Akustik"));
        Frames(1);
        var help = Popup("ZuordnenHilfeAkustik");
        float left = slider.value;
        Frames(10, 1f);
        // While the help popup is open, ten simulated seconds do not move the slider.
        Assert.Equal(left, slider.value);

        Host.Click(help.transform.Find("Schliessen").gameObject);
        Frames(5, 1f);
        Assert.Null(Popup("ZuordnenHilfeAkustik"));
        // Five seconds after closing the help take about 5 / 90 ≈ 0.056 off the bar, which is more
        // than the 0.05 asserted.
        Assert.True(slider.value < left - 0.05f);
    }

    [Fact]
    public void PointsPopupRisesFadesAndReturnsToThePool()
    {
        Play(R.Saiteninstrumente);
        DropRight();
        var points = Find<PunktzahlTextAnimation>();
        var group = points.GetComponent<CanvasGroup>();
        var pos = points.transform.localPosition;
        Assert.Equal(-90f, pos.z);
        Assert.Equal(0.6f, points.GetComponentInChildren<TMP_Text>().color.b, 3);

        // After 29 frames the popup is about half faded and has risen about half a unit. It is
        // inactive by frame 60.
        Frames(29);
        Assert.InRange(group.alpha, 0.45f, 0.55f);
        Assert.InRange(points.transform.localPosition.y - pos.y, 0.45f, 0.55f);
        Frames(31);
        Assert.False(points.gameObject.activeSelf);

        DropRight();
        // The next hit reuses the same popup instance, with its alpha restored.
        Assert.Same(points, Find<PunktzahlTextAnimation>());
        Assert.True(group.alpha > 0.95f);
        Assert.Equal(2, Obj("Punkteanzeigen").transform.childCount);
    }

    [Fact]
    public void CartoonEffectsStopGoAndCircle()
    {
        Play(R.Saiteninstrumente);
        var effekt = Obj("Willkommensfunkeln");
        var translate = effekt.GetComponent<CFX_Demo_Translate>();
        Assert.True(Playing("Funken"));
        var note = Obj("Schwebende Note").transform;
        var center = Obj("Drehpunkt").transform.position;
        var start = note.position;

        // After 8 × 0.3 = 2.4 s the welcome sparkle still plays. At 2.7 s it has stopped and its
        // translate component is off. At 3.0 s it is destroyed.
        Frames(8, 0.3f);
        Assert.True(Playing("Willkommensfunkeln"));
        Assert.True(translate.enabled);
        Frames(1, 0.3f);
        Assert.False(Playing("Willkommensfunkeln"));
        Assert.False(translate.enabled);
        Frames(1, 0.3f);
        // The comparison uses Unity's overloaded ==, which treats a destroyed object as null.
        // Assert.Null would check the C# reference instead.
        Assert.True(effekt == null);
        Assert.NotNull(Obj("Effekte"));
        Frames(1);
        Assert.Null(Obj("Effekte"));
        Assert.NotEqual(start, note.position);
        // The floating note has moved but stays on a circle of radius 2 around "Drehpunkt".
        Assert.Equal(2f, Vector3.Distance(center, note.position), 3);

        var glitzer = Obj("Startglitzer");
        Assert.True(Playing("Startglitzer"));
        DropRight();
        Frames(2, 0.3f);
        // The start glitter is deactivated within 0.6 s after the first hit.
        Assert.False(glitzer.activeSelf);
    }

    [Fact]
    public void EinfachDealsPicturesSoundsAndNamesOfTheBasicInstruments()
    {
        Play(R.Saiteninstrumente);
        Assert.Null(Obj("Geige"));
        // There are two instruments with four cards each. Only the name card carries a title, and
        // that title is the instrument's name. Both sides are sorted, so dealing order does not
        // matter.
        var expected = new[] { "Gitarre", "Harfe" }.SelectMany(n => new[] { n + "/" + n + "/", n + "/" + n + " gespielt/", n + "/Klangbeispiel/", n + "/Instrumentname/" + n });
        Assert.Equal(expected.OrderBy(c => c), Deal(8).OrderBy(c => c));
        // Eight hits without a miss give 8 × 5 = 40.
        Assert.Equal("40", score.text);
    }

    [Fact]
    public void FortgeschrittenDealsAllInstrumentsWithoutNames()
    {
        Play(R.Saiteninstrumente, S.Fortgeschritten);
        // There are three instruments with three cards each and no name cards, so every title is
        // empty.
        var expected = new[] { "Gitarre", "Harfe", "Geige" }.SelectMany(n => new[] { n + "/" + n + "/", n + "/" + n + " gespielt/", n + "/Klangbeispiel/" });
        Assert.Equal(expected.OrderBy(c => c), Deal(9).OrderBy(c => c));
    }

    [Fact]
    public void ViolinAlsoTakesOnlyTheGuitarsPluckingPicture()
    {
        Play(R.Saiteninstrumente, S.Fortgeschritten);
        var geige = Obj("Geige").GetComponent<InstrumentDragTarget>();
        // The violin rejects the first card and raises dust.
        DropOn(geige);
        Assert.True(Playing("Staub"));
        // Hits continue until the guitar's plucking picture is dealt. The cap of ten drops keeps
        // the loop finite.
        for (int i = 0; i < 10 && CardSprite != "Gitarre gespielt"; i++) DropRight();
        int before = int.Parse(score.text);
        DropOn(geige);
        // Dropping that picture on the violin counts as a full 5-point hit.
        Assert.Equal(before + 5, int.Parse(score.text));
    }

    [Fact]
    public void RoomShowsOnlyItsInstrumentsInViewAndRefitsOnResize()
    {
        Play(R.Schlaginstrumente, S.Fortgeschritten);
        // Only this room's three instruments exist, in this order.
        Assert.Equal(new[] { "Trommel", "Xylophon", "Pauke" }, Object.FindObjectsOfType<InstrumentDragTarget>().Select(t => t.name));
        Assert.Equal("Trommel", CardSprite);
        Assert.Null(Obj("Hilfe Akustik"));
        var zoomer = Find<WorldSpaceCameraZoomer>();
        Assert.True(zoomer.CheckIfAllInBounds());
        float size = Camera.main.orthographicSize;
        // Widening the screen must enlarge the orthographic size one frame later, while keeping
        // every target in view.
        Screen.width = 1440;
        Frames(1);
        Assert.True(Camera.main.orthographicSize > size);
        Assert.True(zoomer.CheckIfAllInBounds());
    }

    [Fact]
    public void OutsideViewHasNoCards()
    {
        Play(R.Aussenansicht);
        // With no targets and no card sprite, a drop must neither score nor leave an exception in
        // Host.LastException.
        Assert.Empty(Object.FindObjectsOfType<InstrumentDragTarget>());
        Assert.Null(card.currentSprite);
        Drop(Vector3.zero);
        Assert.Equal("0", score.text);
        Assert.Null(Host.LastException);
    }
}
