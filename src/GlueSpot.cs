/*
 * A spot on a puzzle piece that fills as the held glue tool moves over it. It registers with its
 * parent PuzzlePiece, subscribes to the tool's pickup and drop events while enabled, and lists
 * itself as open until filled. Fill grows with the distance the tool travels while overlapping. At
 * full it disables its collider, plays a placement effect, activates its conditional anchors and
 * leaves the open list, so the tool fades once no spots remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Image))]
public class GlueSpot : MonoBehaviour, IActivateable
{
	private Glue m_Glue;

	private Image m_SpliceImage;
	private Vector3 m_GluePosition;
	/// <summary>
	/// Fill fraction from 0 to 1 that mirrors the image's fillAmount; once at 1 it stops any
	/// further filling.
	/// </summary>
	private float m_CurrentFill = 0;
	/// <summary>
	/// Larger values need more tool movement to fill the spot.
	/// </summary>
	[SerializeField]
	private float m_FillDuration = .5f;

	public List<int> m_ConditionalAnchorsIDs;
	[HideInInspector]
	public List<IActivateable> m_ConditionalAnchors = new List<IActivateable>();
	/// <summary>
	/// When set, Awake deactivates the spot, and an Activate call turns it on.
	/// </summary>
	public bool needsActivation = false;

	private ParticleEffectPool m_ParticleEffectPoolCorrect;
	[SerializeField] public AudioClip m_GlueClip;
	private ParticleSystem m_ParticleChildMotes;

	public int id; //zum identifizieren

	private bool glueActive = false;

	private void Awake()
    {
		GetComponentInParent<PuzzlePiece>().gluespots.Add(this);
		m_ParticleChildMotes = GetComponentInChildren<ParticleSystem>();
		gameObject.SetActive(!needsActivation);
	}

	private void Start()
	{
		m_SpliceImage = GetComponent<Image>();
		// Starts the spot at the faint 0.2 alpha of the not-held state.
		OnGlueDrop();
	}

	private void OnEnable()
    {
		m_ParticleEffectPoolCorrect = ReferenceHolder.Instance.placementParticleCorrect;
		m_Glue = Glue.Instance;
		m_Glue.onPickup += OnGluePickup;
		m_Glue.onDrop += OnGlueDrop;
		// Adding an unfilled spot makes the glue usable and visible again; OnDisable takes it out.
		if (m_CurrentFill < 1)
			m_Glue.m_OpenSpots.Add(this);
	}

	private void OnDisable()
	{
		if (m_Glue)
		{
			m_Glue.onPickup -= OnGluePickup;
			m_Glue.onDrop -= OnGlueDrop;
			m_Glue.m_OpenSpots.Remove(this);
		}
	}

	private void OnGluePickup()
	{
		glueActive = true;
		Color col = m_SpliceImage.color;
		col.a = 0.8f;
		m_SpliceImage.color = col;
		if(m_ParticleChildMotes != null)
		{
			if (m_CurrentFill < 1)
			{
				m_ParticleChildMotes.Play();
			}
		}
	}
	private void OnGlueDrop()
	{
		if (m_CurrentFill < 1)
		{
			Color col = m_SpliceImage.color;
			col.a = 0.2f;
			m_SpliceImage.color = col;
		}
        
		glueActive = false;
		if (m_ParticleChildMotes != null)
		{

			m_ParticleChildMotes.Stop();
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if(!glueActive)
		{
			return;
		}
		Glue foundObject = collision.GetComponent<Glue>();
		if(foundObject)
		{
			Color col = m_SpliceImage.color;
			col.a = 1;
			m_SpliceImage.color = col;
			m_SpliceImage.fillAmount = m_CurrentFill;
			// Records the entry point so the first stay step measures movement from here.
			m_GluePosition = collision.transform.position;
		}

	}

	private void OnTriggerStay2D(Collider2D collision)
	{
		if (!glueActive)
		{
			return;
		}
		if (m_CurrentFill >= 1)
		{
			return;
		}

		if (collision.gameObject == m_Glue.gameObject)
		{
			// Adds the distance moved since the last step, times deltaTime, divided by
			// m_FillDuration. A 0.1-unit move at deltaTime 0.02 with a 0.5 duration adds 0.1 ×
			// 0.02 / 0.5 = 0.004.
			float movementdelta = (collision.transform.position - m_GluePosition).magnitude * Time.deltaTime / m_FillDuration;
			m_SpliceImage.fillAmount += movementdelta;
			m_CurrentFill += movementdelta;
			// The glue sound loops only while the tool moves and stops when it rests.
			if (movementdelta > 0)
			{
				LANLANEX_GlobalReferencer.audioPool.PlayLoop(m_GlueClip, 0, 0, 1f);
            }
			else
			{
				LANLANEX_GlobalReferencer.audioPool.StopLoop(m_GlueClip, 0, 0);
			}
			m_GluePosition = collision.transform.position;
		}

		if ( m_CurrentFill >= 1 )
		{
			LANLANEX_GlobalReferencer.audioPool.StopLoop(m_GlueClip, 0, 0);
			// Disabling the collider ends all trigger callbacks for this spot, so completion runs
			// once.
			GetComponent<Collider2D>().enabled = false;
			m_ParticleEffectPoolCorrect.Play(transform.position);
			ActivateConnectedAnchors();
            // Once this empties m_OpenSpots, the tool can no longer be picked up and fades out.
            m_Glue.m_OpenSpots.Remove(this);
            if (m_ParticleChildMotes != null)
            {
                m_ParticleChildMotes.Stop();
            }
        }
	}

	private void OnTriggerExit2D(Collider2D collision)
	{
		if (!glueActive)
		{
			return;
		}
		LANLANEX_GlobalReferencer.audioPool.StopLoop(m_GlueClip, 0, 0);
	}

	private void ActivateConnectedAnchors()
	{
		foreach (IActivateable activateable in m_ConditionalAnchors)
		{
			activateable.Activate();
		}
		Color col = m_SpliceImage.color;
		col.a = 1;
		m_SpliceImage.color = col;
	}

    public int GetID()
    {
		return id;
    }

    public void Activate()
    {
		// Toggles instead of setting, so a second call hides the spot again; each switch runs the
		// registration in OnEnable or OnDisable.
		gameObject.SetActive(!gameObject.activeSelf);
	}
}
