/*
 * Registers this instrument slot as the game manager's current drop target while a 2D trigger
 * overlaps it and swaps in the highlight sprite. On exit it clears that registration only if it
 * still points here.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstrumentDragTarget : MonoBehaviour
{
	[SerializeField] private ZuordnenInstrumentDefinition m_Config;
	[SerializeField] private Image m_SpriteRenderer;
	[SerializeField] private Sprite m_SpriteRegular;
	[SerializeField] private Sprite m_SpriteHighlighted;
	[SerializeField] private ZuordnenGameManager m_GameManager;
	[SerializeField] private bool m_FortgeschrittenOnly;

	private bool highlighted = false;

	public ZuordnenInstrumentDefinition instrumentDefinition { get { return m_Config; } }
	public bool fortgeschritten { get { return m_FortgeschrittenOnly; } }

    private void OnValidate()
    {
		// Every inspector validation overwrites the regular sprite with whatever the image
		// currently shows.
		m_SpriteRegular = m_SpriteRenderer.sprite;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
		m_GameManager.draggingInstrument = this;
		highlighted = true;
		UpdateVisuals();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
		// Skips clearing when another target entered later and has already taken over.
		if (m_GameManager.draggingInstrument == this)
		{
			m_GameManager.draggingInstrument = null;
		}
		highlighted = false;
		UpdateVisuals();
    }

    private void UpdateVisuals()
    {
		m_SpriteRenderer.sprite = (highlighted && m_SpriteHighlighted != null) ? m_SpriteHighlighted : m_SpriteRegular;
    }
}
