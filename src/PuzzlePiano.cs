using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches a set of objects off and another set on when triggered.
/// </summary>
public class PuzzlePiano : MonoBehaviour
{
    /// <summary>
    /// Objects to deactivate on trigger.
    /// </summary>
    [SerializeField]
    private List<GameObject> m_Deactivate = new List<GameObject>();

    /// <summary>
    /// Objects to activate on trigger.
    /// </summary>
    [SerializeField]
    private List<GameObject> m_Activate = new List<GameObject>();

    /// <summary>
    /// Deactivates all objects of <see cref="m_Deactivate"/> and activates all objects of <see cref="m_Activate"/>.
    /// </summary>
    public void Trigger()
    {
        // Null slots are skipped so unassigned or destroyed entries don't throw. Deactivation runs
        // first, so an object in both lists ends up active.
        foreach (var v in m_Deactivate)
        {
            if (v != null)
                v.SetActive(false);
        }
        foreach (var v in m_Activate)
        {
            if (v != null)
                v.SetActive(true);
        }
    }
}
