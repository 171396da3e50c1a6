/*
 * Popup minigame for turning a screw. While the pointer is held, Update measures the signed angle
 * the pointer swept around the screen centre since the previous frame and adds it to a running
 * total. Clockwise turning advances the screw sprite sequence, rotates the circle and plays a
 * looping sound. Two full clockwise turns complete the game. Releasing the pointer after that
 * marks the active screw piece as done, ends its drag and hides the popup.
 */
using Doozy.Engine.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrewPopupInteraction : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    float m_ScrewMiniGameAngle;
    Vector2 m_ScrewMiniGameStartVector;
    bool m_ScrewMiniGameDone;
    [SerializeField]
    private List<Sprite> m_Images;
    [SerializeField]
    private List<Sprite> m_ImagesWirbel;

    /// <summary>
    /// The list is chosen on every access, so the flag on ReferenceHolder can change which sprites
    /// are shown.
    /// </summary>
    private List<Sprite> displayImages => ReferenceHolder.Instance.popupShouldShowScrew ? m_Images : m_ImagesWirbel;

    [SerializeField]
    private Image m_ScrewImageReference;
    [SerializeField]
    private Image m_CircleImage;

    int m_CurrentImageIndex;

    Vector2 anchoredPosition;

    bool m_isClicked;

    [SerializeField]
    private AudioClip m_ScrewingClip;

    void Start()
    {
        // The pivot is the screen centre in pixels, measured once at Start.
        anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        m_ScrewImageReference.sprite = displayImages[0];
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_isClicked = true;
        // The first drag vector is measured from the pivot at the moment of pressing.
        m_ScrewMiniGameStartVector = new Vector2(eventData.position.x - anchoredPosition.x, eventData.position.y - anchoredPosition.y);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_isClicked = false;
        LANLANEX_GlobalReferencer.audioPool.StopLoop(m_ScrewingClip, 0, 0.000f);
        // Releasing before two turns only stops the sound; the angle built up so far is kept for
        // the next press.
        if(m_ScrewMiniGameDone)
        {
            ReferenceHolder.Instance.currentActiveScrew.screwMiniGameDone = true;
            ReferenceHolder.Instance.currentActiveScrew.OnEndDrag(eventData);
            UIPopup.HidePopup("ScrewingMinigame", false);
        }
    }

    void Update()
    {
        if (!(m_isClicked && !m_ScrewMiniGameDone)) return;

        Vector2 mousePos = Input.mousePosition;
        // The angle is in degrees and positive counter-clockwise, so screwing clockwise gives
        // negative values.
        float currentAngle = Vector2.SignedAngle(m_ScrewMiniGameStartVector, mousePos - anchoredPosition);

        m_ScrewMiniGameAngle += currentAngle;
        // Clamping to between -721 and 0 means counter-clockwise turning cannot build up credit
        // and overshoot is capped just past two turns.
        m_ScrewMiniGameAngle = Mathf.Clamp(m_ScrewMiniGameAngle, -(720 + 1), 0f);
        // The baseline is reset every frame, so each frame adds only that frame's delta.
        m_ScrewMiniGameStartVector = (mousePos - anchoredPosition);


        var previousImageIndex = m_CurrentImageIndex;
        // With 8 sprites each step covers 720 / 8 = 90 degrees. An angle of -300 gives 300 / 90 =
        // 3 in integer division, so index 3.
        m_CurrentImageIndex = (int)Mathf.Abs(m_ScrewMiniGameAngle) / (720 / displayImages.Count);
        // Without this clamp, an angle of -721 would give index 8, one past the end for 8 sprites.
        m_CurrentImageIndex = Mathf.Clamp(m_CurrentImageIndex, 0, displayImages.Count - 1);

        if (currentAngle < 0.0f) // play/stop sound depending on screwing direction. we only want to hear the screw sound when the player is actually screwing in the correct direction.
        {
            LANLANEX_GlobalReferencer.audioPool.PlayLoop(m_ScrewingClip, 0, 0.000f, 1f);
            m_CircleImage.transform.Rotate(new Vector3(0, 0, currentAngle));
        }
        else
        {
            LANLANEX_GlobalReferencer.audioPool.StopLoop(m_ScrewingClip, 0, 0.000f);
        }




        // The sprite is only reassigned when the step actually changes.
        if (previousImageIndex != m_CurrentImageIndex)
        {
            m_ScrewImageReference.sprite = displayImages[m_CurrentImageIndex];
        }

        if(m_ScrewMiniGameAngle <= -720.0f)
        {
            LANLANEX_GlobalReferencer.audioPool.StopLoop(m_ScrewingClip, 0, 0.000f);
            m_ScrewMiniGameDone = true;
        }
    }
}
