// Stand-in for the Unity engine: 2D circle colliders and the Physics2D queries over the active ones.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour { }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public Vector2 offset;

        internal Vector2 center { get { return transform.TransformPoint(offset); } }
        internal float worldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 centroid { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        /// <summary>Sweeps a circle along a direction; the hits are ordered by distance.</summary>
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            // Only circle colliders are tested, whereas Unity's cast meets every shape of 2D
            // collider.
            foreach (CircleCollider2D c in Object.FindObjectsOfType<CircleCollider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector2 toCenter = c.center - origin;
                float reach = radius + c.worldRadius;
                float along = Vector2.Dot(toCenter, dir);
                float missSqr = toCenter.sqrMagnitude - along * along;
                if (missSqr > reach * reach) continue;
                float t = toCenter.sqrMagnitude <= reach * reach ? 0f : along - Mathf.Sqrt(reach * reach - missSqr);
                if (t < 0f || t > distance) continue;
                Vector2 centroid = origin + dir * t;
                hits.Add(new RaycastHit2D
                {
                    collider = c,
                    centroid = centroid,
                    point = centroid + (c.center - centroid).normalized * radius,
                    distance = t,
                });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return CircleCastAll(origin, radius, direction, distance, layerMask).FirstOrDefault();
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            RaycastHit2D[] hits = CircleCastAll(origin, radius, direction, distance, layerMask);
            int count = Mathf.Min(hits.Length, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }
    }
}
