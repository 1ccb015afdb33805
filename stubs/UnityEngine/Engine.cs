// Stand-in for the Unity engine: Time, coroutines and the host's frame loop (Engine.Tick).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;

        public static float deltaTime { get; internal set; }
        public static float time => (float)s_Time;
        /// <summary>
        /// Same as time here; Unity restarts this count when a scene loads.
        /// </summary>
        public static float timeSinceLevelLoad => (float)s_Time;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private double m_ResumeTime = double.NegativeInfinity;
        private Coroutine m_WaitFor;
        private int m_LastStepFrame = -1;

        internal bool IsDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            IsDone = true;
            m_Stack.Clear();
        }

        internal bool CanResume =>
            !IsDone && m_LastStepFrame != Time.frameCount
            && Time.s_Time + 1e-6 >= m_ResumeTime
            && (m_WaitFor == null || m_WaitFor.IsDone);

        // Runs until the next yield that has to wait; nested IEnumerators run on the same stack.
        internal void Step()
        {
            m_LastStepFrame = Time.frameCount;
            m_ResumeTime = double.NegativeInfinity;
            m_WaitFor = null;
            while (!IsDone && m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                if (!top.MoveNext())
                {
                    if (IsDone) return;
                    m_Stack.Pop();
                    continue;
                }
                if (IsDone) return;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        m_ResumeTime = Time.s_Time + wait.m_Seconds;
                        return;
                    case Coroutine other:
                        m_WaitFor = other;
                        return;
                    default:
                        return;
                }
            }
            IsDone = true;
        }
    }

    // stand-in: the host's frame loop, which Unity's player runs itself.
    public static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Component> s_Components = new List<Component>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        // stand-in: one frame: Start, physics, Update, coroutines, nav agents, animator IK, LateUpdate.
        public static void Tick(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.s_Time += deltaTime;
            Time.frameCount++;

            foreach (var mb in Scripts())
            {
                if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                Messages.Invoke(mb, "Start");
            }

            // Physics advances once by the frame's delta; Unity steps it in fixed-size increments,
            // zero or more times a frame.
            Physics.Simulate(deltaTime);

            Send(Scripts(), "Update");

            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.IsDone || !co.CanResume) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy) { co.Stop(); continue; }
                co.Step();
            }
            s_Coroutines.RemoveAll(c => c.IsDone);

            UnityEngine.AI.NavMesh.Simulate(deltaTime);

            // OnAnimatorIK goes out once per frame with layer 0 for every active Animator; Unity
            // calls it only for layers that have IK Pass on, once per such layer.
            foreach (var c in s_Components.ToArray())
                if (c is Animator animator && animator.isActiveAndEnabled)
                    animator.gameObject.SendMessageToScripts("OnAnimatorIK", 0);

            Send(Scripts(), "LateUpdate");

            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
        }

        // stand-in: ticks until that much time has passed.
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++) Tick(deltaTime);
        }

        // stand-in: destroys every object and clears all state; tests call it between tests.
        public static void Reset()
        {
            // A script failing in OnDisable/OnDestroy must not leak the scene into the next test.
            foreach (var go in s_Objects.ToArray())
            {
                if (go.m_Destroyed) continue;
                try { go.DestroyNow(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            s_Objects.Clear();
            s_Components.Clear();
            s_Coroutines.Clear();
            Time.s_Time = 0;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.ResetAxes();
            Physics.Clear();
            UnityEngine.AI.NavMesh.Clear();
            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.identity;
        }

        // stand-in: what the editor does when it draws the scene view.
        public static void DrawGizmos()
        {
            var scripts = new List<MonoBehaviour>();
            foreach (var c in s_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) scripts.Add(mb);
            Send(scripts, "OnDrawGizmos", requireActive: false);
            // OnDrawGizmosSelected goes to every script, as if all were selected; Unity sends it
            // only for selected objects.
            Send(scripts, "OnDrawGizmosSelected", requireActive: false);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            co.Step();
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Coroutines)
                if (ReferenceEquals(co.m_Owner, owner) && co.m_Routine == routine) co.Stop();
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in s_Coroutines)
                if (ReferenceEquals(co.m_Owner, owner)) co.Stop();
        }

        private static List<MonoBehaviour> Scripts()
        {
            var list = new List<MonoBehaviour>();
            foreach (var c in s_Components)
                if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
            return list;
        }

        private static void Send(List<MonoBehaviour> scripts, string message, bool requireActive = true)
        {
            foreach (var mb in scripts)
            {
                if (mb.m_Destroyed) continue;
                if (requireActive && (!mb.m_Started || !mb.isActiveAndEnabled)) continue;
                Messages.Invoke(mb, message);
            }
        }
    }
}
