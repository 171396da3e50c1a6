/*
 * Adds feedback to a puzzle piece by subscribing to its pickup and drop events while enabled.
 * Pickup scales the piece up by 2%, and a free piece also shows its shadow and plays a sound. Drop
 * restores the scale, hides the shadow and re-places the children. For a root piece or a correct
 * connection, it also plays the drop sound and a particle effect chosen by the connection type.
 * The shared sounds and particle pools are fetched in Start.
 */
using UnityEngine;

[RequireComponent(typeof(PuzzlePiece))]
public class PuzzlePieceEffects : MonoBehaviour
{
    [SerializeField]
    PuzzlePiece m_PuzzlePiece;
    [Tooltip("The shadow image to enable. Completely optional")]
    [SerializeField]
    UnityEngine.UI.Image m_ShadowImage;

    LANLANEX_SoundList m_PickupSound;
    LANLANEX_SoundList m_DropSound;

    ParticleEffectPool m_PlacementParticleNeutral;

    ParticleEffectPool m_PlacementParticleCorrect;

    ParticleEffectPool m_PlacementParticleIncorrect;

    /// <summary>
    /// The resting scale, captured in Awake and again in Start, so Drop can restore it after the 2%
    /// enlargement from Pickup.
    /// </summary>
    Vector3 m_Scale;


    public void SetPuzzlePiece(PuzzlePiece pp)
    {
        m_PuzzlePiece = pp;
    }

    public UnityEngine.UI.Image shadowImage
    {
        get { return m_ShadowImage; }
    }

    private enum AudioType
    {
        Pickup,
        Drop
    }

    AudioClip GetSound(AudioType type)
    {
        switch (type)
        {
            case AudioType.Pickup:
                // Each call takes the next clip from the shared list.
                return m_PickupSound.GetNext();
            case AudioType.Drop:
                return m_DropSound.GetNext();
        }
        return null;
    }

    private void Awake()
    {
        if (m_ShadowImage != null)
            m_ShadowImage.enabled = false;
        m_Scale = transform.localScale;
    }

    private void Start()
    {
        m_PickupSound = GenericSingletonClass<ReferenceHolder>.Instance.pickupSounds;
        m_DropSound = GenericSingletonClass<ReferenceHolder>.Instance.dropSounds;
        m_PlacementParticleNeutral = GenericSingletonClass<ReferenceHolder>.Instance.placementParticleNeutral;
        m_PlacementParticleCorrect = GenericSingletonClass<ReferenceHolder>.Instance.placementParticleCorrect;
        m_PlacementParticleIncorrect = GenericSingletonClass<ReferenceHolder>.Instance.placementParticleIncorrect;
        m_Scale = transform.localScale;
    }

    /// <summary>
    /// Needs m_PuzzlePiece to be set before enabling, either through OnValidate in the editor or
    /// through SetPuzzlePiece.
    /// </summary>
    private void OnEnable()
    {
        m_PuzzlePiece.onPickup += Pickup;
        m_PuzzlePiece.onDrop += Drop;
    }

    private void OnDisable()
    {
        m_PuzzlePiece.onPickup -= Pickup;
        m_PuzzlePiece.onDrop -= Drop;
    }

    private void Pickup()
    {
        transform.localScale = m_Scale * 1.02f;
        // Only a free piece shows a shadow and plays the pickup sound, so lifting an assembly
        // plays one sound.
        if (m_PuzzlePiece.attachedTo == null)
        {
            if (m_ShadowImage != null)
                m_ShadowImage.enabled = true;
            PlayAudio(AudioType.Pickup);
        }
    }

    private void Drop(PuzzlePiece.Connection connection)
    {
        
        if (m_ShadowImage != null)
            m_ShadowImage.enabled = false;
        transform.localScale = m_Scale;
        // Children are re-placed on their anchors after every drop, whatever the connection type.
        m_PuzzlePiece.MoveChildren();
        // Particles and drop sound belong to the root, or to the piece that has just joined, so one
        // drop of an assembly plays them once.
        if (m_PuzzlePiece.attachedTo == null || connection.type == PuzzlePiece.ConnectionType.Correct)
        {
            PlayAudio(AudioType.Drop);
            switch (connection.type)
            {
                case PuzzlePiece.ConnectionType.None:
                    m_PlacementParticleNeutral.Play(connection.position);
                    break;
                case PuzzlePiece.ConnectionType.Correct:
                     m_PlacementParticleCorrect.Play(connection.position);
                    break;
                case PuzzlePiece.ConnectionType.Incorrect:
                    m_PlacementParticleIncorrect.Play(connection.position);
                    break;
            }
        }
    }

    void PlayAudio(AudioType type)
    {
        // All pickup and drop sounds play at a fixed volume of 0.1.
        LANLANEX_GlobalReferencer.audioPool.PlayOneShot(GetSound(type), 0.1f);
    }

    /// <summary>
    /// In the editor, fills an empty reference with the PuzzlePiece on the same object, which
    /// RequireComponent guarantees is present.
    /// </summary>
    void OnValidate()
    {
        if (m_PuzzlePiece == null)
            m_PuzzlePiece = GetComponent<PuzzlePiece>();
    }
}
