/*
 * A single draggable glue tool that GlueSpots fill by being swept over them. It can be picked up
 * only while m_OpenSpots, which the spots keep up to date, is non-empty, and it fades away once
 * that list empties. Picking it up and dropping it raise onPickup and onDrop, which the spots use
 * to switch glue acceptance on and off. While the tool overlaps a ScratchImage, the trigger
 * callbacks forward synthetic pointer down, drag and up events placed at the ballpoint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using ScratchMe;
using System.Collections.Generic;
using System;

public class Glue : GenericSingletonClass<Glue>, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Vector3 clickOffset = Vector3.zero;

    /// <summary>
    /// Refreshed every frame in Update with the current world position and scale.
    /// </summary>
    public Vector3 m_GlobalPosition = Vector3.one;
    public Vector3 m_LocalScale = Vector3.one;

    /// <summary>
    /// Unfilled GlueSpots. A spot adds itself when enabled while unfilled and removes itself when
    /// disabled or filled.
    /// </summary>
    public List<GlueSpot> m_OpenSpots = new List<GlueSpot>();


    private CanvasGroup canvasGroup;
    private RectTransform rectTransform;
    private Canvas m_canvas;

    [SerializeField] private RectTransform canvasTransform;
    public static PointerEventData ped;
    public static List<ScratchImage> scratchImages = new List<ScratchImage>();

    [SerializeField] private GameObject m_ballpoint;

    bool hasBeenDragged = false;
    bool isDragging;

    public event Action onPickup;
    public event Action onDrop;

    private void OnEnable()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasTransform = GetComponentInParent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
        m_canvas = ReferenceHolder.Instance.worldCanvas; 
    }

    // Update is called once per frame
    void Update()
    {
        m_GlobalPosition = transform.position;
        m_LocalScale = transform.localScale;

        //block fade style
        if (isDragging)
        {
            // While held, the tool keeps the alpha that OnBeginDrag set.
            return;
        }

        // A tool that was never dragged disappears at once. After use it fades at one alpha unit
        // per second, and it fades back in the same way when a spot opens.
        if (m_OpenSpots.Count == 0 && canvasGroup.alpha > 0)
        {
            if (hasBeenDragged)
            {
                canvasGroup.alpha = Mathf.Max(0, canvasGroup.alpha - Time.deltaTime);
            }

            if (!hasBeenDragged)
            {
                canvasGroup.alpha = 0;
            }

        }
        else if (m_OpenSpots.Count > 0 && canvasGroup.alpha < 1)
        {
            canvasGroup.alpha = Mathf.Min(1, canvasGroup.alpha + Time.deltaTime);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // With nothing to glue the drag is refused, and isDragging stays false, so the matching
        // OnDrag and OnEndDrag are ignored too.
        if(m_OpenSpots.Count == 0)
        {
            return;
        }

        //block other movement while dragging
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != gameObject)
        {
            return;
        }

        hasBeenDragged = true;
        canvasGroup.alpha = .9f;
        // Lets raycasts pass through during the drag so targets under the tool still receive them.
        canvasGroup.blocksRaycasts = false;
        // Spots start accepting glue on this event.
        if (onPickup != null) onPickup();
        Vector3 currentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        clickOffset = currentPosition - rectTransform.position;
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }

        //block other movement while dragging
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != gameObject)
        {
            return;
        }

        Vector3 currentPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        rectTransform.position = currentPosition - clickOffset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging)
        {
            return;
        }
        //block other movement while dragging
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != gameObject)
        {
            return;
        }

        // Camera refits to the drop position.
        ReferenceHolder.Instance.m_CameraControl.UpdatePieces();
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;

        // Spots stop accepting glue on this event.
        if (onDrop != null) onDrop();
        isDragging = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Scratching works only while there is glue left to apply; the stay and exit callbacks use
        // the same check.
        if (m_OpenSpots.Count == 0)
        {
            return;
        }

        ScratchImage foundObject = collision.GetComponent<ScratchImage>();

        if (foundObject)
        {
            PointerEventData ped = new PointerEventData(EventSystem.current);
            // Uses the ballpoint's world position as both press and current position, so the
            // scratch follows the tip rather than the real pointer.
            ped.pressPosition = m_ballpoint.transform.position;
            ped.position = m_ballpoint.transform.position;
            foundObject.OnPointerDown(ped);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (m_OpenSpots.Count == 0)
        {
            return;
        }

        ScratchImage foundObject = collision.GetComponent<ScratchImage>();

        if (foundObject)
        {
            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.pressPosition = m_ballpoint.transform.position;
            ped.position = m_ballpoint.transform.position;
            // Called on each physics step of the overlap, continuing the scratch from the
            // ballpoint.
            foundObject.OnDrag(ped);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (m_OpenSpots.Count == 0)
        {
            return;
        }

        ScratchImage foundObject = collision.GetComponent<ScratchImage>();

        if (foundObject)
        {
            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.pressPosition = m_ballpoint.transform.position;
            ped.position = m_ballpoint.transform.position;
            // Ends the scratch stroke when the tool leaves the image.
            foundObject.OnPointerUp(ped);
        }
    }
}
