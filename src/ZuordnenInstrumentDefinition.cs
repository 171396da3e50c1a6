using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "LANLANEX/Cylevex/01 Zuordnen/Instrument", fileName = "Zuordnen Instrument")]
public class ZuordnenInstrumentDefinition : ScriptableObject
{

#if UNITY_EDITOR
    [Header("Sounds")]
#endif
    [SerializeField]
    public LANLANEX_SoundList m_Erfolgssounds;
    [SerializeField]
    public LANLANEX_SoundList m_Klangbeispiele;

#if UNITY_EDITOR
    [Header("Zuordnen-Karten")]
#endif
    [SerializeField]
    public List<Sprite> m_SpriteList;
    [SerializeField]
    public ZuordnenInstrumentDefinition m_AuchRichtig;
    [SerializeField]
    public Sprite m_AuchRichtigSprite;
    [SerializeField]
    public string m_InstrumentTitel = "Gitarre";
}

public class ActivateableImage : MonoBehaviour, IActivateable
{
    [SerializeField]
    public int id;
    public bool needsActivation;
    
    private void Awake()
    {
        GetComponentInParent<PuzzlePiece>().images.Add(this);
        gameObject.SetActive(!needsActivation);
    }

    public void Activate()
    {
        gameObject.SetActive(!gameObject.activeSelf);
        GetComponentInParent<PuzzlePiece>().UpdateColliderList();
    }

    public int GetID()
    { 
        return id;
    
    }
    
}

public class AfterGlueAnchorActivator : MonoBehaviour
{
    public List<StageAnchor> m_AnchorsToActivate;

    public void ActivateAnchors()
    {
        foreach (var anchor in m_AnchorsToActivate)
        {
            anchor.gameObject.SetActive(true);
            anchor.isActive = true;
        }
    }
}

public class AnchorDetector : MonoBehaviour
{
    public List<StageAnchor> ignoredAnchors;
    public bool isScrew;
}

public class debugtest : MonoBehaviour {
    public void printsomethign()
    {
        Debug.Log("somethign");
    }
}
