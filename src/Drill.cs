/*
 * A draggable UI drill that the player first drops onto a drill hole and then pushes along its own
 * axis to drill it. The same three drag handlers branch on m_CurrentDrillstate. In idle they move
 * the drill freely, and on drop HandleDrillHits locks it to the hole recorded by the trigger
 * callbacks and switches to drilling. In drilling they advance it between two stored positions,
 * while a static PuzzlePiece lock and disabled raycasts on the pieces and the saw keep everything
 * else still. A finished hole is removed from its activation groups, emptied groups activate their
 * anchors, and once every group is empty the drill fades out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Drill : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Scales how fast pointer movement along the drill axis advances interpolationRatio; see
    /// OnDrag.
    /// </summary>
    public float drillMoveFactor = 3f;

    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Chooses which branch the drag handlers take. Only HandleDrillHits sets it to drilling, and
    /// only a completed hole in OnEndDrag sets it back to idle.
    /// </summary>
    private Drillstate m_CurrentDrillstate = Drillstate.idle;
    /// <summary>
    /// World-space offset between pointer and drill at drag start, so the drill keeps its grab
    /// point instead of snapping its pivot onto the pointer.
    /// </summary>
    private Vector3 clickOffset = Vector3.zero;

    [SerializeField] private Drillpoint drillpoint = null;
    /// <summary>
    /// Groups of holes whose anchors activate when the group's last hole is drilled. Holes are
    /// removed from these lists during play, so the lists shrink.
    /// </summary>
    [SerializeField] private List<Drillactivations> drillactivations = null;
    /// <summary>
    /// Hole currently under the drill, set by OnTriggerEnter2D. While drilling it stays set even if
    /// the colliders separate, and it is cleared after the hole is finished.
    /// </summary>
    public Drillhole m_HitDrillhole;
    private Transform initialparent;

    [SerializeField] private AudioClip m_DrillLoopClip = null;
    [SerializeField] private ParticleSystem m_DrillParticles = null;
    [SerializeField] private Animator m_DrillAnimator = null;
    [SerializeField] private Image m_DraggingImageIndicator = null; 

    /// <summary>
    /// Set when the current hole's stroke passes its end position, then read and reset by
    /// OnEndDrag. Unlike drillingDone, it concerns only the hole being drilled.
    /// </summary>
    private bool m_DrillingDone;

    private Vector3 m_Startposition;
    private Vector3 m_Endposition;
    private Vector2 m_DrillMoveStartClickPosition;
    /// <summary>
    /// Progress from m_Startposition (0) to m_Endposition (1) for the hole being drilled.
    /// </summary>
    private float interpolationRatio = 0f;

    [SerializeField] private TonFindenHilfePfeil m_helparrow;

    /// <summary>
    /// True once no activation group has holes left; it blocks all input and starts the fade-out in
    /// Update.
    /// </summary>
    private bool drillingDone = false;

    [System.Serializable]
    private struct Drillactivations
    {
        [SerializeField] public List<Drillhole> holesToDrill;
        [SerializeField] public List<StageAnchor> thingsToActivate;
    }

    private enum Drillstate
    {
        idle, drilling
    }

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        initialparent = transform.parent;
    }

    // Start is called before the first frame update
    private void Start()
    {
        m_CurrentDrillstate = Drillstate.idle;
        // Moves the pivot onto the drillpoint so rotation and positioning act around the tip. The
        // anchored position is treated as an offset from the rect's centre: x 50 on a 200-wide
        // rect gives pivot x 50/200 + 0.5 = 0.75.
        float rectTransformPivotY = (drillpoint.GetComponent<RectTransform>().anchoredPosition.y/rectTransform.rect.height) + .5f;
        float rectTransformPivotX = (drillpoint.GetComponent<RectTransform>().anchoredPosition.x/rectTransform.rect.width) + .5f;
        rectTransform.pivot = new Vector2(rectTransformPivotX, rectTransformPivotY);
        m_DrillAnimator.SetBool("drilling", false);
        m_DraggingImageIndicator.enabled = false;
        // With an empty drillactivations list this already marks the drill as done, so it fades
        // out in the first frames.
        UpdateDrillingDone();
    }

    private void UpdateDrillingDone()
	{
		// The drill counts as done only when every group's holesToDrill is empty; a single
		// non-empty group keeps it usable.
		bool drillingNotDone = false;
		foreach (Drillactivations drillActivation in drillactivations)
		{
			if (drillActivation.holesToDrill.Count > 0)
			{
				drillingNotDone = true;
			}
		}

		drillingDone = !drillingNotDone;
    }

    private void Update()
    {
		if(drillingDone)
		{
            // Fades out over about one second, since alpha drops by deltaTime each frame, then
            // deactivates the object.
            canvasGroup.alpha -= Time.deltaTime;
            if(canvasGroup.alpha <= 0)
			{
                gameObject.SetActive(false);
			}
		}
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        //block other movement while dragging
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != gameObject)
        {
            return;
        }

        if (drillingDone)
        {
            return;
        }

        switch (m_CurrentDrillstate)
        {
            case Drillstate.idle:
                // Lets raycasts pass through the carried drill so the drop reaches whatever lies
                // underneath.
                canvasGroup.blocksRaycasts = false;
                Vector3 currentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                clickOffset = currentPosition - rectTransform.position;
                // Shows every registered hole as a target while the drill is carried; the null
                // check skips destroyed entries in the static list.
                foreach (Drillhole drillhole in Drillhole.drillholes)
                {
                    if (drillhole)
                    {
                        drillhole.ShowSpot();
                    }
                }
                m_DraggingImageIndicator.enabled = true;
                break;
            case Drillstate.drilling:
                // Reference point for the pointer direction on the first OnDrag of this stroke.
                m_DrillMoveStartClickPosition = eventData.position;
                // Drilling effects run only while the pointer is held; OnEndDrag stops the loop
                // even when the hole is unfinished.
                LANLANEX_GlobalReferencer.audioPool.PlayLoop(m_DrillLoopClip, 0, 0, 0.4f);
                m_DrillAnimator.SetBool("drilling", true);
                m_DrillParticles.Play();
                break;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        //block other movement while dragging
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != gameObject)
        {
            return;
        }

        if (drillingDone)
        {
            return;
        }

        switch (m_CurrentDrillstate)
        {
            case Drillstate.idle:
                Vector3 currentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                rectTransform.position = currentPosition - clickOffset;
                break;
            case Drillstate.drilling:
                // Only the direction of pointer movement counts, projected on the drill axis.
                // Moving straight along drillpoint's right with factor 3 at deltaTime 0.02 adds
                // 0.06, so about 17 such drag events finish a hole. Moving backwards subtracts,
                // and no movement adds nothing.
                interpolationRatio += (Vector2.Dot((eventData.position - m_DrillMoveStartClickPosition).normalized, drillpoint.transform.right.normalized)) * Time.deltaTime * drillMoveFactor;
                // Clamped at 0 so backward dragging never pulls the drill behind its start; the
                // position needs no upper clamp because Vector3.Lerp clamps its parameter at 1.
                interpolationRatio = (interpolationRatio < 0f) ? 0f : interpolationRatio;
                Vector3 position = Vector3.Lerp(m_Startposition, m_Endposition, interpolationRatio);
                transform.position = position;
                // Direction is measured between consecutive drag events, not from the start of the
                // stroke.
                m_DrillMoveStartClickPosition = eventData.position;
                // Passing 1 only hides the hole and flags completion; group bookkeeping and
                // unlocking wait for OnEndDrag.
                if (interpolationRatio > 1)
                {
                    m_HitDrillhole.gameObject.SetActive(false);
                    if (m_helparrow != null)
                    {
                        m_helparrow.UpdateHinweisAnzeige(-1, false);
                    }
                    m_DrillingDone = true;
                }
                break;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        //block other movement while dragging
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != gameObject)
        {
            return;
        }

        if (drillingDone)
        {
            return;
        }

        // Lets the camera refit after every drop.
        ReferenceHolder.Instance.m_CameraControl.UpdatePieces();

        switch (m_CurrentDrillstate)
        {
            case Drillstate.idle:
                // Must run before the spots are hidden; it uses the hole recorded by the triggers
                // and may switch the state to drilling.
                HandleDrillHits();
                foreach (Drillhole drillhole in Drillhole.drillholes)
                {
                    if (drillhole)
                    {
                        drillhole.HideSpot();
                    }
                }
                m_DraggingImageIndicator.enabled = false;
                // Makes the drill grabbable again.
                canvasGroup.blocksRaycasts = true;
                break;
            case Drillstate.drilling:
                // An unfinished stroke keeps the drilling state, so the next drag continues from
                // the current interpolationRatio.
                if (m_DrillingDone)
                {
                    // Undoes the raycast blocking set in HandleDrillHits.
                    foreach (PuzzlePiece puzzlePiece in PuzzlePiece.puzzlePieces)
                    {
                        puzzlePiece.canvasGroup.blocksRaycasts = true;
                    }
                    Saw.saw.canvasGroup.blocksRaycasts = true;

                    foreach (Drillactivations drillActivation in drillactivations)
                    {
                        // Every group that contains the hole drops it, and a group that becomes
                        // empty activates all its anchors at once.
                        if (drillActivation.holesToDrill.Count > 0 && drillActivation.holesToDrill.Contains(m_HitDrillhole))
                        {
                            drillActivation.holesToDrill.Remove(m_HitDrillhole);
                            UpdateDrillingDone();
                            if (drillActivation.holesToDrill.Count == 0)
                            {
                                foreach (StageAnchor stage in drillActivation.thingsToActivate)
                                {
                                    stage.Activate();
                                }
                            }
                        }
                    }


                    // Resets what HandleDrillHits set and releases the global movement lock so
                    // other objects can move again.
                    m_HitDrillhole = null;
                    m_CurrentDrillstate = Drillstate.idle;
                    m_DrillAnimator.SetBool("drilling", false);
                    m_DrillParticles.Stop();
                    PuzzlePiece.movementBlocked = false;
                    PuzzlePiece.onlyMoveablePuzzlepiece = null;
                    m_DrillingDone = false;
                }
                LANLANEX_GlobalReferencer.audioPool.StopLoop(m_DrillLoopClip, 0, 0);
                break;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (drillingDone)
        {
            return;
        }
        Drillhole foundDrillhole = collision.GetComponent<Drillhole>();
        if (foundDrillhole != null)
        {
            // If several holes are entered, the latest one wins.
            m_HitDrillhole = foundDrillhole;
            foundDrillhole.Highlight();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (drillingDone)
        {
            return;
        }
        Drillhole foundDrillhole = collision.GetComponent<Drillhole>();
        if (foundDrillhole != null)
        {
            foundDrillhole.StopHighlight();
            // While drilling the recorded hole is kept, since the drill's collider can leave it as
            // the drill advances.
            if (m_CurrentDrillstate == Drillstate.idle && m_HitDrillhole == foundDrillhole)
            {
                m_HitDrillhole = null;
            }
        }
    }


    private void HandleDrillHits()
    {
        if (m_HitDrillhole)
        {
            // Rotate the drill, so it fits into the direction of the hole
            float angle = Vector2.SignedAngle(new Vector2(-drillpoint.transform.up.x, -drillpoint.transform.up.y),
                                              new Vector2(-m_HitDrillhole.BohrerPosition.transform.right.x, -m_HitDrillhole.BohrerPosition.transform.right.y));
            // Angle that turns drillpoint's up axis onto the hole's BohrerPosition right axis;
            // negating both vectors leaves the signed angle unchanged. The rotation happens around
            // the pivot, which Start placed on the tip.
            if (Mathf.Abs(angle) > 0)
            {
                transform.Rotate(new Vector3(0f, 0f, angle));
            }

            // Update the Position of the drill
            m_DrillParticles.transform.position = m_HitDrillhole.BohrerPosition.transform.position;
            // Shifts the drill by its pivot-to-tip offset so the drillpoint lands on
            // BohrerPosition, then backs it off 0.2 units along the drill axis.
            transform.position = m_HitDrillhole.BohrerPosition.transform.position + (transform.position - drillpoint.transform.position) - (drillpoint.transform.right * 0.2f);

            // Update runtime values in drilling state
            m_CurrentDrillstate = Drillstate.drilling;
            // The stroke travels 0.5 units along the axis from here, so the tip ends 0.3 units
            // past BohrerPosition.
            m_Endposition = transform.position + (drillpoint.transform.right * 0.5f);
            m_Startposition = transform.position;
            interpolationRatio = 0f;
            // Global lock. The drag handlers of this drill and of Glue ignore input on any object
            // other than this one until the hole is finished.
            PuzzlePiece.movementBlocked = true;
            PuzzlePiece.onlyMoveablePuzzlepiece = gameObject;
            // Also stops raycasts on every puzzle piece and on the saw so they cannot be grabbed;
            // OnEndDrag restores them after a finished hole.
            foreach (PuzzlePiece puzzlePiece in PuzzlePiece.puzzlePieces)
            {
                puzzlePiece.canvasGroup.blocksRaycasts = false;
            }
            Saw.saw.canvasGroup.blocksRaycasts = false;
            if (m_helparrow != null)
            {
                m_helparrow.UpdateHinweisAnzeige(-5, true);
            }
        }
    }
}
