// Stand-in for the Unity engine's 2D physics: colliders, bodies and joints hold their values, and the
// queries are answered geometrically on each enabled collider's world bounds, as are the trigger messages.
// No gravity and no simulation: only a body with linear drag moves under a force, and a joint's connected
// anchor places its object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionDetectionMode2D
    {
        Continuous
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names are fixed here, whereas Unity reads them from the project's tag and layer
        /// settings. A name not in the list gives -1, and GetMask leaves it out, as Unity does.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Parts", "Enemy", "Ground", "Player", "DroppedParts" };

        public int value;

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct ColliderDistance2D
    {
        /// <summary>The gap between the two, below zero when they overlap.</summary>
        public float distance { get; internal set; }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>The shape's corners or extent in the object's own space.</summary>
        internal virtual Vector2[] Outline() { return new Vector2[] { offset }; }

        public Bounds bounds
        {
            get
            {
                Affine world = transform.World;
                Vector2[] outline = Outline();
                Bounds b = new Bounds(world.Point(outline[0]), Vector3.zero);
                foreach (Vector2 p in outline) b.Encapsulate(world.Point(p));
                b.center = new Vector3(b.center.x, b.center.y, transform.position.z);
                b.extents = new Vector3(b.extents.x, b.extents.y, 0f);
                return b;
            }
        }

        /// <summary>
        /// This tests the world bounds box, unlike Unity, which tests the collider's true shape. So
        /// a point just outside a circle near its bounding corner counts as inside, and so does a
        /// point beyond a rotated box's edge but within its bounds.
        /// </summary>
        public bool OverlapPoint(Vector2 point) { return bounds.Contains(point); }

        /// <summary>
        /// The distance is measured between bounds boxes through Gap, whereas Unity measures the
        /// shapes themselves. Circles and rotated boxes can therefore read closer, or overlapping,
        /// here when Unity would find them apart.
        /// </summary>
        public ColliderDistance2D Distance(Collider2D other) { return new ColliderDistance2D { distance = Physics2D.Gap(bounds, other.bounds) }; }

        public bool IsTouching(Collider2D other) { return Physics2D.Gap(bounds, other.bounds) <= Physics2D.contactOffset; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2[] Outline()
        {
            Vector2 h = size / 2f;
            return new Vector2[] { offset - h, offset + h, offset + new Vector2(h.x, -h.y), offset + new Vector2(-h.x, h.y) };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Vector2[] Outline()
        {
            return new Vector2[] { offset + new Vector2(-radius, -radius), offset + new Vector2(radius, radius), offset + new Vector2(radius, -radius), offset + new Vector2(-radius, radius) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        internal override Vector2[] Outline()
        {
            Vector2[] o = new Vector2[points.Length];
            for (int i = 0; i < o.Length; i++) o[i] = points[i] + offset;
            return o;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public CollisionDetectionMode2D collisionDetectionMode;

        /// <summary>
        /// A body with linear drag moves this frame at the speed a steady force settles it at,
        /// force / (mass x drag); other forces are taken and left unapplied.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Force && drag > 0f && !isKinematic) transform.position += (Vector3)(force * (Time.deltaTime / (mass * drag)));
        }
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
    }

    public class AnchoredJoint2D : Joint2D
    {
        Vector2 m_ConnectedAnchor;

        /// <summary>Set on a joint with a connected body, puts the joint's object at that point in the body's space.</summary>
        public Vector2 connectedAnchor
        {
            get { return m_ConnectedAnchor; }
            set
            {
                m_ConnectedAnchor = value;
                if (connectedBody) transform.position = connectedBody.transform.World.Point(value);
            }
        }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
    }

    public class WheelJoint2D : AnchoredJoint2D
    {
        public bool useMotor;
        public JointMotor2D motor;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        /// <summary>How close two shapes count as touching.</summary>
        internal const float contactOffset = 0.01f;

        static IEnumerable<Collider2D> Colliders(int mask)
        {
            foreach (GameObject go in Engine.Live())
            {
                if (((1 << go.layer) & mask) == 0 || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider2D col && col.enabled && !col.destroyed) yield return col;
                }
            }
        }

        /// <summary>Gap between two boxes: below zero by the smallest overlap when they overlap.</summary>
        internal static float Gap(Bounds a, Bounds b)
        {
            float dx = Math.Max(a.min.x - b.max.x, b.min.x - a.max.x);
            float dy = Math.Max(a.min.y - b.max.y, b.min.y - a.max.y);
            if (dx < 0 && dy < 0) return Math.Max(dx, dy);
            return (float)Math.Sqrt(Math.Max(dx, 0) * Math.Max(dx, 0) + Math.Max(dy, 0) * Math.Max(dy, 0));
        }

        static float CircleGap(Vector2 c, float r, Bounds b)
        {
            float dx = Math.Max(Math.Max(b.min.x - c.x, c.x - b.max.x), 0);
            float dy = Math.Max(Math.Max(b.min.y - c.y, c.y - b.max.y), 0);
            return (float)Math.Sqrt(dx * dx + dy * dy) - r;
        }

        /// <summary>The nearest collider along the ray; distance 0 tests the origin point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            Vector2 d = direction.normalized;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                float t0 = 0f, t1 = distance;
                // Each collider's world bounds stand in for its shape and are clipped by the x and
                // then the y slab, whereas Unity casts against the true shape. An origin inside a
                // box keeps t0 at 0, so the hit point is the origin, as it is in Unity by default.
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref t0, ref t1) || !Slab(origin.y, d.y, b.min.y, b.max.y, ref t0, ref t1)) continue;
                if (t0 < bestT)
                {
                    bestT = t0;
                    best = new RaycastHit2D { collider = c, point = origin + d * t0, distance = t0 };
                }
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float a = (min - o) / d, b = (max - o) / d;
            if (a > b) { float s = a; a = b; b = s; }
            t0 = Math.Max(t0, a);
            t1 = Math.Min(t1, b);
            return t0 <= t1;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in Colliders(layerMask)) if (CircleGap(point, radius, c.bounds) <= 0f) found.Add(c);
            return found.ToArray();
        }

        /// <summary>The first collider whose bounds overlap the box; touching edges don't count.</summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Bounds box = new Bounds(point, size);
            // A rotated query box is widened to the axis-aligned box around its corners, so it
            // catches more than the oriented box that Unity tests. At 45 degrees, a 1 by 1 box
            // becomes about 1.41 by 1.41.
            if (angle != 0f)
            {
                Quaternion r = Quaternion.Euler(0, 0, angle);
                box = new Bounds(point, Vector3.zero);
                foreach (Vector2 s in new[] { size / 2f, -size / 2f, new Vector2(size.x, -size.y) / 2f, new Vector2(-size.x, size.y) / 2f }) box.Encapsulate(point + (Vector2)(r * s));
            }
            foreach (Collider2D c in Colliders(layerMask)) if (Gap(box, c.bounds) < 0f) return c;
            return null;
        }

        /// <summary>What overlapped each trigger at the last frame's end.</summary>
        internal static Dictionary<Collider2D, List<Collider2D>> inside = new Dictionary<Collider2D, List<Collider2D>>();

        /// <summary>
        /// Sends each enabled trigger's object OnTriggerExit2D for what stopped overlapping it since the
        /// last frame, then OnTriggerEnter2D for what started to; disabled behaviours get them too, as in
        /// Unity. No collision messages.
        /// </summary>
        internal static void SendTriggerMessages()
        {
            List<Collider2D> all = new List<Collider2D>(Colliders(AllLayers));
            Dictionary<Collider2D, List<Collider2D>> now = new Dictionary<Collider2D, List<Collider2D>>();
            foreach (Collider2D t in all)
            {
                // Only the trigger's own object gets messages, and no Rigidbody2D is needed.
                // Unity, by contrast, also messages the other collider's object, needs a body on
                // one side and sends OnTriggerStay2D, which this stub does not.
                if (t.isTrigger) now[t] = all.FindAll(c => c != t && Gap(t.bounds, c.bounds) < 0f);
            }
            foreach (KeyValuePair<Collider2D, List<Collider2D>> pair in now)
            {
                if (!inside.TryGetValue(pair.Key, out List<Collider2D> before)) continue;
                foreach (Collider2D c in before) if (!pair.Value.Contains(c)) Message(pair.Key, "OnTriggerExit2D", c);
            }
            foreach (KeyValuePair<Collider2D, List<Collider2D>> pair in now)
            {
                inside.TryGetValue(pair.Key, out List<Collider2D> before);
                foreach (Collider2D c in pair.Value) if (before == null || !before.Contains(c)) Message(pair.Key, "OnTriggerEnter2D", c);
            }
            inside = now;
        }

        static void Message(Collider2D trigger, string name, Collider2D other)
        {
            if (!trigger || !trigger.gameObject.activeInHierarchy) return;
            foreach (Component c in trigger.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Call(mb, name, other);
            }
        }

        /// <summary>Whether another collider the filter lets through touches this one.</summary>
        public static bool IsTouching(Collider2D collider, ContactFilter2D filter)
        {
            if (!collider || !collider.enabled || !collider.gameObject.activeInHierarchy) return false;
            foreach (Collider2D c in Colliders(filter.useLayerMask ? filter.layerMask.value : AllLayers))
            {
                if (c != collider && collider.IsTouching(c)) return true;
            }
            return false;
        }
    }
}
