using System;
using System.IO;
using System.Linq;
using System.Threading;
using Doozy.Engine.UI;
using UnityEngine;
using UnityStandIn;

/// <summary>
/// Each test starts from an empty world with its own PlayerPrefs file and the example's scenes
/// and popups registered.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// The test thread blocks while frames run, so the game's awaited delays need free pool
    /// threads to finish on time (two cores give only two).
    /// </summary>
    static GameTest() { ThreadPool.SetMinThreads(16, 16); }

    protected readonly string prefsPath = Path.Combine(Path.GetTempPath(), "cylevex-test-" + Guid.NewGuid().ToString("N") + ".txt");

    protected GameTest()
    {
        Host.Reset(prefsPath);
        Host.EchoLog = false;
        Scenes.RegisterAll();
    }

    /// <summary>Loads a scene and runs a few frames, so Awake, Start and the first Updates have run.</summary>
    protected void Load(string scene)
    {
        Host.LoadScene(scene);
        Frames(3);
    }

    /// <summary>
    /// Starts a game scene as the menu would have: the persistent managers, the chosen room, game
    /// and difficulty (and tutorial flag), then the scene.
    /// </summary>
    protected CylevexGameManager StartGame(string scene, CylevexGameManager.CylevexRaeume raum, CylevexGameManager.CylevexSpiele spiel, CylevexGameManager.CylevexSchwierigkeit schwierigkeit, bool tutorial = false)
    {
        MainMenuScene.BuildPersistent();
        var manager = Singleton<CylevexGameManager>.instance;
        manager.SetGame(raum, spiel, schwierigkeit);
        manager.startTutorial = tutorial;
        Load(scene);
        return manager;
    }

    protected static void Frames(int n, float dt = 1f / 60f) { Host.RunFrames(n, dt); }

    /// <summary>Real-time frames, for game code that awaits Task.Delay.</summary>
    protected static void Wait(float seconds) { Host.RunFor(seconds); }

    /// <summary>Real-time frames until the condition holds (at most 3 s), for game code's awaited delays.</summary>
    protected static void WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 60 && !condition(); i++) Wait(0.05f);
    }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    /// <summary>The shown popup of that name, or null.</summary>
    protected static UIPopup Popup(string name)
    {
        return UIPopup.VisiblePopups.FirstOrDefault(p => p != null && p.PopupName == name);
    }

    public void Dispose()
    {
        Host.Reset();
        File.Delete(prefsPath);
    }
}
