// Stand-in for UnityEngine.Transform: the hierarchy and local/world position, rotation and scale, computed for real.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;
        Vector3 localPositionValue = Vector3.zero;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        public bool hasChanged { get; set; }

        public Transform parent {
            get { return parentValue; }
            set { SetParent(value, true); }
        }
        public Transform root { get { return parentValue == null ? this : parentValue.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays) {
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = lossyScale;
            SetParentRaw(parent);
            if(worldPositionStays) {
                this.position = position;
                this.rotation = rotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScaleValue = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
            }
            if(parent != null && !gameObject.scene.IsValid())
                GameObject.Adopt(gameObject, parent.gameObject.scene);
            if(parent != null)
                gameObject.scene = parent.gameObject.scene;
            GameObject.Refresh(gameObject);
        }
        internal void SetParentRaw(Transform parent) {
            if(parentValue != null)
                parentValue.children.Remove(this);
            parentValue = parent;
            if(parent != null)
                parent.children.Add(this);
            hasChanged = true;
        }
        // Takes the place of the transform it replaces on the same object.
        internal void TakeOver(Transform from) {
            CopyLocal(from);
            parentValue = from.parentValue;
            if(parentValue != null)
                parentValue.children[parentValue.children.IndexOf(from)] = this;
            foreach(Transform child in from.children)
                child.parentValue = this;
            children.AddRange(from.children);
            from.parentValue = null;
            from.children.Clear();
        }
        internal void CopyLocal(Transform from) {
            localPositionValue = from.localPositionValue;
            localRotationValue = from.localRotationValue;
            localScaleValue = from.localScaleValue;
        }

        public void DetachChildren() {
            foreach(Transform child in new List<Transform>(children))
                child.SetParent(null, true);
        }
        public bool IsChildOf(Transform parent) {
            for(Transform t = this; t != null; t = t.parentValue)
                if(t == parent)
                    return true;
            return false;
        }
        /// <summary>
        /// On a root object this gives 0, while Unity gives the object's index among its scene's
        /// roots.
        /// </summary>
        public int GetSiblingIndex() { return parentValue == null ? 0 : parentValue.children.IndexOf(this); }
        /// <summary>
        /// On a root object this does nothing. Unity would reorder the root among its scene's
        /// roots.
        /// </summary>
        public void SetSiblingIndex(int index) {
            if(parentValue == null)
                return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // A path of child names separated by '/'.
        public Transform Find(string name) {
            Transform current = this;
            foreach(string part in name.Split('/')) {
                Transform next = null;
                foreach(Transform child in current.children)
                    if(child.name == part) {
                        next = child;
                        break;
                    }
                if(next == null)
                    return null;
                current = next;
            }
            return current;
        }
        public Transform FindChild(string name) { return Find(name); }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; hasChanged = true; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; hasChanged = true; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Scales multiply axis by axis, ignoring rotation. So for a rotated child under a
        /// non-uniformly scaled parent, this differs from Unity, which derives lossyScale from the
        /// world matrix.
        /// </summary>
        public Vector3 lossyScale {
            get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 local = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 inParent = parentValue == null ? point : parentValue.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue);
            return new Vector3(Divide(unrotated.x, localScaleValue.x), Divide(unrotated.y, localScaleValue.y), Divide(unrotated.z, localScaleValue.z));
        }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public Vector3 TransformVector(Vector3 vector) { return TransformPoint(vector) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 vector) { return InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }
        public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(Vector3 eulerAngles, Space relativeTo) {
            Quaternion q = Quaternion.Euler(eulerAngles);
            if(relativeTo == Space.Self)
                localRotation = localRotationValue * q;
            else
                rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) { localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis); }
        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 direction = worldPosition - position;
            if(direction != Vector3.zero)
                rotation = Quaternion.LookRotation(direction, worldUp);
        }

        static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }
    }
}
