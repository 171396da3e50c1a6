using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Monobehaviour, welche das Ziehen des in der UI gezeigten interaktiven Stimmgabelobjektes ermöglicht.
/// </summary>
public class TonFindenStimmgabel : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Kamera, die nötig ist um die Movemenet von Screenspace auf Worldspace zu konvertieren.
    /// </summary>
    [SerializeField] private Camera m_WorldCamera;

    /// <summary>
    /// Draggable Image, welches die Stimmgabel repräsentiert.
    /// </summary>
    [SerializeField] private RectTransform dragTarget;

    /// <summary>
    /// Parent vom Draggable Image, welches zur Berechnung der korrekten Position benötigt wird.
    /// </summary>
    [SerializeField] private RectTransform dragTargetParent;

    /// <summary>
    /// Die interaktive Version der Stimmgabel.
    /// </summary>
    [SerializeField] private Image dragImage;

    /// <summary>
    /// Die stehende Version der Stimmgabel.
    /// </summary>
    [SerializeField] private Image stehendeStimmgabel;

    /// <summary>
    /// Die zitternden Stimmgabel.
    /// </summary>
    [SerializeField] private Image stehendeStimmgabelZittern;

    /// <summary>
    /// Die Position der zitternden Stimmgabel.
    /// </summary>
    [SerializeField] private Transform stehendeStimmgabelZitternPosition;

    /// <summary>
    /// TonFinden spezifischer Stimmgabel-Collider. Muss zusätzlich zum Edge Collider gesetzt werden.
    /// </summary>
    [SerializeField] private ToeneFindenStimmgabelCollider stimmgabelCollider;

    /// <summary>
    /// Die während des Drag-Vorgangs aufleuchtende Version der Stimmgabel. Dient als Indikator der optimalen Bewegungsgeschwindigkeit.
    /// </summary>
    [SerializeField] private Image stimmgabelDragSchwingen;

    /// <summary>
    /// Sichtbarer Ton der zitternden Stimmgabel.
    /// </summary>
    [SerializeField] private Color m_ColorVisible;

    /// <summary>
    /// Alpha der zitternden Stimmgabel, wenn sie dem Spieler nicht mehr angezeigt werden soll.
    /// </summary>
    [SerializeField] private Color m_ColorInvisible;

    /// <summary>
    /// Die während des Drag-Vorgangs angezeigte Stimmgabel. Zeigt keinen Glow-Effekt.
    /// </summary>
    [SerializeField] private Sprite dragImageStimmgabel;

    /// <summary>
    /// Der Instrument Monobehaviour des Instruments auf das Stimmgabelglühen triggern soll.
    /// </summary>
    [SerializeField] private TonFindenInstrument m_Instrument;

    /// <summary>
    /// Sound, welcher beim Anschlagen der Stimmgabel abgespielt wird.
    /// </summary>
    [SerializeField] private AudioClip m_StimmgabelImpact;

    /// <summary>
    /// Die Particles, die triggern sollen, wenn ein Ton gespielt wurde.
    /// </summary>
    [SerializeField] private ParticleSystem m_ParticlePlaying;

    /// <summary>
    /// Partikel die aufploppen, sobald der Spieler den korrekten Ton gefunden hat.
    /// </summary>
    [SerializeField] private ParticleSystem m_ParticleConfetti;

    /// <summary>
    /// Partikel die aufpoppen, wenn die falsche Stimmgabel angeschlagen wird.
    /// </summary>
    [SerializeField] private ParticleSystem m_ParticleDust;

    /// <summary>
    /// Pfeil zum Zurücklegen der Stimmgabel.
    /// </summary>
    [SerializeField] private Transform m_ZuruecklegenPfeil;

    /// <summary>
    /// Hilfepfeil für falsche Richtung.
    /// </summary>
    [SerializeField] private TonFindenHilfePfeil m_ArrowShow;

    /// <summary>
    /// Der Spielmanager.
    /// </summary>
    [SerializeField] private ToeneFindenGameManager m_TonFindenManager;

    [SerializeField] private Animator m_Animator;
    /// <summary>
    /// Habe ich das Target getroffen oder nicht.
    /// </summary>
    private bool hit = false;

    /// <summary>
    /// Bin ich am ziehen.
    /// </summary>
    private bool isDragging = false;

    /// <summary>
    /// Boolean der angibt, ob die Stimmgabel momentan ausgeblendet wird.
    /// </summary>
    private bool isFading = false;

    /// <summary>
    /// Der abzuspielende Ton.
    /// </summary>
    [SerializeField] private string m_TonName = "c";

    /// <summary>
    /// Zitternde Bewegung in die letzte Bewegungsrichtung.
    /// </summary>
    private Vector2 movement = Vector2.zero;

    /// <summary>
    /// Zeitliche Bewegung um das Zittern zu erzeugen.
    /// </summary>
    private Vector3 offset = Vector3.zero;

    /// <summary>
    /// Zeit, die vergangen ist seitdem Stimmgabel abgelegt wurde.
    /// </summary>
    private float timeSinceSetdown = 10f;

    /// <summary>
    /// Prüfung ob Bewegung noch nach unten geht, um Kollison mit anderen Stimmgabeln zu ermöglichen.
    /// </summary>
    public bool IsDownward()
    {
        // movement is the old position minus the new one, so a positive y means the fork moved
        // down. Example: (0.3, 2) counts as downward, while (3, 2) does not because the sideways
        // part is larger.
        return movement.y > 0.5f && movement.y > Mathf.Abs(movement.x);
    }

    /// <summary>
    /// Reduziere die Deckkraft der zitternden Stimmgabel über die Zeit.
    /// </summary>
    private void Update()
    {
        // Color.Lerp clamps t to 0..1, so the shaking fork is fully invisible 2 seconds after it
        // is set down. The start value of 10 keeps it invisible until the first set-down.
        stehendeStimmgabelZittern.color = Color.Lerp(m_ColorVisible, m_ColorInvisible, timeSinceSetdown / 2f);

        // While a tone is playing, neither the interaction timer nor the fade timer advances, so
        // hit stays true until the tone ends.
        if (m_TonFindenManager.IsPlayingTon)
        {
            return;
        }

        if (isDragging)
        {
            m_TonFindenManager.ResetInteractionTimer();
        }

        if (!isFading)
        {
            return;
        }

        timeSinceSetdown += Time.deltaTime;

        // This matches the 2-second fade in the Lerp above. Only after it can a new strike be
        // registered cleanly.
        if (timeSinceSetdown > 2f)
        {
            hit = false;
            isFading = false;
        }
    }

    /// <summary>
    /// Trigger-Funktion des Stimmgabelcolliders.
    /// </summary>
    public void TriggerHit()
    {
        // movement is the distance covered in a single drag event, so only a fast stroke with a
        // magnitude over 12 counts as a strike.
        if (movement.magnitude > 12f)
        {
            LANLANEX_GlobalReferencer.audioPool.PlayOneShot(m_StimmgabelImpact, 0.25f, 0.0f, null);
            stimmgabelDragSchwingen.color = m_ColorVisible;
            hit = true;
            m_Instrument.ActivateArrow(false);
            m_ArrowShow.zeigeHinweis = true;
            m_ArrowShow.fehlerRichtung = 5;
            m_Animator.SetTrigger("schlag");
        }
    }

    public void Start()
    {
        stimmgabelDragSchwingen.color = m_ColorInvisible;
        m_ArrowShow.zeigeHinweis = false;
    }

    /// <summary>
    /// Initialisierung des Dragable-Objektes zu Beginn der Interakton.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        // The fork is placed at a fixed offset from the pointer. offset then always equals (105,
        // -60, 0), and OnDrag subtracts it so the fork keeps that distance while dragging.
        Vector3 position = m_WorldCamera.ScreenToWorldPoint(Input.mousePosition);
        position.z = dragTarget.position.z;
        dragTarget.position = position + new Vector3(-105f,60f,0f);
        offset = position - dragTarget.position;
        dragImage.sprite = dragImageStimmgabel;
        dragImage.enabled = true;
        stehendeStimmgabel.enabled = false;
        // This registers this fork with the shared collider so that its TriggerHit is the one that
        // gets called.
        stimmgabelCollider.stimmgabel = this;
        // A strike from an earlier drag must not play a tone when this drag ends.
        hit = false;
        isDragging = true;
        m_TonFindenManager.ResetInteractionTimer();
        m_Instrument.ActivateArrow(true);
        m_Instrument.ActivateMotes(false);

        // Zurücklegen-Pfeil über der Stimmgabel ausrichten
        Vector3 pfeilPosition = m_ZuruecklegenPfeil.position;
        pfeilPosition.x = this.transform.position.x;
        m_ZuruecklegenPfeil.position = pfeilPosition;
        m_ArrowShow.zeigeHinweis = false;
    }

    /// <summary>
    /// Implementierung der Drag-Logik.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        // The fork stays frozen in place while a tone is playing.
        if (m_TonFindenManager.IsPlayingTon)
        {
            return;
        }

        Vector3 position = m_WorldCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector3 localPoint = dragTargetParent.InverseTransformPoint(position - offset);
        // This must be computed before localPosition is overwritten, because IsDownward and
        // TriggerHit read the old-minus-new difference.
        movement = dragTarget.localPosition - localPoint;
        localPoint.z = dragTarget.localPosition.z;
        dragTarget.localPosition = localPoint;
    }

    /// <summary>
    /// Beende Dragging und setehende Stimmgabel wieder einblenden.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        // While the game is not running, nothing is reset or played.
        if(!m_TonFindenManager.GameRunning)
        {
            return;
        }

        isDragging = false;
        stimmgabelDragSchwingen.color = m_ColorInvisible;

        dragImage.enabled = false;
        stehendeStimmgabel.enabled = true;
        
        // Positionsmitte halten
        Vector2 position = stehendeStimmgabelZitternPosition.position;
        position.x = this.transform.position.x;
        stehendeStimmgabelZitternPosition.position = position;
        timeSinceSetdown = 0f;

        // A tone plays only if the fork was struck during this drag and no other tone is already
        // playing.
        if (hit && !m_TonFindenManager.IsPlayingTon)
        {
            stehendeStimmgabelZittern.color = m_ColorVisible;

            if (m_Instrument.SpieleTon(m_TonName, true))
            {
                // Confetti appears only if hasPlayedSound was already set before this call, which
                // means it never shows on the very first play.
                if (m_Instrument.hasPlayedSound)
                {
                    m_ParticleConfetti.Play();
                }
            }
            
            else
            {
                m_ParticleDust.Play();
            }

            // This is set after the confetti check on purpose; setting it earlier would make
            // confetti show on the first play too.
            m_Instrument.hasPlayedSound = true;
            isFading = true;
            m_ParticlePlaying.Play();
        }

        m_Instrument.ActivateArrow(false);
        // The motes stay visible only until the first sound has been played.
        m_Instrument.ActivateMotes(!m_Instrument.hasPlayedSound);
        m_ArrowShow.zeigeHinweis = false;
    }

    /// <summary>
    /// Wichtig damit Dragging beginnen kann.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Starting right on pointer down makes the fork jump to the pointer without waiting for
        // the drag threshold. OnBeginDrag runs again when the real drag starts and resets hit.
        OnBeginDrag(eventData);
        OnDrag(eventData);
    }

    /// <summary>
    /// Wichtig damit Dragging abgebrochen werden kann.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        // This ends the interaction on release when the EventSystem never started a drag; after a
        // drag the EventSystem calls OnEndDrag itself.
        if (!eventData.dragging) OnEndDrag(eventData);
    }
}
