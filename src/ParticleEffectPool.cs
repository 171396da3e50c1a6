using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of one particle effect: Play places a free copy and plays it; a copy that is no longer
/// alive goes back to the pool.
/// </summary>
public class ParticleEffectPool : MonoBehaviour
{
    [SerializeField] ParticleSystem m_Prefab;
    [SerializeField] int m_PoolSize = 3;

    SimpleGameObjectPool m_Pool;
    List<ParticleSystem> m_Playing = new List<ParticleSystem>();

    void Awake()
    {
        m_Pool = new SimpleGameObjectPool(m_PoolSize, m_Prefab.gameObject, transform);
    }

    public void Play(Vector3 position)
    {
        ParticleSystem effect = m_Pool.GetOneObject().GetComponent<ParticleSystem>();
        effect.transform.position = position;
        effect.Play();
        m_Playing.Add(effect);
    }

    void Update()
    {
        for (int i = m_Playing.Count - 1; i >= 0; i--)
        {
            if (!m_Playing[i].IsAlive())
            {
                m_Pool.ReturnObject(m_Playing[i].gameObject);
                m_Playing.RemoveAt(i);
            }
        }
    }
}
