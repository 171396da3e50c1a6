/*
 * Shows or hides one main-menu element for a room and game, depending on whether
 * HauptmenuSpielanzeige.GetSollteAufwachen reports its star goal met. Start applies the fixed
 * setup once. Each UpdateDisplay call re-reads the scores and switches the image and the two
 * object lists in opposite directions.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using Doozy.Engine;
using Doozy.Engine.UI;
using Doozy.Engine.Soundy;
using TMPro;

public class HauptmenuFensterTrigger : MonoBehaviour
{
    [SerializeField, Header("Spieldefinition")] private CylevexGameManager.CylevexRaeume m_DieserRaum;
    [SerializeField] private CylevexGameManager.CylevexSpiele m_TargetSpiel;
    [SerializeField] private Image m_ThisImage;
    [SerializeField] private List<GameObject> m_Activate = new List<GameObject>();
    [SerializeField] private List<GameObject> m_Dectivate = new List<GameObject>();
    [SerializeField] private bool m_AlwaysDeactivateImage;
    [SerializeField] private float m_SleepTimeScale = 1.0f;
    [SerializeField] private Animator m_SleepAnimator;

    /// <summary>
    /// This editor callback overwrites any assigned image with the Image on this same GameObject.
    /// </summary>
    private void OnValidate()
    {
        m_ThisImage = gameObject.GetComponent<Image>();
    }

    private void Start()
    {
        if (m_AlwaysDeactivateImage == true)
        {
            m_ThisImage.enabled = false;
        }

        if (m_SleepAnimator != null)
        {
            // Passes m_SleepTimeScale to the animator's "speed" float parameter; the default is 1.
            m_SleepAnimator.SetFloat("speed", m_SleepTimeScale);
        }
    }

    public void UpdateDisplay()
    {
        bool sollteAufwachen = HauptmenuSpielanzeige.GetSollteAufwachen(m_TargetSpiel, m_DieserRaum);

        // Example: when the goal is not met and m_AlwaysDeactivateImage is false, the image shows.
        // When the goal is met, the image hides, m_Activate turns on and m_Dectivate turns off.
        m_ThisImage.enabled = (!m_AlwaysDeactivateImage && !sollteAufwachen);

        foreach (GameObject obj in m_Activate)
        {
            obj.SetActive(sollteAufwachen);
        }

        foreach (GameObject obj in m_Dectivate)
        {
            obj.SetActive(!sollteAufwachen);
        }
    }
}
