// Stand-in for the Unity engine (the host is not rebuilt): layer masks, box colliders and a
// raycast against them (no physics simulation; trigger overlaps are checked in EngineLoop.cs).
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
        public bool enabled { get; set; } = true;
    }

    // An oriented box in its transform's space (scaled by the transform).
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal bool IsLive => !m_destroyed && !m_dying && enabled && m_gameObject.activeInHierarchy;

        // World-space axis-aligned bounds of the 8 transformed corners.
        internal void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 h = size * 0.5f;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                Vector3 p = transform.TransformPoint(center + corner);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
        }
    }

    public static class Physics
    {
        // True when the segment from origin along the normalized direction, up to maxDistance, enters
        // an enabled BoxCollider on an active object whose layer bit is in layerMask. (A box that
        // contains the origin counts as hit here; Unity's raycast would not report it.)
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f || maxDistance < 0f) return false;
            foreach (Component c in EngineLoop.Components())
            {
                if (c is not BoxCollider box || !box.IsLive) continue;
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (HitsBox(box, origin, dir, maxDistance)) return true;
            }
            return false;
        }

        // Slab test in the box's local space. The segment's end points are mapped with
        // InverseTransformPoint (an affine map, so the local segment keeps the parameter t).
        private static bool HitsBox(BoxCollider box, Vector3 origin, Vector3 dir, float maxDistance)
        {
            Transform t = box.transform;
            Vector3 o = t.InverseTransformPoint(origin);
            Vector3 d = t.InverseTransformPoint(origin + dir) - o;
            Vector3 min = box.center - box.size * 0.5f, max = box.center + box.size * 0.5f;
            float tEnter = 0f, tExit = maxDistance;
            if (!Slab(o.x, d.x, min.x, max.x, ref tEnter, ref tExit)) return false;
            if (!Slab(o.y, d.y, min.y, max.y, ref tEnter, ref tExit)) return false;
            return Slab(o.z, d.z, min.z, max.z, ref tEnter, ref tExit);
        }

        private static bool Slab(float o, float d, float min, float max, ref float tEnter, ref float tExit)
        {
            if (Math.Abs(d) < 1e-12f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            tEnter = Math.Max(tEnter, t1);
            tExit = Math.Min(tExit, t2);
            return tEnter <= tExit;
        }
    }
}
