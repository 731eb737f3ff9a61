// Stand-in for the Unity engine: the frame loop (Engine), its SynchronizationContext, coroutines and timers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Drives frames: Time, Start/Update/LateUpdate, coroutines, timers and posted continuations.</summary>
    public static class Engine
    {
        private const double kTimeEpsilon = 1e-5;
        private const int kMaxPumpPerPhase = 100000;

        private static readonly List<GameObject> sObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        private static readonly List<Timer> sTimers = new List<Timer>();
        private static readonly List<ParticleSystem> sParticles = new List<ParticleSystem>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> sMagic =
            new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static FrameContext sContext = new FrameContext();
        private static int sAssetDepth;
        private static double sTime;
        private static long sTimerOrder;

        /// <summary>True after Application.Quit().</summary>
        public static bool IsQuit { get; internal set; }

        internal static bool IsAssetMode { get { return sAssetDepth > 0; } }
        internal static double GameTime { get { return sTime; } }

        /// <summary>Fresh world: every object destroyed, time 0, queues cleared, context installed, Random reseeded.</summary>
        public static void Reset()
        {
            foreach (GameObject rGo in sObjects.ToArray()) rGo.Discard();
            sObjects.Clear();
            sBehaviours.Clear();
            sCoroutines.Clear();
            sTimers.Clear();
            sParticles.Clear();
            sAssetDepth = 0;
            sTime = 0;
            Time.Set(0f, 0f, 0);
            Input.Clear();
            IsQuit = false;
            sContext = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(sContext);
            string sSeed = Environment.GetEnvironmentVariable("GAME_SEED");
            // Random is reseeded with the GAME_SEED environment variable, or 12345 when it is
            // unset or not an integer, so each reset repeats the same sequence; Unity instead
            // seeds Random from a varying value at startup.
            Random.InitState(int.TryParse(sSeed, out int nSeed) ? nSeed : 12345);
        }

        /// <summary>One frame of fDeltaTime seconds.</summary>
        public static void Step(float fDeltaTime)
        {
            if (SynchronizationContext.Current != sContext) SynchronizationContext.SetSynchronizationContext(sContext);
            sTime += fDeltaTime;
            Time.Set((float)sTime, fDeltaTime, Time.frameCount + 1);
            Input.BeginFrame();
            sBehaviours.RemoveAll(rMb => rMb.mDestroyed);
            Pump();

            MonoBehaviour[] rBehaviours = sBehaviours.ToArray();
            foreach (MonoBehaviour rMb in rBehaviours)
            {
                if (!rMb.mStarted && rMb.mAwoken && IsLive(rMb))
                {
                    rMb.mStarted = true;
                    CallMagic(rMb, "Start");
                }
            }
            Pump();
            foreach (MonoBehaviour rMb in rBehaviours)
            {
                if (rMb.mStarted && IsLive(rMb)) CallMagic(rMb, "Update");
            }
            Pump();
            RunCoroutines();
            Pump();
            AdvanceParticles(fDeltaTime);
            RunTimers();
            Pump();
            foreach (MonoBehaviour rMb in sBehaviours.ToArray())
            {
                if (rMb.mStarted && IsLive(rMb)) CallMagic(rMb, "LateUpdate");
            }
            Pump();
            Input.EndFrame();
        }

        /// <summary>Completes during the next Step.</summary>
        public static Task NextFrame() { return AddTimer(double.NegativeInfinity); }

        /// <summary>Completes in the Step where game time has advanced fSeconds.</summary>
        public static Task Delay(float fSeconds) { return AddTimer(sTime + fSeconds); }

        /// <summary>Objects created until EndAsset are assets (prefab templates).</summary>
        public static void BeginAsset() { sAssetDepth++; }

        public static void EndAsset() { if (sAssetDepth > 0) sAssetDepth--; }

        private static bool IsLive(MonoBehaviour rMb)
        {
            return !rMb.mDestroyed && rMb.enabled && !rMb.mGameObject.mIsAsset && rMb.mGameObject.activeInHierarchy;
        }

        internal static void RegisterObject(GameObject rGo) { sObjects.Add(rGo); }

        internal static void UnregisterObject(GameObject rGo) { sObjects.Remove(rGo); }

        internal static void RegisterBehaviour(MonoBehaviour rMb)
        {
            if (!rMb.mGameObject.mIsAsset) sBehaviours.Add(rMb);
        }

        /// <summary>Live scene objects (not assets), in creation order.</summary>
        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> rList = new List<GameObject>();
            foreach (GameObject rGo in sObjects)
            {
                if (!rGo.mDestroyed && !rGo.mIsAsset) rList.Add(rGo);
            }
            return rList;
        }

        internal static void AddParticle(ParticleSystem rPs) { if (!sParticles.Contains(rPs)) sParticles.Add(rPs); }

        internal static void RemoveParticle(ParticleSystem rPs) { sParticles.Remove(rPs); }

        private static void AdvanceParticles(float fDeltaTime)
        {
            sParticles.RemoveAll(rPs => rPs.mDestroyed);
            foreach (ParticleSystem rPs in sParticles)
            {
                if (rPs.isPlaying && rPs.gameObject.activeInHierarchy) rPs.time += fDeltaTime;
            }
        }

        /// <summary>Awakes every not-yet-awoken behaviour of the active part of the tree under rGo.</summary>
        internal static void AwakeTree(GameObject rGo)
        {
            if (rGo.mIsAsset || rGo.mDestroyed || !rGo.activeInHierarchy) return;
            foreach (Component rComp in rGo.mComponents.ToArray())
            {
                if (rComp is MonoBehaviour rMb && !rMb.mAwoken && !rMb.mDestroyed) CallAwake(rMb);
            }
            foreach (Transform rChild in rGo.mTransform.mChildren.ToArray()) AwakeTree(rChild.mGameObject);
        }

        internal static void CallAwake(MonoBehaviour rMb)
        {
            if (rMb.mGameObject.mIsAsset) return;
            rMb.mAwoken = true;
            CallMagic(rMb, "Awake");
        }

        /// <summary>Calls a parameterless magic method (private allowed); exceptions are logged.</summary>
        internal static void CallMagic(MonoBehaviour rMb, string sName)
        {
            MethodInfo rMethod = FindMagic(rMb.GetType(), sName);
            if (rMethod == null) return;
            try
            {
                object rResult = rMethod.Invoke(rMb, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any magic method that returns an IEnumerator is started as a coroutine here,
                // including Awake, Update and LateUpdate; Unity runs only Start this way and does
                // not accept Awake or Update as coroutines.
                if (rResult is IEnumerator rRoutine) rMb.StartCoroutine(rRoutine);
            }
            catch (Exception rEx)
            {
                Debug.LogException(rEx);
            }
        }

        private static MethodInfo FindMagic(Type rType, string sName)
        {
            lock (sMagic)
            {
                if (!sMagic.TryGetValue(rType, out Dictionary<string, MethodInfo> rTable))
                {
                    sMagic[rType] = rTable = new Dictionary<string, MethodInfo>();
                }
                if (rTable.TryGetValue(sName, out MethodInfo rFound)) return rFound;
                for (Type rT = rType; rT != null && rT != typeof(MonoBehaviour); rT = rT.BaseType)
                {
                    rFound = rT.GetMethod(sName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (rFound != null && !rFound.IsGenericMethodDefinition) break;
                    rFound = null;
                }
                rTable[sName] = rFound;
                return rFound;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour rOwner, IEnumerator rRoutine)
        {
            Coroutine rCo = new Coroutine(rOwner, rRoutine);
            sCoroutines.Add(rCo);
            Advance(rCo);
            return rCo;
        }

        internal static void StopCoroutines(MonoBehaviour rOwner)
        {
            foreach (Coroutine rCo in sCoroutines)
            {
                if (ReferenceEquals(rCo.mOwner, rOwner)) rCo.mDone = true;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine rCo in sCoroutines.ToArray())
            {
                if (rCo.mDone) continue;
                if (rCo.mOwner.mDestroyed || !rCo.mOwner.mGameObject.activeInHierarchy)
                {
                    rCo.mDone = true;
                    continue;
                }
                if (rCo.mWaitFor != null)
                {
                    if (!rCo.mWaitFor.mDone) continue;
                    rCo.mWaitFor = null;
                }
                else if (Time.frameCount <= rCo.mLastFrame || sTime + kTimeEpsilon < rCo.mResumeAt)
                {
                    continue;
                }
                Advance(rCo);
            }
            sCoroutines.RemoveAll(rCo => rCo.mDone);
        }

        private static void Advance(Coroutine rCo)
        {
            rCo.mLastFrame = Time.frameCount;
            rCo.mResumeAt = double.NegativeInfinity;
            while (!rCo.mDone)
            {
                IEnumerator rTop = rCo.mStack.Peek();
                bool bMoved;
                try
                {
                    bMoved = rTop.MoveNext();
                }
                catch (Exception rEx)
                {
                    Debug.LogException(rEx);
                    rCo.mDone = true;
                    return;
                }
                if (!bMoved)
                {
                    rCo.mStack.Pop();
                    if (rCo.mStack.Count == 0) rCo.mDone = true;
                    continue;
                }
                object rCurrent = rTop.Current;
                if (rCurrent is IEnumerator rNested)
                {
                    rCo.mStack.Push(rNested);
                    continue;
                }
                if (rCurrent is WaitForSeconds rWait) rCo.mResumeAt = sTime + rWait.mSeconds;
                else if (rCurrent is Coroutine rOther && !rOther.mDone) rCo.mWaitFor = rOther;
                return;
            }
        }

        // ---- timers ----

        private sealed class Timer
        {
            public double mDue;
            public int mFrame;
            public long mOrder;
            public TaskCompletionSource<bool> mSource;
        }

        private static Task AddTimer(double dDue)
        {
            Timer rTimer = new Timer
            {
                mDue = dDue,
                mFrame = Time.frameCount,
                mOrder = ++sTimerOrder,
                mSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously),
            };
            sTimers.Add(rTimer);
            return rTimer.mSource.Task;
        }

        private static void RunTimers()
        {
            List<Timer> rDue = sTimers.FindAll(rT => rT.mFrame < Time.frameCount && sTime + kTimeEpsilon >= rT.mDue);
            if (rDue.Count == 0) return;
            sTimers.RemoveAll(rT => rDue.Contains(rT));
            rDue.Sort((rA, rB) => rA.mDue != rB.mDue ? rA.mDue.CompareTo(rB.mDue) : rA.mOrder.CompareTo(rB.mOrder));
            foreach (Timer rTimer in rDue) rTimer.mSource.TrySetResult(true);
        }

        // ---- posted continuations ----

        private static void Pump()
        {
            FrameContext rContext = sContext;
            for (int nCount = 0; nCount < kMaxPumpPerPhase && rContext.mQueue.TryDequeue(out (SendOrPostCallback, object) rItem); nCount++)
            {
                try
                {
                    rItem.Item1(rItem.Item2);
                }
                catch (Exception rEx)
                {
                    Debug.LogException(rEx);
                }
            }
        }

        /// <summary>Single-threaded context: Post queues work for the frame thread, Send runs inline.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> mQueue =
                new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback rCallback, object rState) { mQueue.Enqueue((rCallback, rState)); }

            public override void Send(SendOrPostCallback rCallback, object rState) { rCallback(rState); }

            public override SynchronizationContext CreateCopy() { return this; }
        }
    }

    /// <summary>Base of the values a coroutine can yield.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Suspends a coroutine for the given game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float fSeconds) { mSeconds = fSeconds; }
    }

    /// <summary>A running coroutine (a stack of nested enumerators).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal Coroutine mWaitFor;
        internal double mResumeAt = double.NegativeInfinity;
        internal int mLastFrame;
        internal bool mDone;

        internal Coroutine(MonoBehaviour rOwner, IEnumerator rRoutine)
        {
            mOwner = rOwner;
            mStack.Push(rRoutine);
        }
    }
}
