/*
 * Each frame, sets the bowls group by which tutorial step object is active: the first step hides
 * it at once, the screw step fades it in, and any other state fades it out.
 */
using TMPro;
using UnityEngine;

public class TutorialEinblender : MonoBehaviour
{
    [SerializeField] private GameObject m_SchraubenSchritt;
    [SerializeField] private GameObject m_ErsterSchritt;

    void Update()
    {
        // The first step takes priority when both step objects are active.
        if (m_ErsterSchritt.activeInHierarchy)
        {
            GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.blocksRaycasts = false;
            GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.interactable = false;
            GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.alpha = 0;
        }
        else if (m_SchraubenSchritt.activeInHierarchy)
        {
            if (GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.alpha < 1)
            {
                // Input is enabled as soon as the fade-in starts, not when it finishes.
                GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.blocksRaycasts = true;
                GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.interactable = true;
                // Alpha rises by the frame time, so a full fade takes about one second; for
                // example, 0.98 plus 0.033 is clamped to 1.
                GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.alpha = Mathf.Min(1,GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.alpha + Time.deltaTime);
            }
        }
        else
        {
            if (GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.alpha > 0)
            {
                GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.blocksRaycasts = false;
                GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.interactable = false;
                GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.alpha = Mathf.Max(0, GenericSingletonClass<ReferenceHolder>.Instance.m_BowlsParent.alpha - Time.deltaTime);
            }
        }
    }
}
