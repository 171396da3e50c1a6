using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The card the player drags onto an instrument. Its trigger collider lets the InstrumentDragTarget
/// under it register with the game manager; on release the manager judges the drop and the card
/// goes back to where the drag began. The manager plays a sound-example card's clip.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class KarteDragSource : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField] private ZuordnenGameManager m_GameManager;
    [SerializeField] private Image m_Image;
    [SerializeField] private TextMeshProUGUI m_Title;
    [Tooltip("Camera for pointer positions; Camera.main when empty.")]
    [SerializeField] private Camera m_Camera;

    private ZuordnenInstrumentDefinition definition;
    private Vector3 startLocalPosition;
    private Vector3 clickOffset;
    private bool dragging;

    public Sprite currentSprite { get; private set; }

    private void Awake()
    {
        var c = GetComponent<Collider2D>();
        if (c != null) c.isTrigger = true;
    }

    public void AssignKarte(ZuordnenInstrumentDefinition definition, Sprite sprite, AudioClip audio, string title)
    {
        this.definition = definition;
        currentSprite = sprite;
        m_Image.sprite = sprite;
        m_Title.text = title;
    }

    private Vector3 ToWorld(Vector2 screenPosition)
    {
        return (m_Camera != null ? m_Camera : Camera.main).ScreenToWorldPoint(screenPosition);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!m_GameManager.GameRunning) return;
        // The round's timer only runs once the first card has been picked up.
        if (!m_GameManager.GameStarted) m_GameManager.StartGame();
        dragging = true;
        startLocalPosition = transform.localPosition;
        // Measured from where the pointer went down, so the card keeps the point it was grabbed at.
        clickOffset = ToWorld(eventData.pressPosition) - transform.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        Vector3 pos = ToWorld(eventData.position) - clickOffset;
        pos.z = transform.position.z;
        transform.position = pos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        StopDrag();
        m_GameManager.DroppedOn(definition);
    }

    /// <summary>
    /// Ends a drag in progress without a drop and puts the card back.
    /// </summary>
    public void StopDrag()
    {
        if (!dragging) return;
        dragging = false;
        transform.localPosition = startLocalPosition;
    }
}
