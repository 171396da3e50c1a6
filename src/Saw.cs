/*
 * Draggable saw tool. While dragged it follows the pointer at the offset where it was grabbed. If
 * it is dropped while its trigger overlaps a SawTarget, it snaps its blade onto that target and
 * runs a three-second back-and-forth animation in Update that blocks piece movement. At 1.5 s the
 * target is set done; at 3 s the saw fades out and deactivates. Trigger events track which target
 * lies under the saw and drive the indicator highlight through the static SawTarget.sawtarget.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Saw : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private RectTransform rectTransform;
    public CanvasGroup canvasGroup;

    private Vector3 clickOffset = Vector3.zero;

    private SawTarget lastHitSawTarget;
    /// <summary>
    /// Points to the most recently awakened saw.
    /// </summary>
    public static Saw saw;

    private bool m_IsOnSawTarget;

    [SerializeField]
    private ParticleSystem m_ParticlesSaw;
    [SerializeField]
    private Transform m_SawBlade;

    [SerializeField]
    private AudioClip m_ClipSawing;

    private void Awake()
    {
        saw = this;
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // While PuzzlePiece.movementBlocked is set, drags are ignored unless this object is the
        // one exempt piece; the same guard repeats in each drag callback.
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != this.gameObject) return;
        if (sawingDone) return;
        // Turning raycasts off lets pointer events reach whatever lies under the saw while it is
        // dragged.
        canvasGroup.blocksRaycasts = false;
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Storing the grab offset keeps the grabbed point under the pointer instead of jumping the
        // saw's pivot to it.
        clickOffset = mousePos - rectTransform.position;
        SawTarget.sawtarget.Show();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != this.gameObject) return;
        if (sawingDone) return;
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        rectTransform.position = mousePos - clickOffset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (PuzzlePiece.movementBlocked && PuzzlePiece.onlyMoveablePuzzlepiece != this.gameObject) return;
        if (sawingDone) return;
        ReferenceHolder.Instance.m_CameraControl.UpdatePieces();

        canvasGroup.blocksRaycasts = true;
        // Whether the saw is over a target is known only from the trigger callbacks below, so only
        // the last entered target counts.
        if (m_IsOnSawTarget)
        {
            m_ParticlesSaw.Play();
            // The saw takes the target's rotation and tilts a further 15 degrees clockwise.
            this.transform.rotation = lastHitSawTarget.transform.rotation;
            this.transform.Rotate(new Vector3(0, 0, -15));
            animating = true;
            // Adding the offset from blade to saw root moves the saw so the blade child sits
            // exactly on the target.
            this.transform.position = lastHitSawTarget.gameObject.transform.position + (transform.position - m_SawBlade.transform.position);
            swapped = false;
            // Blocks all piece movement until the animation ends in Update.
            PuzzlePiece.movementBlocked = true;

            // This position is the centre of the oscillation in Update.
            startPosition = transform.position;

            LANLANEX_GlobalReferencer.audioPool.PlayLoop(m_ClipSawing, 0.0f, 0.1f, 0.3f);
        }

        SawTarget.sawtarget.Hide();
    }

    bool sawingDone = false;


    bool animating = false;
    float animationTime = 0.0f;
    Vector3 startPosition;
    bool swapped;

    void Update()
    {
        if (sawingDone)
        {
            // Alpha drops by one per second, so a fully opaque saw disappears after about a
            // second.
            canvasGroup.alpha -= Time.deltaTime;

            if (canvasGroup.alpha <= 0.0f)
            {
                gameObject.SetActive(false);
            }
        }
        if (animating)
        {
            animationTime += Time.deltaTime;
            // The saw swings along its local right axis with amplitude 2 and a period of 0.677 s.
            // At t = 0 the offset is sin(-0.3) * 2, about -0.59, so the swing starts slightly to
            // one side of the centre.
            transform.position = startPosition + transform.right * Mathf.Sin(-0.3f + animationTime * (2 * Mathf.PI) / 0.677f) * 2.0f;
            // The swapped flag makes SetDone run once, at the halfway mark of the three-second
            // animation.
            if (animationTime >= 1.5f && !swapped)
            {
                lastHitSawTarget.SetDone();
                swapped = true;
            }

            // At 3 s the animation ends, movement is unblocked, and sawingDone starts the fade and
            // makes every drag handler return early.
            if (animationTime >= 3.0f)
            {
                animating = false;
                m_ParticlesSaw.Stop();
                PuzzlePiece.movementBlocked = false;
                sawingDone = true;

                LANLANEX_GlobalReferencer.audioPool.StopLoop(m_ClipSawing, 0.0f, 0.1f);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        SawTarget sawtarget = collision.GetComponent<SawTarget>();

        if (sawtarget)
        {
            m_IsOnSawTarget = true;
            lastHitSawTarget = sawtarget;
            SawTarget.sawtarget.Highlight();
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        SawTarget sawtarget = collision.GetComponent<SawTarget>();

        if (sawtarget)
        {
            // Leaving any target clears the tracked one, even if another target is still
            // overlapping.
            m_IsOnSawTarget = false;
            lastHitSawTarget = null;
            SawTarget.sawtarget.StopHighlight();
        }
    }

}
