using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inactive copies of a prefab under a parent, handed out active and taken back inactive.
/// </summary>
public class SimpleGameObjectPool
{
    GameObject m_Prefab;
    GameObject m_LastCreated;
    Transform m_Parent;
    List<GameObject> m_Free = new List<GameObject>();

    public SimpleGameObjectPool(int size, GameObject prefab, Transform parent)
    {
        m_Prefab = prefab;
        m_Parent = parent;
        for (int i = 0; i < size; i++)
            m_Free.Add(Create());
    }

    /// <summary>
    /// Copies the prefab, or the last copy once the prefab has been destroyed.
    /// </summary>
    GameObject Create()
    {
        m_LastCreated = Object.Instantiate(m_Prefab != null ? m_Prefab : m_LastCreated, m_Parent);
        m_LastCreated.SetActive(false);
        return m_LastCreated;
    }

    /// <summary>
    /// Activates a free copy; makes another when none is free.
    /// </summary>
    public GameObject GetOneObject()
    {
        GameObject go;
        if (m_Free.Count > 0)
        {
            go = m_Free[m_Free.Count - 1];
            m_Free.RemoveAt(m_Free.Count - 1);
        }
        else
        {
            go = Create();
        }
        go.SetActive(true);
        return go;
    }

    public void ReturnObject(GameObject go)
    {
        go.SetActive(false);
        go.transform.SetParent(m_Parent);
        if (!m_Free.Contains(go))
            m_Free.Add(go);
    }
}
