// Stand-in for the game engine (UnityEngine), which no registry serves. It holds only the members
// that the library in src/ calls: objects and components, MonoBehaviour coroutines and Update()
// driven by a frame loop, and the application, time and device queries. The host runs the frame
// loop itself through EngineLoop.RunFrame(). Web requests are in Networking.cs, Android-only
// declarations in Android.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>The host's one call: runs one frame of the engine.</summary>
    public static class EngineLoop
    {
        internal static readonly object Sync = new object();
        internal static int FrameCount;
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Networking.UnityWebRequest> Requests = new List<Networking.UnityWebRequest>();

        /// <summary>
        /// Web requests hand on what the network brought, then Update runs on live components,
        /// then each waiting coroutine takes one step, then destroyed objects are removed.
        /// </summary>
        public static void RunFrame()
        {
            FrameCount++;
            foreach (var request in Snapshot(Requests))
            {
                request.Pump();
            }

            foreach (var behaviour in Snapshot(Behaviours))
            {
                if (!behaviour.IsDestroyed)
                {
                    Guard(() => behaviour.Invoke("Update"));
                }
            }

            foreach (var coroutine in Snapshot(Coroutines))
            {
                if (!coroutine.IsFinished && !coroutine.Owner.IsDestroyed && !coroutine.SteppedThisFrame)
                {
                    Guard(coroutine.Step, () => coroutine.IsFinished = true);
                }
            }

            lock (Sync)
            {
                Behaviours.RemoveAll(b => b.IsDestroyed);
                Coroutines.RemoveAll(c => c.IsFinished || c.Owner.IsDestroyed);
            }
        }

        /// <summary>As in the engine, an exception ends only the call that threw (and its coroutine) and goes to the log.</summary>
        internal static void Guard(Action call, Action onException = null)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
                onException?.Invoke();
            }
        }

        private static List<T> Snapshot<T>(List<T> list)
        {
            lock (Sync)
            {
                return new List<T>(list);
            }
        }
    }

    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public class Object
    {
        public HideFlags hideFlags { get; set; }

        internal bool IsDestroyed { get; private set; }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>Ends the object's Update and coroutines at once; a game object takes its components along.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            obj.IsDestroyed = true;
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.Components)
                {
                    component.IsDestroyed = true;
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public string name { get; set; }

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                lock (EngineLoop.Sync)
                {
                    EngineLoop.Behaviours.Add(behaviour);
                }
            }

            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>The first step runs before this returns.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            lock (EngineLoop.Sync)
            {
                EngineLoop.Coroutines.Add(coroutine);
            }

            EngineLoop.Guard(coroutine.Step, () => coroutine.IsFinished = true);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.IsFinished = true;
            }
        }

        /// <summary>Calls an engine message (Update) that the component declares, public or not.</summary>
        internal void Invoke(string message, params object[] args)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, args);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine: a stack of enumerators, so that a yielded IEnumerator runs to its end
    /// before the one that yielded it goes on.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private int lastStepFrame;

        internal MonoBehaviour Owner { get; }
        internal bool IsFinished { get; set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            lastStepFrame = EngineLoop.FrameCount;
            if (waitingFor is AsyncOperation operation && !operation.isDone)
            {
                return;
            }

            waitingFor = null;
            while (!IsFinished && !Owner.IsDestroyed && stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }

                // A yielded enumerator (a CustomYieldInstruction among them) runs before the one that yielded it goes on.
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }

                waitingFor = top.Current;
                return;
            }

            IsFinished |= stack.Count == 0;
        }

        /// <summary>A coroutine started during this frame took its first step already.</summary>
        internal bool SteppedThisFrame => lastStepFrame == EngineLoop.FrameCount;
    }

    public class AsyncOperation : YieldInstruction
    {
        private readonly Func<bool> done;

        internal AsyncOperation(Func<bool> done)
        {
            this.done = done;
        }

        public bool isDone => done();
    }

    /// <summary>Waits as long as keepWaiting is true; the coroutine checks it once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Mathf
    {
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
        }
    }

    public static class Application
    {
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>The StreamingAssets folder beside the running program, made when first asked for.</summary>
        public static string streamingAssetsPath => Directory.CreateDirectory(Path.Combine(dataPath, "StreamingAssets")).FullName;

        public static string unityVersion => "stand-in";
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;

        public static string deviceUniqueIdentifier =>
            File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
    }

    /// <summary>Kept in a file beside the program, one "key\tvalue" a line, so values last across runs.</summary>
    public static class PlayerPrefs
    {
        private static readonly string FilePath = Path.Combine(Application.dataPath, "PlayerPrefs.txt");
        private static Dictionary<string, string> values;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var tab = line.IndexOf('\t');
                            if (tab > 0)
                            {
                                values[line.Substring(0, tab)] = line.Substring(tab + 1);
                            }
                        }
                    }
                }

                return values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values)
            {
                lines.Add(pair.Key + "\t" + pair.Value);
            }

            File.WriteAllLines(FilePath, lines);
        }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
