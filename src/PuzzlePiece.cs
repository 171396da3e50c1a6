/*
 * Runs drag-and-drop assembly for puzzle pieces on a UI canvas through Unity's pointer drag
 * events. A drag may be handed to whichever other piece's colliders lie under the pointer, and a
 * piece that is attached to another forwards its drag to the root of its chain, so an assembly
 * moves as one unit. On release, the pivot anchor's hits decide the outcome: a screw hit opens a
 * minigame, a correct hit attaches the piece and may lock the game into rotating only that piece,
 * and a wrong hit scores as incorrect. Static fields share the blocking state and the list of all
 * pieces across instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PuzzlePiece : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// When true, every drag handler returns early on any piece except onlyMoveablePuzzlepiece.
    /// HandlePivotAnchorHit sets both fields while a rotation is pending, and a correct rotation
    /// clears them in OnEndDragInternal.
    /// </summary>
    public static bool movementBlocked;
    public static GameObject onlyMoveablePuzzlepiece;

    /// <summary>
    /// Created by the first piece to wake, after which each piece adds itself in Awake. Drag
    /// delegation, and toggling raycasts on every piece, go through this list.
    /// </summary>
    public static List<PuzzlePiece> puzzlePieces;

    [HideInInspector]
    public bool isDone;

    [HideInInspector]
    public List<StageAnchor> anchors;

    public List<GlueSpot> gluespots;

    public List<ActivateableImage> images;

    public SawTarget sawtarget;

    [SerializeField]
    public LANLANEX_SoundList sounds;
    [HideInInspector] [SerializeField]
    public int winsound;
    [HideInInspector] [SerializeField]
    public int losesound;

    public bool IsDone() { return isDone; }

    [SerializeField]
    public string m_PuzzlePieceName="";

    [SerializeField]
    float m_RotationAngleOffset;
    [SerializeField]
    bool m_RotationBlocked;
    private bool dragable = true;

    [HideInInspector]
    public StageAnchor pivotAnchor;

    [SerializeField]
    private bool m_IsScrew;

    /// <summary>
    /// Children attached to this piece through their pivot anchors. Moving, rotating, pickup and
    /// drop recurse through this tree, starting from the root returned by GetParent.
    /// </summary>
    public List<PuzzlePiece> attachedPieces = new List<PuzzlePiece>();

    public event Action onPickup;
    public event Action<Connection> onDrop;
    /// <summary>
    /// True between a correct pivot hit whose anchor is not yet done and the end of the rotation
    /// step. In this state dragging turns the piece about its pivot instead of moving it.
    /// </summary>
    private bool onlyRotatable;

    [HideInInspector]
    public bool screwMiniGameDone;
    private List<StageAnchor> m_ToActivate;

    [HideInInspector]
    public ScrewPickupUI screwPickupUI;

    public enum ConnectionType
    {
        None,
        Correct,
        Incorrect
    }

    /// <summary>
    /// The default value has type None, the first enum member, and position zero; DropChildren
    /// sends exactly this to every child.
    /// </summary>
    public struct Connection
    {
        public ConnectionType type;
        public Vector2 position;
    }

    //PUBLIC METHOD
    public bool ColliderContains(Vector2 position)
    {
        // Hit test against the cached child polygon colliders filled by UpdateColliderList, so it
        // returns false until Start has run.
        foreach (PolygonCollider2D c in m_PolygonColliders)
        {
            if (c.OverlapPoint(position))
                return true;
        }
        return false;
    }
    //PUBLIC METHOD
    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 hitPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        bool isHit = ColliderContains(hitPosition);
        m_DelegatePiece = null;
        // A screw piece never hands its drag to another piece, even when the pointer misses its
        // own colliders.
        if (!isHit && !m_IsScrew)
        {
            foreach (PuzzlePiece p in puzzlePieces)
            {              
                if (p == this)
                    continue;

                if (p.ColliderContains(hitPosition))
                {
                    // The chosen piece is stored so that OnDrag and OnEndDrag route to the same
                    // piece for the rest of this gesture; it is reset to null at the start of the
                    // next drag.
                    m_DelegatePiece = p;
                    m_DelegatePiece.OnBeginDragInternal(eventData);
                    break;
                }
            }
            // With no piece beneath, the drag starts on this piece, as OnDrag and OnEndDrag do.
            if (m_DelegatePiece == null)
                OnBeginDragInternal(eventData);
        }
        else
        {
            OnBeginDragInternal(eventData);
        }
    }

    public PuzzlePiece m_DelegatePiece;
    public void OnBeginDragInternal(PointerEventData eventData)
    {
        if (movementBlocked && onlyMoveablePuzzlepiece != gameObject)
            return;
        // In rotation mode, raycasts are turned off and the rotation handles are shown; anchor
        // detection starts only when a handle has no expected anchor.
        if (onlyRotatable)
        {
            canvasGroup.blocksRaycasts = false;
            foreach (StageAnchor anch in anchors)
            {
                if (anch.isRotationAnchor)
                {
                    anch.Show();
                    if (anch.expectedAnchor != null)
                    {
                        anch.expectedAnchor.Show();
                    }
                    else
                    {
                        StartDetectAnchors();
                    }
                }
            }
            pivotAnchor.ShowAsRotationSource();
        }
        else if (dragable)
        {
            // An attached piece never moves itself; the call climbs attachedTo until it reaches
            // the root, which then runs the pickup.
            if (!attachedTo)
            {
                onPickup?.Invoke();
                PickupChildren();
                canvasGroup.blocksRaycasts = false;
                foreach (StageAnchor anch in anchors)
                {
                    if (anch.isRotationAnchor)
                        continue;
                    anch.Show();
                }
                // Anchor detection must start before the hits are reset, so that Update can show
                // nearby targets from the first frame of the drag.
                StartDetectAnchors();

                foreach (StageAnchor anch in anchors)
                {
                    anch.ResetHits();
                }

                Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // The offset between the cursor and the piece's position keeps the grab point
                // under the cursor; OnDragInternal subtracts it again.
                clickOffset = worldPos - rectTransform.position;
                GenericSingletonClass<ReferenceHolder>.Instance.m_InstrumentenNameText.text = m_PuzzlePieceName.Equals("") ? "UNDEFINED" : m_PuzzlePieceName;
                // At this point attachedTo is always null, so the name label appears only when no
                // pieces are attached to this one.
                GenericSingletonClass<ReferenceHolder>.Instance.m_InstrumentennameParent.SetActive(attachedTo == null && attachedPieces.Count==0);
                GenericSingletonClass<ReferenceHolder>.Instance.m_InstrumentennameParent.transform.position = Input.mousePosition;
            }
            else
            {
                attachedTo.OnBeginDragInternal(eventData);
            }
        }
    }

    private Vector3 clickOffset = Vector3.zero;

    //PUBLIC METHOD
    public void OnDrag(PointerEventData eventData)
    {
        if (m_DelegatePiece != null)
        {
            m_DelegatePiece.OnDragInternal(eventData);
        }
        else
        {
            OnDragInternal(eventData);
        }        
    }

    public void OnDragInternal(PointerEventData eventData)
    {
        if (movementBlocked && onlyMoveablePuzzlepiece != gameObject)
            return;
        if (onlyRotatable)
        {
            Vector2 ancPos = pivotAnchor.gameObject.transform.position;
            Vector2 objScreenpos = Camera.main.WorldToScreenPoint(ancPos);

            // This gives the signed angle from the piece's down direction to the direction from
            // the pivot to the pointer, both in screen space. After subtracting 90 plus the offset
            // it becomes a per-frame correction, so the piece turns until the pointer lies 90 +
            // offset degrees counterclockwise of its down direction. For example, with offset 0
            // and the pointer at 120°, the piece rotates by 30°.
            float angle = Vector2.SignedAngle(new Vector2(-transform.up.x, -transform.up.y).normalized, (eventData.position - objScreenpos).normalized);
            angle -= 90 + m_RotationAngleOffset;
            transform.Rotate(new Vector3(0, 0, angle));
           
            RotateChildren();
            MoveChildren();
            // This stores the per-frame delta, not an absolute orientation; Update compares
            // successive deltas to drive the rotation sound.
            m_CurrentRotationAngle = angle;
        }
        else if (dragable)
        {
            if (!attachedTo)
            {
                Vector3 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                worldPos.z = 0;

                if (pivotAnchor && pivotAnchor.isScrew)
                {
                    // A piece whose pivot is a screw anchor drops its grab offset, so its pivot
                    // snaps straight onto the cursor.
                    clickOffset = Vector3.zero;
                }                

                rectTransform.position = worldPos - clickOffset;
                
                // A z of 10 places the label ten units in front of the camera when the screen
                // point is converted to world space.
                Vector3 f; f.x = Input.mousePosition.x; f.y = Input.mousePosition.y; f.z = 10;
                GenericSingletonClass<ReferenceHolder>.Instance.m_InstrumentennameParent.transform.position = Camera.main.ScreenToWorldPoint(f);
                foreach(PuzzlePiece p in attachedPieces)
                {
                    // Each child is placed on the expected anchor of its pivot, or on the last
                    // anchor it hit if none is expected, and then carries its own children with
                    // it.
                    p.transform.position = p.pivotAnchor.expectedAnchor ? p.pivotAnchor.expectedAnchor.transform.position : p.pivotAnchor.lastHitAnchor.transform.position;
                    p.MoveChildren();
                }
            }
            else
            {
                attachedTo.OnDragInternal(eventData);
            }
        }
    }

    //PUBLIC METHOD
    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_DelegatePiece != null)
        {
            m_DelegatePiece.OnEndDragInternal(eventData);
        }
        else
        {
            OnEndDragInternal(eventData);
        }
    }
    public void OnEndDragInternal(PointerEventData eventData)
    {
        if (movementBlocked && onlyMoveablePuzzlepiece != gameObject)
            return;
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        Connection dropInfo = new Connection();
        dropInfo.type = ConnectionType.None;

        GenericSingletonClass<ReferenceHolder>.Instance.m_InstrumentennameParent.SetActive(false);
        // Checked first on every release, so a screw minigame finished since the last drag is
        // scored once, before any new hit is evaluated.
        CheckForScrewMinigameCompletion();
        if (dragable)
        {            
            // This is computed before the attachedTo check, which an attached piece then passes to
            // its root.
            StageAnchor normalHit = CheckForNormalAnchorHit();
            bool isHit = normalHit != null;

            if (attachedTo)
            {
                attachedTo.OnEndDragInternal(eventData);
                return;
            }

            // A piece with no pivot anchor, such as the base piece, can only be dropped freely: it
            // hides its anchors, restores raycasts and reports a None connection.
            if (!isHit)
            {
                if (pivotAnchor == null)
                {
                    //No anchor hit
                    foreach (StageAnchor anch in anchors)
                    {
                        anch.Hide();
                    }
                    canvasGroup.blocksRaycasts = true;
                    StopDetectAnchors();
                    dropInfo.type = ConnectionType.None;
                    dropInfo.position = worldPos;
                    onDrop?.Invoke(dropInfo);
                    GetParent().DropChildren();
                    GetParent().MoveChildren();
                    GenericSingletonClass<ReferenceHolder>.Instance.m_CameraControl.UpdatePieces();
                    GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController.OnDrop(this);
                    return;
                }
                dropInfo.type = ConnectionType.None;
                dropInfo.position = worldPos;
            }

            // Result codes: 0 means the pivot hit no anchor or there is no pivot, 1 means it hit a
            // wrong anchor, and 2 means it attached, either as a screw or correctly. Code 2 skips
            // the block below and goes on to the shared cleanup.
            int result = pivotAnchor == null ? 0 : HandlePivotAnchorHit(pivotAnchor, ref dropInfo);

            if (result < 2)
            {
                if (isHit)
                {
                    // Another piece's pivot anchor is the expected target of one of this
                    // assembly's anchors, so that piece runs its own drop handling and can attach
                    // itself onto this one.
                    normalHit.expectedAnchor.puzzlepiece.OnEndDragInternal(eventData);                    
                }

                if (!isHit && result == 1)
                {
                    dropInfo.type = ConnectionType.Incorrect;
                    dropInfo.position = worldPos;
                    GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController.ScoreIncorrect();
                    if (sounds)
                        LANLANEX_GlobalReferencer.audioPool.PlayOneShot(sounds.clips[losesound]);
                }

                if (isHit)
                {
                    foreach (StageAnchor anch in anchors)
                    {
                        anch.Hide();
                    }
                    Debug.Log("Should be stopped by " + gameObject.name);
                    canvasGroup.blocksRaycasts = true;
                    StopDetectAnchors();

                    dropInfo.type = ConnectionType.None;
                    dropInfo.position = worldPos;

                    onDrop?.Invoke(dropInfo);
                    GetParent().DropChildren();
                    GetParent().MoveChildren();
                    GenericSingletonClass<ReferenceHolder>.Instance.m_CameraControl.UpdatePieces();
                    GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController.OnDrop(this);
                    return;
                }
            }

        }

        // This ends a rotation step. Matching the connected anchor completes the piece and lifts
        // the movement block; a wrong match scores as incorrect and keeps the block; no match
        // brings the rotation handles back for another try.
        if (onlyRotatable)
        {

            // Index 3 is the clip that Update loops while the piece turns.
            LANLANEX_GlobalReferencer.audioPool.StopLoop(sounds.clips[3]);
            if (pivotAnchor.connectedAnchor.HitAnyAnchor())
            {
                if (pivotAnchor.connectedAnchor.HitCorrectAnchor())
                {
                    pivotAnchor.connectedAnchor.done = true;
                    LANLANEX_GlobalReferencer.audioPool.PlayOneShot(sounds.clips[winsound]);
                    pivotAnchor.connectedAnchor.lastHitAnchor.SetDone();
                    movementBlocked = false;
                    onlyMoveablePuzzlepiece = null;
                    dropInfo.type = ConnectionType.Correct;
                    dropInfo.position = pivotAnchor.connectedAnchor.transform.position;
                    isDone = true;
                }
                else
                {
                    LANLANEX_GlobalReferencer.audioPool.PlayOneShot(sounds.clips[losesound]);
                    dropInfo.type = ConnectionType.Incorrect;
                    dropInfo.position = pivotAnchor.connectedAnchor.transform.position;
                }
            }
            else
            {
                pivotAnchor.ShowRotationSource();
                foreach (StageAnchor anch in anchors)
                {
                    if (anch.isRotationAnchor)
                    {
                        anch.Hide();
                        if (anch.expectedAnchor != null)
                        {
                            anch.expectedAnchor.Hide();
                        }
                    }
                }
            }
        }

        // The shared cleanup after a pivot hit or a rotation step: the first-connection check runs
        // before the anchors are hidden and their hits reset.
        CheckForFirstConnection(pivotAnchor);
        foreach (StageAnchor anch in anchors)
        {
            anch.Hide();
        }
        canvasGroup.blocksRaycasts = true;
        pivotAnchor.ResetHits();
        StopDetectAnchors();
        // A rotated piece that is attached also runs its parent's drop handling before it reports
        // its own drop.
        if (attachedTo && onlyRotatable)
        {
            attachedTo.OnEndDragInternal(eventData);
        }

        onDrop?.Invoke(dropInfo);
        GetParent().DropChildren();
        GetParent().MoveChildren();
        GenericSingletonClass<ReferenceHolder>.Instance.m_CameraControl.UpdatePieces();
        GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController.OnDrop(this);
    }

    /// <summary>
    /// Returns the first non-pivot anchor of this piece that hit its correct target, where that
    /// target is a pivot anchor that is not yet done. Otherwise it searches the attached pieces
    /// depth-first and returns null if none match.
    /// </summary>
    public StageAnchor CheckForNormalAnchorHit()
    {
        foreach (StageAnchor anch in anchors)
        {
            if (anch.isPivotAnchor || !anch.HitCorrectAnchor() || anch.expectedAnchor == null || !anch.expectedAnchor.isPivotAnchor || anch.expectedAnchor.IsDone())
                continue;
            return anch;
        }
        StageAnchor normalHit = null;
        if(attachedPieces!=null && attachedPieces.Count > 0) {
            foreach (PuzzlePiece p in attachedPieces)
            {
                normalHit = p.CheckForNormalAnchorHit();
                if (normalHit != null)
                    return normalHit;
            }
        }
        return normalHit;
    }

    /// <summary>
    /// Follows attachedTo up to the root of the attachment chain; a free piece returns itself.
    /// </summary>
    public PuzzlePiece GetParent()
    {
        if (attachedTo == null)
            return this;
        else
            return attachedTo.GetParent();
    }

    /// <summary>
    /// Once the anchor reports its first completion, the piece can be dragged again, raycasts come
    /// back on for every piece (HandlePivotAnchorHit turned them off), and any angle still left
    /// between the anchors is snapped out.
    /// </summary>
    private void CheckForFirstConnection(StageAnchor anch)
    {
        if (anch.IsFirstTimeDone())
        {
            anch.SetDone();
            onlyRotatable = false;
            dragable = true;
            if (anch.expectedAnchor && anch.expectedAnchor.isPivotAnchor)
            {
                anch.expectedAnchor.SetDone();
            }

            foreach (PuzzlePiece p in puzzlePieces)
            {
                p.canvasGroup.blocksRaycasts = true;
            }

            float diff = anch.GetAngleBetweenAnchors();
            if (Mathf.Abs(diff) > 0)
                transform.Rotate(new Vector3(0, 0, diff));
        }
    }

        /// <summary>
        /// Called only with a non-null pivot anchor, and it changes the connection passed in. A
        /// correct screw hit deactivates both anchors, attaches the piece, disables dragging and
        /// opens the screwing popup. A correct plain hit scores, attaches the piece and, if the
        /// anchor is not done yet, blocks every other piece until the rotation step ends.
        /// </summary>
        private int HandlePivotAnchorHit(StageAnchor anch, ref Connection dropInfo)
        {
            int hitresult = 0;
            if (anch.HitAnyAnchor())            
            {
                if (anch.isScrew && anch.HitCorrectAnchor())
                {
                    dropInfo.type = ConnectionType.Correct;
                    dropInfo.position = anch.transform.position;
                    LANLANEX_GlobalReferencer.audioPool.PlayOneShot(sounds.clips[winsound]);
                    dragable = false;
                    anch.isActive = false;
                    anch.gameObject.SetActive(false);                
                    anch.lastHitAnchor.isActive = false;
                    anch.lastHitAnchor.gameObject.SetActive(false);
                    anch.lastHitAnchor.ResetHits();

                    attachedTo = anch.lastHitAnchor.GetComponentInParent<PuzzlePiece>();
                    attachedTo.attachedPieces.Add(this);

                    GenericSingletonClass<ReferenceHolder>.Instance.popupShouldShowScrew = !anch.isScrewWirbel;

                    GenericSingletonClass<ReferenceHolder>.Instance.currentActiveScrew = this;
                    Doozy.Engine.UI.UIPopupManager.ShowPopup(Doozy.Engine.UI.UIPopup.GetPopup("ScrewingMinigame"));
                    hitresult = 2;
                }
                else if (anch.HitCorrectAnchor())
                {
                    dropInfo.type = ConnectionType.Correct;
                    dropInfo.position = anch.transform.position;
                    GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController.ScoreCorrect();
                LANLANEX_GlobalReferencer.audioPool.PlayOneShot(sounds.clips[winsound]);
                    anch.done = true;
                    anch.isActive = false;
                    // The anchor stays visible so it can serve as the rotation source.
                    anch.gameObject.SetActive(true);
                    
                    anch.ShowAsRotationSource();

                    if (anch.expectedAnchor == null)
                        anch.expectedAnchor = anch.lastHitAnchor;
                    anch.expectedAnchor.SetDone();
                    anch.expectedAnchor.ResetHits();

                    attachedTo = anch.expectedAnchor.GetComponentInParent<PuzzlePiece>();
                    attachedTo.attachedPieces.Add(this);

                    if (!anch.IsDone())
                    {
                        onlyRotatable = true;
                        dragable = false;
                        anch.connectedAnchor.isActive = true;
                        movementBlocked = true;
                        // Blocking raycasts on every piece, this one included, makes the drag
                        // handlers fire only on pieces that are already receiving the drag.
                        foreach (PuzzlePiece p in puzzlePieces)
                        {
                            p.canvasGroup.blocksRaycasts = false;
                        }
                        onlyMoveablePuzzlepiece = gameObject;
                        anch.ShowRotationSource();
                    }
                    else
                    {
                        anch.done = true;
                    }
                    hitresult = 2;
                }
                else
                {
                    hitresult = 1;
                }
                // The piece snaps onto the hit anchor on any hit, including a wrong one.
                transform.position = anch.GetHitAnchorPosition();
                // Angle snapping is skipped while a rotation step is still pending, since the
                // player sets that angle by hand. Children are moved even when rotation is blocked
                // or the hit was wrong.
                if (anch.connectedAnchor == null || anch.IsDone()) 
                {
                    float diff = anch.GetAngleBetweenAnchors();
                    if (Mathf.Abs(diff) > 0)
                    {
                        if (!m_RotationBlocked && anch.HitCorrectAnchor())
                        {
                            transform.Rotate(new Vector3(0, 0, diff));
                            RotateChildren();
                        }
                        MoveChildren();
                    }
                }
            }
            return hitresult;
        }

    /// <summary>
    /// screwMiniGameDone is a public flag set outside this class. It is cleared here, so the score,
    /// sound and completion run once per minigame, and the piece then moves to the first sibling
    /// slot, which draws it beneath its siblings.
    /// </summary>
    private void CheckForScrewMinigameCompletion()
    {
       if(screwMiniGameDone)
       {
            GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController.ScoreCorrect();
            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(sounds.clips[winsound]);
            pivotAnchor.lastHitAnchor.SetDone();
            screwMiniGameDone = false;
            pivotAnchor.done = true;
            screwPickupUI.SetCurrentScrewDone();
            transform.SetAsFirstSibling();
        }
    }

    void Awake()
    {
        // Resets the shared block on every piece's Awake, so a new scene never starts blocked.
        movementBlocked = false;
        if (anchors == null)
        {
            anchors = new List<StageAnchor>();
        }

        if (gluespots == null)
        {
            gluespots = new List<GlueSpot>();
        }

        if (puzzlePieces == null)
        {
            puzzlePieces = new List<PuzzlePiece>();
        }

        anchors.Clear();
        gluespots.Clear();
        anchors.Clear();
        m_ToActivate = new List<StageAnchor>();
        puzzlePieces.Add(this);
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        // The serialized sound list is always replaced with the shared one from ReferenceHolder.
        sounds = GenericSingletonClass<ReferenceHolder>.Instance.sounds;
    }

    /// <summary>
    /// Sets the RectTransform pivot to the pivot anchor's position. For example, with an anchored x
    /// of 50 in a rect 200 wide, the normalized pivot x is 50/200 + 0.5 = 0.75.
    /// </summary>
    public void PivotFix()
    {
        if(pivotAnchor == null)
        {
            StageAnchor[] anch = GetComponentsInChildren<StageAnchor>();
            foreach (StageAnchor a in anch)
            {
                a.SetPivotAnchor();
            }
        }
        
        
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        
        if (pivotAnchor && rectTransform)
        {
            pivotAnchor.anchoredPosition = pivotAnchor.GetComponent<RectTransform>().anchoredPosition;
            float y = pivotAnchor.anchoredPosition.y / rectTransform.rect.height + 0.5f;
            float x = pivotAnchor.anchoredPosition.x / rectTransform.rect.width + 0.5f;
            rectTransform.pivot = new Vector2(x, y);
        }
    }

    void Start()
    {        
        // Same conversion as PivotFix, using the anchoredPosition already stored on the pivot
        // anchor.
        if (pivotAnchor)
        {
            float y = pivotAnchor.anchoredPosition.y / rectTransform.rect.height + 0.5f;
            float x = pivotAnchor.anchoredPosition.x / rectTransform.rect.width + 0.5f;
            rectTransform.pivot = new Vector2(x, y);
        }
        else //Basisteil, da kein pivotAnchor gesetzt
        {
            // A piece without a pivot anchor is the base piece: it counts as done at once and is
            // reported to the win controller.
            isDone = true;
            GenericSingletonClass<ReferenceHolder>.Instance.puzzleWinController.OnDrop(this);
        }
        m_originalIndex = transform.GetSiblingIndex();
        UpdateColliderList();
    }

    public List<PolygonCollider2D> m_PolygonColliders = new List<PolygonCollider2D>();
    /// <summary>
    /// Rebuilds the collider cache that ColliderContains uses. Every child polygon collider is
    /// forced to be an enabled trigger.
    /// </summary>
    public void UpdateColliderList()
    {
        m_PolygonColliders.Clear();
        PolygonCollider2D[] pcols = gameObject.GetComponentsInChildren<PolygonCollider2D>();
        foreach (PolygonCollider2D p in pcols)
        {
            p.isTrigger = true;
            p.enabled = true;
            m_PolygonColliders.Add(p);
        }
    }


    private RectTransform rectTransform;
    public CanvasGroup canvasGroup;
    public PuzzlePiece attachedTo;

    private List<StageAnchor> m_AllAnchors = new List<StageAnchor>();
    /// <summary>
    /// The guard keeps a second call from rebuilding the list mid-drag. Otherwise it gathers every
    /// anchor in the scene that this piece does not own, for Update to check against.
    /// </summary>
    private void StartDetectAnchors() 
    {
        if (detectAnchors)
        {            
            return;
        }
        m_AllAnchors.Clear();
        foreach(StageAnchor anch in FindObjectsOfType<StageAnchor>())
        {
            if (!anchors.Contains(anch))
            {
                m_AllAnchors.Add(anch);
            }
        }
        detectAnchors = true;
    }

    /// <summary>
    /// Hides every collected anchor. The list is kept as it is until the next StartDetectAnchors
    /// call.
    /// </summary>
    private void StopDetectAnchors() 
    {
        foreach (StageAnchor anch in m_AllAnchors)
        {
            anch.Hide();
        }
        detectAnchors = false;
    }
    private bool detectAnchors = false;

    void Update()
    {
        if (detectAnchors)
        {
            foreach (StageAnchor anch in m_AllAnchors)
            {
                // A squared distance under 700 means the anchor is within about 26.5 units of the
                // piece's position.
                bool isInDistance = Vector2.SqrMagnitude(anch.transform.position - transform.position) < 700;
                if (isInDistance && anch.isActive && !anch.isRotationAnchor)
                {
                    // Screw pieces show only screw anchors. Other pieces show only anchors that
                    // are neither screw anchors nor flagged isScrew.
                    if ((m_IsScrew ? anch.isScrewAnchor : (!anch.isScrewAnchor && !anch.isScrew)) && !anch.isShowing())
                    {
                        anch.Show();
                    }
                }
                else if(!isInDistance && anch.isActive && anch.isShowing())
                {
                    anch.Hide();
                }
            }
        }

        // The rest of Update drives the rotation sound and runs only in rotation mode.
        if (!onlyRotatable)
            return;
        
        if (LANLANEX_GlobalReferencer.audioPool.IsPlaying(sounds.clips[3]))
        {
            // Counts frames in which the rotation delta repeats exactly; after more than 10 such
            // frames the loop stops.
            if (m_CurrentRotationAngle == m_LastRotationAngle)
            {
                m_NoRotationCounter++;
            }
            else
            {
                m_NoRotationCounter = 0;
                // The volume follows the change in delta, clamped to 0–5. For example, a change of
                // 2 gives 0.25 × (2 × 0.09 + 0.1) = 0.07, and the clamped maximum gives 0.1375.
                LANLANEX_GlobalReferencer.audioPool.SetLoopingSoundVolume(sounds.clips[3], 0.25f * ((Mathf.Clamp(Mathf.Abs(m_LastRotationAngle - m_CurrentRotationAngle), 0f, 5f) * 0.09f) + 0.1f));
            }
        }

        if (m_NoRotationCounter > 10)
        {
            LANLANEX_GlobalReferencer.audioPool.StopLoop(sounds.clips[3]);
        }

        // A jump of more than one degree restarts the loop and resets the idle counter.
        if (Mathf.Abs(m_CurrentRotationAngle - m_LastRotationAngle) > 1f)
        {
            m_NoRotationCounter = 0;
            LANLANEX_GlobalReferencer.audioPool.PlayLoop(sounds.clips[3], 0f, 0f, 0.01f);
        }
        m_LastRotationAngle = m_CurrentRotationAngle;
    }
    
    private float m_CurrentRotationAngle = 0;
    private float m_LastRotationAngle = 0;
    private int m_NoRotationCounter = 0;
    private int m_originalIndex;
    //PUBLIC METHOD
    public void MoveChildren()
    {
        foreach (PuzzlePiece p in attachedPieces)
        {
            p.transform.position = p.pivotAnchor.expectedAnchor ? p.pivotAnchor.expectedAnchor.transform.position : p.pivotAnchor.lastHitAnchor.transform.position;
            p.MoveChildren();
        }
    }

    //PRIVATE METHOD
    void RotateChildren()
    {
        if (attachedPieces.Count > 0)
        {
            foreach (PuzzlePiece p in attachedPieces)
            {
                float diff = p.pivotAnchor.GetAngleBetweenAnchors();
                if (Mathf.Abs(diff) > 0)
                {
                    p.transform.Rotate(new Vector3(0, 0, diff));
                    p.RotateChildren();
                }
            }
        }
    }

    //PRIVATE METHOD
    void PickupChildren()
    {
        foreach (PuzzlePiece p in attachedPieces)
        {
            p.onPickup();
            p.PickupChildren();
        }
    }

    //PRIVATE METHOD
    void DropChildren()
    {
        if(attachedPieces!=null && attachedPieces.Count > 0)
        {
            foreach (PuzzlePiece p in attachedPieces)
            {
                if (p != null)
                {
                    p.onDrop?.Invoke(new Connection());
                    p.DropChildren();
                }
            }
        }
    }

    /// <summary>
    /// Records only the anchors that were active, so ActivateNonPivots re-enables exactly those and
    /// then clears the record.
    /// </summary>
    private void DeactivateNonPivots()
    {
        foreach (StageAnchor anch in anchors)
        {
            if (!anch.isPivotAnchor)
            {
                if (anch.isActive)
                {
                    anch.isActive = false;
                    m_ToActivate.Add(anch);
                }
            }
        }
    }

    private void ActivateNonPivots()
    {
        foreach (StageAnchor anch in m_ToActivate)
        {
            anch.isActive = true;
        }
        m_ToActivate.Clear();
    }
}
