/*
 * Stand-in for the Unity engine's Transform and RectTransform: the parent/child hierarchy with
 * sibling order, local position and scale (rotation is kept but always treated as identity), and
 * the RectTransform layout rules, where rect, offsets and the local position follow from anchors,
 * pivot, sizeDelta, anchoredPosition and the parent's rect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// World rotation reads and writes the local rotation and ignores the parents. In Unity, it
        /// combines the rotations of all ancestors.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + Vector3.Scale(localScale, point);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = (_parent == null ? point : _parent.InverseTransformPoint(point)) - localPosition;
            Vector3 scale = localScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float value, float scale) => scale == 0f ? 0f : value / scale;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == _parent) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 world = position, scale = lossyScale;
            SetParentSilently(newParent);
            if (worldPositionStays)
            {
                position = world;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.Propagate(gameObject, !wasActive);
        }

        internal void SetParentSilently(Transform newParent)
        {
            if (_parent != null) _parent.Children.Remove(this);
            else Engine.Roots.Remove(gameObject);
            _parent = newParent;
            if (newParent != null) newParent.Children.Add(this);
            else Engine.Roots.Add(gameObject);
        }

        public int GetSiblingIndex() => _parent == null ? Engine.Roots.IndexOf(gameObject) : _parent.Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place in this stub. Unity also reorders root objects
            // within the scene.
            if (_parent == null) return;
            _parent.Children.Remove(this);
            _parent.Children.Insert(Mathf.Clamp(index, 0, _parent.Children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform current = this; current != null; current = current._parent)
                if (current == ancestor) return true;
            return false;
        }

        /// <summary>
        /// Looks for a direct child by name; a path such as "a/b" descends one name per step.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.Children.FirstOrDefault(child => child.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        /// <summary>
        /// This transform and its descendants in hierarchy (drawing) order.
        /// </summary>
        internal IEnumerable<Transform> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in Children.ToList())
                foreach (Transform descendant in child.Hierarchy(includeInactive))
                    yield return descendant;
        }

        internal IEnumerable<Transform> ChildrenSnapshot => Children.ToList();

        internal virtual void CopyFrom(Transform source)
        {
            _localPosition = source._localPosition;
            localScale = source.localScale;
            localRotation = source.localRotation;
        }

        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            Children = new List<Transform>();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        private float _z;

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>
        /// The point between the anchors, placed by the pivot, that anchoredPosition is measured
        /// from.
        /// </summary>
        private Vector2 AnchorReference
        {
            get
            {
                Rect area = ParentRect;
                return new Vector2(
                    area.xMin + area.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                    area.yMin + area.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 point = AnchorReference + anchoredPosition; return new Vector3(point.x, point.y, _z); }
            set { anchoredPosition = (Vector2)value - AnchorReference; _z = value.z; }
        }

        public Rect rect
        {
            get
            {
                Rect area = ParentRect;
                Vector2 size = new Vector2(area.width * (anchorMax.x - anchorMin.x) + sizeDelta.x,
                    area.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>
        /// Bottom-left, top-left, top-right, bottom-right, in world space.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect area = rect;
            corners[0] = TransformPoint(new Vector3(area.xMin, area.yMin));
            corners[1] = TransformPoint(new Vector3(area.xMin, area.yMax));
            corners[2] = TransformPoint(new Vector3(area.xMax, area.yMax));
            corners[3] = TransformPoint(new Vector3(area.xMax, area.yMin));
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);
            if (source is RectTransform other)
            {
                anchorMin = other.anchorMin; anchorMax = other.anchorMax; pivot = other.pivot;
                anchoredPosition = other.anchoredPosition; sizeDelta = other.sizeDelta; _z = other._z;
            }
        }
    }
}
