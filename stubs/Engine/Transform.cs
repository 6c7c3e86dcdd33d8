// Stand-in for UnityEngine.Transform (hierarchy, positions through parents' positions and scales; rotation is only stored) and Camera.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_LocalPosition, m_LocalScale = Vector3.one, m_LocalEulerAngles;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalEulerAngles; set => m_LocalEulerAngles = value; }
        public Vector3 lossyScale => parentT is null ? m_LocalScale : Vector3.Scale(parentT.lossyScale, m_LocalScale);

        public Vector3 position
        {
            // Parent rotation is ignored: world position is the parent's position plus the local
            // position scaled by the parent's lossy scale. Unity also rotates it by the parent's
            // rotation.
            get => parentT is null ? m_LocalPosition : parentT.position + Vector3.Scale(parentT.lossyScale, m_LocalPosition);
            set => m_LocalPosition = parentT is null ? value : ToLocal(value);
        }

        Vector3 ToLocal(Vector3 world)
        {
            Vector3 d = world - parentT.position, s = parentT.lossyScale;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public Transform parent { get => parentT; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            var world = position;
            Detach();
            parentT = p;
            if (p is null) { var w = World.Require(); lock (w.roots) w.roots.Add(gameObject); }
            else p.children.Add(this);
            // Only the world position is kept. Unity also keeps the world rotation and scale when
            // worldPositionStays is true.
            if (worldPositionStays) position = world;
        }

        internal void Detach()
        {
            if (parentT is null) { var w = World.Require(); lock (w.roots) w.roots.Remove(gameObject); }
            else parentT.children.Remove(this);
            parentT = null;
        }

        public void SetSiblingIndex(int index)
        {
            var list = parentT is null ? World.Require().roots : null;
            if (list != null) lock (list) Move(list, gameObject, index);
            else Move(parentT.children, this, index);
        }

        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(Mathf.Clamp(index, 0, list.Count), item);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.Where(c => !c.destroyed).ToList().GetEnumerator();
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        const float ScreenWidth = 1280, ScreenHeight = 720;

        /// <summary>
        /// Returns the first Camera in an active hierarchy, searching depth first through the
        /// roots. Unity's Camera.main also requires the MainCamera tag and an enabled camera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var r in World.Require().Roots)
                {
                    var c = FindIn(r);
                    if (c != null) return c;
                }
                return null;
            }
        }

        static Camera FindIn(GameObject go)
        {
            if (!go.activeSelf) return null;
            var c = go.GetComponent<Camera>();
            if (c != null) return c;
            foreach (var ch in go.transform.children) if ((c = FindIn(ch.gameObject)) != null) return c;
            return null;
        }

        float UnitsPerPixel => 2 * orthographicSize / ScreenHeight;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - ScreenWidth / 2) * UnitsPerPixel, c.y + (p.y - ScreenHeight / 2) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(ScreenWidth / 2 + (p.x - c.x) / UnitsPerPixel, ScreenHeight / 2 + (p.y - c.y) / UnitsPerPixel, p.z - c.z);
        }
    }
}
