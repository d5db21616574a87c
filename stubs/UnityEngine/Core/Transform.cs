// Stand-in for UnityEngine.Transform and RectTransform: the parent/child hierarchy and real composition of
// local position, rotation and scale into world values. RectTransform stores its layout values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        protected Transform() { }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        internal virtual void CopyFrom(Transform src)
        {
            localPosition = src.localPosition;
            localRotation = src.localRotation;
            localScale = src.localScale;
        }

        // The list this transform sits in: its parent's children, the scene's roots, or none (an asset root).
        internal List<Transform> Siblings
        {
            get
            {
                if ((object)parentT != null) return parentT.children;
                return owner.asset ? null : EngineLoop.roots;
            }
        }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == this || ((object)p != null && p.IsChildOf(this))) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            List<Transform> old = Siblings;
            if (old != null) old.Remove(this);
            parentT = p;
            if ((object)p != null)
            {
                p.children.Add(this);
                EngineLoop.SetAsset(owner, p.owner.asset);
            }
            else if (!owner.asset) EngineLoop.roots.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = (object)p == null ? worldScale : Div(worldScale, p.lossyScale);
            }
            EngineLoop.Refresh(owner);
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; (object)t != null; t = t.parentT)
                if ((object)t == p) return true;
            return false;
        }

        public int childCount { get { return children.Count; } }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws its own exception for a transform child out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        // A relative path of child names ("a/b"); inactive children are found too.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if ((object)t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string path) { return Find(path); }

        public int GetSiblingIndex()
        {
            List<Transform> s = Siblings;
            return s == null ? 0 : s.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            if (s == null) return;
            s.Remove(this);
            s.Insert(System.Math.Max(0, System.Math.Min(index, s.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Vector3 position
        {
            get { return (object)parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = (object)parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale { get { return (object)parentT == null ? localScale : Mul(parentT.lossyScale, localScale); } }

        public Vector3 forward { get { return rotation * new Vector3(0f, 0f, 1f); } }

        public Vector3 right { get { return rotation * new Vector3(1f, 0f, 0f); } }

        public Vector3 up { get { return rotation * new Vector3(0f, 1f, 0f); } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Mul(localScale, point);
            return (object)parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = (object)parentT == null ? point : parentT.InverseTransformPoint(point);
            return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public void Translate(Vector3 translation) { position = position + TransformDirection(translation); }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(new Vector3(xAngle, yAngle, zAngle));
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction);
        }

        public Matrix4x4 localToWorldMatrix { get { return Affine(TransformPoint, position); } }

        public Matrix4x4 worldToLocalMatrix { get { return Affine(InverseTransformPoint, InverseTransformPoint(Vector3.zero)); } }

        // The matrix of an affine map, from where it takes the unit axes and the origin (o).
        static Matrix4x4 Affine(System.Func<Vector3, Vector3> point, Vector3 o)
        {
            Matrix4x4 m = new Matrix4x4();
            Vector3[] axes = { point(new Vector3(1f, 0f, 0f)) - o, point(new Vector3(0f, 1f, 0f)) - o, point(new Vector3(0f, 0f, 1f)) - o, o };
            for (int c = 0; c < 4; c++)
            {
                m[0, c] = axes[c].x;
                m[1, c] = axes[c].y;
                m[2, c] = axes[c].z;
            }
            m[3, 3] = 1f;
            return m;
        }

        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        RectTransform() { }

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Mul(sizeDelta, pivot); }
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Mul(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Mul(sizeDelta, new Vector2(1f - pivot.x, 1f - pivot.y)); }
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Mul(sizeDelta, pivot);
            }
        }

        // Size from sizeDelta plus the stretched part of the parent (the screen for a root).
        public Rect rect
        {
            get
            {
                RectTransform p = parentT as RectTransform;
                Vector2 parentSize = (object)p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
                Vector2 size = sizeDelta + Mul(parentSize, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            RectTransform r = src as RectTransform;
            if ((object)r == null) return;
            anchoredPosition = r.anchoredPosition;
            sizeDelta = r.sizeDelta;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
            pivot = r.pivot;
        }

        static Vector2 Mul(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
    }
}
