using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fits an orthographic camera around the visible points (the background corners when there are
/// none), kept inside the background.
/// </summary>
public class WorldSpaceCameraZoomer : MonoBehaviour
{
    public Transform m_BackgroundLeftTop;
    public Transform m_BackgroundRightBottom;
    public Camera cam;

    /// <summary>
    /// How fast UpdateFrame moves toward the target, in parts per second.
    /// </summary>
    [SerializeField] float m_Speed = 2f;

    List<Vector3> m_VisiblePoints = new List<Vector3>();
    Vector3 m_TargetPosition;
    float m_TargetSize;
    bool m_HasTarget;

    public void ClearVisiblePoints()
    {
        m_VisiblePoints.Clear();
    }

    public void AddVisiblePoint(Vector3 point)
    {
        m_VisiblePoints.Add(point);
    }

    static float Aspect()
    {
        return (float)Screen.width / Screen.height;
    }

    public void UpdateCameraScale(bool instant)
    {
        Vector3 a = m_BackgroundLeftTop.position, b = m_BackgroundRightBottom.position;
        float left = Mathf.Min(a.x, b.x), right = Mathf.Max(a.x, b.x);
        float bottom = Mathf.Min(a.y, b.y), top = Mathf.Max(a.y, b.y);

        float minX = left, maxX = right, minY = bottom, maxY = top;
        if (m_VisiblePoints.Count > 0)
        {
            minX = minY = float.MaxValue;
            maxX = maxY = float.MinValue;
            foreach (Vector3 p in m_VisiblePoints)
            {
                minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
            }
        }

        // Half height that shows all points, but no more than the background can fill.
        float aspect = Aspect();
        float size = Mathf.Max((maxY - minY) / 2, (maxX - minX) / 2 / aspect);
        size = Mathf.Min(size, Mathf.Min((top - bottom) / 2, (right - left) / 2 / aspect));
        float halfWidth = size * aspect;

        m_TargetSize = size;
        m_TargetPosition = new Vector3(
            Mathf.Clamp((minX + maxX) / 2, left + halfWidth, right - halfWidth),
            Mathf.Clamp((minY + maxY) / 2, bottom + size, top - size),
            cam.transform.position.z);
        m_HasTarget = true;

        if (instant)
        {
            cam.orthographicSize = m_TargetSize;
            cam.transform.position = m_TargetPosition;
        }
    }

    /// <summary>
    /// Moves the camera a step toward the target of the last UpdateCameraScale.
    /// </summary>
    public void UpdateFrame()
    {
        if (!m_HasTarget) return;
        float t = Mathf.Clamp01(Time.deltaTime * m_Speed);
        cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, m_TargetSize, t);
        cam.transform.position = Vector3.Lerp(cam.transform.position, m_TargetPosition, t);
    }

    /// <summary>
    /// True when every visible point is inside the camera's current view (to a thousandth, so
    /// points on the edge of a fitted view count as inside).
    /// </summary>
    public bool CheckIfAllInBounds()
    {
        Vector3 c = cam.transform.position;
        float halfHeight = cam.orthographicSize, halfWidth = halfHeight * Aspect();
        foreach (Vector3 p in m_VisiblePoints)
        {
            if (Mathf.Abs(p.x - c.x) > halfWidth + 0.001f || Mathf.Abs(p.y - c.y) > halfHeight + 0.001f)
                return false;
        }
        return true;
    }
}
