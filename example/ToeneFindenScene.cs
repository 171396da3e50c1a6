using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I = ToeneFindenGameManager.ToeneFindenInstrument;
using R = CylevexGameManager.CylevexRaeume;

/// <summary>
/// TOENE_FINDEN: the game manager with the eight instruments, each a TonFindenInstrument with the
/// notes c d e f g a h c' and its input (note buttons, xylophone mallet and bars, tuning forks and
/// their strike pad, glasses, ukulele strings), the parrot with its speech bubbles, the hint arrow,
/// score, time slider and end button. The world is laid out in pixels, as src/ expects (the fork is
/// held 105/60 units off the pointer, a strike is a step over 12 units): the camera (orthographic
/// size 540, fitted by the zoomer to each instrument's outline) shows x -960..960 and y -540..540,
/// so a screen point is the world point plus (960, 540). Inputs of an instrument sit in a row,
/// 120 apart from x = -420.
/// </summary>
public static class ToeneFindenScene
{
    static readonly string[] Notes = { "c", "d", "e", "f", "g", "a", "h", "c'" };
    static ToeneFindenGameManager gm;
    static Camera cam;
    static TonFindenHilfePfeil hint;
    static Transform world;
    static ParticleSystem ps, konfetti, staub;
    static readonly List<object> modes = new List<object>();

    static AnimationCurve Curve(params float[] tv)
    {
        var k = new Keyframe[tv.Length / 2];
        for (int i = 0; i < k.Length; i++) k[i] = new Keyframe(tv[2 * i], tv[2 * i + 1]);
        return new AnimationCurve(k);
    }

    static Image Img(string name, Component parent, float x, float y, float w, float h)
    {
        var img = Kit.Obj(name, parent.transform, x, y).Add<Image>(("sprite", Kit.Sprite(name)));
        img.rectTransform.sizeDelta = new Vector2(w, h);
        return img;
    }

    static TextMeshProUGUI Txt(string name, Component parent, float x, float y, string text = "")
    {
        return Kit.Obj(name, parent.transform, x, y).Add<TextMeshProUGUI>(("text", text));
    }

    static ParticleSystem PS(string name, Component parent)
    {
        return Kit.Obj(name, parent.transform).Add<ParticleSystem>(("m_PlayOnAwake", false));
    }

    static void Btn(Component c, Object target, string method)
    {
        c.gameObject.Add<Button>().onClick.AddPersistentListener(target, method);
    }

    static BoxCollider2D Box(Component c, float w, float h, bool trigger = false)
    {
        return c.gameObject.Add<BoxCollider2D>(("size", new Vector2(w, h)), ("isTrigger", trigger));
    }

    /// <summary>An arrow whose image (a child, so the bobbing stays local) fades in and out.</summary>
    static TonFindenHilfePfeil Arrow(string name, Component parent, float x, float y)
    {
        var go = Kit.Obj(name, parent.transform, x, y);
        return go.Add<TonFindenHilfePfeil>(("m_PfeilHinweis", Img("Pfeil", go.transform, 0, 0, 80, 80)),
            ("m_PfeilLinks", Kit.Sprite("PfeilLinks")), ("m_PfeilRechts", Kit.Sprite("PfeilRechts")),
            ("m_PfeilSichtbar", Color.white), ("m_PfeilUnsichtbar", Color.clear),
            ("m_PfeilSpeedCurve", Curve(0, 0, 0.5f, 1, 1, 0)));
    }

    /// <summary>
    /// An instrument root under the world canvas with its outline (a disabled polygon the zoomer
    /// fits the camera to), the playing / confetti / dust particles its inputs share, the tutorial
    /// motes and the eight notes with silent 0.6 s clips.
    /// </summary>
    static TonFindenInstrument Instrument(I kind, R raum, out RectTransform root, int fehler = 1)
    {
        var go = Kit.Obj(kind.ToString(), world);
        root = go.Add<RectTransform>();
        root.sizeDelta = new Vector2(1920, 1080);
        go.Add<PolygonCollider2D>(("m_Paths", new List<Vector2[]> { new[] { new Vector2(-960, -540), new Vector2(-960, 540), new Vector2(960, 540), new Vector2(960, -540) } })).enabled = false;
        ps = PS("Spielen", root); konfetti = PS("Konfetti", root); staub = PS("Staub", root);
        var tones = new List<object>();
        for (int i = 0; i < 8; i++)
            tones.Add(Kit.Make(typeof(TonFindenInstrument.Ton), ("caption", Notes[i]),
                ("audioClip", Kit.Clip(kind + "_" + Notes[i], 0.6f)), ("notenlinien", Kit.Sprite("Notenlinien_" + Notes[i])),
                ("notenkey", i == 7 ? Kit.Sprite("Oktavzeichen") : null), ("notenname", kind == I.Schlagzeug ? "" : Notes[i].ToUpper())));
        var inst = go.Add<TonFindenInstrument>(("m_GameManager", gm), ("m_TonListe", tones), ("m_InstrumentName", kind.ToString()),
            ("m_FehlerMultiplier", fehler), ("m_PlayingParticleSystem", ps), ("m_PlayingParticleSystemSuccess", konfetti),
            ("m_PlayingParticleSystemFailure", staub), ("m_HinweisAnzeige", hint),
            ("m_Notenschluessel", Kit.Sprite(kind == I.Posaune ? "Bassschluessel" : "Violinschluessel")),
            ("m_MotesBeforeStart", PS("Funken", root)), ("m_MotesSecond", PS("Funken2", root)));
        modes.Add(Kit.Make(typeof(ToeneFindenGameManager.ToeneFindenMode), ("raum", raum), ("instrument", kind),
            ("instrumentManager", inst), ("instrumentObject", new[] { go })));
        return inst;
    }

    public static void Build()
    {
        modes.Clear();
        var camGo = Kit.Obj("Main Camera");
        camGo.tag = "MainCamera";
        camGo.transform.position = new Vector3(0, 0, -10);
        cam = camGo.Add<Camera>(("orthographic", true), ("orthographicSize", 540f));
        var bg = Kit.Obj("Hintergrund");
        Transform lt = Kit.Obj("LinksOben", bg, -960, 540).transform, rb = Kit.Obj("RechtsUnten", bg, 960, -540).transform;
        var zoomer = camGo.Add<WorldSpaceCameraZoomer>(("cam", cam), ("m_BackgroundLeftTop", lt), ("m_BackgroundRightBottom", rb));

        var gmGo = Kit.Obj("ToeneFindenGameManager");
        gm = gmGo.Add<ToeneFindenGameManager>();
        var w = Kit.Obj("Instrumente");
        w.Add<RectTransform>();
        w.Add<Canvas>(("renderMode", RenderMode.WorldSpace), ("worldCamera", cam));
        world = w.transform;
        var ui = Kit.Obj("UI").Add<Canvas>();

        // UI: fade, parrot (tap: start / replay), speech bubbles, hint arrow, names, score, time, end.
        var blende = Img("SpielstartBlende", ui, 0, 0, 1920, 1080);
        var papagei = Img("Papagei", ui, -760, 300, 260, 300);
        Btn(papagei, gm, "SpieleAktuellenTon");
        var singen = Img("PapageiSingen", papagei, 120, 60, 100, 100);
        var blase1 = Img("SprechblaseTonname", ui, -480, 420, 200, 120);
        var tonname = Txt("Tonname", blase1, 0, 0);
        var blase2 = Img("SprechblaseTongrafik", ui, -480, 240, 280, 180);
        Image linien = Img("Notenlinien", blase2, 20, 0, 200, 120), schluessel = Img("Notenschluessel", blase2, -100, 0, 60, 120),
            key = Img("Vorzeichen", blase2, -60, 0, 40, 60);
        hint = Arrow("HinweisPfeil", ui, -480, 80);
        var score = Txt("Punkte", ui, 800, -480, "0");
        var zeit = Kit.Obj("Zeit", ui.transform, 0, 500);
        var slider = zeit.Add<Slider>(("m_Value", 1f));
        var zeitFarbe = Img("ZeitFarbe", zeit.transform, 0, 0, 800, 30);
        Btn(Img("Beenden", ui, 880, 480, 100, 100), gm, "ButEndGame");
        GamePopups.HelpButton(Img("Hilfe", ui, 880, 360, 100, 100).gameObject);

        var pp = Kit.Obj("PunkteAnzeige");
        var ppRect = pp.Add<RectTransform>();
        var ppText = Txt("Text", pp.transform, 0, 0);
        pp.Add<PunktzahlTextAnimation>(("m_MovementHeight", 80f), ("m_CanvasGroup", pp.Add<CanvasGroup>()), ("m_TextField", ppText),
            ("m_RectTransform", ppRect), ("m_RedFull", new Color(1, 0.2f, 0.2f)), ("m_LightFull", Color.white),
            ("m_AnimationCurve", Curve(0, 0, 1, 1)));
        Kit.Prefab(pp);

        // Tap instruments: a Button per note calls its TonFindenClickAusloeser. The trombone's slide
        // runs the other way (c on the right), so its miss direction is turned round; the drums
        // show the press by animation instead of sprites.
        foreach (var (kind, raum) in new[] { (I.Posaune, R.Blasinstrumente), (I.Blockfloete, R.Blasinstrumente), (I.Harfe, R.Saiteninstrumente), (I.Schlagzeug, R.Schlaginstrumente) })
        {
            var inst = Instrument(kind, raum, out var root, kind == I.Posaune ? -1 : 1);
            for (int i = 0; i < 8; i++)
            {
                var img = Img(kind + "_" + Notes[i], root, kind == I.Posaune ? 420 - 120 * i : -420 + 120 * i, -150, 100, 200);
                bool anim = kind == I.Schlagzeug;
                var a = img.gameObject.Add<TonFindenClickAusloeser>(("m_PlayingParticleSystem", ps), ("m_PlayingParticleSystemKonfetti", konfetti),
                    ("m_PlayingParticleSystemDust", staub), ("m_Instrument", inst), ("m_TonName", Notes[i]), ("m_TargetImage", img),
                    ("m_RegularSprite", img.sprite), ("m_PressedSprite", Kit.Sprite(img.name + "_gedrueckt")), ("m_PlayAnimation", anim), ("m_SwitchBackTargetImage", !anim),
                    ("m_Animator", anim ? img.gameObject.Add<Animator>() : null), ("m_GameManager", gm), ("m_FirstTimeActivator", PS("Erstmals", img)));
                Btn(img, a, "SpieleTon");
            }
        }

        // Xylophone: the mallet (its head a trigger, held by the handle 100 above it) strikes the
        // bars below; a highlight image mirrors the mallet's pose.
        {
            var inst = Instrument(I.Xylophon, R.Schlaginstrumente, out var root);
            inst.Set("m_ArrowShow", Arrow("PfeilSchlagen", root, 0, 60));
            var mallet = Img("Schlaegel", root, 0, 250, 60, 60);
            Box(mallet, 60, 60, true);
            var xyl = mallet.gameObject.Add<TonFindenXylophon>(("m_WorldCamera", cam), ("dragRectTransform", mallet.rectTransform),
                ("dragRectTransformParent", root), ("m_GameManager", gm), ("m_Instrument", inst),
                ("m_SchlaegerAnimator", mallet.gameObject.Add<Animator>()), ("m_GrabPoint", Kit.Obj("Griff", mallet.transform, 0, 100).transform));
            Img("SchlaegelGlanz", root, 0, 250, 60, 60).gameObject.Add<MirrorImage>(("m_TargetImage", mallet));
            for (int i = 0; i < 8; i++)
            {
                var bar = Img("Xylophon_" + Notes[i], root, -420 + 120 * i, -150, 100, 260 - 15 * i);
                Box(bar, 100, 260 - 15 * i);
                bar.gameObject.Add<TonFindenXylophonTon>(("m_TonName", Notes[i]), ("m_PlayingParticleSystem", ps),
                    ("m_PlayingParticleSystemKonfetti", konfetti), ("m_PlayingParticleSystemDust", staub), ("m_Instrument", inst),
                    ("m_Schlaeger", xyl), ("m_GameManager", gm), ("m_TargetAnimation", bar.gameObject.Add<Animator>()));
            }
        }

        // Tuning forks stand at y -250; the dragged fork (a child with a collider) is struck against
        // the pad, a trigger at (600, 150); the set-down arrow moves above the fork in hand.
        {
            var inst = Instrument(I.Stimmgabel, R.Akustik, out var root);
            inst.Set("m_ArrowShow", Arrow("PfeilZumKlotz", root, 600, 300));
            var klotz = Img("Anschlagklotz", root, 600, 150, 160, 80);
            Box(klotz, 160, 80, true);
            var pad = klotz.gameObject.Add<ToeneFindenStimmgabelCollider>();
            var zurueck = Arrow("PfeilZuruecklegen", root, 0, -40);
            var impact = Kit.Clip("Stimmgabel_Anschlag", 0.5f);
            for (int i = 0; i < 8; i++)
            {
                var fork = Img("Stimmgabel_" + Notes[i], root, -420 + 120 * i, -250, 40, 160);
                var drag = Img("Gabel", fork, 0, 0, 40, 160);
                drag.enabled = false;
                Box(drag, 40, 160);
                var zittern = Img("Zittern", fork, 0, 0, 40, 160);
                fork.gameObject.Add<TonFindenStimmgabel>(("m_WorldCamera", cam), ("dragTarget", drag.rectTransform), ("dragTargetParent", fork.rectTransform),
                    ("dragImage", drag), ("stehendeStimmgabel", fork), ("stehendeStimmgabelZittern", zittern),
                    ("stehendeStimmgabelZitternPosition", zittern.transform), ("stimmgabelCollider", pad),
                    ("stimmgabelDragSchwingen", Img("Schwingen", drag, 0, 0, 60, 180)), ("m_ColorVisible", Color.white),
                    ("m_ColorInvisible", Color.clear), ("dragImageStimmgabel", Kit.Sprite("Gabel_gezogen")), ("m_Instrument", inst),
                    ("m_StimmgabelImpact", impact), ("m_ParticlePlaying", ps), ("m_ParticleConfetti", konfetti), ("m_ParticleDust", staub),
                    ("m_ZuruecklegenPfeil", zurueck.transform), ("m_ArrowShow", zurueck), ("m_TonFindenManager", gm),
                    ("m_Animator", fork.gameObject.Add<Animator>()), ("m_TonName", Notes[i]));
            }
        }

        // Glasses: each plays its own loop while rubbed; the two particle orbits are shared and
        // moved to the glass in use.
        {
            var inst = Instrument(I.Glaeser, R.Akustik, out var root);
            RotateAroundEllipsis Orbit(string name)
            {
                var o = Kit.Obj(name, root);
                return o.Add<RotateAroundEllipsis>(("radius", 70f), ("m_TimeScale", 3f), ("heightSquash", 2f),
                    ("m_ParticleSystem", o.Add<ParticleSystem>(("m_PlayOnAwake", false))));
            }
            RotateAroundEllipsis orbit = Orbit("Funkenbahn"), semi = Orbit("Funkenhinweis");
            for (int i = 0; i < 8; i++)
            {
                var glas = Img("Glaeser_" + Notes[i], root, -420 + 120 * i, -150, 100, 160);
                glas.gameObject.Add<ToeneFindenGlasRudern>(("m_ParticleRotator", orbit), ("m_ParticleRotatorSemi", semi), ("m_TargetImageGlas", glas),
                    ("m_GlassNormal", glas.sprite), ("m_GlassHighlight", Kit.Sprite(glas.name + "_leuchtend")), ("m_TonName", Notes[i]),
                    ("m_TargetSound", Kit.Clip("Glas_" + Notes[i] + "_Schleife", 2f)), ("m_InstrumentManager", inst), ("m_WorldCamera", cam),
                    ("m_ParticlesPlaying", ps), ("m_ParticlesConfetti", konfetti), ("m_ParticlesDust", staub), ("m_TonFindenManager", gm));
                if (i == 0) { orbit.Set("m_CenterPoint", glas.transform); semi.Set("m_CenterPoint", glas.transform); }
            }
        }

        // Ukulele: eight upright strings; a tap or a swipe over one plays it.
        {
            var inst = Instrument(I.Ukulele, R.Saiteninstrumente, out var root);
            for (int i = 0; i < 8; i++)
            {
                var s = Img("Ukulele_" + Notes[i], root, -420 + 120 * i, 0, 30, 500);
                var u = s.gameObject.Add<TonFindenUkulele>(("m_TonName", Notes[i]), ("m_Instrument", inst), ("m_GameManager", gm),
                    ("m_Animator", s.gameObject.Add<Animator>()), ("m_PlayingParticleSystem", ps),
                    ("m_PlayingParticleSystemKonfetti", konfetti), ("m_PlayingParticleSystemDust", staub));
                s.gameObject.Add<TonFindenUkuleleActivator>(("m_Ukulele", u));
            }
        }

        Animator Anim(Component c) => c.gameObject.Add<Animator>();
        gmGo.Add<ToeneFindenGameManager>(("m_TxtScore", score.gameObject.Add<TextExplodeAnimator>(("m_Text", score))),
            ("m_SpielDefinitionen", modes), ("m_SpielstartBlende", blende), ("m_SpielstartBlendeDark", new Color(0, 0, 0, 0.6f)),
            ("m_SpielstartBlendeLight", Color.clear), ("m_InstrumentenName", Txt("InstrumentenName", ui, 700, 480)),
            ("m_InstrumentenNameUntertitel", Txt("Untertitel", ui, 700, 430, "Finde den Ton des Papageis")),
            ("m_UISounds", gmGo.Add<LANLANEX_StandardUISounds>()), ("m_PapageiAnimator", Anim(papagei)),
            ("m_SprechblaseTonname", Anim(blase1)), ("m_SprechblaseTongrafik", Anim(blase2)), ("m_SprechblaseTonnameText", tonname),
            ("m_SprechblaseTongrafikImage", linien), ("m_SprechblaseTongrafikNotenschluesselImage", schluessel),
            ("m_SprechblaseTongrafikNotenKeyImage", key), ("m_PapageiSingenLines", singen), ("m_PapageiSingenVisible", Color.white),
            ("m_PapageiSingenInvisible", Color.clear), ("m_WorldSpaceZoomer", zoomer), ("m_BackgroundLeftmost", lt), ("m_BackgroundRight", rb),
            ("RoundTime", 90f), ("m_TimeSliderDefaultColor", Color.green), ("m_TimeSliderColorRed", Color.red),
            ("m_TimeSliderAnimationCurve", Curve(0, 0, 0.8f, 0, 1, 1)), ("m_TimeOverAudio", Kit.Clip("ZeitLaeuftAb", 2f)),
            ("m_TimeSliderColor", zeitFarbe), ("m_TimeSliderExplode", zeit.transform), ("m_TimeLeftSlider", slider),
            ("m_SliderGrowCurve", Curve(0, 0, 1, 1)), ("m_PointsDisplayPrefab", pp), ("m_PointsDisplayParent", world),
            ("m_PapageiNein", Kit.Clip("Papagei_Nein", 1f)), ("m_PapageiYes", Kit.Clip("Papagei_Ja", 0.8f)),
            ("m_PapageiNeutral", Kit.Clip("Papagei_Neutral", 0.8f)), ("m_ButtonTap", Kit.Clip("Tippen", 0.2f)));
        Kit.Activate();
    }
}
