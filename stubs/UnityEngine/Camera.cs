// Stand-in for UnityEngine's Camera, Canvas and CanvasGroup: screen/world conversion from the camera's transform, size and Screen; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Cameras list themselves on construction and map points with plain trigonometry against
    /// Screen size, while Canvas and CanvasGroup only hold settings.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        [SerializeField] float m_Aspect = -1;
        public Camera() { all.Add(this); }

        /// <summary>The enabled camera tagged "MainCamera" on an active object, else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                Camera first = null;
                foreach (var c in all)
                    if (c.isActiveAndEnabled) { if (c.CompareTag("MainCamera")) return c; if (first == null) first = c; }
                // Unlike Unity, which gives null when no enabled camera is tagged MainCamera, this
                // falls back to the first enabled camera.
                return first;
            }
        }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// <summary>Screen.width / Screen.height unless set.</summary>
        public float aspect { get => m_Aspect > 0 ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }

        Vector2 HalfExtents(float z) { float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); return new Vector2(h * aspect, h); }
        /// <summary>Viewport (0..1, z = distance in front of the camera) to world.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var h = HalfExtents(v.z);
            var local = new Vector3((v.x - 0.5f) * 2 * h.x, (v.y - 0.5f) * 2 * h.y, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            var h = HalfExtents(local.z);
            return new Vector3(local.x / (2 * h.x) + 0.5f, local.y / (2 * h.y) + 0.5f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z));
        public Vector3 WorldToScreenPoint(Vector3 w) { var v = WorldToViewportPoint(w); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float planeDistance = 100f;
        public float scaleFactor = 1f;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}
