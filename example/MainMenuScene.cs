using System.Collections.Generic;
using Doozy.Engine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandIn;
using R = CylevexGameManager.CylevexRaeume;
using G = CylevexGameManager.CylevexSpiele;
using S = CylevexGameManager.CylevexSchwierigkeit;
using Theme = LANLANEX_MusicTheme;

/// <summary>
/// MAIN_MENU: the museum seen from outside and its four rooms side by side (camera bounds and
/// areas per room), a menu animal and a window per game of each room, the room buttons, options,
/// score overview, website links and a debug panel; plus the managers kept across scene loads and
/// the menu's popups.
/// </summary>
public static class MainMenuScene
{
    static readonly R[] Rooms = { R.Saiteninstrumente, R.Blasinstrumente, R.Schlaginstrumente, R.Akustik };
    static readonly G[] Games = { G.Zuordnen, G.Puzzle, G.Tonhoehen };
    static readonly S[] Three = { S.Einfach, S.Fortgeschritten, S.Endlos };

    public static void Build()
    {
        BuildPersistent();
        var menu = Kit.Obj("MainMenu");
        var camGo = Kit.Obj("Main Camera");
        camGo.tag = "MainCamera";
        camGo.transform.position = new Vector3(0, 0, -10);
        var zoomer = camGo.Add<WorldSpaceCameraZoomer>(("cam", camGo.Add<Camera>(("orthographicSize", 5f))));

        // The outside view spans the whole building; each room is a 16:9 part of it.
        var museum = Kit.Obj("Museum");
        var defs = new List<object> { Room(museum, R.Aussenansicht, Vector2.zero, 20, 10, 16, 9, 0, "", out var outside) };
        zoomer.Set("m_BackgroundLeftTop", outside.leftmost).Set("m_BackgroundRightBottom", outside.rightmost);
        var affe = new RuntimeAnimatorController { name = "Affe" };
        var elefant = new RuntimeAnimatorController { name = "Elefant" };
        var papagei = new RuntimeAnimatorController { name = "Papagei" };
        var windows = new List<HauptmenuFensterTrigger>();
        for (int i = 0; i < 4; i++)
        {
            var c = new Vector2(i % 2 == 0 ? -10 : 10, i < 2 ? 5 : -5);
            defs.Add(Room(museum, Rooms[i], c, 8.9f, 5, 6, 3, i + 1, "ROOM_" + Rooms[i].ToString().ToUpper(), out var raum));
            var room = raum.gameObject;
            for (int g = 0; g < 3; g++)
            {
                var tile = Kit.Obj("Tier" + Games[g], room, (g - 1) * 4, -1);
                var anzeige = tile.Add<HauptmenuSpielanzeige>(("m_Textfield", Text(tile, "Label", 0, -1)),
                    ("m_TierAnimator", tile.Add<Animator>()), ("m_AffenAnimator", affe), ("m_ElefantAnimator", elefant),
                    ("m_PapageiAnimator", papagei), ("m_DieserRaum", Rooms[i]), ("m_TargetSpiel", Games[g]));
                tile.Add<Button>().onClick.AddPersistentListener(anzeige, "OnAnimalClicked");

                // A sleeping window: image and snoring while asleep, the light once awake.
                var win = Kit.Obj("Fenster" + Games[g], room, (g - 1) * 4, 2);
                var licht = Kit.Obj("Licht", win);
                licht.SetActive(false);
                var schlaf = Kit.Obj("Schlaf", win);
                windows.Add(win.Add<HauptmenuFensterTrigger>(("m_DieserRaum", Rooms[i]), ("m_TargetSpiel", Games[g]),
                    ("m_ThisImage", win.Add<Image>(("sprite", Kit.Sprite("Fenster")))), ("m_Activate", new[] { licht }),
                    ("m_Dectivate", new[] { schlaf }), ("m_SleepAnimator", schlaf.Add<Animator>())));
            }
        }

        var ui = Kit.Obj("UI");
        ui.Add<Canvas>();
        var options = Kit.Obj("Optionen", ui);
        var warning = Kit.Obj("LeiseWarnung", options);
        Text(warning, "Text", 0, 0, "Der Ton ist sehr leise.");
        var optionsScreen = options.Add<OptionsScreen>(("m_SliderMusic", Kit.Obj("Musik", options).Add<Slider>()),
            ("m_SliderSounds", Kit.Obj("Toene", options).Add<Slider>()),
            ("m_SoundsExampleSound", Kit.Clip("Klangbeispiel", 1.5f)), ("m_TextFieldLowSoundWarning", warning));

        var manager = menu.Add<MainMenuManager>(("m_RaumDefinitions", defs), ("m_CameraZoomer", zoomer),
            ("m_FensterTrigger", windows), ("m_OptionsScreen", optionsScreen));
        Kit.Obj("Switcher", menu).Add<MainMenuSwitcher>();
        foreach (var m in new[] { "ButtonSaiteninstrumente", "ButtonBlasinstrumente", "ButtonSchlaginstrumente", "ButtonAkustik", "ButtonHauptansicht", "EndGame" })
            Button(ui, m, manager, m);

        // Score overview, opened and closed by buttons the way a view is shown and hidden.
        var scores = Kit.Obj("Punkteuebersicht", ui);
        var starters = new List<CylevexSpielStarter>();
        var stars = new List<SterneWertungAnzeige>();
        var on = Kit.Sprite("SternAn");
        var off = Kit.Sprite("SternAus");
        int n = 0;
        foreach (var g in Games)
            foreach (var s in g == G.Tonhoehen ? new[] { S.Einfach, S.Fortgeschritten } : Three)
            {
                var starter = Starter(scores, g + "_" + s, n * 200 - 700, 0, g, s);
                starters.Add(starter);
                var sterne = Kit.Obj("Sterne", starter.gameObject, 0, -60);
                stars.Add(sterne.Add<SterneWertungAnzeige>(("m_Star1", Star(sterne, 1)), ("m_Star2", Star(sterne, 2)), ("m_Star3", Star(sterne, 3)),
                    ("m_StarOn", on), ("m_StarOff", off), ("m_Schwierigkeit", s), ("m_Spiel", g)));
                n++;
            }
        var screen = scores.Add<PunkteuebersichtScreen>(("m_SpielStartButtons", starters), ("m_SterneAnzeigen", stars),
            ("m_DecorationSaiten", Kit.Obj("DekoSaiten", scores)), ("m_DecorationBlas", Kit.Obj("DekoBlas", scores)),
            ("m_DecorationSchlag", Kit.Obj("DekoSchlag", scores)), ("m_DecorationAkustik", Kit.Obj("DekoAkustik", scores)),
            ("m_HeaderText", Text(scores, "Titel", 0, 400)));
        Button(scores, "Weiter", screen, "NextRoom");
        Button(scores, "Zurueck", screen, "PreviousRoom");
        Button(scores, "Schliessen", screen, "CloseScreen").onClick.AddPersistentListener(scores, "SetActive", "False");
        Button(ui, "Punkte", screen, "OpenScreen").onClick.AddPersistentListener(scores, "SetActive", "True");
        scores.SetActive(false);

        // Website links: one shows its address, one a caption of its own.
        var web = Kit.Obj("Webseite", ui).Add<OpenWebsitePopup>(("m_WebsiteAddress", "cylevex-museum.example"));
        Button(web.gameObject, "Link", web, "OpenPopup");
        var imprint = Kit.Obj("Impressum", ui).Add<OpenWebsitePopup>(("m_WebsiteAddress", "cylevex-museum.example/impressum"), ("m_ButtonOverride", "Impressum"));
        Button(imprint.gameObject, "Link", imprint, "OpenPopup");

        // Debug panel: the finished popup with sample values, and a dropdown pair.
        var debug = Kit.Obj("Debug", ui);
        Button(debug, "TestPopup", Kit.Obj("Test", debug).Add<TestPopup>(), "OnTestPopupButtonPressed");
        var dropdowns = Kit.Obj("Dropdowns", debug).Add<DropdownSample>(("text", Text(debug, "Ergebnis", 0, -100)),
            ("dropdownWithoutPlaceholder", Kit.Obj("Ohne", debug).Add<TMP_Dropdown>()),
            ("dropdownWithPlaceholder", Kit.Obj("Mit", debug).Add<TMP_Dropdown>(("value", -1))));
        Button(debug, "Auswerten", dropdowns, "OnButtonClick");
        Kit.Activate();
    }

    /// <summary>A room with its camera bounds (half sizes bw, bh) and one area (half sizes aw, ah) around c.</summary>
    static object Room(GameObject museum, R raum, Vector2 c, float bw, float bh, float aw, float ah, int musicState, string gameEvent, out CylevexRaum r)
    {
        var go = Kit.Obj(raum.ToString(), museum, c.x, c.y);
        var lt = Kit.Obj("LinksOben", go, -bw, bh).transform;
        var rb = Kit.Obj("RechtsUnten", go, bw, -bh).transform;
        var area = Kit.Obj("Bereich", go).Add<PolygonCollider2D>();
        area.points = new[] { new Vector2(-aw, -ah), new Vector2(-aw, ah), new Vector2(aw, ah), new Vector2(aw, -ah) };
        r = go.Add<CylevexRaum>(("m_LeftmostBorder", lt), ("m_RightmostBorder", rb), ("m_CenterPoint", go.transform), ("m_IncludedAreas", new[] { area }));
        return Kit.Make(typeof(MainMenuManager), "CylevexRaumDefinition", ("m_Raum", r), ("m_RaumName", raum),
            ("m_MusicStateID", musicState), ("m_GameEvent", gameEvent));
    }

    /// <summary>The managers kept across scene loads, made once.</summary>
    public static void BuildPersistent()
    {
        if (Object.FindObjectOfType<CylevexGameManager>() != null) return;
        var root = Kit.Obj("Persistent");
        root.Add<CylevexGameManager>();
        root.Add<LANLANEX_SceneLoadManager>();

        var source = Kit.Obj("PooledSource");
        source.Add<AudioSource>(("playOnAwake", false));
        Kit.Prefab(source);
        // One theme: a layer per state (outside, the four rooms, the win), each state sounds its own.
        var theme = ScriptableObject.CreateInstance<Theme>();
        theme.name = "Museum";
        string[] parts = { "Aussen", "Saiten", "Blas", "Schlag", "Akustik", "Sieg" };
        for (int i = 0; i < parts.Length; i++)
        {
            theme.layers.Add(new Theme.LANLANEX_MusicLayer(parts[i]) { layerClip = Kit.Clip(parts[i], 30) });
            var state = new Theme.LANLANEX_AudioState(parts[i], parts.Length);
            state.layerStates[i] = 1;
            theme.states.Add(state);
        }
        var refs = Kit.Obj("GlobalReferencer", root);
        var pool = refs.Add<LANLANEX_SimpleAudioSourcePool>(("m_PoolSize", 5), ("audioPoolPrefab", source));
        var music = Kit.Obj("Music", refs).Add<LANLANEX_MusicManager>(("listOfThemes", new[] { theme }),
            ("mixerGroup", new AudioMixerGroup { name = "Music", audioMixer = new AudioMixer { name = "Mixer" } }));
        refs.Add<LANLANEX_GlobalReferencer>(("m_AudioSources", pool), ("m_MusicManager", music));

        // The overlay is a child, so hiding it when faded in leaves the fader running.
        var fade = Kit.Obj("FadeToBlack", root);
        fade.Add<Canvas>();
        var overlay = Kit.Obj("Overlay", fade);
        var loading = Kit.Obj("Loading", overlay).Add<CanvasGroup>(("alpha", 0f));
        overlay.SetActive(false);
        fade.Add<LANLANEX_FadeToBlack>(("m_CanvasGroup", overlay.Add<CanvasGroup>(("alpha", 0f))), ("m_CanvasGroupLoadingIndicator", loading));
        Kit.Activate();
    }

    public static void RegisterPopups()
    {
        Difficulty("ZuordnenDifficulty", G.Zuordnen, Three);
        Difficulty("PuzzleInstrumentSelection", G.Puzzle, Three);
        Difficulty("TonFindenDifiiculty", G.Tonhoehen, S.Einfach, S.Fortgeschritten);

        var tutorial = Popup("StartTutorial");
        Text(tutorial, "Frage", 0, 100, "Möchtest du zuerst das Tutorial spielen?");
        Kit.Obj("Ja", tutorial, -200, -100).Add<CylevexSpielStarter>(("m_Spiel", G.Puzzle), ("m_StartTutorial", true));
        Kit.Obj("Nein", tutorial, 200, -100).Add<CylevexSpielStarter>(("m_Spiel", G.Puzzle), ("m_IsStartTutorialNo", true));
        Host.RegisterPopup("StartTutorial", Kit.Prefab(tutorial));

        var link = Popup("LinkZurWebseite");
        var label = Text(link, "Adresse", 0, 50);
        link.GetComponent<UIPopup>().Data.Labels.Add(label.gameObject);
        Button(link, "Oeffnen", link.Add<OpenWebsite>(("m_TextField", label)), "OnClickWebsite");
        Host.RegisterPopup("LinkZurWebseite", Kit.Prefab(link));
    }

    /// <summary>A popup with a start button per difficulty of one game.</summary>
    static void Difficulty(string name, G spiel, params S[] levels)
    {
        var root = Popup(name);
        for (int i = 0; i < levels.Length; i++) Starter(root, levels[i].ToString(), i * 300 - 300, 0, spiel, levels[i]);
        Host.RegisterPopup(name, Kit.Prefab(root));
    }

    /// <summary>A popup root with a close button; the back key closes it too.</summary>
    static GameObject Popup(string name)
    {
        var root = Kit.Obj(name);
        Button(root, "Schliessen", root.Add<UIPopup>(), "Hide", "False");
        root.Add<PopupAndroidBack>();
        return root;
    }

    static CylevexSpielStarter Starter(GameObject parent, string name, float x, float y, G spiel, S level)
    {
        var go = Kit.Obj(name, parent, x, y);
        return go.Add<CylevexSpielStarter>(("m_Spiel", spiel), ("m_Schwierigkeit", level),
            ("m_Caption", Text(go, "Titel", 0, 40)), ("m_Highscore", Text(go, "Highscore", 0, -20)));
    }

    static Image Star(GameObject parent, int i) { return Kit.Obj("Stern" + i, parent, i * 40 - 80, 0).Add<Image>(); }

    static TextMeshProUGUI Text(GameObject parent, string name, float x, float y, string text = "")
    {
        return Kit.Obj(name, parent, x, y).Add<TextMeshProUGUI>(("text", text));
    }

    static Button Button(GameObject parent, string name, Object target, string method, string argument = null)
    {
        var b = Kit.Obj(name, parent).Add<Button>();
        b.onClick.AddPersistentListener(target, method, argument);
        return b;
    }
}
