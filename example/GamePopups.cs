using Doozy.Engine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using R = CylevexGameManager.CylevexRaeume;
using S = CylevexGameManager.CylevexSchwierigkeit;

/// <summary>
/// The popups the games open: the finished popup, the three game tutorials, the Akustik help of
/// Zuordnen and the instrument help (PuzzleHilfe, opened by a help button in the games).
/// </summary>
public static class GamePopups
{
    public static void RegisterAll()
    {
        Register("CylevexGameFinished", Finished());
        Register("Tutorial1", Info("Tutorial1", "Ziehe die Karte auf das passende Instrument."));
        Register("Tutorial2", Info("Tutorial2", "Setze die Teile des Instruments zusammen."));
        Register("Tutorial3", Info("Tutorial3", "Hör dem Papagei zu und spiele den Ton nach."));
        Register("ZuordnenHilfeAkustik", Info("ZuordnenHilfeAkustik", "Hör genau hin: welches Instrument klingt so?"));
        Register("PuzzleHilfe", Hilfe());
    }

    /// <summary>The games' help button: a Button whose click gets and shows PuzzleHilfe.</summary>
    public static void HelpButton(GameObject go)
    {
        go.Add<Button>().onClick.AddListener(() => UIPopupManager.ShowPopup(UIPopupManager.GetPopup("PuzzleHilfe")));
    }

    static void Register(string name, GameObject root)
    {
        Host.RegisterPopup(name, Kit.Prefab(root));
    }

    static TextMeshProUGUI Text(GameObject parent, string name, float y, string text = "")
    {
        return Kit.Obj(name, parent, 0, y).Add<TextMeshProUGUI>(("text", text));
    }

    static void Button(GameObject parent, string name, float x, float y, Object target, string method, string argument = null)
    {
        Kit.Obj(name, parent, x, y).Add<Button>().onClick.AddPersistentListener(target, method, argument);
    }

    /// <summary>A picture, a text and a close button; the back key closes it too.</summary>
    static GameObject Info(string name, string text)
    {
        var root = Kit.Obj(name);
        var popup = root.Add<UIPopup>();
        root.Add<PopupAndroidBack>();
        Kit.Obj("Bild", root, 0, 100).Add<Image>(("sprite", Kit.Sprite(name + "Bild")));
        Text(root, "Text", -150, text);
        Button(root, "Schliessen", 400, 250, popup, "Hide", "False");
        return root;
    }

    /// <summary>
    /// Score count-up, highscore lines and three stars. No PopupAndroidBack: UpdateValues makes the
    /// back key do what the close button does.
    /// </summary>
    static GameObject Finished()
    {
        var root = Kit.Obj("CylevexGameFinished");
        var popup = root.Add<UIPopup>();
        var game = root.Add<GameCompletePopup>(
            ("m_Popup", popup),
            ("m_TextSpielType", Text(root, "SpielTyp", 300)),
            ("m_TextPoints", Text(root, "Punkte", 100)),
            ("m_TextHighscore", Exploding(root, "Highscore", 0)),
            ("m_TextNewHighscore", Exploding(root, "NeuerHighscore", -60)),
            ("m_ImageGlow", Kit.Obj("Glow", root, 0, 100).Add<Image>(("sprite", Kit.Sprite("Glow"))).rectTransform),
            ("m_Stern1", Stern(root, 1)),
            ("m_Stern2", Stern(root, 2)),
            ("m_Stern3", Stern(root, 3)),
            ("m_SternLeer", Kit.Sprite("SternLeer")),
            ("m_SternVoll", Kit.Sprite("SternVoll")),
            ("m_SoundHighscore", Kit.Clip("Highscore", 1.5f)),
            ("m_SoundScoreCount", Kit.Clip("Zaehlen", 0.05f)),
            ("m_SoundWertungsstern", Kit.Clip("Wertungsstern", 0.5f)),
            ("m_SoundClickButton", Kit.Clip("Klick", 0.2f)));
        Button(root, "Schliessen", 0, -300, game, "CloseButtonPressed");
        return root;
    }

    static TextExplodeAnimator Exploding(GameObject root, string name, float y)
    {
        var text = Text(root, name, y);
        return text.gameObject.Add<TextExplodeAnimator>(("m_Text", text));
    }

    static ImageExplodeAnimator Stern(GameObject root, int i)
    {
        var image = Kit.Obj("Stern" + i, root, (i - 2) * 150, -180).Add<Image>();
        return image.gameObject.Add<ImageExplodeAnimator>(("m_Image", image));
    }

    /// <summary>
    /// Instrument help: an entry per room and difficulty for the puzzle (Einfach, Fortgeschritten,
    /// Endlos) and for Töne finden (Einfach, Fortgeschritten); entries without an address hide the
    /// website button.
    /// </summary>
    static GameObject Hilfe()
    {
        string[] puzzle = { "Flügel", "Akustik-Gitarre", "Violine", "Blockflöte", "Klarinette", "Trompete", "Kalimba", "Xylophon", "Pauke", "Ohrmodell", "Laserbass", "Flaschophon" };
        string[] toene = { "Harfe", "Ukulele", "Blockflöte", "Posaune", "Xylophon", "Schlagzeug", "Stimmgabeln", "Wassergläser" };
        var root = Kit.Obj("PuzzleHilfe");
        root.Add<UIPopup>();
        var web = Kit.Obj("Webseite", root, 0, -250);
        var link = web.Add<OpenWebsitePopup>();
        web.Add<Button>().onClick.AddPersistentListener(link, "OpenPopup");
        var hilfe = root.Add<PuzzleHilfsPopup>(
            ("m_InstrumentDef", Entries(puzzle, 3)),
            ("m_InstrumentDefTonFinden", Entries(toene, 2)),
            ("m_InstrumentTitel", Text(root, "Titel", 300)),
            ("m_InstrumentBeschreibung", Text(root, "Beschreibung", -100)),
            ("m_InstrumentImage", Kit.Obj("Bild", root, 0, 100).Add<Image>()),
            ("m_WebsitePopup", link),
            ("m_PuzzleTutorial", Kit.Obj("PuzzleAnleitung", root, -400, 0)),
            ("m_TonfeindenTutorial", Kit.Obj("TonFindenAnleitung", root, -400, 0)));
        Button(root, "Schliessen", 400, 300, hilfe, "ClosePopup");
        return root;
    }

    /// <summary>Names in room order, perRoom difficulties each; the last room's last entry has no address.</summary>
    static PuzzleHilfsPopup.PuzzleInstrumentHilfe[] Entries(string[] names, int perRoom)
    {
        var list = new PuzzleHilfsPopup.PuzzleInstrumentHilfe[names.Length];
        for (int i = 0; i < names.Length; i++)
            list[i] = new PuzzleHilfsPopup.PuzzleInstrumentHilfe
            {
                m_Room = (R)(i / perRoom),
                m_Difficulty = (S)(i % perRoom),
                image = Kit.Sprite(names[i]),
                caption = names[i],
                beschreibung = "So funktioniert: " + names[i],
                url = i == names.Length - 1 ? "" : "musikmuseum.example/" + names[i].ToLowerInvariant(),
            };
        return list;
    }
}
