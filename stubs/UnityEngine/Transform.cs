// Stand-in for UnityEngine's Transform and RectTransform: a local position/rotation/scale hierarchy with sibling order; RectTransform adds a size and pivot (anchoredPosition is the local x/y).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentInternal;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.normalized; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentInternal == null ? m_LocalPosition : parentInternal.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentInternal == null ? m_LocalRotation : parentInternal.rotation * m_LocalRotation;
            set => localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>Product of the local scales up the chain (rotation ignored).</summary>
        public Vector3 lossyScale => parentInternal == null ? m_LocalScale : Vector3.Scale(parentInternal.lossyScale, m_LocalScale);
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return parentInternal == null ? v : parentInternal.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentInternal != null) p = parentInternal.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void Translate(Vector3 t, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? rotation * t : t;

        public Transform parent { get => parentInternal; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>Re-parents as the last child; worldPositionStays keeps world position, rotation and (roughly) scale.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            for (var a = p; a != null; a = a.parentInternal) if (a == this) { Debug.LogError("SetParent: new parent is a child of this transform"); return; }
            Vector3 wp = position, ls = lossyScale; Quaternion wr = rotation;
            parentInternal?.children.Remove(this);
            parentInternal = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                if (p != null) { var ps = p.lossyScale; m_LocalScale = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z)); } else m_LocalScale = ls;
            }
            if (m_GameObject != null) Host.RefreshActivation(m_GameObject);
        }
        internal void AttachRaw(Transform p) { parentInternal?.children.Remove(this); parentInternal = p; p?.children.Add(this); }
        List<Transform> Siblings => parentInternal != null ? parentInternal.children : null;
        public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? Host.RootIndex(this);
        public void SetSiblingIndex(int index)
        {
            // A root transform has no sibling list here, so SetSiblingIndex, SetAsFirstSibling and
            // SetAsLastSibling do nothing on it, while Unity reorders root objects in the scene.
            var s = Siblings; if (s == null) return;
            s.Remove(this); s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentInternal) if (t == p) return true; return false; }
        /// <summary>Child by name; "a/b" walks a path.</summary>
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform hit = null;
                foreach (var c in cur.children) if (c.name == part) { hit = c; break; }
                if (hit == null) return null;
                cur = hit;
            }
            return cur;
        }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal void ConvertToRect()
        {
            var r = new RectTransform { m_GameObject = m_GameObject, m_LocalPosition = m_LocalPosition, m_LocalRotation = m_LocalRotation, m_LocalScale = m_LocalScale, parentInternal = parentInternal, children = children };
            if (parentInternal != null) parentInternal.children[parentInternal.children.IndexOf(this)] = r;
            foreach (var c in children) c.parentInternal = r;
            children = new List<Transform>(); parentInternal = null;
            var go = m_GameObject;
            go.components[go.components.IndexOf(this)] = r;
            go.m_Transform = r;
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// The anchors are stored but nothing here reads them. rect is always sizeDelta placed
        /// around the pivot, and anchoredPosition is the plain local position. In Unity, stretched
        /// anchors add the parent's size to rect, and anchoredPosition is measured from the anchor
        /// point.
        /// </summary>
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        internal RectTransform() { }
        /// <summary>The local x/y position.</summary>
        public Vector2 anchoredPosition { get => m_LocalPosition; set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        /// <summary>Local rectangle from sizeDelta and pivot.</summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        /// <summary>World corners: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
    }
}
