using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Class to implement the logic for UI interaction with new screws.
/// </summary>
public class ScrewPickupUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// List of all screw bowl images, to display the current bowl of screws.
    /// </summary>
    [SerializeField]
    private List<Image> m_ScrewBowlImages = new List<Image>();

    /// <summary>
    /// Text displaying the screw count.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI m_CountText;

    /// <summary>
    /// List of all screws of this game.
    /// </summary>
    public List<PuzzlePiece> screws = new List<PuzzlePiece>();

    /// <summary>
    /// The screw bowl image display.
    /// </summary>
    public Image m_ScrewBowlImage;

    /// <summary>
    /// Index of the next unused screw. It only counts up, and from screws.Count on, pointer input
    /// is ignored.
    /// </summary>
    private int m_ActiveScrewIndex = 0;

    /// <summary>
    /// Sets the screw bowl image.
    /// </summary>
    /// <param name="index"></param>
    public void SetBowlImage(int index)
    {
        // Only activates the chosen bowl image and never hides the others. The index must be
        // within m_ScrewBowlImages.
        m_ScrewBowlImages[index].gameObject.SetActive(true);
    }

    /// <summary>
    /// Updates the screw count text.
    /// </summary>
    public void UpdateText()
    {
        // Shows the remaining screws, e.g. 5 screws with 2 done shows "3".
        m_CountText.text = (screws.Count - m_ActiveScrewIndex).ToString();
    }

    /// <summary>
    /// When the player engages with a screw bar, activates the first screw in the game and selects it.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (m_ActiveScrewIndex >= screws.Count)
            return;

        // The pointer went down on the bowl, not on the screw, so the drag is started on the screw
        // by hand.
        screws[m_ActiveScrewIndex].OnBeginDrag(new PointerEventData(EventSystem.current));
        // Drawn last while dragged so it sits above everything else. On release it moves to the
        // first sibling and so behind.
        screws[m_ActiveScrewIndex].transform.SetAsLastSibling();

        // The screw jumps under the pointer on press. z is zeroed to keep it in the canvas plane.
        var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        pos.z = 0;
        screws[m_ActiveScrewIndex].GetComponent<RectTransform>().position = pos;

        // Update keeps forwarding OnDrag each frame while this is set, because the drag events
        // still go to the bowl.
        m_IsDragging = true;
    }

    private bool m_IsDragging = false;

    /// <summary>
    /// Takes the active screw and moves it with the pointer.
    /// </summary>
    private void Update()
    {
        // Alpha drops by deltaTime, so the fade lasts about one second. The object is deactivated
        // when it reaches zero.
        if (done == true)
        {
            if (m_CanvasGroup.alpha > 0f)
            {
                //fade out
                m_CanvasGroup.alpha -= Time.deltaTime;

                if (m_CanvasGroup.alpha <= 0)
                    gameObject.SetActive(false);
            }

        }
        if (m_IsDragging)
        {
            screws[m_ActiveScrewIndex].OnDrag(new PointerEventData(EventSystem.current));
        }
    }

    /// <summary>
    /// Cdeactivates the screw once if is released. Other action happen inside <see cref="PuzzlePiece"/> <see cref="ScrewPiece"/>.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (m_ActiveScrewIndex >= screws.Count)
            return;

        screws[m_ActiveScrewIndex].OnEndDrag(eventData);
        screws[m_ActiveScrewIndex].transform.SetAsFirstSibling();

        m_IsDragging = false;
    }

    /// <summary>
    /// Makes the next screw active, sets the newly screw image and updates screw counter text.
    /// </summary>
    public void SetCurrentScrewDone()
    {
        m_ActiveScrewIndex++;

        // An empty bowl stops taking raycasts, so it no longer catches presses.
        if (m_ActiveScrewIndex >= screws.Count)
            m_ScrewBowlImage.raycastTarget = false;

        UpdateText();
        // Set once no screws remain. Update then starts the fade.
        if (screws.Count -  m_ActiveScrewIndex <= 0)
        {
            done = true;
        }
    }

    [SerializeField]
    private CanvasGroup m_CanvasGroup;
    bool done = false;
}
