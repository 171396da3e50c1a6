/*
 * Moves a mallet RectTransform with the pointer and keeps its last per-event movement so tone bars
 * can tell whether a hit is a downward swing. Pointer down runs begin-drag and drag at once, so a
 * plain tap already moves the mallet. All drag input is ignored while the game manager is playing
 * a tone. SoundPlayed fires the mallet's "schlag" animation when a bar is hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TonFindenXylophon : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private Camera m_WorldCamera;
    [SerializeField] private RectTransform dragRectTransform;
    [SerializeField] private RectTransform dragRectTransformParent;
    [SerializeField] private ToeneFindenGameManager m_GameManager;
    [SerializeField] private TonFindenInstrument m_Instrument;
    [SerializeField] private Animator m_SchlaegerAnimator;
    [SerializeField] private Transform m_GrabPoint;
    private Vector3 movement = Vector2.zero;
    private Vector3 offset = Vector3.zero;

    public void SoundPlayed()
    {
        m_GameManager.ResetInteractionTimer();
        m_SchlaegerAnimator.SetTrigger("schlag");
    }

    /// <summary>
    /// Returns false while the current layer-0 clip is "schlag", so one swing cannot strike again
    /// mid-animation. Otherwise movement is old minus new local position, so moving from y 3 to y 2
    /// gives 1, which counts as downward if it exceeds 0.5 and the horizontal change.
    /// </summary>
    public bool IsDownward()
    {
        m_GameManager.ResetInteractionTimer();
        AnimatorClipInfo[] animatorinfo = m_SchlaegerAnimator.GetCurrentAnimatorClipInfo(0);
        foreach (AnimatorClipInfo animationInfo in animatorinfo)
        {
            if (animationInfo.clip.name.Equals("schlag"))
            {
                return false;
            }
        }
        return (movement.y > 0.5f) && (movement.y > Mathf.Abs(movement.x));
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if(m_GameManager.IsPlayingTon) {
            return;
        }
        m_GameManager.ResetInteractionTimer();
        Vector3 pointerDownPosition = m_WorldCamera.ScreenToWorldPoint(Input.mousePosition);
        offset = pointerDownPosition - dragRectTransform.position;

        // The hint arrow is shown on grabbing only until a first sound has been played.
        if(!m_Instrument.hasPlayedSound)
        {
            m_Instrument.ActivateArrow(true);
        }

        m_Instrument.ActivateMotes(false);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (m_GameManager.IsPlayingTon)
        {
            return;
        }
        Vector3 pointerDragPosition = m_WorldCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector3 localPointerDragPosition = dragRectTransformParent.InverseTransformPoint(pointerDragPosition - offset);

        movement = dragRectTransform.localPosition;
        
        dragRectTransform.position = pointerDragPosition;

        Vector3 localPosition = dragRectTransform.localPosition;
        // Shifts the mallet by the grab point's offset from it, so the grab point ends up where
        // the pointer is: mallet at 5, grab point at 7 gives 5 - 2 = 3, moving the grab point to
        // 5.
        localPosition -= dragRectTransformParent.InverseTransformPoint(m_GrabPoint.position) - localPosition;
        // Zero z keeps the mallet in its parent's plane after the world-space assignment.
        localPosition.z = 0;
        dragRectTransform.localPosition = localPosition;

        movement -= dragRectTransform.localPosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        OnBeginDrag(eventData);
        OnDrag(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnEndDrag(eventData);
    }
}
