/*
 * Drives the puzzle minigame through simulated pointer, key and frame input, and checks its
 * scoring, joining, tools and end of game. Play starts a game for a room and difficulty and keeps
 * its win controller, which the tests read scores from after later calls. The lookup helpers find
 * pieces and their named children, read private fields through Host, and turn world points into
 * screen points, so every move is written in world space. Move, Put, TakeScrew, Turn, Rotate and
 * Bore send pointer events in the order the game's drag handling needs, and they advance frames
 * wherever triggers or popups must react before the next step.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using R = CylevexGameManager.CylevexRaeume;
using S = CylevexGameManager.CylevexSchwierigkeit;

public class PuzzleTests : GameTest
{
    /// <summary>
    /// Set again by every Play call, so a test that starts a second game reads the new game's
    /// controller through it.
    /// </summary>
    PuzzleWinController win;

    void Play(R raum, S schwierigkeit = S.Einfach, bool tutorial = false)
    {
        StartGame("PUZZLE", raum, CylevexGameManager.CylevexSpiele.Puzzle, schwierigkeit, tutorial);
        // Looked up only after StartGame, so it belongs to the scene just loaded rather than to
        // one from an earlier game.
        win = Find<PuzzleWinController>();
    }

    /// <summary>
    /// The helpers take world points, while the pointer calls on Host expect screen coordinates.
    /// </summary>
    static Vector2 OnScreen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
    /// <summary>
    /// Takes the first piece whose name field matches and throws when none matches. With duplicate
    /// names, such as the two screws, it returns whichever copy the search finds first.
    /// </summary>
    static PuzzlePiece Piece(string name) => Object.FindObjectsOfType<PuzzlePiece>().First(p => p.m_PuzzlePieceName == name);
    /// <summary>
    /// The child is found by its path below the piece, so renaming a child in the scene makes this
    /// lookup fail.
    /// </summary>
    static T Part<T>(string piece, string name) where T : Component => Piece(piece).transform.Find(name).GetComponent<T>();
    static StageAnchor Anchor(string piece, string name) => Part<StageAnchor>(piece, name);
    /// <summary>
    /// Reads the initializer's private list of screw bowls. Index 0 holds the screws and index 1
    /// the pegs in the string-instrument set.
    /// </summary>
    static ScrewPickupUI Bowl(int i) => Host.GetField<System.Collections.Generic.List<ScrewPickupUI>>(Find<PuzzleInitializer>(), "m_ScrewPickupUIs")[i];
    static string Count(int bowl) => Host.GetField<TextMeshProUGUI>(Bowl(bowl), "m_CountText").text;
    static bool Sound(string clip) => Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == clip);
    static bool Particles(ParticleEffectPool pool) => pool.GetComponentsInChildren<ParticleSystem>().Any(p => p.isPlaying);
    static ReferenceHolder Refs => ReferenceHolder.Instance;
    /// <summary>
    /// Joins the sorted piece names with commas and adds "+Kleber" while a Glue object exists, so
    /// one string describes the loaded set, e.g. "Fuss,Kopfstueck+Kleber".
    /// </summary>
    static string Pieces => string.Join(",", Object.FindObjectsOfType<PuzzlePiece>().Select(p => p.m_PuzzlePieceName).OrderBy(n => n)) + (Find<Glue>() ? "+Kleber" : "");
    /// <summary>
    /// The floating score labels are sorted ordinally, so "+10" comes before "-5" because '+' sorts
    /// below '-'. This keeps the expected strings independent of the order in which labels were
    /// spawned.
    /// </summary>
    static string Points => string.Join(",", Object.FindObjectsOfType<PunktzahlTextAnimation>().Select(p => p.GetComponentInChildren<TextMeshProUGUI>().text).OrderBy(t => t, System.StringComparer.Ordinal));

    /// <summary>Presses at from, drags to to, holds a frame (so triggers meet), optionally releases.</summary>
    static void Move(GameObject go, Vector3 from, Vector3 to, bool release = true)
    {
        Host.PointerDown(go, OnScreen(from));
        // The first drag starts at the press point, so the drag begins exactly where the pointer
        // went down before it jumps to the target.
        Host.Drag(go, OnScreen(from));
        Host.Drag(go, OnScreen(to));
        // Waiting one frame between the drag and the release lets overlapping triggers register,
        // and the drop result depends on them.
        Frames(1);
        if (release) Host.PointerUp(go, OnScreen(to));
    }

    /// <summary>Grabs the piece near its pivot and drags so that the pivot lands on target.</summary>
    static void Put(PuzzlePiece piece, Vector3 target, bool release = true)
    {
        // The grab point is (0.2, 0.1) in the piece's local space, just beside its pivot.
        var grab = piece.transform.TransformPoint(new Vector3(0.2f, 0.1f));
        // Shifts the target by the grab offset so the pivot, not the grab point, lands on it.
        // Example: a piece at (2,0) is grabbed at (2.2,0.1); for target (5,1) the pointer goes to
        // (5.2,1.1), which moves the piece by (3,1) and puts its pivot on (5,1).
        var to = target + grab - piece.transform.position;
        // Keeps the drop point on the z = 0 plane before it is converted to the screen.
        to.z = 0;
        Move(piece.gameObject, grab, to, release);
    }

    /// <summary>
    /// Drops the named piece so that its pivot sits on the named anchor of another piece.
    /// </summary>
    static void Put(string piece, string targetPiece, string anchor) => Put(Piece(piece), Anchor(targetPiece, anchor).transform.position);

    /// <summary>Takes a screw from the bowl and lets it go over the world point.</summary>
    static void TakeScrew(int bowl, Vector3 at)
    {
        var b = Bowl(bowl).gameObject;
        // Press and release both go to the bowl at the target point. The frame after each one
        // gives the game time to spawn the screw and open any minigame.
        Host.PointerDown(b, OnScreen(at));
        Frames(1);
        Host.PointerUp(b, OnScreen(at));
        Frames(1);
    }

    /// <summary>Turns the minigame by quarter turns around the screen centre (negative = clockwise) and lets go.</summary>
    static void Turn(int quarters)
    {
        var go = Popup("ScrewingMinigame").GetComponentInChildren<ScrewPopupInteraction>().gameObject;
        // The pointer walks points 300 px from the screen centre: at(0) is (1260,540) and at(1) is
        // (960,840). A negative count steps through -90°, -180° and so on, which is clockwise.
        var centre = new Vector2(960, 540);
        Vector2 at(int i) => centre + 300 * new Vector2(Mathf.Cos(i * Mathf.PI / 2), Mathf.Sin(i * Mathf.PI / 2));
        Host.PointerDown(go, at(0));
        // One frame per quarter lets the minigame sample every step of the turn. Turn(-8) thus
        // passes eight points, two full clockwise turns, and ends at at(-8), the same point as
        // at(0).
        for (int i = 1; i <= Mathf.Abs(quarters); i++) { Host.SetPointer(at(i * System.Math.Sign(quarters))); Frames(1); }
        Host.PointerUp(go, at(quarters));
        Frames(1);
    }

    [Fact]
    public void RoomAndDifficultyPickTheSetWithScrewsAnchorsAndCamera()
    {
        // The string-instrument room at Einfach loads neck, head, body, peg and two screws.
        Play(R.Saiteninstrumente);
        Assert.Equal("Hals,Kopf,Korpus,Schraube,Schraube,Wirbel", Pieces);
        // Bowl 0 starts with two screws and bowl 1 with one peg, and each bowl shows only its
        // matching image.
        Assert.Equal(("2", "1"), (Count(0), Count(1)));
        Assert.True(Bowl(0).transform.Find("Schrauben").gameObject.activeSelf && Bowl(1).transform.Find("Wirbel").gameObject.activeSelf);
        // The neck's foot anchor expects the body's neck anchor. That pairing decides whether a
        // drop scores as a join.
        Assert.Same(Anchor("Korpus", "Halsanker"), Anchor("Hals", "Halsfuss").expectedAnchor);
        // The peg hole accepts only screw type 2, which is what the peg bowl supplies in the screw
        // test below.
        Assert.Equal(2, Anchor("Korpus", "Wirbelloch").expectedScrewType);
        // The zoomer has fitted every piece into view, and the camera is zoomed in below an
        // orthographic size of 5.
        Assert.True(Find<WorldSpaceCameraZoomer>().CheckIfAllInBounds());
        Assert.True(Camera.main.orthographicSize < 5);
        Assert.NotNull(Popup("Tutorial2"));

        // Each tuple restarts a game. The summary records the pieces, whether the help button
        // exists, whether the background image is enabled and whether the side tiles exist, so a
        // single assert compares four setups.
        var seen = new[] { (R.Blasinstrumente, S.Einfach, false), (R.Akustik, S.Einfach, false), (R.Akustik, S.Endlos, false), (R.Akustik, S.Einfach, true) }
            .Select(g => { Play(g.Item1, g.Item2, g.Item3); return Pieces + (GameObject.Find("Hilfe") ? " Hilfe" : "") + (GameObject.Find("Hintergrund").GetComponent<Image>().enabled ? " Bild" : "") + (GameObject.Find("Kachel links") ? " Kacheln" : ""); });
        // The expected strings follow the tuple order. Akustik at Endlos loads the
        // string-instrument set, and the tutorial loads the rattle set with tiles but no help
        // button.
        Assert.Equal(new[] { "Fuss,Kopfstueck+Kleber Hilfe Kacheln", "Deckel,Rahmen Hilfe Bild", "Hals,Kopf,Korpus,Schraube,Schraube,Wirbel Hilfe Bild", "Griff,Rassel,Schraube Kacheln" }, seen);
    }

    [Fact]
    public void JoiningScoresWrongAnchorsCostAndJoinedPiecesFollowTheirRoot()
    {
        Play(R.Saiteninstrumente);
        // The neck is held over the body's head anchor, the wrong one. While it is held, the name
        // label shows the piece name.
        Put(Piece("Hals"), Anchor("Korpus", "Kopfanker").transform.position, release: false);
        Assert.True(Refs.m_InstrumentennameParent.activeSelf);
        Assert.Equal("Hals", Refs.m_InstrumentenNameText.text);
        // Releases at the last pointer position, which Move left over the wrong anchor.
        Host.PointerUp(Piece("Hals").gameObject, Input.mousePosition);
        Assert.False(Refs.m_InstrumentennameParent.activeSelf);
        // A wrong anchor costs 5 points, and the score goes below zero.
        Assert.Equal((-5, "-5"), (win.score, Points));
        Assert.True(Particles(Refs.placementParticleIncorrect));
        Assert.Null(Piece("Hals").attachedTo);

        // Joining on the right anchor adds 10, so -5 becomes 5, and both floating labels are still
        // present.
        Put("Hals", "Korpus", "Halsanker");
        Assert.Equal((5, "+10,-5"), (win.score, Points));
        Assert.True(Piece("Hals").isDone);
        // Completing the neck reveals the strings on the body.
        Assert.True(Part<Transform>("Korpus", "Saiten").gameObject.activeSelf);

        var body = Piece("Korpus");
        // Grabs the body away from its pivot and lifts it one unit. The test expects the body to
        // end at y 1, so it starts at y 0.
        var grab = body.transform.position + new Vector3(0.5f, 0.5f);
        Move(body.gameObject, grab, grab + Vector3.up);
        // The joined neck follows its root and stays exactly on the anchor.
        Assert.Equal(Anchor("Korpus", "Halsanker").transform.position, Piece("Hals").transform.position);
        Assert.Equal(1f, body.transform.position.y, 3);
        Assert.True(Particles(Refs.placementParticleCorrect));
    }

    /// <summary>Drags the piece in rotation mode: pressed near its pivot on the piece, then to the given angle around the pivot.</summary>
    static void Rotate(PuzzlePiece piece, float degrees)
    {
        // Rotation is driven by dragging around the pivot anchor, not the transform's origin.
        var pivot = piece.pivotAnchor.transform.position;
        var a = degrees * Mathf.Deg2Rad;
        // Presses one unit right of the origin in local space, then drags to 1.5 units from the
        // pivot at the requested angle.
        Move(piece.gameObject, piece.transform.TransformPoint(new Vector3(1, 0)), pivot + 1.5f * new Vector3(Mathf.Cos(a), Mathf.Sin(a)));
    }

    [Fact]
    public void APieceJoinedByItsPivotMustBeTurnedIntoPlace()
    {
        Play(R.Saiteninstrumente);
        var head = Piece("Kopf");
        // Joining the head by its pivot scores 10 at once, but the head is not done yet. It must
        // still be turned, and movement of other pieces is blocked until then.
        Put("Kopf", "Korpus", "Kopfanker");
        Assert.Equal(10, win.score);
        Assert.False(head.isDone);
        Assert.True(PuzzlePiece.movementBlocked);
        var neck = Piece("Hals").transform.position;
        // While movement is blocked, the drop is ignored and the neck stays where it was.
        Put(Piece("Hals"), Anchor("Korpus", "Halsanker").transform.position);
        Assert.Equal(neck, Piece("Hals").transform.position);

        // A drag to -45° leaves the head at 315°, free but not yet in place.
        Rotate(head, -45);
        Assert.False(head.isDone);
        Assert.Equal(315f, head.transform.eulerAngles.z, 1);
        // After a drag to -75°, the test expects 270° rather than 285°, so the head rests in its
        // fitting angle. Turning into place lifts the block and adds no points.
        Rotate(head, -75);
        Assert.True(head.isDone);
        Assert.Equal(270f, head.transform.eulerAngles.z, 1);
        Assert.False(PuzzlePiece.movementBlocked);
        Assert.Equal(10, win.score);
    }

    [Fact]
    public void AScrewFromTheBowlIsDrivenInByTwoTurnsAndTheBowlCountsDown()
    {
        Play(R.Saiteninstrumente);
        // Dropping a screw over hole 1 opens the screwing minigame, which starts on the frame
        // "Schraube 0".
        TakeScrew(0, Anchor("Korpus", "Schraubloch 1").transform.position);
        var minigame = Popup("ScrewingMinigame");
        Assert.NotNull(minigame);
        var image = Host.GetField<Image>(minigame.GetComponentInChildren<ScrewPopupInteraction>(), "m_ScrewImageReference");
        Assert.Equal("Schraube 0", image.sprite.name);
        // A full counter-clockwise turn scores nothing and leaves the popup open.
        Turn(4);
        Assert.Equal(0, win.score);
        Assert.NotNull(Popup("ScrewingMinigame"));
        // Two full clockwise turns drive the screw home. The popup closes, 10 points are added,
        // and bowl 0 drops from 2 to 1.
        Turn(-8);
        Assert.Null(Popup("ScrewingMinigame"));
        Assert.Equal((10, "1"), (win.score, Count(0)));
        Assert.True(Object.FindObjectsOfType<PuzzlePiece>().Count(p => p.m_PuzzlePieceName == "Schraube" && p.isDone) == 1);
        // The used hole is hidden, so it cannot take a second screw.
        Assert.False(Anchor("Korpus", "Schraubloch 1").gameObject.activeSelf);

        // A peg from bowl 1 over a screw hole is a wrong type. No minigame opens, and 5 points are
        // taken off.
        TakeScrew(1, Anchor("Korpus", "Schraubloch 2").transform.position);
        Assert.Null(Popup("ScrewingMinigame"));
        Assert.Equal(5, win.score);
        TakeScrew(1, Anchor("Korpus", "Wirbelloch").transform.position);
        // A peg over the peg hole opens the minigame with the peg frames. Three clockwise quarters
        // advance it to frame 3.
        Assert.Equal("Wirbel 0", Host.GetField<Image>(Popup("ScrewingMinigame").GetComponentInChildren<ScrewPopupInteraction>(), "m_ScrewImageReference").sprite.name);
        Turn(-3);
        Assert.Equal("Wirbel 3", Host.GetField<Image>(Popup("ScrewingMinigame").GetComponentInChildren<ScrewPopupInteraction>(), "m_ScrewImageReference").sprite.name);
        Assert.False(Sound("Schrauben"));
        // Eight more quarters finish the peg and add 10, so the score is 15 and the peg bowl
        // reaches 0.
        Turn(-8);
        Assert.Equal((15, "0"), (win.score, Count(1)));
        // Only the bowl that ran empty hides once time has passed. The screw bowl still holds one
        // screw and stays visible.
        Frames(70);
        Assert.False(Bowl(1).gameObject.activeSelf);
        Assert.True(Bowl(0).gameObject.activeSelf);
    }

    [Fact]
    public void GlueLightsSpotsFillsThemByMovingOpensAnchorsScratchesAndHides()
    {
        Play(R.Blasinstrumente);
        var glue = Find<Glue>();
        var spot = Part<GlueSpot>("Kopfstueck", "Klebestelle");
        var image = spot.GetComponent<Image>();
        var lack = Part<ScratchMe.ScratchImage>("Kopfstueck", "Lack");
        // Hidden and shown again, the spot is still one open spot, so filling it lets the glue go.
        spot.Activate();
        spot.Activate();
        // An open spot shows dimmed, at alpha 0.2.
        Assert.Equal(0.2f, image.color.a, 3);
        var p = spot.transform.position;
        // Holding the glue half a unit before the spot lights it fully and starts scratching the
        // varnish.
        Move(glue.gameObject, glue.transform.position, p - new Vector3(0.5f, 0), release: false);
        Assert.Equal(1f, image.color.a, 3);
        Assert.True(lack.IsScratching);
        // One frame over the spot fills it only partly, and the anchor it guards stays closed.
        Host.Drag(glue.gameObject, OnScreen(p));
        Frames(1);
        Assert.InRange(image.fillAmount, 0.001f, 0.5f);
        Assert.False(Anchor("Kopfstueck", "Fussanker").gameObject.activeSelf);
        Host.Drag(glue.gameObject, OnScreen(p + new Vector3(0.5f, 0)));
        // A single frame of 1.2 s completes the fill. The anchor opens, success particles play,
        // and the varnish records more than one scratched point.
        Frames(1, 1.2f);
        Assert.True(Anchor("Kopfstueck", "Fussanker").gameObject.activeSelf);
        Assert.True(Particles(Refs.placementParticleCorrect));
        Assert.True(lack.ScratchedPositions.Count > 1);
        Host.PointerUp(glue.gameObject, OnScreen(p + new Vector3(0.5f, 0)));
        var canvasGroup = glue.GetComponent<CanvasGroup>();
        // The glue stays visible at release and has faded out 70 frames later.
        Assert.Equal(1f, canvasGroup.alpha);
        Frames(70);
        Assert.Equal(0f, canvasGroup.alpha);

        var at = glue.transform.position;
        // Once spent, the glue no longer follows a drag.
        Move(glue.gameObject, at, at + Vector3.up);
        Assert.Equal(at, glue.transform.position);
    }

    /// <summary>Drops the drill on the hole, then pushes it along the bore (to the right) with 0.2 s frames.</summary>
    static void Bore(Drill drill, string hole)
    {
        // Docks the drill on the hole first. The 0.2 s frame that follows is needed before a push
        // can bore.
        Move(drill.gameObject, drill.transform.position, Part<Transform>("Kessel", hole).position);
        Frames(1, 0.2f);
        var at = OnScreen(drill.transform.position);
        Host.PointerDown(drill.gameObject, at);
        // Drags of 0, 50 and 100 px to the right repeat the push that the drill test shows step by
        // step.
        for (int i = 0; i < 3; i++) Host.Drag(drill.gameObject, at + new Vector2(50 * i, 0));
        Host.PointerUp(drill.gameObject, at + new Vector2(100, 0));
    }

    [Fact]
    public void TheDrillDocksInAHoleBoresItAndEmptiedHoleGroupsOpenTheirAnchors()
    {
        Play(R.Schlaginstrumente);
        var drill = Find<Drill>();
        var hole = Part<Drillhole>("Kessel", "Bohrloch 1");
        var beside = hole.transform.position + new Vector3(0, 1.2f);
        // Dropped beside the hole, the drill stays where it was put and blocks nothing.
        Move(drill.gameObject, drill.transform.position, beside);
        Assert.False(PuzzlePiece.movementBlocked);
        Assert.Equal(beside.y, drill.transform.position.y, 3);
        // Held over the hole, the drill lights the hole's indicator.
        Move(drill.gameObject, drill.transform.position, hole.transform.position, release: false);
        Assert.True(hole.m_DrillholeIndicator.enabled);
        Assert.Equal("Loch hell", hole.m_DrillholeIndicator.sprite.name);
        // Release docks the drill 0.2 units left of the hole's centre and hides the indicator.
        Host.PointerUp(drill.gameObject, OnScreen(hole.transform.position));
        Assert.False(hole.m_DrillholeIndicator.enabled);
        Assert.Equal(hole.transform.position.x - 0.2f, drill.transform.position.x, 3);
        // While the drill is docked, other pieces ignore drops, so the skin stays where it was.
        var skin = Piece("Fell").transform.position;
        Put("Fell", "Kessel", "Fellanker");
        Assert.Equal(skin, Piece("Fell").transform.position);

        Frames(1, 0.2f);
        var at = OnScreen(drill.transform.position);
        Host.PointerDown(drill.gameObject, at);
        Host.Drag(drill.gameObject, at);
        // Pushing left does not move a docked drill.
        Host.Drag(drill.gameObject, at - new Vector2(50, 0));
        Assert.Equal(hole.transform.position.x - 0.2f, drill.transform.position.x, 3);
        // Pushing 50 px right starts the drilling sound and moves the drill 0.3 units along the
        // bore.
        Host.Drag(drill.gameObject, at + new Vector2(50, 0));
        Assert.True(Sound("Bohren"));
        Assert.Equal(hole.transform.position.x - 0.2f + 0.3f, drill.transform.position.x, 3);
        // At 100 px the hole is bored through and hidden.
        Host.Drag(drill.gameObject, at + new Vector2(100, 0));
        Assert.False(hole.gameObject.activeSelf);
        Host.PointerUp(drill.gameObject, at + new Vector2(100, 0));
        // Releasing lifts the block. Only the left anchor opens, because the right one needs the
        // second hole.
        Assert.False(PuzzlePiece.movementBlocked);
        Assert.True(Anchor("Kessel", "Anker links").gameObject.activeSelf);
        Assert.False(Anchor("Kessel", "Anker rechts").gameObject.activeSelf);

        // Boring the second hole opens the right anchor. The drill hides once both are done.
        Bore(drill, "Bohrloch 2");
        Assert.True(Anchor("Kessel", "Anker rechts").gameObject.activeSelf);
        Frames(70);
        Assert.False(drill.gameObject.activeSelf);
    }

    [Fact]
    public void TheSawOnItsTargetSawsThreeSecondsSwapsTheSpritesAndOpensTheAnchor()
    {
        Play(R.Schlaginstrumente);
        var saw = Find<Saw>();
        var mark = Part<SawTarget>("Kessel", "Saegemarke");
        // The saw mark stays hidden until the skin is joined to the drum body.
        Assert.False(mark.gameObject.activeSelf);
        Put("Fell", "Kessel", "Fellanker");
        Assert.True(mark.gameObject.activeSelf);
        var start = saw.transform.position;
        // Dropped off the mark, the saw stays where it was dropped, even after 2.5 s.
        Move(saw.gameObject, start, start + Vector3.up);
        Frames(5, 0.5f);
        Assert.Equal(start.y + 1, saw.transform.position.y, 3);

        // Held over the mark, the saw lights its indicator.
        Move(saw.gameObject, saw.transform.position, mark.transform.position, release: false);
        Assert.True(mark.indicator.gameObject.activeSelf);
        Assert.Equal("Marke hell", mark.indicator.sprite.name);
        // Releasing on the mark starts the sawing sound and blocks movement.
        Host.PointerUp(saw.gameObject, OnScreen(mark.transform.position));
        Assert.True(Sound("Saegen"));
        Assert.True(PuzzlePiece.movementBlocked);
        // At 1.4 s the sprite is unchanged, and by 1.6 s it has swapped to the sawn version. The
        // stick anchor opens and the board end hides.
        Frames(14, 0.1f);
        Assert.Equal("Kessel", Piece("Kessel").GetComponent<Image>().sprite.name);
        Frames(2, 0.1f);
        Assert.Equal("Kessel gesaegt", Piece("Kessel").GetComponent<Image>().sprite.name);
        Assert.True(Anchor("Kessel", "Stockanker").gameObject.activeSelf);
        Assert.False(Part<Transform>("Kessel", "Brettende").gameObject.activeSelf);
        Assert.True(PuzzlePiece.movementBlocked);
        // The block lifts by 3.1 s, and the saw hides after 1.2 s more.
        Frames(15, 0.1f);
        Assert.False(PuzzlePiece.movementBlocked);
        Frames(12, 0.1f);
        Assert.False(saw.gameObject.activeSelf);
        // The anchor opened by the saw now accepts the stick.
        Put("Stock", "Kessel", "Stockanker");
        Assert.True(Piece("Stock").isDone);
    }

    [Fact]
    public void FinishingTheFirstSetPlaysThePianoLoadsTheSecondAndItsWinEndsTheGame()
    {
        Play(R.Akustik);
        // Sets a known theme so the test can check that the music returns to it after the win.
        LANLANEX_GlobalReferencer.musicManager.ChangeTheme("Museum", "Akustik");
        // Joining the lid finishes the first set. The piano shows and the blueprint hides.
        Put("Deckel", "Rahmen", "Deckelanker");
        var stage = Piece("Rahmen").transform.parent;
        Assert.True(stage.Find("Klavier").gameObject.activeSelf);
        Assert.False(stage.Find("Bauplan").gameObject.activeSelf);
        // After 5 s the first set is still loaded.
        Frames(50, 0.1f);
        Assert.Equal("Deckel,Rahmen", Pieces);
        // Polls up to 6 s more for the finale. By the time it plays, the second set has replaced
        // the first.
        for (int i = 0; i < 60 && !Sound("Finale"); i++) Frames(1, 0.1f);
        Assert.True(Sound("Finale"));
        Assert.Equal("Fluegelkorpus,Taste", Pieces);
        Assert.True(GameObject.FindGameObjectWithTag("Piano").GetComponentInChildren<ParticleSystem>().isPlaying);
        Frames(60, 0.1f);
        // The first set's completion does not end the game.
        Assert.Null(Popup("CylevexGameFinished"));

        Put("Taste", "Fluegelkorpus", "Tastenanker");
        Assert.True(win.gameCompleted);
        // Ends the game with a one-second victory clip and the current score.
        Find<WinHandler>().OnGameEnd(Kit.Clip("Sieg", 1), win.score);
        // The finish popup waits, while the music state has already switched to the victory state.
        Assert.Null(Popup("CylevexGameFinished"));
        Assert.Equal("Sieg", LANLANEX_GlobalReferencer.musicManager.GetCurrentState().name);
        // The clip plays after 0.6 s, and 0.5 s later exactly one finish popup is visible.
        Wait(0.6f);
        Assert.True(Sound("Sieg"));
        Frames(5, 0.1f);
        Assert.Single(Doozy.Engine.UI.UIPopup.VisiblePopups, p => p.PopupName == "CylevexGameFinished");
        // The stored highscore of 20 equals the two joins of 10 each.
        Assert.Equal(20, CylevexGameManager.CylevexScores.GetHighscore(R.Akustik, CylevexGameManager.CylevexSpiele.Puzzle, S.Einfach));
        Assert.Equal("Akustik", LANLANEX_GlobalReferencer.musicManager.GetCurrentState().name);
    }

    [Fact]
    public void TheExitButtonAndTheBackKeyEndTheGameEarly()
    {
        Play(R.Saiteninstrumente);
        // After one join, the exit button ends the game, stores the highscore of 10 and removes
        // the win controller.
        Put("Hals", "Korpus", "Halsanker");
        Host.Click(GameObject.Find("Beenden"));
        Frames(1);
        Assert.NotNull(Popup("CylevexGameFinished"));
        Assert.Equal(10, CylevexGameManager.CylevexScores.GetHighscore(R.Saiteninstrumente, CylevexGameManager.CylevexSpiele.Puzzle, S.Einfach));
        Assert.Null(Find<PuzzleWinController>());

        Play(R.Blasinstrumente, S.Fortgeschritten);
        // The back key ends a game the same way, here at Fortgeschritten.
        Host.PressKey(KeyCode.Escape);
        Frames(1);
        Assert.NotNull(Popup("CylevexGameFinished"));
        Assert.Null(Find<PuzzleWinController>());
    }

    [Fact]
    public void PieceEffectsScaleShadowAndSoundOnPickupAndAFreeDropScoresNothing()
    {
        Play(R.Saiteninstrumente);
        var neck = Piece("Hals");
        var shadow = neck.transform.Find("Schatten").GetComponent<Image>();
        Assert.False(shadow.enabled);
        var grab = neck.transform.TransformPoint(new Vector3(0.2f, 0.1f));
        // While held, the piece grows to scale 1.02, shows its shadow and plays the pickup sound.
        Move(neck.gameObject, grab, grab + Vector3.left, release: false);
        Assert.Equal(1.02f, neck.transform.localScale.x, 3);
        Assert.True(shadow.enabled && Sound("Aufheben"));
        // A drop away from every anchor restores the scale and shadow, plays the drop sound with
        // neutral particles, scores 0 and leaves the piece undone.
        Host.PointerUp(neck.gameObject, Input.mousePosition);
        Assert.Equal(1f, neck.transform.localScale.x, 3);
        Assert.False(shadow.enabled);
        Assert.True(Sound("Ablegen") && Particles(Refs.placementParticleNeutral));
        Assert.Equal(0, win.score);
        Assert.False(neck.isDone);

        Put("Hals", "Korpus", "Halsanker");
        var body = Piece("Korpus");
        // Dragging the root also scales the joined neck, but only the root's shadow shows and no
        // name label appears.
        Move(body.gameObject, body.transform.position, body.transform.position, release: false);
        Assert.Equal(1.02f, neck.transform.localScale.x, 3);
        Assert.False(shadow.enabled);
        Assert.True(body.transform.Find("Schatten").GetComponent<Image>().enabled);
        Assert.False(Refs.m_InstrumentennameParent.activeSelf);
    }

    [Fact]
    public void TheTutorialBowlsShowForTheScrewStepOnly()
    {
        Play(R.Saiteninstrumente, tutorial: true);
        var bowls = Refs.m_BowlsParent;
        // The tutorial has no help button, and its bowls start invisible and ignore raycasts.
        Assert.Null(GameObject.Find("Hilfe"));
        Assert.Equal((0f, false), (bowls.alpha, bowls.blocksRaycasts));
        // Once the rattle is joined, the bowls fade in: about half after 30 frames and full after
        // 70. They accept input from the middle of the fade.
        Put("Griff", "Rassel", "Griffanker");
        Frames(30);
        Assert.InRange(bowls.alpha, 0.4f, 0.6f);
        Assert.True(bowls.blocksRaycasts && bowls.interactable);
        Frames(40);
        Assert.Equal(1f, bowls.alpha);
        // Taking a screw makes the bowls stop catching raycasts and start fading.
        TakeScrew(0, Anchor("Rassel", "Schraubloch").transform.position);
        Frames(1);
        Assert.False(bowls.blocksRaycasts);
        Assert.True(bowls.alpha < 1);
        // Finishing the screw ends the tutorial. The bowls are gone, the finish popup opens, and
        // the tutorial flag is stored.
        Turn(-8);
        Frames(20, 0.1f);
        Assert.Equal(0f, bowls.alpha);
        Assert.NotNull(Popup("CylevexGameFinished"));
        Assert.Equal(1, PlayerPrefs.GetInt("done_tutorial"));
    }

    [Fact]
    public void PressingBesideAPieceDragsThePieceUnderThePointerAndItsAnchorPicksUpTheLoosePiece()
    {
        Play(R.Saiteninstrumente);
        var neck = Piece("Hals");
        var body = Piece("Korpus");
        // The events go to the neck but press on the body, so the body under the pointer is
        // dragged. It moves by neck minus anchor, which puts the anchor onto the neck: anchor +
        // (neck - anchor) = neck.
        var grab = body.transform.position;
        Move(neck.gameObject, grab, grab + neck.transform.position - Anchor("Korpus", "Halsanker").transform.position);
        // The anchor that arrives picks up the loose neck, which counts as a normal join worth 10.
        Assert.Same(body, neck.attachedTo);
        Assert.True(neck.isDone);
        Assert.Equal(10, win.score);
        Assert.Equal(neck.transform.position, Anchor("Korpus", "Halsanker").transform.position);
    }

    [Fact]
    public void ThePianosNotesStopWhenItIsDestroyed()
    {
        Play(R.Akustik);
        Put("Deckel", "Rahmen", "Deckelanker");
        // Polls up to 15 s for the finale to start.
        for (int i = 0; i < 150 && !Sound("Finale"); i++) Frames(1, 0.1f);
        Assert.True(Sound("Finale"));
        // Loading another scene destroys the piano, and its notes must stop with it.
        Host.LoadScene("MAIN_MENU");
        Frames(1);
        Assert.False(Sound("Finale"));
    }
}
