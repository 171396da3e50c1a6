// PUZZLE: the world canvas the sets are loaded into, the camera that fits them, score and win,
// screw bowls, particle pools, and the sets themselves (piece prefabs built here, one PuzzleGamesetSO
// per room for Einfach, one shared set for Fortgeschritten and Endlos, and the tutorial set).
// Pieces sit in world units on a canvas at the origin; each piece's origin is its pivot anchor.
using System.Collections.Generic;
using Doozy.Engine.UI;
using ScratchMe;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using R = CylevexGameManager.CylevexRaeume;
using D = CylevexGameManager.CylevexSchwierigkeit;

public static class PuzzleScene
{
    static Sprite anchorSprite;

    public static void Build()
    {
        anchorSprite = Kit.Sprite("Anker");
        var game = Kit.Obj("Puzzle");
        var refs = game.Add<ReferenceHolder>();

        var camGo = Kit.Obj("Main Camera");
        camGo.tag = "MainCamera";
        camGo.transform.position = new Vector3(0, 0, -10);
        var cam = camGo.Add<Camera>(("orthographicSize", 5f));
        var bounds = Kit.Obj("Hintergrundgrenzen");
        var zoomer = camGo.Add<WorldSpaceCameraZoomer>(("m_BackgroundLeftTop", Kit.Obj("LinksOben", bounds, -16, 9).transform),
            ("m_BackgroundRightBottom", Kit.Obj("RechtsUnten", bounds, 16, -9).transform), ("cam", cam));

        var canvas = Kit.Obj("Puzzle Canvas");
        canvas.Add<RectTransform>().sizeDelta = new Vector2(32, 18);
        var worldCanvas = canvas.Add<Canvas>(("renderMode", RenderMode.WorldSpace), ("worldCamera", cam));
        var background = Img("Hintergrund", canvas, 0, 0, 32, 18);
        var tiles = new[] { Img("Kachel links", background.gameObject, -8, 0, 16, 18).gameObject, Img("Kachel rechts", background.gameObject, 8, 0, 16, 18).gameObject };
        var camCtl = camGo.Add<PuzzleGameCameraController>(("m_PiecesParent", canvas.transform), ("m_BackgroundIgnore", background.transform), ("m_Camera", zoomer));

        var fx = Kit.Obj("Effekte");
        var points = Kit.Obj("Punkte");
        points.Add<RectTransform>();
        points.Add<PunktzahlTextAnimation>(("m_CanvasGroup", points.Add<CanvasGroup>()), ("m_TextField", Kit.Obj("Text", points).Add<TextMeshProUGUI>()),
            ("m_RectTransform", points.transform), ("m_RedFull", Color.red), ("m_LightFull", Color.white),
            ("m_AnimationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1))));
        Kit.Prefab(points);
        var confetti = Kit.Obj("Konfetti", fx);
        Particles("Konfettiregen", confetti, false);

        var ui = Kit.Obj("UI");
        ui.Add<Canvas>();
        var label = Kit.Obj("Instrumentenname", ui);
        var labelText = Kit.Obj("Text", label).Add<TextMeshProUGUI>();
        label.SetActive(false);
        var bowlsParent = Kit.Obj("Schalen", ui);
        var bowls = new List<ScrewPickupUI>();
        for (int i = 0; i < 2; i++)
        {
            var bowl = Img("Schale " + (i + 1), bowlsParent, -800 + 250 * i, -400, 200, 120);
            var kinds = new[] { Img("Schrauben", bowl.gameObject, 0, 0, 180, 100), Img("Wirbel", bowl.gameObject, 0, 0, 180, 100) };
            foreach (var k in kinds) k.gameObject.SetActive(false);
            bowls.Add(bowl.gameObject.Add<ScrewPickupUI>(("m_ScrewBowlImages", kinds), ("m_CountText", Kit.Obj("Anzahl", bowl.gameObject).Add<TextMeshProUGUI>()),
                ("m_ScrewBowlImage", bowl), ("m_CanvasGroup", bowl.gameObject.Add<CanvasGroup>())));
        }
        var exit = Img("Beenden", ui, 850, 450, 100, 100).gameObject.Add<Button>();
        var help = Img("Hilfe", ui, 720, 450, 100, 100).gameObject;
        GamePopups.HelpButton(help);

        var winHandler = Kit.Obj("Gewinn", game).Add<WinHandler>(("m_ParticleParent", confetti.transform));
        var win = Kit.Obj("Spielstand", game).Add<PuzzleWinController>(("m_Winhandler", winHandler), ("m_Camera", camCtl),
            ("m_PuzzleParent", canvas.transform), ("m_PointsDisplayPrefab", points), ("m_PointsDisplayParent", fx.transform));
        exit.onClick.AddPersistentListener(win, "OnExitGame");

        refs.Set("worldCanvas", worldCanvas).Set("sounds", Sounds("Puzzle Klaenge", "Richtig", "Falsch", "Klick", "Drehen"))
            .Set("m_WorldCamera", cam).Set("m_WorldCameraZoom", zoomer).Set("m_CameraControl", camCtl)
            .Set("pickupSounds", Sounds("Aufheben", "Aufheben")).Set("dropSounds", Sounds("Ablegen", "Ablegen"))
            .Set("placementParticleNeutral", Pool("Neutral", fx)).Set("placementParticleCorrect", Pool("Richtig", fx))
            .Set("placementParticleIncorrect", Pool("Falsch", fx)).Set("m_DustParticles", Particles("Staub", fx, false))
            .Set("puzzleWinController", win).Set("m_InstrumentennameParent", label).Set("m_InstrumentenNameText", labelText)
            .Set("m_BowlsParent", bowlsParent.Add<CanvasGroup>()).Set("m_BaseAnchorSprite", anchorSprite).Set("m_SmallAnchorSprite", Kit.Sprite("Anker klein"))
            .Set("m_RotationAnchorSprite", Kit.Sprite("Drehpunkt")).Set("m_RotationOverlayAnchorSprite", Kit.Sprite("Drehen"));

        var gitarre = Gitarre();
        var einfach = new[] { gitarre, Floete(), Trommel(), Klavier() };
        var modes = new List<PuzzleInitializer.PuzzleMode>();
        for (int r = 0; r < 4; r++)
            foreach (var d in new[] { D.Einfach, D.Fortgeschritten, D.Endlos })
                modes.Add(new PuzzleInitializer.PuzzleMode { raum = (R)r, difficulty = d, set = d == D.Einfach ? einfach[r] : gitarre });

        game.Add<PuzzleInitializer>(("m_canvas", canvas), ("m_UICanvas", ui), ("m_PuzzleWinController", win), ("m_gluePrefab", Glue()),
            ("m_CameraController", camCtl), ("m_Hintergrund", background), ("m_BackButton", exit), ("m_HelpButton", help),
            ("m_ScrewPickupUIs", bowls), ("m_HintergrundTiles", tiles), ("m_SpielDefinitionen", modes), ("tutorialSet", Anleitung()));
        Kit.Activate();
    }

    /// <summary>The screwing minigame: turning around the screen centre drives the screw in.</summary>
    public static void RegisterPopups()
    {
        var root = Kit.Obj("ScrewingMinigame");
        root.Add<UIPopup>();
        var circle = Img("Drehkreis", root, 0, 0, 600, 600);
        var screw = Img("Schraube", root, 0, 0, 300, 300);
        var screwSprites = new List<Sprite>();
        var wirbelSprites = new List<Sprite>();
        for (int i = 0; i < 8; i++) { screwSprites.Add(Kit.Sprite("Schraube " + i)); wirbelSprites.Add(Kit.Sprite("Wirbel " + i)); }
        circle.gameObject.Add<ScrewPopupInteraction>(("m_Images", screwSprites), ("m_ImagesWirbel", wirbelSprites),
            ("m_ScrewImageReference", screw), ("m_CircleImage", circle), ("m_ScrewingClip", Kit.Clip("Schrauben", 1)));
        Host.RegisterPopup("ScrewingMinigame", Kit.Prefab(root));
    }

    // ---------------- sets ----------------

    /// <summary>Body, a neck joined by anchor (which brings up the strings), a head turned into place, screws and a tuning peg.</summary>
    static PuzzleGamesetSO Gitarre()
    {
        var body = Piece("Korpus", null, -3, 0, -2, -1.5f, 2, 1.5f);
        Anchor(body, "Halsanker", 1, 2, 0, 180, 2, ("m_ConditionalAnchorsIDs", new[] { 9 }));
        Anchor(body, "Kopfanker", 4, 0, -1.5f, 90);
        Anchor(body, "Kopfziel", 7, 0, -3, 0);
        Anchor(body, "Schraubloch 1", 10, -1.2f, 0.9f, 0, 1, ("isScrewAnchor", true));
        Anchor(body, "Schraubloch 2", 11, -1.2f, -0.9f, 0, 1, ("isScrewAnchor", true));
        Anchor(body, "Wirbelloch", 12, 1.2f, 0.9f, 0, 2, ("isScrewAnchor", true));
        var strings = Img("Saiten", body, 1, 0, 2, 0.4f).gameObject;
        strings.Add<ActivateableImage>(("id", 9), ("needsActivation", true));

        var neck = Piece("Hals", null, 3, 2.5f, 0, -0.4f, 2.4f, 0.4f);
        Pivot(neck, "Halsfuss", 2, 1);
        var head = Piece("Kopf", null, 3, -2.5f, 0, -0.3f, 2, 0.3f);
        var headEnd = Anchor(head, "Kopfende", 6, 1.5f, 0, 0, 7, ("isRotationAnchor", true));
        Pivot(head, "Kopffuss", 5, 4, ("connectedAnchor", headEnd));

        var set = Set("Gitarre", body, neck, head);
        set.screws.Add(new PuzzleGamesetSO.ScrewRecord { prefab = Screw("Schraube", 1, false), numberOfScrews = 2, screwBowlIndex = 0 });
        set.screws.Add(new PuzzleGamesetSO.ScrewRecord { prefab = Screw("Wirbel", 2, true), numberOfScrews = 1, screwBowlIndex = 1 });
        return set;
    }

    /// <summary>A head piece with a glue spot (over a ScratchImage) that opens the anchor for the foot.</summary>
    static PuzzleGamesetSO Floete()
    {
        var head = Piece("Kopfstueck", null, -2, 0, -2, -0.5f, 2, 0.5f);
        var spot = Img("Klebestelle", head, 1.5f, 0, 1.6f, 0.8f).gameObject;
        spot.Add<BoxCollider2D>(("isTrigger", true), ("size", new Vector2(1.6f, 0.8f)));
        spot.Add<GlueSpot>(("id", 20), ("m_ConditionalAnchorsIDs", new[] { 22 }), ("m_GlueClip", Kit.Clip("Kleben", 1)));
        Particles("Funkeln", spot, false);
        var scratch = Img("Lack", head, 1.5f, 0, 1, 1).gameObject;
        scratch.Add<BoxCollider2D>(("isTrigger", true));
        scratch.Add<ScratchImage>();
        Anchor(head, "Fussanker", 22, 2, 0, 180, -1, ("needsActivation", true));
        var foot = Piece("Fuss", null, 3, 2, 0, -0.5f, 3, 0.5f);
        Pivot(foot, "Fussende", 23, 22);
        var set = Set("Floete", head, foot);
        set.needsGlue = true;
        set.m_GluePositionGlobal = new Vector3(3, -2, 0);
        return set;
    }

    /// <summary>
    /// One prefab with several pieces and the tools: boring hole 1 opens the left anchor, boring both the
    /// right one; joining the skin brings up the saw mark, sawing opens the anchor for the stick.
    /// </summary>
    static PuzzleGamesetSO Trommel()
    {
        var root = Kit.Obj("Trommelbau");
        var shell = Piece("Kessel", root, -2, 0, -2, -1.5f, 2, 1.5f);
        Anchor(shell, "Fellanker", 30, 0, 1.5f, 180, -1, ("m_ConditionalAnchorsIDs", new[] { 40 }));
        var left = Anchor(shell, "Anker links", 32, -1.5f, 0, 180, -1, ("needsActivation", true));
        var right = Anchor(shell, "Anker rechts", 34, 1.5f, 0, 180, -1, ("needsActivation", true));
        var stickAnchor = Anchor(shell, "Stockanker", 36, 0, -1.5f, 180, -1, ("needsActivation", true));
        Drillhole Hole(string name, float x)
        {
            var hole = Img(name, shell, x, -0.8f, 0.4f, 0.4f);
            hole.gameObject.Add<BoxCollider2D>(("isTrigger", true), ("size", new Vector2(0.4f, 0.4f)));
            var tip = Kit.Obj("Bohrposition", hole.gameObject);
            tip.transform.localEulerAngles = new Vector3(0, 0, 90);
            return hole.gameObject.Add<Drillhole>(("m_DrillholeIndicator", hole), ("m_NormalDrillHoleIndicator", Kit.Sprite("Loch")),
                ("m_HighlightedDrillHoleIndicator", Kit.Sprite("Loch hell")), ("BohrerPosition", tip.transform));
        }
        var h1 = Hole("Bohrloch 1", -1);
        var h2 = Hole("Bohrloch 2", 1);
        var mark = Kit.Obj("Saegemarke", shell, 0, 0.5f);
        mark.Add<BoxCollider2D>(("isTrigger", true), ("size", new Vector2(0.5f, 0.5f)));
        mark.Add<SawTarget>(("id", 40), ("anchorToActivate", stickAnchor), ("imagesToSwap", new[] { shell.GetComponent<Image>() }),
            ("spritesToSwapTo", new[] { Kit.Sprite("Kessel gesaegt") }), ("imageToDeactivate", Img("Brettende", shell, 1.8f, 0.5f, 0.4f, 0.4f)),
            ("indicator", Img("Markierung", mark, 0, 0, 0.5f, 0.5f)), ("highlightSprite", Kit.Sprite("Marke hell")), ("normalSprite", Kit.Sprite("Marke")));

        Pivot(Piece("Fell", root, 3, 2.5f, -1.5f, 0, 1.5f, 0.4f), "Fellrand", 31, 30);
        Pivot(Piece("Stock", root, 3, -2.5f, 0, -0.15f, 2, 0.15f), "Stockende", 37, 36);

        var drill = Tool("Bohrer", root, 5.5f, 0, 1.2f, 0.5f, new Vector2(0.5f, 0.5f));
        var point = Kit.Obj("Spitze", drill);
        point.Add<RectTransform>();
        point.Add<Drillpoint>();
        var indicator = Img("Zielhilfe", drill, 0, 0, 1, 1);
        drill.Add<Drill>(("drillpoint", point.GetComponent<Drillpoint>()),
            ("drillactivations", new[] { Kit.Make(typeof(Drill), "Drillactivations", ("holesToDrill", new[] { h1 }), ("thingsToActivate", new[] { left })),
                Kit.Make(typeof(Drill), "Drillactivations", ("holesToDrill", new[] { h1, h2 }), ("thingsToActivate", new[] { right })) }),
            ("m_DrillLoopClip", Kit.Clip("Bohren", 1)), ("m_DrillParticles", Particles("Bohrspaene", drill, false)),
            ("m_DrillAnimator", drill.Add<Animator>()), ("m_DraggingImageIndicator", indicator));

        var saw = Tool("Saege", root, 5.5f, -1.5f, 3, 0.6f, new Vector2(8, 0.6f));
        saw.Add<Saw>(("m_ParticlesSaw", Particles("Saegespaene", saw, false)), ("m_SawBlade", Kit.Obj("Blatt", saw).transform),
            ("m_ClipSawing", Kit.Clip("Saegen", 1)));
        return Set("Trommel", Kit.Prefab(root));
    }

    /// <summary>A frame and its lid; when done, the piano shows up and the grand piano stage (tagged "Piano") follows.</summary>
    static PuzzleGamesetSO Klavier()
    {
        var root = Kit.Obj("Klavierbau");
        Anchor(Piece("Rahmen", root, -2, 0, -2, -1, 2, 1), "Deckelanker", 60, 2, 0, 180);
        Pivot(Piece("Deckel", root, 3, 1.5f, 0, -0.3f, 2, 0.3f), "Deckelkante", 61, 60);
        var plan = Img("Bauplan", root, -2, -2.5f, 3, 1).gameObject;
        var piano = Img("Klavier", root, 0, 0, 6, 3).gameObject;
        piano.SetActive(false);
        root.Add<PuzzlePiano>(("m_Deactivate", new[] { plan }), ("m_Activate", new[] { piano }));

        var grand = Kit.Obj("Fluegel");
        grand.tag = "Piano";
        Anchor(Piece("Fluegelkorpus", grand, -2, 0, -2, -1, 2, 1), "Tastenanker", 70, 2, 0, 180);
        Pivot(Piece("Taste", grand, 3, -1.5f, 0, -0.2f, 1, 0.2f), "Tastenende", 71, 70);
        var sound = Kit.Obj("Klang", grand, -2, 1.5f);
        sound.Add<PlaySound>(("m_AudioClip", Kit.Clip("Finale", 1.5f)), ("m_Volume", 0.8f), ("m_ParticleSystem", Particles("Noten", sound, false)));

        var set = Set("Klavier", Kit.Prefab(root));
        set.hasSecondStage = true;
        set.setSecondStage = Set("Fluegel", Kit.Prefab(grand));
        return set;
    }

    /// <summary>
    /// The tutorial: a base, a grip and one screw. The first step hint hangs on the grip's anchor, the
    /// screw step hint on the screw hole that the grip opens; TutorialEinblender shows the bowls by them.
    /// </summary>
    static PuzzleGamesetSO Anleitung()
    {
        var root = Kit.Obj("Anleitung");
        var rattle = Piece("Rassel", root, -2, 0, -1.5f, -1, 1.5f, 1);
        var first = Anchor(rattle, "Griffanker", 80, 1.5f, 0, 180, -1, ("m_ConditionalAnchorsIDs", new[] { 82 }));
        var hole = Anchor(rattle, "Schraubloch", 82, 0, 0.5f, 0, 1, ("isScrewAnchor", true), ("needsActivation", true));
        Pivot(Piece("Griff", root, 3, 1, 0, -0.3f, 2, 0.3f), "Griffende", 81, 80);
        root.Add<TutorialEinblender>(("m_ErsterSchritt", Kit.Obj("ErsterSchritt", first.gameObject)), ("m_SchraubenSchritt", Kit.Obj("SchraubenSchritt", hole.gameObject)));
        var set = Set("Anleitung", Kit.Prefab(root));
        set.screws.Add(new PuzzleGamesetSO.ScrewRecord { prefab = Screw("Schraube", 1, false), numberOfScrews = 1, screwBowlIndex = 0 });
        return set;
    }

    // ---------------- parts ----------------

    static GameObject Glue()
    {
        var glue = Img("Kleber", null, 0, 0, 0.6f, 1.2f).gameObject;
        glue.Add<CanvasGroup>();
        glue.Add<BoxCollider2D>(("isTrigger", true), ("size", new Vector2(0.5f, 0.5f)));
        glue.Add<Glue>(("m_ballpoint", Kit.Obj("Spitze", glue, 0, -0.5f)));
        return Kit.Prefab(glue);
    }

    static PuzzleGamesetSO Set(string name, params GameObject[] pieces)
    {
        var set = ScriptableObject.CreateInstance<PuzzleGamesetSO>();
        set.name = name;
        set.puzzlepieces.AddRange(pieces);
        set.winSounds = Sounds("Sieg " + name, "Sieg");
        foreach (var p in pieces) if (p.transform.parent == null && !Host.IsPrefab(p)) Kit.Prefab(p);
        return set;
    }

    /// <summary>A piece: image, canvas group, outline (x0, y0)–(x1, y1) around its origin, shadow, PuzzlePiece and its effects.</summary>
    static GameObject Piece(string name, GameObject parent, float x, float y, float x0, float y0, float x1, float y1, bool screw = false)
    {
        var go = Img(name, parent, x, y, x1 - x0, y1 - y0).gameObject;
        go.Add<CanvasGroup>();
        go.Add<PolygonCollider2D>().points = new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
        var piece = go.Add<PuzzlePiece>(("m_PuzzlePieceName", name), ("m_IsScrew", screw), ("images", new List<ActivateableImage>()), ("winsound", 0), ("losesound", 1));
        var shadow = Img("Schatten", go, 0.1f, -0.1f, x1 - x0, y1 - y0);
        go.Add<PuzzlePieceEffects>(("m_PuzzlePiece", piece), ("m_ShadowImage", shadow));
        return go;
    }

    /// <summary>An anchor at local (x, y) turned by rot degrees; expects names the anchor it joins (or the screw type).</summary>
    static StageAnchor Anchor(GameObject piece, string name, int id, float x, float y, float rot, int expects = -1, params (string, object)[] more)
    {
        var go = Img(name, piece, x, y, 1, 1);
        go.sprite = anchorSprite;
        go.transform.localEulerAngles = new Vector3(0, 0, rot);
        go.gameObject.Add<BoxCollider2D>(("isTrigger", true), ("size", new Vector2(0.6f, 0.6f)));
        var a = go.gameObject.Add<StageAnchor>(("id", id), ("expectedAnchorId", expects), ("m_ConditionalAnchorsIDs", new List<int>()));
        foreach (var (f, v) in more) a.Set(f, v);
        return a;
    }

    static StageAnchor Pivot(GameObject piece, string name, int id, int expects, params (string, object)[] more)
    {
        var a = Anchor(piece, name, id, 0, 0, 0, expects, more);
        a.isPivotAnchor = true;
        return a;
    }

    static GameObject Screw(string name, int type, bool wirbel)
    {
        var screw = Piece(name, null, 6, -3.5f, -0.2f, -0.2f, 0.2f, 0.2f, true);
        var head = Pivot(screw, "Kopf", 0, -1, ("isScrew", true), ("isScrewWirbel", wirbel));
        head.gameObject.Add<ScrewIDHolder>(("screwId", type));
        return Kit.Prefab(screw);
    }

    /// <summary>A draggable tool: image, canvas group and a trigger of the given size.</summary>
    static GameObject Tool(string name, GameObject parent, float x, float y, float w, float h, Vector2 trigger)
    {
        var go = Img(name, parent, x, y, w, h).gameObject;
        go.Add<CanvasGroup>();
        go.Add<BoxCollider2D>(("isTrigger", true), ("size", trigger));
        return go;
    }

    static Image Img(string name, GameObject parent, float x, float y, float w, float h)
    {
        var go = Kit.Obj(name, parent, x, y);
        var img = go.Add<Image>(("sprite", Kit.Sprite(name)));
        img.rectTransform.sizeDelta = new Vector2(w, h);
        return img;
    }

    static ParticleSystem Particles(string name, GameObject parent, bool playOnAwake)
    {
        return Kit.Obj(name, parent).Add<ParticleSystem>(("m_Loop", false), ("m_Duration", 1f), ("m_PlayOnAwake", playOnAwake));
    }

    static ParticleEffectPool Pool(string name, GameObject parent)
    {
        var prefab = Kit.Obj(name + " Partikel");
        prefab.Add<ParticleSystem>(("m_Loop", false), ("m_Duration", 1f));
        Kit.Prefab(prefab);
        return Kit.Obj(name, parent).Add<ParticleEffectPool>(("m_Prefab", prefab.GetComponent<ParticleSystem>()));
    }

    static LANLANEX_SoundList Sounds(string name, params string[] clips)
    {
        var list = ScriptableObject.CreateInstance<LANLANEX_SoundList>();
        list.name = name;
        foreach (var c in clips) list.clips.Add(Kit.Clip(c, 1));
        return list;
    }
}
