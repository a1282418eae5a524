// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): TRS through the parent chain.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        Vector3 _lp, _ls = Vector3.one;
        Quaternion _lr = Quaternion.identity;
        protected Transform() { }

        public Vector3 localPosition { get => _lp; set => _lp = value; }
        public Quaternion localRotation { get => _lr; set => _lr = value; }
        public Vector3 localScale { get => _ls; set => _ls = value; }
        public Vector3 position { get => parentT == null ? _lp : parentT.TransformPoint(_lp); set => _lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
        public Quaternion rotation { get => parentT == null ? _lr : parentT.rotation * _lr; set => _lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        public Vector3 lossyScale => parentT == null ? _ls : Vector3.Scale(parentT.lossyScale, _ls);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) { var v = _lp + _lr * Vector3.Scale(_ls, p); return parentT == null ? v : parentT.TransformPoint(v); }
        public Vector3 InverseTransformPoint(Vector3 p) { var v = parentT == null ? p : parentT.InverseTransformPoint(p); return Div(Quaternion.Inverse(_lr) * (v - _lp), _ls); }
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public Transform parent => parentT;
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
        /// <summary>
        /// A root transform stays where it is here, since it has no sibling list. Unity moves it to
        /// the front of the scene's root objects.
        /// </summary>
        public void SetAsFirstSibling() { if (parentT == null) return; parentT.children.Remove(this); parentT.children.Insert(0, this); }

        // Direct child by name, or a "a/b/c" path of children.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/')) { t = t.children.FirstOrDefault(c => c.name == part); if (t == null) return null; }
            return t;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) || p.destroyed) p = null;
            if (p == parentT) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent would make a cycle."); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            GameObject.ChangeActivity(gameObject, () =>
            {
                parentT?.children.Remove(this);
                parentT = p;
                p?.children.Add(this);
            });
            if (worldPositionStays) { position = wp; rotation = wr; localScale = p == null ? ws : Div(ws, p.lossyScale); }
        }

        // Replaces this plain transform with a RectTransform in place (UI components require one).
        internal void MakeRect()
        {
            if (this is RectTransform) return;
            var r = new RectTransform { _lp = _lp, _lr = _lr, _ls = _ls, parentT = parentT, children = children, gameObject = gameObject };
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = r;
            foreach (var c in children) c.parentT = r;
            gameObject.comps[gameObject.comps.IndexOf(this)] = r;
            gameObject.transformT = r;
            destroyed = true;
        }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100, 100);
        public RectTransform() { }

        Vector2 ParentSize => parentT is RectTransform pr ? pr.rect.size : Vector2.zero;
        // The reference point of anchoredPosition inside the parent's rect (zero without a RectTransform parent).
        Vector2 AnchorRef()
        {
            if (!(parentT is RectTransform pr)) return Vector2.zero;
            Rect pr2 = pr.rect;
            var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return pr2.min + Vector2.Scale(pr2.size, a);
        }
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorRef();
            set { var r = AnchorRef(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                var size = new Vector2(ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            // No length check here: an array with fewer than four elements throws
            // IndexOutOfRangeException. Unity logs an error for a null or short array instead.
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y)); corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height)); corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y));
        }
    }
}
