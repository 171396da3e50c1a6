using UnityEngine;

/// <summary>
/// Rotation script to move a particle system around in an elliptical shape.
/// </summary>
public class RotateAroundEllipsis : MonoBehaviour
{
    /// <summary>
    /// The particle system mounted on this behaviour.
    /// </summary>
    public ParticleSystem particles
    {
        get
        {
            return m_ParticleSystem;
        }
    }

    /// <summary>
    /// Ellipsis radius
    /// </summary>
    [SerializeField]
    private float radius = 10f;

    /// <summary>
    /// Ellipsis speed
    /// </summary>
    [SerializeField]
    private float m_TimeScale = 10f;

    /// <summary>
    /// Squashes the ellipsis in height
    /// </summary>
    [SerializeField]
    private float heightSquash = 2f;

    private float timescale = 1f;

    /// <summary>
    /// Center to orbit around
    /// </summary>
    [SerializeField]
    private Transform m_CenterPoint;

    /// <summary>
    /// Particle system to move
    /// </summary>
    [SerializeField]
    private ParticleSystem m_ParticleSystem;

    private float angle;

    /// <summary>
    /// Sets the transform to orbit around.
    /// </summary>
    /// <param name="t">Transform to orbit around.</param>
    public void SetTargetTransform(Transform t)
    {
        m_CenterPoint = t;
    }

    /// <summary>
    /// Calculate the new position of the particle system and sets it.
    /// </summary>
    private void Update()
    {
        if (angle > 2f * Mathf.PI)
            angle -= 2f * Mathf.PI;
        // The step scales with both m_TimeScale and the SetSpeed value. A speed of 0 freezes the
        // orbit in place.
        angle += Time.deltaTime * m_TimeScale * timescale;

        Vector2 a = m_CenterPoint.position; //center position
        // Subtracting radius times Vector3.left puts the orbit point radius units to the right of
        // the centre.
        Vector2 b = m_CenterPoint.position - (radius * Vector3.left); //orbit point

        // Rotating that offset gives x = cos(angle) * radius + centre x. Dividing y by
        // heightSquash flattens the circle. Example: radius 10 and heightSquash 2 give an ellipse
        // 10 units wide and 5 high on each side of the centre.
        float x = Mathf.Cos(angle) * (b.x - a.x) - Mathf.Sin(angle) * (b.y - a.y) + a.x;
        float y = (Mathf.Sin(angle) * (b.x - a.x) + Mathf.Cos(angle) * (b.y - a.y)) / heightSquash + a.y;

        Vector2 c = new Vector2(x, y);

        // The Vector2 becomes a Vector3 with z = 0, so any depth of this object is overwritten
        // every frame.
        transform.position = c;
    }

    /// <summary>
    /// Multiplies m_TimeScale rather than replacing it.
    /// </summary>
    internal void SetSpeed(float movement)
    {
        timescale = movement;
    }
}
