using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// MonoBehaviour, welche den Ukulele-Ton abspielt.
/// </summary>
public class TonFindenUkuleleActivator : MonoBehaviour, IPointerExitHandler, IPointerUpHandler, IPointerClickHandler
{
    /// <summary>
    /// Referenz auf das Ukulele Instrument dessen Play-Methode angesteuert wird.
    /// </summary>
    [SerializeField] private TonFindenUkulele m_Ukulele;

    /// <summary>
    /// letzter Aufrufzeit zur Limitierung der Play-Methoden Frequenz.
    /// </summary>
    private float lastPlaytime = 0;

    /// <summary>
    /// Reagiert auf Mouse Click event und ruft Play-Methode in Ukulele auf.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        Trigger();
    }

    /// <summary>
    /// Reagiert auf das Verlassen des Objektes mit dem Zeiger und ruft Play-Methode in Ukulele auf, falls Nutzer am schieben ist.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        // An exit counts only while a touch or the left mouse button is held, so swiping across
        // the ukulele plays it.
        if (Input.touchCount > 0 || Input.GetMouseButton(0))
        {
            Trigger();
        }
    }

    /// <summary>
    /// Reagiert auf das Loslassen des Zeigers über dem Objekt.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        Trigger();
    }

    /// <summary>
    /// Methode, welche das Abspielen des Ukulele-Tons triggert.
    /// </summary>
    private void Trigger()
    {
        float currentTime = Time.realtimeSinceStartup;
        // realtimeSinceStartup ignores timeScale. Because click and up both fire on one tap, the
        // one-second gap lets it play only once. Example: a play at 2.5 s blocks a trigger at 3.4
        // s.
        if (Mathf.Abs(lastPlaytime - currentTime) > 1)
        {   
            m_Ukulele.Play();
            lastPlaytime = currentTime;
        }
    }
}
