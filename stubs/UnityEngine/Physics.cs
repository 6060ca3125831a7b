// Stand-in for UnityEngine (physics: colliders, rigidbody, trigger messages); not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Colliders derive world bounds from their transform. Triggers runs once a frame: it tests
    /// enabled colliders on active objects pairwise when either is a trigger, and sends Enter, Stay
    /// or Exit by comparing this frame's pairs with the last frame's.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] bool trigger;
        [SerializeField] Vector3 localCenter;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public bool isTrigger { get => trigger; set => trigger = value; }
        public Vector3 center { get => localCenter; set => localCenter = value; }
        internal Vector3 WorldCenter => transform.position + transform.rotation * localCenter;
        public virtual Bounds bounds => new Bounds(WorldCenter, Vector3.zero);

        internal static List<(Collider a, Collider b)> pairs = new();

        // Once a frame: Enter/Stay for overlapping pairs with a trigger side, Exit for pairs that separated
        // while both colliders stay enabled and active (a disabled or destroyed collider gets no Exit).
        internal static void Triggers()
        {
            var colliders = new List<Collider>();
            foreach (var g in EngineLoop.sceneObjects)
                if (g.ActiveInTree) foreach (var k in g.components) if (k is Collider x && x.isEnabled) colliders.Add(x);
            var now = new List<(Collider a, Collider b)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if ((colliders[i].trigger || colliders[j].trigger) && colliders[i].go != colliders[j].go && colliders[i].Hits(colliders[j])) now.Add((colliders[i], colliders[j]));
            foreach (var p in now) Msg(p, Has(pairs, p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in pairs) if (!Has(now, p) && Alive(p.a) && Alive(p.b)) Msg(p, "OnTriggerExit");
            pairs = now;
        }

        static bool Alive(Collider k) => !k.dead && k.isEnabled && k.go.Live;
        static bool Has(List<(Collider a, Collider b)> l, (Collider a, Collider b) p) =>
            l.Exists(q => (object)q.a == p.a && (object)q.b == p.b || (object)q.a == p.b && (object)q.b == p.a);

        static void Msg((Collider a, Collider b) p, string m)
        {
            foreach (var c in p.a.go.components.ToArray()) EngineLoop.Send(c, m, p.b);
            foreach (var c in p.b.go.components.ToArray()) EngineLoop.Send(c, m, p.a);
        }

        bool Hits(Collider o)
        {
            if (this is SphereCollider s && o is SphereCollider t) return (s.WorldCenter - t.WorldCenter).sqrMagnitude <= (s.radius + t.radius) * (s.radius + t.radius);
            if (this is SphereCollider a) return Near(o.bounds, a);
            if (o is SphereCollider b) return Near(bounds, b);
            return bounds.Intersects(o.bounds);
        }

        static bool Near(Bounds b, SphereCollider s) => (Vector3.Max(b.min, Vector3.Min(b.max, s.WorldCenter)) - s.WorldCenter).sqrMagnitude <= s.radius * s.radius;
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 boxSize = Vector3.one;
        public Vector3 size { get => boxSize; set => boxSize = value; }

        public override Bounds bounds
        {
            get
            {
                var r = transform.rotation;
                Vector3 x = r * new Vector3(boxSize.x, 0, 0), y = r * new Vector3(0, boxSize.y, 0), z = r * new Vector3(0, 0, boxSize.z);
                return new Bounds(WorldCenter, new Vector3(MathF.Abs(x.x) + MathF.Abs(y.x) + MathF.Abs(z.x),
                    MathF.Abs(x.y) + MathF.Abs(y.y) + MathF.Abs(z.y), MathF.Abs(x.z) + MathF.Abs(y.z) + MathF.Abs(z.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] float sphereRadius = .5f;
        public float radius { get => sphereRadius; set => sphereRadius = value; }
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2 * sphereRadius));
    }

    /// <summary>
    /// Empty here, and Triggers pairs colliders without any Rigidbody, whereas Unity sends trigger
    /// messages only when a Rigidbody is involved.
    /// </summary>
    public class Rigidbody : Component { }
}
