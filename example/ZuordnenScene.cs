/*
 * Builds the ZUORDNEN scene as one object graph. Build makes the camera and zoomer, then the game
 * manager, so that the targets, the card and the buttons can point at it. It then builds one mode
 * per room from definition assets, followed by the card, the monkey, the effects, the pooled
 * points display and the UI. Only when every part exists does the long Set chain wire them all
 * into the manager. Kit.Activate comes last.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using R = CylevexGameManager.CylevexRaeume;

/// <summary>
/// ZUORDNEN: per room three instrument targets in a row (the third for Fortgeschritten and Endlos
/// only), the card below them held by the monkey, a camera fitted by the zoomer, the UI with
/// score, time slider, end and Akustik help buttons, the effects and a pooled points display.
/// </summary>
public static class ZuordnenScene
{
    /// <summary>
    /// Indexed [room][slot], and row r is paired with room (R)r, so the rows must follow the room
    /// enum's order 0..3. Slot 0 supplies each room's tutorial card, and slot 2 is the
    /// advanced-only target.
    /// </summary>
    static readonly string[][] Instrumente =
    {
        new[] { "Gitarre", "Harfe", "Geige" },
        new[] { "Blockflöte", "Posaune", "Saxophon" },
        new[] { "Trommel", "Xylophon", "Pauke" },
        new[] { "Stimmgabel", "Glas", "Lautsprecher" },
    };

    /// <summary>
    /// Every call creates a new list asset, so each definition and each monkey sound set holds its
    /// own clips, each the given number of seconds long.
    /// </summary>
    static LANLANEX_SoundList Sounds(float seconds, params string[] names)
    {
        var list = ScriptableObject.CreateInstance<LANLANEX_SoundList>();
        foreach (var n in names) list.clips.Add(Kit.Clip(n, seconds));
        return list;
    }

    static ParticleSystem Particles(string name, Transform parent, bool loop, bool playOnAwake = false)
    {
        // Every effect made here runs for 1 s per cycle; only loop and play-on-awake differ
        // between callers.
        return Kit.Obj(name, parent).Add<ParticleSystem>(("m_Loop", loop), ("m_PlayOnAwake", playOnAwake), ("m_Duration", 1f));
    }

    /// <summary>
    /// Identity ramp from (0, 0) to (1, 1), used for the points display and the slider growth.
    /// </summary>
    static AnimationCurve Linear() { return new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)); }

    public static void Build()
    {
        var camGo = Kit.Obj("Main Camera");
        camGo.tag = "MainCamera";
        camGo.transform.position = new Vector3(0, 0, -10);
        // Half-height 5 units, so the background corners at (-9, 5) and (9, -5) enclose an 18 by
        // 10 unit world for the zoomer to fit.
        var cam = camGo.Add<Camera>(("orthographic", true), ("orthographicSize", 5f));
        var zoomer = camGo.Add<WorldSpaceCameraZoomer>(("cam", cam));

        var gm = Kit.Obj("ZuordnenGameManager").Add<ZuordnenGameManager>();
        var welt = Kit.Obj("Zuordnen").transform;
        var linksOben = Kit.Obj("Hintergrund links oben", welt, -9, 5).transform;
        var rechtsUnten = Kit.Obj("Hintergrund rechts unten", welt, 9, -5).transform;
        zoomer.Set("m_BackgroundLeftTop", linksOben).Set("m_BackgroundRightBottom", rechtsUnten);

        var klang = Kit.Sprite("Klangbeispiel");
        var klangAkustik = Kit.Sprite("Klangbeispiel Akustik");

        // A mode per room; the first instrument's card comes first (name, sound, sound, picture).
        var modes = new List<object>();
        // r runs 0..3, picking both the Instrumente row and the room enum value.
        for (int r = 0; r < 4; r++)
        {
            var raum = Kit.Obj("Raum " + (R)r, welt).transform;
            var targets = new List<InstrumentDragTarget>();
            for (int i = 0; i < 3; i++)
            {
                string n = Instrumente[r][i];
                // Only slot 2 is advanced, and such a target gets a null highlight sprite.
                bool adv = i == 2;
                var def = ScriptableObject.CreateInstance<ZuordnenInstrumentDefinition>();
                def.name = n;
                def.m_InstrumentTitel = n;
                // Index 0 is the resting picture and index 1 the " gespielt" picture; later lines
                // read both indices.
                def.m_SpriteList = new List<Sprite> { Kit.Sprite(n), Kit.Sprite(n + " gespielt") };
                def.m_Klangbeispiele = Sounds(4, n + " Klang");
                def.m_Erfolgssounds = Sounds(1, n + " richtig");
                // Targets stand at x = -5, 0 and 5 for i = 0, 1, 2, at height 1.5 inside their
                // room.
                var go = Kit.Obj(n, raum, -5 + 5 * i, 1.5f);
                // A 3 by 3 square with its top edge raised to a peak at (0, 1.8).
                go.Add<PolygonCollider2D>().points = new[]
                {
                    new Vector2(-1.5f, -1.5f), new Vector2(-1.5f, 1.5f), new Vector2(0, 1.8f), new Vector2(1.5f, 1.5f), new Vector2(1.5f, -1.5f),
                };
                var bild = Kit.Sprite(n + " Ziel");
                targets.Add(go.Add<InstrumentDragTarget>(
                    ("m_Config", def),
                    ("m_SpriteRenderer", go.Add<Image>(("sprite", bild))),
                    ("m_SpriteRegular", bild),
                    ("m_SpriteHighlighted", adv ? null : Kit.Sprite(n + " hervorgehoben")),
                    ("m_GameManager", gm),
                    ("m_FortgeschrittenOnly", adv)));
            }
            var first = targets[0].instrumentDefinition;
            if (r == 0)
            {
                // The violin also takes the guitar's plucking picture.
                targets[2].instrumentDefinition.m_AuchRichtig = first;
                // first.m_SpriteList[1] is the guitar's " gespielt" sprite.
                targets[2].instrumentDefinition.m_AuchRichtigSprite = first.m_SpriteList[1];
            }
            // Rooms 1 and 3 show a sound card: the generic sound picture for room 1, the Akustik
            // one for room 3, plus the first instrument's sound. Rooms 0 and 2 show a picture card
            // without audio. For r = 2 that is the drum's resting sprite with an empty title; room
            // 0 alone uses its "Anleitung" sprite and the instrument title.
            bool sound = r % 2 == 1;
            var tutorial = Kit.Make(typeof(ZuordnenGameManager), "KartenZuordnung",
                ("target", targets[0]),
                ("sprite", sound ? (r == 3 ? klangAkustik : klang) : r == 0 ? Kit.Sprite("Anleitung " + first.name) : first.m_SpriteList[0]),
                ("audio", sound ? first.m_Klangbeispiele.clips[0] : null),
                ("title", r == 0 ? first.m_InstrumentTitel : ""));
            modes.Add(Kit.Make(typeof(ZuordnenGameManager), "ZuordnenMode",
                ("raum", (R)r),
                ("kameraPosition", Kit.Obj("Kameraposition", raum, 0, -3.5f).transform),
                ("instrumente", targets),
                ("tutorial", tutorial)));
        }

        var karte = Kit.Obj("Karte", welt, 0, -2.5f);
        // A 1.6 by 2 trigger centred at (0, -2.5), below the targets' row at 1.5.
        karte.Add<BoxCollider2D>(("size", new Vector2(1.6f, 2f)), ("isTrigger", true));
        var drag = karte.Add<KarteDragSource>(
            ("m_GameManager", gm),
            ("m_Image", Kit.Obj("Bild", karte).Add<Image>()),
            ("m_Title", Kit.Obj("Titel", karte, 0, -0.7f).Add<TextMeshProUGUI>()),
            ("m_Camera", cam));

        var affe = Kit.Obj("Affe", welt, -6, -3);
        // The hand is placed relative to the monkey, at (-4.8, -2.5) in the world, near the card.
        var halteKarte = Kit.Obj("Hand mit Karte", affe, 1.2f, 0.5f);
        halteKarte.Add<Image>(("sprite", Kit.Sprite("Affenhand")));

        // Effects: the start glitter goes once stopped; a welcome sparkle (its sparks started a frame
        // late) stops by itself, and its holder goes when it is gone; a note circles a point.
        var glitzer = Particles("Startglitzer", welt, true, true);
        // This effect is only deactivated, while the welcome sparkle at 408 is destroyed.
        glitzer.gameObject.Add<CFX_AutoDestructShuriken>(("OnlyDeactivate", true));
        var halter = Kit.Obj("Effekte", welt);
        halter.Add<CFX_AutodestructWhenNoChildren>();
        var funkeln = Particles("Willkommensfunkeln", halter.transform, true, true).gameObject;
        Particles("Funken", funkeln.transform, true);
        funkeln.Add<CFX_ShurikenThreadFix>();
        funkeln.Add<CFX_AutoStopLoopedEffect>(("effectDuration", 2.5f));
        funkeln.Add<CFX_AutoDestructShuriken>(("OnlyDeactivate", false));
        funkeln.Add<CFX_Demo_Translate>();
        // The note starts 2 units right of the pivot at (6, -3) and turns about it at speed 30.
        var drehpunkt = Kit.Obj("Drehpunkt", welt, 6, -3).transform;
        Kit.Obj("Schwebende Note", welt, 8, -3).Add<CFX_Demo_RotateCamera>(("speed", 30f), ("rotationCenter", drehpunkt));

        // Points display: a pooled "+5" that rises and fades.
        var punkteParent = Kit.Obj("Punkteanzeigen", welt).transform;
        var pp = Kit.Obj("Punkteanzeige");
        pp.Add<PunktzahlTextAnimation>(
            ("m_LerpSpeed", 1f), ("m_MovementHeight", 1f),
            ("m_CanvasGroup", pp.Add<CanvasGroup>()),
            ("m_TextField", Kit.Obj("Text", pp).Add<TextMeshProUGUI>()),
            ("m_RectTransform", pp.Add<RectTransform>()),
            ("m_RedFull", new Color(0.9f, 0.1f, 0.1f)), ("m_LightFull", new Color(1f, 0.95f, 0.6f)),
            ("m_AnimationCurve", Linear()));
        Kit.Prefab(pp);

        var ui = Kit.Obj("UI");
        // The UI canvas renders through the same camera; its children are placed in pixel offsets
        // such as (800, 480), not world units.
        ui.Add<Canvas>(("renderMode", RenderMode.ScreenSpaceCamera), ("worldCamera", cam));
        var hintergrund = Kit.Obj("Hintergrund", ui).Add<Image>();
        var score = Kit.Obj("Punkte", ui, 800, 480).Add<TextMeshProUGUI>();
        var slider = Kit.Obj("Zeit", ui, 0, 480).Add<Slider>(("maxValue", 1f));
        var fuellung = Kit.Obj("Fuellung", slider.gameObject).Add<Image>();
        var ende = Kit.Obj("Beenden", ui, -850, 480).Add<Button>();
        // Listeners are bound by method name, so a renamed manager method breaks the buttons
        // silently.
        ende.onClick.AddPersistentListener(gm, "ButEndGame");
        var hilfe = Kit.Obj("Hilfe Akustik", ui, -850, 350).Add<Button>();
        hilfe.onClick.AddPersistentListener(gm, "ButAkustikHilfe");

        // Runs after every part exists, so each reference passed here is already built. The mode
        // list is passed exactly as filled above.
        gm.Set("m_SpielDefinitionen", modes)
            .Set("m_TxtScore", score.gameObject.Add<TextExplodeAnimator>(("m_Text", score)))
            .Set("m_DragKarte", drag)
            .Set("m_AfeenHalteKarte", halteKarte)
            .Set("m_AffenAnimator", affe.Add<Animator>())
            .Set("m_KlangbeispielSprite", klang)
            .Set("m_KlangbeispielSpriteAkustik", klangAkustik)
            .Set("m_InstrumentnameSprite", Kit.Sprite("Instrumentname"))
            .Set("m_MusicalNotesParticles", Particles("Noten", welt, true))
            .Set("m_StarsParticles", Particles("Sterne", welt, true))
            .Set("m_ConfettiParticles", Particles("Konfetti", welt, false))
            .Set("m_DustParticles", Particles("Staub", welt, false))
            .Set("m_StartGlitterParticles", glitzer)
            .Set("m_WorldSpaceZoomer", zoomer)
            .Set("m_WorldSpaceCamera", cam)
            .Set("m_BackgroundLeftmost", linksOben)
            .Set("m_BackgroundRight", rechtsUnten)
            .Set("m_TimeLeftSlider", slider)
            .Set("m_UIBackground", hintergrund)
            .Set("m_BackgroundColorDark", new Color(0.15f, 0.15f, 0.3f))
            .Set("m_BackgroundColorLight", new Color(0.85f, 0.9f, 1f))
            .Set("m_AkustikraumHilfeButton", hilfe.gameObject)
            .Set("m_TimeSliderDefaultColor", new Color(0.3f, 0.8f, 0.3f))
            .Set("m_TimeSliderColorRed", Color.red)
            .Set("m_TimeSliderAnimationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.8f, 0), new Keyframe(1, 1)))
            .Set("m_TimeOverAudio", Kit.Clip("Zeit läuft ab", 10))
            .Set("m_TimeSliderColor", fuellung)
            .Set("m_TimeSliderExplode", slider.transform)
            .Set("m_SliderGrowCurve", Linear())
            .Set("m_PointsDisplayPrefab", pp)
            .Set("m_PointsDisplayParent", punkteParent)
            .Set("m_AudioError", Kit.Clip("Fehler", 0.5f))
            .Set("m_ButtonTap", Kit.Clip("Tippen", 0.2f))
            .Set("m_AffeNormal", Sounds(1, "Affe 1", "Affe 2"))
            .Set("m_AffeAufgeregt", Sounds(1, "Affe aufgeregt 1", "Affe aufgeregt 2"));
        // Activation comes last, after all the manager's fields are set.
        Kit.Activate();
    }
}
