// Stand-in for the Unity engine's player loop: the one entry that lets time pass, frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; set; }
        public float progress => isDone ? 1f : 0f;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_waitUntil;
        internal bool m_stopped, m_done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }
    }

    /// <summary>The frame loop. Hosts, examples and tests call Frame; nothing else runs frames.</summary>
    public static class EngineLoop
    {
        internal static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> s_destroys = new List<(Object, float)>();

        /// <summary>Lets one frame of <paramref name="deltaTime"/> seconds pass.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            // Time advances only by the step passed in and never by the clock, unlike Unity, which
            // measures each frame's real duration.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            Time.frameCount++;
            foreach (var b in Live()) if (!b.m_started) { b.m_started = true; b.Send("Start"); }
            foreach (var b in Live()) b.Send("Update");
            foreach (var c in s_coroutines.ToList()) Step(c);
            foreach (var b in Live()) b.Send("LateUpdate");
            Canvas.RaiseWillRender();
            var due = s_destroys.Where(d => d.at <= Time.time).ToList();
            foreach (var d in due) { s_destroys.Remove(d); Object.DestroyImmediate(d.obj); }
        }

        /// <summary>Lets frames pass until <paramref name="seconds"/> have gone by.</summary>
        public static void Run(float seconds, float deltaTime = 0.1f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += deltaTime) Frame(deltaTime);
        }

        static List<Behaviour> Live() => s_behaviours.Where(b => b && b.isActiveAndEnabled).ToList();

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj) s_destroys.Add((obj, Time.time + t));
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_coroutines.Where(c => c.m_owner == (object)owner)) c.m_stopped = true;
        }

        static bool Waiting(Coroutine c)
        {
            switch (c.m_wait)
            {
                case WaitForSeconds w: return Time.time < c.m_waitUntil;
                case AsyncOperation op: return !op.isDone;
                case Coroutine other: return !other.m_done && !other.m_stopped;
                default: return false;
            }
        }

        static void Step(Coroutine c)
        {
            if (c.m_stopped || !c.m_owner || !c.m_owner.gameObject.activeInHierarchy)
            {
                s_coroutines.Remove(c);
                return;
            }
            if (c.m_wait != null && Waiting(c)) return;
            c.m_wait = null;
            while (c.m_stack.Count > 0)
            {
                var top = c.m_stack.Peek();
                if (!top.MoveNext()) { c.m_stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.m_stack.Push(nested); continue; }
                c.m_wait = y;
                if (y is WaitForSeconds w) c.m_waitUntil = Time.time + w.m_seconds;
                if (c.m_stopped) break;
                return;
            }
            c.m_done = true;
            s_coroutines.Remove(c);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        static void Write(LogType type, object message)
        {
            Console.WriteLine(type == LogType.Log ? $"{message}" : $"{type}: {message}");
            // The stack-trace argument is always empty here, while Unity passes the logged call's
            // stack trace.
            Application.RaiseLog($"{message}", type);
        }
    }

    public static class Application
    {
        /// <summary>
        /// These are fixed values: this stub always reports a playing player build, never the
        /// editor or a console.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isConsolePlatform => false;
        public static event Action<string, string, LogType> logMessageReceived;
        internal static void RaiseLog(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }
}
