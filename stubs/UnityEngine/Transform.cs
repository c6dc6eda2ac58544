// Stand-in for the Unity engine's Transform and RectTransform: a parent/child tree with local and world pose.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.World.Point(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.World.Inverse().Point(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return World.ScaleIn(rotation); } }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            // Only x and y are used, turning about Z, so a value with a z part still gives a flat
            // rotation. Unity instead turns the right axis fully onto the given direction.
            set { rotation = Quaternion.AngleAxis(Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg, Vector3.forward); }
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == m_Parent) return;
            bool wasActive = gameObject.activeInHierarchy;
            Affine world = World;
            Quaternion rot = rotation;
            if (m_Parent != null) m_Parent.children.Remove(this);
            m_Parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                m_LocalRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
                Affine local = p == null ? world : p.World.Inverse() * world;
                m_LocalPosition = local.Point(Vector3.zero);
                m_LocalScale = local.ScaleIn(m_LocalRotation);
            }
            Engine.ActiveChanged(gameObject, wasActive);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        internal Affine World
        {
            get
            {
                Affine local = Affine.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.World * local;
            }
        }
    }

    /// <summary>The transform of a UI element.</summary>
    public class RectTransform : Transform
    {
    }

    /// <summary>A 3x4 affine matrix, enough for the transform tree.</summary>
    internal struct Affine
    {
        public float[] m;

        public static Affine TRS(Vector3 t, Quaternion r, Vector3 s)
        {
            Vector3 cx = r * new Vector3(s.x, 0, 0), cy = r * new Vector3(0, s.y, 0), cz = r * new Vector3(0, 0, s.z);
            return new Affine { m = new float[] { cx.x, cy.x, cz.x, t.x, cx.y, cy.y, cz.y, t.y, cx.z, cy.z, cz.z, t.z } };
        }

        public Vector3 Point(Vector3 p)
        {
            return new Vector3(m[0] * p.x + m[1] * p.y + m[2] * p.z + m[3],
                m[4] * p.x + m[5] * p.y + m[6] * p.z + m[7],
                m[8] * p.x + m[9] * p.y + m[10] * p.z + m[11]);
        }

        public static Affine operator *(Affine a, Affine b)
        {
            float[] r = new float[12];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    float v = a.m[i * 4] * b.m[j] + a.m[i * 4 + 1] * b.m[4 + j] + a.m[i * 4 + 2] * b.m[8 + j];
                    r[i * 4 + j] = j == 3 ? v + a.m[i * 4 + 3] : v;
                }
            }
            return new Affine { m = r };
        }

        public Affine Inverse()
        {
            float a = m[0], b = m[1], c = m[2], d = m[4], e = m[5], f = m[6], g = m[8], h = m[9], k = m[10];
            float det = a * (e * k - f * h) - b * (d * k - f * g) + c * (d * h - e * g);
            if (System.Math.Abs(det) < 1e-12f) det = 1e-12f;
            float[] r = {
                (e * k - f * h) / det, (c * h - b * k) / det, (b * f - c * e) / det, 0,
                (f * g - d * k) / det, (a * k - c * g) / det, (c * d - a * f) / det, 0,
                (d * h - e * g) / det, (b * g - a * h) / det, (a * e - b * d) / det, 0 };
            for (int i = 0; i < 3; i++) r[i * 4 + 3] = -(r[i * 4] * m[3] + r[i * 4 + 1] * m[7] + r[i * 4 + 2] * m[11]);
            return new Affine { m = r };
        }

        /// <summary>The scale left once the rotation is taken out, as the engine's lossyScale reads it.</summary>
        public Vector3 ScaleIn(Quaternion rot)
        {
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 cx = inv * new Vector3(m[0], m[4], m[8]);
            Vector3 cy = inv * new Vector3(m[1], m[5], m[9]);
            Vector3 cz = inv * new Vector3(m[2], m[6], m[10]);
            return new Vector3(cx.x, cy.y, cz.z);
        }
    }
}
