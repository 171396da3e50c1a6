// Stand-in for UnityEngine's 2D physics: Bounds, Collider2D, BoxCollider2D, PolygonCollider2D and Physics2D.OverlapPoint. Shapes are kept in local space; UnityStandIn.Host compares them in world space each frame to send trigger messages. No rigid bodies, no forces.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
        public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
        public Vector3 max { get => center + extents; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        /// <summary>The shape's outline(s) in local space (offset applied).</summary>
        internal abstract Vector2[][] LocalPaths();
        internal Vector2[][] WorldPaths()
        {
            var l = LocalPaths(); var t = transform;
            var r = new Vector2[l.Length][];
            for (int i = 0; i < l.Length; i++) { r[i] = new Vector2[l[i].Length]; for (int j = 0; j < l[i].Length; j++) r[i][j] = t.TransformPoint(l[i][j]); }
            return r;
        }
        /// <summary>World-space axis-aligned bounds (z from the transform).</summary>
        public Bounds bounds { get { var b = BoundsOf(WorldPaths()); var c = b.center; c.z = transform.position.z; b.center = c; return b; } }
        internal static Bounds BoundsOf(Vector2[][] paths)
        {
            bool any = false; Vector2 mn = default, mx = default;
            foreach (var p in paths) foreach (var v in p) { if (!any) { mn = mx = v; any = true; } else { mn = Vector2.Min(mn, v); mx = Vector2.Max(mx, v); } }
            var b = new Bounds(); b.SetMinMax(mn, mx); return b;
        }
        /// <summary>Whether the world point lies inside the exact shape (even-odd over all paths).</summary>
        public bool OverlapPoint(Vector2 point) => Inside(WorldPaths(), point);
        public bool IsTouching(Collider2D collider) => Host.Touching(this, collider);

        internal static bool Inside(Vector2[][] paths, Vector2 p)
        {
            bool inside = false;
            foreach (var poly in paths)
                for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                    if ((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                        inside = !inside;
            return inside;
        }
        static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            return (d1 > 0) != (d2 > 0) && (d3 > 0) != (d4 > 0) || d1 == 0 && d2 == 0 && d3 == 0 && d4 == 0 && Vector2.Min(a, b).x <= Vector2.Max(c, d).x && Vector2.Min(c, d).x <= Vector2.Max(a, b).x;
        }
        /// <summary>Exact overlap of two outlines: crossing edges or one containing a vertex of the other.</summary>
        internal static bool ShapesOverlap(Vector2[][] a, Vector2[][] b)
        {
            foreach (var pa in a) foreach (var pb in b)
                    for (int i = 0; i < pa.Length; i++)
                        for (int j = 0; j < pb.Length; j++)
                            if (SegmentsCross(pa[i], pa[(i + 1) % pa.Length], pb[j], pb[(j + 1) % pb.Length])) return true;
            foreach (var pa in a) if (pa.Length > 0 && Inside(b, pa[0])) return true;
            foreach (var pb in b) if (pb.Length > 0 && Inside(a, pb[0])) return true;
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2[][] LocalPaths()
        {
            Vector2 h = size * 0.5f, o = offset;
            return new[] { new[] { o + new Vector2(-h.x, -h.y), o + new Vector2(-h.x, h.y), o + new Vector2(h.x, h.y), o + new Vector2(h.x, -h.y) } };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> m_Paths = new List<Vector2[]> { new[] { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) } };
        /// <summary>Outline of path 0, local space.</summary>
        public Vector2[] points { get => m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; set { if (m_Paths.Count == 0) m_Paths.Add(value); else m_Paths[0] = (Vector2[])value.Clone(); } }
        public int pathCount { get => m_Paths.Count; set { while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]); if (m_Paths.Count > value) m_Paths.RemoveRange(value, m_Paths.Count - value); } }
        public Vector2[] GetPath(int index) => (Vector2[])m_Paths[index].Clone();
        public void SetPath(int index, Vector2[] points) { pathCount = Math.Max(pathCount, index + 1); m_Paths[index] = (Vector2[])points.Clone(); }
        internal override Vector2[][] LocalPaths()
        {
            var r = new Vector2[m_Paths.Count][];
            for (int i = 0; i < r.Length; i++) { r[i] = new Vector2[m_Paths[i].Length]; for (int j = 0; j < r[i].Length; j++) r[i][j] = m_Paths[i][j] + offset; }
            return r;
        }
    }

    /// <summary>
    /// Unity's OverlapPoint and OverlapPointAll also take optional layer mask and depth limits;
    /// these forms take neither, so a collider's layer and z never affect the result.
    /// </summary>
    public static class Physics2D
    {
        /// <summary>First enabled collider on an active object whose shape contains the world point.</summary>
        public static Collider2D OverlapPoint(Vector2 point) { var a = OverlapPointAll(point); return a.Length > 0 ? a[0] : null; }
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            var l = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>()) if (c.enabled && c.OverlapPoint(point)) l.Add(c);
            return l.ToArray();
        }
    }
}
