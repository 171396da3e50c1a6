/*
 * Builds a puzzle scene from a puzzle set asset and hands the result to the win controller. Start
 * registers the back action, resets the started flag and measures the canvas, then calls
 * SetUpRoom. SetUpRoom picks the set for the current room and difficulty, or the tutorial set, and
 * passes it to LoadSet. LoadSet instantiates the pieces, glue and screws under the canvas, then
 * resolves each anchor's and glue spot's numeric IDs into object references. IDs therefore have to
 * be unique across the whole set. The game is flagged as started only after all of this wiring is
 * finished.
 */
using Doozy.Engine;
using Doozy.Engine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PuzzleInitializer : MonoBehaviour
{
    [SerializeField]
    private GameObject m_canvas = null;
    [SerializeField]
    private GameObject m_UICanvas;
    [SerializeField]
    private PuzzleWinController m_PuzzleWinController = null;
    [SerializeField]
    private GameObject m_gluePrefab = null;
    [SerializeField]
    private PuzzleGameCameraController m_CameraController = null;
    [SerializeField]
    Image m_Hintergrund;
    [SerializeField]
    private Button m_BackButton = null;

    [SerializeField]
    private GameObject m_HelpButton = null;

    [SerializeField]
    private List<ScrewPickupUI> m_ScrewPickupUIs = new List<ScrewPickupUI>();

    private int m_ScrewPositionX = 225;
    private int m_ScrewPositionY = 150;

    [SerializeField]
    private List<GameObject> m_HintergrundTiles = new List<GameObject>();

    private float m_ScalingFactor = 1f;

    [SerializeField]
    private List<PuzzleMode> m_SpielDefinitionen = new List<PuzzleMode>();

    [SerializeField] 
    public PuzzleGamesetSO tutorialSet;

    [Serializable]
    public struct PuzzleMode
    {
        [SerializeField]
        public CylevexGameManager.CylevexRaeume raum;
        [SerializeField]
        [Tooltip("We're just reusing the difficulty settings for instrument selection, this changes nothing about the game except what puzzle is loaded.")]
        public CylevexGameManager.CylevexSchwierigkeit difficulty;
        [SerializeField]
        public PuzzleGamesetSO set;

        public override string ToString()
        {
            return set.name;
        }
    }
    public void RegisterBackButton()
    {
        // The platform back action replays the back button's click, so both paths run the same
        // listeners.
        Singleton<CylevexGameManager>.instance.currentAndroidBackButton = () =>
        {
            m_BackButton.onClick.Invoke();
        };
    }
    public void Start()
    {
        RegisterBackButton();
        ReferenceHolder.Instance.puzzleWinController.gameStarted = false;
        // The cast binds before the division, so a width of 1000.7 becomes 1000 and then 333.
        m_ScrewPositionX = (int)m_canvas.GetComponent<RectTransform>().rect.width / 3;
        m_ScrewPositionY = (int)m_canvas.GetComponent<RectTransform>().rect.height / 3;
        SetUpRoom(Singleton<CylevexGameManager>.instance.currentRaum, Singleton<CylevexGameManager>.instance.startTutorial);
        m_PuzzleWinController.initializer = this;
        StartCoroutine(UpdateCamera());

        // The tutorial popup is shown after the room is built, so the pieces already exist behind
        // it.
        if (Singleton<CylevexGameManager>.instance.ShouldShowTutorial())
        {
            UIPopup.GetPopup("Tutorial2").Show(false);
        }
    }

    IEnumerator UpdateCamera()
    {
        // The camera's piece list is refreshed a second time, half a second after SetUpRoom has
        // already refreshed it once.
        yield return new WaitForSeconds(.5f);
        m_CameraController.UpdatePieceList(null);
    }

    public void SetUpRoom(CylevexGameManager.CylevexRaeume room, bool isTutorial = false)
    {
        m_HelpButton.SetActive(!isTutorial);
        foreach (GameObject g in m_HintergrundTiles)
        {
            // With the non-short-circuit or, the tiles stay visible unless the room is Akustik
            // outside the tutorial. The background image on the next line is the exact inverse.
            g.SetActive(room != CylevexGameManager.CylevexRaeume.Akustik | isTutorial);
        }
        m_Hintergrund.enabled = room == CylevexGameManager.CylevexRaeume.Akustik && !isTutorial;
        if(!isTutorial)
        {
            PuzzleMode mode = new PuzzleMode();
            // There is no break, so when several definitions match, the last one wins.
            foreach (PuzzleMode d in m_SpielDefinitionen)
            {
                if (d.raum == room && d.difficulty == Singleton<CylevexGameManager>.instance.currentSchwierigkeit)
                {
                    mode = d;
                }
            }
        
            // With no match, the default struct has a null set and the method returns early. This
            // also skips the camera refresh at the end.
            if (mode.set == null)
            {
                return;
            }
            if (mode.set.hasSecondStage)
            {
                // Without a second stage, the win controller keeps whatever secondSet it held
                // before.
                m_PuzzleWinController.secondSet = mode.set.setSecondStage;
            }
            LoadSet(mode.set);
        }
        else
        {
            LoadSet(tutorialSet);
        }
        m_CameraController.UpdatePieceList(null);
        m_CameraController.UpdateInstant();
    }

    public void LoadSet(PuzzleGamesetSO set)
    {
        GameObject glue = null;
        Dictionary<int,StageAnchor> anchors = new Dictionary<int, StageAnchor>();
        Dictionary<int, IActivateable> activateables = new Dictionary<int, IActivateable>();
        List<PuzzlePiece> puzzlePieces = new List<PuzzlePiece>();
        if(PuzzlePiece.puzzlePieces == null)
        {
            PuzzlePiece.puzzlePieces = new List<PuzzlePiece>();
        }
        // The shared static list is emptied so that pieces from an earlier load do not remain
        // registered.
        PuzzlePiece.puzzlePieces.Clear();

        if(set.needsGlue)
        {
            glue = Instantiate(m_gluePrefab, m_canvas.transform);
            glue.transform.position = set.m_GluePositionGlobal;
            glue.transform.localScale = set.m_GluePositionScale;
        }

        foreach (GameObject p in set.puzzlepieces)
        {
            foreach (PuzzlePiece g in Instantiate(p, m_canvas.transform).GetComponentsInChildren<PuzzlePiece>())
            {
                // The factor is overwritten for each piece, so screws take the x scale of the last
                // piece loaded. With no pieces it keeps its previous value, starting at 1.
                m_ScalingFactor = g.GetComponent<RectTransform>().transform.localScale.x;
                puzzlePieces.Add(g);
                foreach (StageAnchor anchor in g.anchors)
                {
                    // Dictionary.Add throws on a duplicate key. Because anchors are also stored as
                    // activateables, an anchor ID must not match any glue spot, image or saw
                    // target ID.
                    anchors.Add(anchor.GetID(), anchor);
                    activateables.Add(anchor.GetID(), anchor);
                }
                foreach (GlueSpot glueSpot in g.gluespots)
                {
                    if (glueSpot != null)
                    {
                        activateables.Add(glueSpot.GetID(), glueSpot);
                    }
                }
                foreach (ActivateableImage img in g.images)
                {
                    if (img != null)
                    {
                        activateables.Add(img.GetID(), img);
                    }
                }
                if (g.sawtarget != null)
                {
                    activateables.Add(g.sawtarget.GetID(), g.sawtarget);
                }
            }
        }

        // This second pass runs only after every piece is registered, so references can point into
        // any piece.
        foreach (PuzzlePiece g in puzzlePieces)
        {
            foreach (StageAnchor anchor in g.anchors)
            {
                if (anchor.isScrewAnchor)
                {
                    // For screw anchors, expectedAnchorId is reused to hold the screw type.
                    anchor.expectedScrewType = anchor.expectedAnchorId;
                }
                else if (anchor.expectsCategory)
                {
                    anchor.expectedAnchorId = -1;
                }
                else
                {
                    // A negative ID means there is no partner. Any other ID missing from the set
                    // throws KeyNotFoundException.
                    anchor.expectedAnchor = anchor.expectedAnchorId >= 0 ? anchors[anchor.expectedAnchorId] : null;
                }


                foreach (int j in anchor.m_ConditionalAnchorsIDs)
                {
                    anchor.m_ConditionalAnchors.Add(activateables[j]);
                }
            }
            foreach (GlueSpot glueSpot in g.gluespots)
            {
                if (glueSpot != null)
                {
                    foreach (int j in glueSpot.m_ConditionalAnchorsIDs)
                    {
                        glueSpot.m_ConditionalAnchors.Add(activateables[j]);
                    }
                }
            }
        }

        // The index i pairs each screw record with the pickup UI at the same position, so more
        // records than UIs throws.
        int i = 0;
        foreach (ScrewPickupUI screwUI in m_ScrewPickupUIs)
        {
            // Every UI is hidden first, so those left without a screw record stay hidden.
            screwUI.gameObject.SetActive(false);
        }
        foreach (PuzzleGamesetSO.ScrewRecord screw in set.screws)
        {
            ScrewPickupUI currentScrewUI = m_ScrewPickupUIs[i];
            currentScrewUI.gameObject.SetActive(true);
            currentScrewUI.SetBowlImage(screw.screwBowlIndex);
            for (int j = 0; j < screw.numberOfScrews; j++)
            {
                GameObject newScrew = Instantiate(screw.prefab, m_canvas.transform);
                PuzzlePiece script = newScrew.GetComponent<PuzzlePiece>();
                puzzlePieces.Add(script);
                // Putting screws first in sibling order draws them beneath the other canvas
                // children.
                newScrew.transform.SetAsFirstSibling();
                currentScrewUI.screws.Add(script);
                script.screwPickupUI = currentScrewUI;
                newScrew.GetComponent<RectTransform>().localScale = new Vector3(m_ScalingFactor, m_ScalingFactor, m_ScalingFactor);
            }
            currentScrewUI.UpdateText();
            ++i;
        }
        m_PuzzleWinController.winSounds = set.winSounds;
        if (glue != null)
        {
            // The glue is moved last in sibling order, so it renders above the pieces and screws.
            glue.transform.SetAsLastSibling();
        }
        ReferenceHolder.Instance.puzzleWinController.puzzlePieces = puzzlePieces;
        // The flag is set only after the piece list is assigned.
        ReferenceHolder.Instance.puzzleWinController.gameStarted = true;
    }
}
