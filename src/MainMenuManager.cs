/*
 * Runs the main menu's room navigation. Start loads the saved options, goes black at once, starts
 * the first music theme and moves to the room remembered by CylevexGameManager. Each room move
 * fades to black, retargets the camera zoomer to that room's bounds and visible points, sends the
 * room's UI event, and fades back in. The local currentRaum follows these moves and drives the
 * Android back button.
 */
using UnityEngine;
using Doozy.Engine;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MainMenuManager : MonoBehaviour
{
    [SerializeField] List<CylevexRaumDefinition> m_RaumDefinitions = new List<CylevexRaumDefinition>();

    [SerializeField] WorldSpaceCameraZoomer m_CameraZoomer;
    [SerializeField] List<HauptmenuFensterTrigger> m_FensterTrigger = new List<HauptmenuFensterTrigger>();
    [SerializeField] OptionsScreen m_OptionsScreen;
    /// <summary>
    /// Updated only once a move's black screen is reached, so the back handler sees the old room
    /// while a fade is still in progress.
    /// </summary>
    CylevexGameManager.CylevexRaeume currentRaum = CylevexGameManager.CylevexRaeume.Aussenansicht;

    public void EndGame()
    {
        Application.Quit();
    }
    void Start()
    {
        m_OptionsScreen.Load();

        Singleton<LANLANEX_FadeToBlack>.instance.ToBlack(instant: true);
        LANLANEX_GlobalReferencer.musicManager.ChangeTheme(LANLANEX_GlobalReferencer.musicManager.themes[0],  0);

        // Uses the room remembered in CylevexGameManager, so the menu reopens in that room.
        MoveCameraToRoom(Singleton<CylevexGameManager>.instance.currentRaum, false);

    }
    void Update()
    {
        // Recomputes the camera scale every frame so the framing follows screen size and points
        // changed by room moves.
        m_CameraZoomer.UpdateCameraScale(true);
    }

    public void ButtonSaiteninstrumente() { MoveCameraToRoom(CylevexGameManager.CylevexRaeume.Saiteninstrumente); }
    public void ButtonBlasinstrumente() { MoveCameraToRoom(CylevexGameManager.CylevexRaeume.Blasinstrumente); }
    public void ButtonSchlaginstrumente() { MoveCameraToRoom(CylevexGameManager.CylevexRaeume.Schlaginstrumente); }
    public void ButtonAkustik() { MoveCameraToRoom(CylevexGameManager.CylevexRaeume.Akustik); }
    public void ButtonHauptansicht() { MoveCameraToRoom(CylevexGameManager.CylevexRaeume.Aussenansicht); }

    public void MoveCameraToRoom(CylevexGameManager.CylevexRaeume target, bool instant = false)
    {
        // Rebuilt on every move. From a room, back returns to Aussenansicht; from Aussenansicht it
        // sends "MAIN_MENU". The check reads currentRaum when the button is pressed.
        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = delegate ()
        {
            if (currentRaum != CylevexGameManager.CylevexRaeume.Aussenansicht) MoveCameraToRoom(CylevexGameManager.CylevexRaeume.Aussenansicht); else GameEventMessage.SendEvent("MAIN_MENU");
        };

        foreach (CylevexRaumDefinition md in m_RaumDefinitions)
        {
            // Every definition with this room name is applied. If none matches, only the back
            // handler changes.
            if (md.m_RaumName == target)
            {
                LANLANEX_GlobalReferencer.musicManager.ChangeState(md.m_MusicStateID);

                foreach(HauptmenuFensterTrigger hft in m_FensterTrigger)
                {
                    hft.UpdateDisplay();
                }

                // The camera is retargeted only in the callback, once the screen is black, so the
                // jump is hidden.
                Singleton<LANLANEX_FadeToBlack>.instance.ToBlack(instant: instant, callback: delegate ()
                {
                    m_CameraZoomer.m_BackgroundLeftTop = md.m_Raum.leftmost;
                    m_CameraZoomer.m_BackgroundRightBottom = md.m_Raum.rightmost;
                    m_CameraZoomer.ClearVisiblePoints();
                    foreach (PolygonCollider2D collider in md.m_Raum.includedAreas)
                    {
                        foreach (var point in collider.points)
                        {
                            // Collider points are local to the collider, so they are turned into
                            // world space before the zoomer uses them.
                            m_CameraZoomer.AddVisiblePoint(collider.transform.TransformPoint(point));
                        }
                    }
                    m_CameraZoomer.UpdateCameraScale(true);
                    // An empty event string means the room needs no UI change.
                    if (md.m_GameEvent != "")
                    {
                        GameEventMessage.SendEvent(md.m_GameEvent);
                    }

                    FadeToTarget(md.m_GameEvent, instant);

                    currentRaum = target;
                });
            }
        }
    }
    public async Task FadeToTarget(string gameEvent = "", bool instant = false)
    {
        // Waits 400 ms after the room switch, then starts the regular fade back to visible.
        await Task.Delay(400);
        Singleton<LANLANEX_FadeToBlack>.instance.ToVisible();
    }
    [Serializable]
    struct CylevexRaumDefinition
    {
        [SerializeField] public CylevexRaum m_Raum;
        [SerializeField] public CylevexGameManager.CylevexRaeume m_RaumName;
        [SerializeField] public int m_MusicStateID;
        [SerializeField] public string m_GameEvent;

    }

}
