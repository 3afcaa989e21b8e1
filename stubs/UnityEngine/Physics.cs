// Stand-in for the Unity engine (not Unity's code): rigid bodies moved by force, drag and velocity
// (no gravity, no collision response), axis-aligned box colliders, ray casts and trigger entry.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 centerOfMass;
        private Vector3 _force, _torque;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void AddForce(Vector3 force) { _force += force; }
        public void AddTorque(Vector3 torque) { _torque += torque; }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                // No gravity is added here even when the body is not kinematic, unlike Unity,
                // where a Rigidbody using gravity accelerates downward.
                velocity = (velocity + _force / mass * dt) * Mathf.Clamp01(1 - drag * dt);
                // The inertia is taken as the mass about every axis.
                angularVelocity = (angularVelocity + _torque / mass * dt) * Mathf.Clamp01(1 - angularDrag * dt);
                if (velocity.sqrMagnitude > 0)
                    position += velocity * dt;
                if (angularVelocity.sqrMagnitude > 0)
                    rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * rotation;
            }
            _force = _torque = Vector3.zero;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal virtual void Bounds(out Vector3 min, out Vector3 max) { min = max = transform.position; }
    }

    /// <summary>An axis-aligned box around the transform's position, scaled by the transform's scale.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box always stays aligned to the world axes and ignores the transform's rotation,
        /// unlike Unity, where a BoxCollider turns with its object.
        /// </summary>
        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 middle = transform.position + Vector3.Scale(scale, center);
            Vector3 half = Vector3.Scale(scale, size) / 2;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            min = middle - half;
            max = middle + half;
        }
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        private static readonly HashSet<(Collider, Collider)> Touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders()
        {
            return EngineLoop.Live().SelectMany(o => o.components.OfType<Collider>()).Where(c => !c.destroyed).ToList();
        }

        public static bool Raycast(Ray ray, float maxDistance)
        {
            return RaycastAll(ray, maxDistance, AllLayers, QueryTriggerInteraction.UseGlobal).Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>Hits on the colliders of active objects, nearest first; a ray that starts inside a box misses it.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                // layerMask is never read, so colliders on every layer are hit, unlike Unity,
                // which skips colliders whose layer is outside the mask.
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    continue;
                c.Bounds(out Vector3 min, out Vector3 max);
                if (Intersect(ray, min, max, out float distance, out Vector3 normal) && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = distance, normal = normal, point = ray.origin + ray.direction * distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool Intersect(Ray ray, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
        {
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            bool inside = true;
            normal = Vector3.zero;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (o[i] <= lo[i] || o[i] >= hi[i])
                    inside = false;
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                        return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    axis = i;
                }
                exit = Math.Min(exit, t2);
            }
            if (inside || axis < 0 || enter > exit || enter < 0)
                return false;
            float[] n = new float[3];
            n[axis] = d[axis] > 0 ? -1 : 1;
            normal = new Vector3(n[0], n[1], n[2]);
            distance = enter;
            return true;
        }

        static bool Overlap(Collider a, Collider b)
        {
            a.Bounds(out Vector3 aMin, out Vector3 aMax);
            b.Bounds(out Vector3 bMin, out Vector3 bMax);
            return aMin.x < bMax.x && bMin.x < aMax.x && aMin.y < bMax.y && bMin.y < aMax.y && aMin.z < bMax.z && bMin.z < aMax.z;
        }

        /// <summary>
        /// One physics step: the bodies move, then each trigger box that starts to overlap a collider
        /// with a Rigidbody (on its object or a parent) sends OnTriggerEnter to both objects, once per entry.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in EngineLoop.Live().SelectMany(o => o.components.OfType<Rigidbody>()).ToList())
                body.Integrate(dt);

            List<Collider> colliders = Colliders();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider other in colliders)
                {
                    Rigidbody body = other.attachedRigidbody;
                    if (other == trigger || body == null || body == trigger.attachedRigidbody || !Overlap(trigger, other))
                        continue;
                    if (now.Contains((other, trigger)))
                        continue;
                    now.Add((trigger, other));
                    if (Touching.Contains((trigger, other)) || Touching.Contains((other, trigger)))
                        continue;
                    // Only OnTriggerEnter is ever sent, never OnTriggerStay or OnTriggerExit as in
                    // Unity.
                    trigger.gameObject.SendMessage("OnTriggerEnter", other);
                    other.gameObject.SendMessage("OnTriggerEnter", trigger);
                }
            }
            Touching.Clear();
            Touching.UnionWith(now);
        }

        internal static void Clear() { Touching.Clear(); }
    }
}
