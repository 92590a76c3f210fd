// Stand-in for the Unity engine: 2D physics queries on axis-aligned boxes, and layers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal Vector2 center { get { return (Vector2)transform.position + offset; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;
    }

    // Exists for the signature of OnCollisionEnter2D; no collision messages are sent.
    public class Collision2D
    {
        public Vector2 relativeVelocity;
        public GameObject gameObject;
    }

    public struct LayerMask
    {
        public static int NameToLayer(string layerName)
        {
            return Engine.layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }

    public static class Physics2D
    {
        // A cast that ends this close to a face still touches it.
        const float Touch = 1e-4f;

        static IEnumerable<BoxCollider2D> Colliders(int layerMask)
        {
            foreach (var c in Engine.components)
                if (c is BoxCollider2D box && !box.destroyed && box.enabled && box.gameObject.activeInHierarchy
                    && (layerMask & (1 << box.gameObject.layer)) != 0)
                    yield return box;
        }

        // Sweeps the box along the direction and returns the nearest collider within the distance.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            // The angle argument is ignored, so the box is never rotated, unlike Unity, which
            // casts the box turned by that angle.
            var best = new RaycastHit2D();
            float bestT = float.MaxValue;
            float[] o = { origin.x, origin.y }, d = { direction.x, direction.y };
            foreach (var box in Colliders(layerMask))
            {
                // Collider size and offset are used as they stand, without the transform's scale
                // or rotation, which Unity applies to a BoxCollider2D.
                float[] c = { box.center.x, box.center.y }, half = { box.size.x / 2, box.size.y / 2 };
                float[] reach = { half[0] + size.x / 2, half[1] + size.y / 2 };
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = -1;
                bool miss = false;
                for (int k = 0; k < 2 && !miss; k++)
                {
                    float lo = c[k] - reach[k] - o[k], hi = c[k] + reach[k] - o[k];
                    if (d[k] == 0)
                    {
                        miss = lo >= 0 || hi <= 0;
                        continue;
                    }
                    float t1 = lo / d[k], t2 = hi / d[k];
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > enter) { enter = t1; axis = k; }
                    if (t2 < exit) exit = t2;
                }
                if (miss || exit <= 0 || enter >= exit || enter > distance + Touch || System.Math.Max(enter, 0) >= bestT) continue;
                var normal = new float[2];
                float[] point = new float[2];
                if (enter < 0)
                {
                    // Already overlapping: a hit at distance 0, out through the face nearest to the box.
                    enter = 0;
                    float least = float.MaxValue;
                    for (int k = 0; k < 2; k++)
                    {
                        float up = c[k] + reach[k] - o[k], dn = o[k] - (c[k] - reach[k]);
                        if (up < least) { least = up; axis = k; normal = new float[2]; normal[k] = 1; }
                        if (dn < least) { least = dn; axis = k; normal = new float[2]; normal[k] = -1; }
                    }
                }
                else normal[axis] = d[axis] > 0 ? -1 : 1;
                for (int k = 0; k < 2; k++)
                {
                    float at = o[k] + d[k] * enter;
                    point[k] = k == axis ? c[k] + normal[k] * half[k] : Mathf.Clamp(at, c[k] - half[k], c[k] + half[k]);
                }
                bestT = enter;
                best = new RaycastHit2D
                {
                    collider = box,
                    distance = enter,
                    normal = new Vector2(normal[0], normal[1]),
                    point = new Vector2(point[0], point[1])
                };
            }
            return best;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (var box in Colliders(layerMask))
            {
                // As in BoxCast, the transform's scale and rotation are not applied here, unlike
                // Unity.
                Vector2 c = box.center;
                if (Mathf.Abs(point.x - c.x) <= box.size.x / 2 && Mathf.Abs(point.y - c.y) <= box.size.y / 2) return box;
            }
            return null;
        }
    }
}
