// Stands in for Unity's engine (UnityEngine), which can't be had or run here: colliders, bodies
// under gravity and the overlap and ray queries that the mod and the game's part call, written
// from those callers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        /// <summary>
        /// The point of the shape nearest to p; p itself when it lies inside.
        /// </summary>
        internal abstract Vector3 ClosestPoint(Vector3 p);

        internal float Distance(Vector3 p) => Vector3.Distance(p, ClosestPoint(p));

        /// <summary>
        /// How far the shape reaches above its object's position: 0.5 for a unit sphere.
        /// </summary>
        internal float Reach => Vector3.Distance(transform.position, ClosestPoint(transform.position + Vector3.up * 1e3f));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = transform.TransformPoint(center), s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            return Vector3.Distance(p, c) <= r ? p : c + (p - c).normalized * r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p) - center;
            Vector3 half = size * 0.5f;
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y),
                Mathf.Clamp(local.z, -half.z, half.z));
            return transform.TransformPoint(center + clamped);
        }
    }

    /// <summary>
    /// Its axis runs along local x, y or z (direction 0, 1 or 2).
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float reach = Mathf.Max(height * 0.5f - radius, 0f);
            Vector3 a = transform.TransformPoint(center - axis * reach), b = transform.TransformPoint(center + axis * reach);
            Vector3 ab = b - a, s = transform.lossyScale;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            Vector3 c = a + ab * t;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            return Vector3.Distance(p, c) <= r ? p : c + (p - c).normalized * r;
        }
    }

    /// <summary>
    /// Moves its object by velocity each physics step, under gravity unless kinematic or
    /// useGravity is off, and stops where its collider meets the world.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
    }

    public static class Physics
    {
        /// <summary>
        /// 30 m/s² down: a body thrown up at 22 m/s lands after about 1.5 s.
        /// </summary>
        public static Vector3 gravity = new Vector3(0f, -30f, 0f);

        /// <summary>
        /// The layer the host's floor and walls stand on; rigidbodies stop on it.
        /// </summary>
        internal const int WorldLayer = 11;

        private static IEnumerable<Collider> Colliders(int layerMask) => World.Live()
            .Where(go => (layerMask & (1 << go.layer)) != 0)
            .SelectMany(go => go.GetComponents<Collider>())
            .Where(c => c.enabled);

        /// <summary>
        /// Every enabled collider on the masked layers that reaches within radius of position.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask).Where(c => c.Distance(position) <= radius).ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, maxDistance, Colliders(layerMask), out hitInfo);
        }

        /// <summary>
        /// Sweeps a ball of the given radius along direction and reports the nearest collider it
        /// meets within maxDistance, stepping by the free distance to each shape.
        /// </summary>
        internal static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance,
            IEnumerable<Collider> colliders, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 d = direction.normalized;
            foreach (Collider c in colliders)
            {
                float t = 0f;
                for (int i = 0; i < 200 && t <= maxDistance && t < hitInfo.distance; i++)
                {
                    float free = c.Distance(origin + d * t) - radius;
                    if (free < 1e-4f)
                    {
                        hitInfo = new RaycastHit { point = origin + d * t, distance = t, collider = c };
                        break;
                    }
                    t += free;
                }
            }
            return hitInfo.collider;
        }

        /// <summary>
        /// One physics step for every live, non-kinematic rigidbody.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in World.Live().SelectMany(go => go.GetComponents<Rigidbody>()).ToArray())
            {
                if (!body || body.isKinematic) continue;
                if (body.useGravity) body.velocity += gravity * dt;
                Vector3 step = body.velocity * dt;
                Collider own = body.GetComponentInChildren<Collider>();
                float radius = own ? own.Reach : 0f;
                if (Cast(body.transform.position, step, radius, step.magnitude, Colliders(1 << WorldLayer), out RaycastHit hit))
                {
                    body.transform.position += step.normalized * hit.distance;
                    body.velocity = Vector3.zero;
                }
                else
                {
                    body.transform.position += step;
                }
            }
        }
    }
}
