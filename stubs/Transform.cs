// Stand-in for the Unity engine: Transform (local pose, hierarchy, world pose through the parents).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentValue;

        // Children in sibling order.
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parentValue is null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue is null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue is null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue is null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        // The product of the local scales up the hierarchy.
        public Vector3 lossyScale => parentValue is null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform current = this;
                while (!(current.parentValue is null))
                    current = current.parentValue;
                return current;
            }
        }

        // Moves this transform under parent (null for the scene root), as the last child.
        // worldPositionStays keeps the world pose; otherwise the local pose is kept.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is null || parent.destroyed)
                parent = null;
            if (ReferenceEquals(parent, parentValue))
                return;
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make a transform a child of itself or of its own children.");
                return;
            }

            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            Siblings.Remove(this);
            parentValue = parent;
            Siblings.Add(this);
            if (parent != null)
                gameObject.SetPersistent(parent.gameObject.persistent);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                // Here the world scale is the per-axis product of the local scales, ignoring
                // rotation. Under a rotated parent with uneven scale, the scale kept here differs
                // from Unity's, which derives it from the world matrix.
                localScale = parent is null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            Engine.RefreshActivation(this);
        }

        // True for this transform itself and for any of its descendants.
        public bool IsChildOf(Transform parent)
        {
            for (Transform current = this; !(current is null); current = current.parentValue)
            {
                if (ReferenceEquals(current, parent))
                    return true;
            }
            return false;
        }

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(System.Math.Clamp(index, 0, siblings.Count), this);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, position);
            return parentValue is null ? inParent : parentValue.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = parentValue is null ? position : parentValue.InverseTransformPoint(position);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        // The parent's children, or the scene roots for a root transform.
        private List<Transform> Siblings => parentValue is null ? Engine.roots : parentValue.children;

        private static Vector3 Divide(Vector3 value, Vector3 scale)
        {
            return new Vector3(
                scale.x != 0f ? value.x / scale.x : 0f,
                scale.y != 0f ? value.y / scale.y : 0f,
                scale.z != 0f ? value.z / scale.z : 0f);
        }
    }
}
