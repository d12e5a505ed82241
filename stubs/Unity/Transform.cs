// Stand-in for the Unity engine's Transform and RectTransform: positions, rotations and scales
// through the parent chain, children found by name, sibling order, and RectTransform layout from
// anchors, pivot and size.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal Transform parentValue;
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get => parentValue; set => SetParent(value, true); }

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        /// <summary>
        /// This multiplies scales axis by axis and ignores rotation, so a rotated child of a
        /// non-uniformly scaled parent gets no skew here, unlike Unity, whose lossyScale and
        /// TransformPoint follow the full matrix.
        /// </summary>
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? l.x / s.x : 0, s.y != 0 ? l.y / s.y : 0, s.z != 0 ? l.z / s.z : 0);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : 0, ps.y != 0 ? scale.y / ps.y : 0, ps.z != 0 ? scale.z / ps.z : 0);
            }
            if (this is RectTransform rt && !worldPositionStays) rt.Place();
            bool now = gameObject.activeInHierarchy;
            if (!was && now) Engine.Activated(gameObject);
            else if (was && !now) Engine.Deactivated(gameObject);
        }

        // A path of child names separated by '/'.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c && c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetSiblingIndex(int i)
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(i, 0, parentValue.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal IEnumerable<Transform> SelfAndDescendants(bool includeInactive)
        {
            if (destroyed || !includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.SelfAndDescendants(includeInactive)) yield return d;
        }

        public new T GetComponentInChildren<T>(bool includeInactive) =>
            SelfAndDescendants(includeInactive).Select(t => t.gameObject.GetComponent<T>()).FirstOrDefault(c => c != null);
        public new T[] GetComponentsInChildren<T>(bool includeInactive) =>
            SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        /// <summary>
        /// Inactive parents are searched here too, unlike Unity's GetComponentInParent without
        /// arguments, which skips inactive objects.
        /// </summary>
        public new T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.parentValue)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    // Laid out from the parent's rect: anchors pick a region of it, sizeDelta adds to that region,
    // the pivot places the rect on its anchored position.
    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain fields here, so setting them moves nothing until Place runs, unlike
        /// Unity, where changing anchors, pivot or sizeDelta updates the layout at once.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        Vector2 anchored;

        RectTransform parentRect => parentValue as RectTransform;
        Rect ParentRect => parentRect != null ? parentRect.rect : new Rect(0, 0, 0, 0);

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        // The pivot's place in the parent's space, from the anchors' reference point.
        internal void Place()
        {
            Rect p = ParentRect;
            Vector2 anchorRef = new Vector2(
                p.x + p.width * Mathf.LerpUnclamped(anchorMin.x, anchorMax.x, pivot.x),
                p.y + p.height * Mathf.LerpUnclamped(anchorMin.y, anchorMax.y, pivot.y));
            localPosition = new Vector3(anchorRef.x + anchored.x, anchorRef.y + anchored.y, localPosition.z);
        }

        public Vector2 anchoredPosition { get => anchored; set { anchored = value; Place(); } }

        public Vector2 offsetMin
        {
            get => anchored - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchored += Vector2.Scale(d, Vector2.one - pivot);
                Place();
            }
        }
        public Vector2 offsetMax
        {
            get => anchored + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchored += Vector2.Scale(d, pivot);
                Place();
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            // The layout follows the parent's size, so it is placed again before it is read.
            Place();
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }
    }
}
