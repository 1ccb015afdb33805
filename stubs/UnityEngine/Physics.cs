// Stand-in for the Unity engine: colliders, rigidbodies, ray and sphere casts, layer masks, trigger and collision messages.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>Every collider is treated as the world-space axis-aligned box around its shape.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // stand-in: the world-space box the stand-in physics uses for this collider.
        internal virtual void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            ToWorldBox(Vector3.zero, Vector3.zero, out min, out max);
        }

        // Scales the local center, rotates the (already scaled) size and returns the enclosing box.
        internal void ToWorldBox(Vector3 localCenter, Vector3 scaledSize, out Vector3 min, out Vector3 max)
        {
            var t = transform;
            var s = t.lossyScale;
            var rot = t.rotation;
            var center = t.position + rot * new Vector3(localCenter.x * s.x, localCenter.y * s.y, localCenter.z * s.z);
            var h = scaledSize * 0.5f;
            var r = rot * Vector3.right;
            var u = rot * Vector3.up;
            var f = rot * Vector3.forward;
            var ext = new Vector3(
                Mathf.Abs(r.x) * h.x + Mathf.Abs(u.x) * h.y + Mathf.Abs(f.x) * h.z,
                Mathf.Abs(r.y) * h.x + Mathf.Abs(u.y) * h.y + Mathf.Abs(f.y) * h.z,
                Mathf.Abs(r.z) * h.x + Mathf.Abs(u.z) * h.y + Mathf.Abs(f.z) * h.z);
            min = center - ext;
            max = center + ext;
        }

        // Capsule-shaped box (y axis): used by CapsuleCollider and CharacterController.
        internal void CapsuleBox(Vector3 center, float radius, float height, out Vector3 min, out Vector3 max)
        {
            var s = transform.lossyScale;
            var r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            var h = Mathf.Max(height * Mathf.Abs(s.y), 2f * r);
            ToWorldBox(center, new Vector3(2f * r, h, 2f * r), out min, out max);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            var s = transform.lossyScale;
            var scaled = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z));
            ToWorldBox(center, scaled, out min, out max);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            var s = transform.lossyScale;
            var d = 2f * radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            ToWorldBox(center, new Vector3(d, d, d), out min, out max);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override void GetWorldBox(out Vector3 min, out Vector3 max) => CapsuleBox(center, radius, height, out min, out max);
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        /// <summary>Moves the transform by the motion as it is (no sliding, no blocking).</summary>
        public void Move(Vector3 motion)
        {
            transform.position += motion;
        }

        internal override void GetWorldBox(out Vector3 min, out Vector3 max) => CapsuleBox(center, radius, height, out min, out max);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;

        /// <summary>
        /// Velocity changes here at once, using Time.deltaTime (0.02 when it is zero) and treating
        /// a mass of 0 or less as 1; Unity applies the force during the next physics step and
        /// scales Force and Acceleration by Time.fixedDeltaTime.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            var m = mass > 0f ? mass : 1f;
            var dt = Time.deltaTime > 0f ? Time.deltaTime : 0.02f;
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / m; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                default: velocity += force * (dt / m); break;
            }
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct LayerMask
    {
        // Fixed layer table of the project: layer 8 is the layer interactive objects are on.
        private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Interactive" };

        private int m_Mask;


        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++)
                if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return mask;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        private const float GRAVITY = -9.81f;

        private enum Contact { Trigger, Collision }

        private readonly struct Pair
        {
            public readonly Collider A, B;
            public Pair(Collider a, Collider b) { A = a; B = b; }
        }

        private sealed class PairComparer : IEqualityComparer<Pair>
        {
            public bool Equals(Pair x, Pair y) =>
                (ReferenceEquals(x.A, y.A) && ReferenceEquals(x.B, y.B)) || (ReferenceEquals(x.A, y.B) && ReferenceEquals(x.B, y.A));
            public int GetHashCode(Pair p) => RuntimeHelpers.GetHashCode(p.A) ^ RuntimeHelpers.GetHashCode(p.B);
        }

        private static Dictionary<Pair, Contact> s_Contacts = new Dictionary<Pair, Contact>(new PairComparer());

        #region Queries

        /// <summary>
        /// The default mask here is -1, all layers, so the Ignore Raycast layer is hit too; Unity's
        /// default is Physics.DefaultRaycastLayers, which leaves that layer out.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// Hits come back sorted nearest first in this stub; Unity gives no order for RaycastAll
        /// results.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null) return 0;
            var hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            int count = Mathf.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        // Casts the ray against every collider box grown by the radius; nearest hit first.
        private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            var dir = direction.normalized;
            var grow = new Vector3(radius, radius, radius);

            foreach (var collider in ActiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                if (collider.isTrigger && q == QueryTriggerInteraction.Ignore) continue;

                collider.GetWorldBox(out var min, out var max);
                min -= grow;
                max += grow;
                if (!RayBox(origin, dir, min, max, out float distance) || distance > maxDistance) continue;

                var centerAtHit = origin + dir * distance;
                // The contact is the point of the real box nearest the ray (or sphere center) at the hit.
                var point = Clamp(centerAtHit, min + grow, max - grow);
                hits.Add(new RaycastHit { collider = collider, point = point, distance = distance });
            }

            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // Slab method; a box holding the origin, on its surface too, is not hit.
        private static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float distance)
        {
            distance = 0f;
            if (o.x >= min.x && o.x <= max.x && o.y >= min.y && o.y <= max.y && o.z >= min.z && o.z <= max.z) return false;

            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;

                if (Mathf.Abs(da) < 1e-8f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }

        private static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max) =>
            new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));

        #endregion

        #region Simulation

        private static List<Collider> ActiveColliders()
        {
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c != null && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
            return list;
        }

        private static bool Overlaps(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax) =>
            aMin.x < bMax.x && aMax.x > bMin.x && aMin.y < bMax.y && aMax.y > bMin.y && aMin.z < bMax.z && aMax.z > bMin.z;

        // Called by the frame loop before Update: moves bodies, then sends enter/stay/exit messages.
        internal static void Simulate(float deltaTime)
        {
            // Bodies move by velocity and gravity alone and pass through colliders, unlike Unity,
            // which resolves contacts and stops them.
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body == null || body.isKinematic || !body.gameObject.activeInHierarchy) continue;
                if (body.useGravity) body.velocity += new Vector3(0f, GRAVITY * deltaTime, 0f);
                body.transform.position += body.velocity * deltaTime;
            }

            var colliders = ActiveColliders();
            var mins = new Vector3[colliders.Count];
            var maxs = new Vector3[colliders.Count];
            for (int i = 0; i < colliders.Count; i++) colliders[i].GetWorldBox(out mins[i], out maxs[i]);

            var current = new Dictionary<Pair, Contact>(new PairComparer());
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if (ReferenceEquals(a.gameObject, b.gameObject)) continue;
                    if (!Overlaps(mins[i], maxs[i], mins[j], maxs[j])) continue;

                    var pair = new Pair(a, b);
                    // A trigger pair counts even when neither collider has a Rigidbody, while
                    // Unity sends trigger messages only when one of the two has one; a collision
                    // pair counts with any Rigidbody, kinematic too, where Unity sends collision
                    // messages only when a non-kinematic body takes part.
                    if (s_Contacts.TryGetValue(pair, out var kind)) current[pair] = kind;
                    else if (a.isTrigger || b.isTrigger) current[pair] = Contact.Trigger;
                    else if (a.attachedRigidbody != null || b.attachedRigidbody != null) current[pair] = Contact.Collision;
                }
            }

            var previous = s_Contacts;
            s_Contacts = current;

            // Messages go out after the state is stored, since handlers may disable or destroy colliders.
            foreach (var entry in previous)
                if (!current.ContainsKey(entry.Key)) Send(entry.Key, entry.Value, "OnTriggerExit", "OnCollisionExit");
            // Collision pairs get no stay message here; Unity also sends OnCollisionStay on every
            // step a collision lasts.
            foreach (var entry in current)
            {
                if (!previous.ContainsKey(entry.Key)) Send(entry.Key, entry.Value, "OnTriggerEnter", "OnCollisionEnter");
                else if (entry.Value == Contact.Trigger) Send(entry.Key, entry.Value, "OnTriggerStay", null);
            }
        }

        private static void Send(Pair pair, Contact kind, string triggerMessage, string collisionMessage)
        {
            if (kind == Contact.Trigger)
            {
                SendTo(pair.A, triggerMessage, pair.B);
                SendTo(pair.B, triggerMessage, pair.A);
            }
            else if (collisionMessage != null)
            {
                SendTo(pair.A, collisionMessage, new Collision { collider = pair.B });
                SendTo(pair.B, collisionMessage, new Collision { collider = pair.A });
            }
        }

        private static void SendTo(Collider receiver, string message, object argument)
        {
            if (receiver == null) return;
            var go = receiver.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            go.SendMessageToScripts(message, argument);
        }

        // stand-in: forgets the overlaps of the last frame (called by the engine's reset).
        internal static void Clear()
        {
            s_Contacts.Clear();
        }

        #endregion
    }
}
