/*
 * Scene-wide singleton that holds shared scene objects: cameras, the world canvas, sound lists,
 * placement particle pools, instrument name UI and anchor sprites. Puzzle components reach these
 * through ReferenceHolder.Instance instead of searching the scene. The win controller assigns
 * itself here, and the screw popup reads currentActiveScrew and popupShouldShowScrew.
 */
using DDebug;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReferenceHolder : GenericSingletonClass<ReferenceHolder>
{
    public Canvas worldCanvas;
    public LANLANEX_SoundList sounds;
    /// <summary>
    /// The piece the screw popup finishes and ends the drag on when its minigame completes.
    /// </summary>
    public PuzzlePiece currentActiveScrew;
    public Camera m_WorldCamera;

    public WorldSpaceCameraZoomer m_WorldCameraZoom;
    public PuzzleGameCameraController m_CameraControl;

    public LANLANEX_SoundList pickupSounds;
    public LANLANEX_SoundList dropSounds;

    public ParticleEffectPool placementParticleNeutral;
    public ParticleEffectPool placementParticleCorrect;
    public ParticleEffectPool placementParticleIncorrect;

    [SerializeField]
    public ParticleSystem m_DustParticles;

    public PuzzleWinController puzzleWinController;

    [SerializeField]
    public GameObject m_InstrumentennameParent;
    [SerializeField]
    public TextMeshProUGUI m_InstrumentenNameText;
    [SerializeField]
    public CanvasGroup m_BowlsParent;
    [Header("Images")]
    [SerializeField]
    public Sprite m_BaseAnchorSprite;
    [SerializeField]
    public Sprite m_SmallAnchorSprite;
    [SerializeField]
    public Sprite m_RotationAnchorSprite;
    [SerializeField]
    public Sprite m_RotationOverlayAnchorSprite;

    /// <summary>
    /// True makes the screw popup use its screw sprite list; false makes it use the alternate list.
    /// </summary>
    public bool popupShouldShowScrew = true;
}
