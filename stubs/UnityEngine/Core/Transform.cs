// Stand-in for Unity's engine (UnityEngine): Transform (position, rotation, scale in a parent/child hierarchy),
// RectTransform and Space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentNode;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentNode; set => SetParent(value, true); }
        public int childCount => children.Count;

        public Vector3 position
        {
            get => parentNode == null ? localPosition : parentNode.TransformPoint(localPosition);
            set => localPosition = parentNode == null ? value : parentNode.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentNode == null ? localRotation : parentNode.rotation * localRotation;
            set => localRotation = parentNode == null ? value : Quaternion.Inverse(parentNode.rotation) * value;
        }

        /// <summary>
        /// The scales are multiplied component by component and rotation is ignored. Under a
        /// rotated, non-uniformly scaled parent this can differ from Unity's value, which comes
        /// from the full world matrix.
        /// </summary>
        public Vector3 lossyScale => parentNode == null ? localScale : Vector3.Scale(parentNode.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is null || p.destroyed)
                p = null;
            for (var k = p; k != null; k = k.parentNode)
            {
                if (ReferenceEquals(k, this))
                    return;
            }
            if (ReferenceEquals(p, parentNode))
                return;
            bool wasActive = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentNode?.children.Remove(this);
            parentNode = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                localScale = p == null ? scale : Div(scale, p.lossyScale);
            }
            Engine.ParentChanged(go, wasActive);
        }

        internal static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public Transform GetChild(int index) => children[index];

        /// <summary>Child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentNode == null ? v : parentNode.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = parentNode == null ? p : parentNode.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRotation) * (v - localPosition), localScale);
        }

        public Vector3 TransformVector(Vector3 v)
        {
            v = localRotation * Vector3.Scale(localScale, v);
            return parentNode == null ? v : parentNode.TransformVector(v);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
                localRotation *= Quaternion.Euler(eulers);
            else
                rotation = Quaternion.Euler(eulers) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
    }

    /// <summary>UI transform: anchoredPosition is the local x/y, rect is centred on the pivot with the size sizeDelta.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// No anchors are modelled, so this is always the plain local x and y. In Unity it is
        /// measured from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }
}
