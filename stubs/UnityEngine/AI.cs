// Stand-in for the Unity engine: the nav mesh (walkable boxes the scene declares), nav agents, paths and off-mesh links.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    /// <summary>
    /// Only position is carried here; Unity's NavMeshHit also reports distance, normal, mask and
    /// whether anything was hit.
    /// </summary>
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct OffMeshLinkData
    {
        public OffMeshLink offMeshLink { get; internal set; }
        public Vector3 endPos { get; internal set; }
    }

    public class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
    }

    /// <summary>The nav mesh is the union of flat walkable areas (at y = center.y, spanning size.x by size.z).</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        private struct Surface
        {
            public Vector3 Center;
            public Vector3 Size;
        }

        private static readonly List<Surface> s_Surfaces = new List<Surface>();

        // stand-in: declares a walkable area of the scene.
        public static void AddSurface(Vector3 center, Vector3 size)
        {
            s_Surfaces.Add(new Surface { Center = center, Size = size });
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            // Every surface is the built-in Walkable area (index 0).
            if ((areaMask & 1) == 0) return false;
            // The nearest point on the flat boxes stands in for sampling a baked mesh, and only
            // bit 0 of areaMask counts; Unity tests the mask against every area the mesh has.
            if (!Nearest(sourcePosition, out var point, out var distance) || distance > maxDistance) return false;
            hit = new NavMeshHit { position = point };
            return true;
        }

        // Nearest point on any surface, with no distance limit.
        internal static bool Nearest(Vector3 p, out Vector3 point, out float distance)
        {
            point = default;
            distance = float.PositiveInfinity;
            foreach (var s in s_Surfaces)
            {
                var hx = Mathf.Abs(s.Size.x) * 0.5f;
                var hz = Mathf.Abs(s.Size.z) * 0.5f;
                var q = new Vector3(Mathf.Clamp(p.x, s.Center.x - hx, s.Center.x + hx), s.Center.y, Mathf.Clamp(p.z, s.Center.z - hz, s.Center.z + hz));
                var d = Vector3.Distance(p, q);
                if (d < distance)
                {
                    distance = d;
                    point = q;
                }
            }
            return s_Surfaces.Count > 0;
        }

        // Called by the frame loop after Update and coroutines.
        internal static void Simulate(float deltaTime)
        {
            var links = Object.FindObjectsOfType<OffMeshLink>();
            foreach (var agent in Object.FindObjectsOfType<NavMeshAgent>())
            {
                if (agent != null && agent.isActiveAndEnabled) agent.Step(deltaTime, links);
            }
        }

        // stand-in: removes every surface (called by the engine's reset).
        internal static void Clear()
        {
            s_Surfaces.Clear();
        }
    }

    public class NavMeshAgent : Behaviour
    {
        // Horizontal distance within which an agent takes a link, and the snap tolerance of "on the nav mesh".
        private const float LINK_REACH = 0.5f;
        private const float ON_MESH_TOLERANCE = 0.5f;

        private bool m_HasPath;
        private Vector3 m_Goal;
        private bool m_OnLink;
        private OffMeshLinkData m_LinkData;
        private OffMeshLink m_LastLink;

        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public float baseOffset { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool isOnOffMeshLink => m_OnLink;
        public OffMeshLinkData currentOffMeshLinkData => m_OnLink ? m_LinkData : default;

        // The agent's point on the nav mesh: its transform minus the base offset.
        private Vector3 NavPosition => transform.position - new Vector3(0f, baseOffset, 0f);

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition + new Vector3(0f, baseOffset, 0f);
            m_HasPath = false;
            m_OnLink = false;
            m_LinkData = default;
            m_LastLink = null;
            return NavMesh.Nearest(newPosition, out _, out var distance) && distance <= ON_MESH_TOLERANCE;
        }

        public bool SetDestination(Vector3 target)
        {
            var path = new NavMeshPath();
            if (!CalculatePath(target, path)) return false;
            m_Goal = path.corners[path.corners.Length - 1];
            m_HasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            var start = NavPosition;
            bool startOnMesh = NavMesh.Nearest(start, out var startPoint, out var startDistance) && startDistance <= ON_MESH_TOLERANCE && (areaMask & 1) != 0;
            if ((areaMask & 1) == 0 || !NavMesh.Nearest(targetPosition, out var endPoint, out var endDistance))
            {
                path.corners = new Vector3[0];
                path.status = NavMeshPathStatus.PathInvalid;
                return false;
            }

            bool complete = startOnMesh && endDistance <= ON_MESH_TOLERANCE;
            // The path is a straight start-to-end segment of two corners that does not route
            // around anything; Unity's path follows the mesh and can have many corners.
            path.corners = new[] { startOnMesh ? startPoint : start, endPoint };
            path.status = complete ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return true;
        }

        public void CompleteOffMeshLink()
        {
            if (!m_OnLink) return;
            transform.position = m_LinkData.endPos + new Vector3(0f, baseOffset, 0f);
            m_LastLink = m_LinkData.offMeshLink;
            m_OnLink = false;
            m_LinkData = default;
        }

        internal void Step(float deltaTime, OffMeshLink[] links)
        {
            if (m_LastLink != null && (m_LastLink.startTransform == null || HorizontalDistance(NavPosition, m_LastLink.startTransform.position) > LINK_REACH))
                m_LastLink = null;

            if (m_OnLink)
            {
                if (autoTraverseOffMeshLink) CompleteOffMeshLink();
                return;
            }

            if (!m_HasPath || isStopped || !updatePosition) return;

            var position = NavPosition;
            var toGoal = m_Goal - position;
            // The agent moves at full speed at once, with no acceleration, stopping distance or
            // obstacle avoidance; Unity's agent has all three.
            var step = speed * deltaTime;
            bool arrives = toGoal.magnitude <= step;
            var move = arrives ? toGoal : toGoal.normalized * step;

            // The agent stops where its step passes a link's start and takes the link there.
            var link = FindLink(links, position, move, out float t);
            if (link != null)
            {
                move *= t;
                arrives = false;
            }

            transform.position += move;
            var flat = new Vector3(move.x, 0f, move.z);
            // Rotation snaps to the step direction in one frame; Unity turns the agent at its
            // angularSpeed.
            if (updateRotation && flat.sqrMagnitude > 1e-10f) transform.rotation = Quaternion.LookRotation(flat.normalized);
            if (arrives) m_HasPath = false;
            if (link == null) return;

            m_OnLink = true;
            m_LinkData = new OffMeshLinkData { offMeshLink = link, endPos = link.endTransform.position };
            // The agent jumps to the link's end in the frame it reaches the start; Unity,
            // traversing automatically, moves it across the link over several frames.
            if (autoTraverseOffMeshLink) CompleteOffMeshLink();
        }

        // The first link whose start comes within reach (horizontally) of the step from position by move, and whose
        // end lies nearer the goal than its start; t is the fraction of the step to the point nearest the start.
        private OffMeshLink FindLink(OffMeshLink[] links, Vector3 position, Vector3 move, out float t)
        {
            OffMeshLink found = null;
            t = 1f;
            float dd = move.x * move.x + move.z * move.z;
            foreach (var link in links)
            {
                if (link == null || !link.isActiveAndEnabled || ReferenceEquals(link, m_LastLink)) continue;
                if (link.startTransform == null || link.endTransform == null) continue;
                var start = link.startTransform.position;
                var end = link.endTransform.position;
                if (Vector3.Distance(end, m_Goal) >= Vector3.Distance(start, m_Goal)) continue;

                float wx = start.x - position.x, wz = start.z - position.z;
                float tl = dd > 1e-12f ? Mathf.Clamp((wx * move.x + wz * move.z) / dd, 0f, 1f) : 0f;
                float ex = wx - move.x * tl, ez = wz - move.z * tl;
                if (Mathf.Sqrt(ex * ex + ez * ez) > LINK_REACH || (found != null && tl >= t)) continue;
                found = link;
                t = tl;
            }
            return found;
        }

        private static float HorizontalDistance(Vector3 a, Vector3 b)
        {
            var dx = a.x - b.x;
            var dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }
    }
}
