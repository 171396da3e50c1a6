/*
 * Exposes one room's setup through read-only properties: its left and right border transforms, a
 * center point, and the polygon colliders whose corner points mark the area the camera must show.
 */
using System.Collections.Generic;
using UnityEngine;

public class CylevexRaum : MonoBehaviour
{

    [SerializeField] Transform m_LeftmostBorder;
    [SerializeField] Transform m_RightmostBorder;
    [SerializeField] Transform m_CenterPoint;

    [SerializeField] List<PolygonCollider2D> m_IncludedAreas = new List<PolygonCollider2D>();

    public Transform leftmost { get { return m_LeftmostBorder; } }
    public Transform rightmost { get { return m_RightmostBorder; } }
    public Transform center { get { return m_CenterPoint; } }
    public List<PolygonCollider2D> includedAreas { get { return m_IncludedAreas; } }
}
