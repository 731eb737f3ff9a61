// Replacement for the Knight framework: small helpers (UtilTool, ObservableList, ReflectionAssist, coroutines, waits).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace Knight.Core
{
    /// <summary>
    /// Null-safe helpers and GameObject utilities.
    /// </summary>
    public static class UtilTool
    {
        public static void SafeDestroy(UnityEngine.Object rObj)
        {
            if (rObj != null)
            {
                UnityEngine.Object.Destroy(rObj);
            }
        }

        public static void SafeExecute(this Action rAction)
        {
            if (rAction != null)
            {
                rAction();
            }
        }

        public static void SafeExecute<T>(this Action<T> rAction, T rArg)
        {
            if (rAction != null)
            {
                rAction(rArg);
            }
        }

        public static void SafeExecute<T1, T2>(this Action<T1, T2> rAction, T1 rArg1, T2 rArg2)
        {
            if (rAction != null)
            {
                rAction(rArg1, rArg2);
            }
        }

        public static GameObject CreateGameObject(string sName, GameObject rParent = null)
        {
            GameObject rGo = new GameObject(sName);
            if (rParent != null)
            {
                rGo.transform.SetParent(rParent.transform, false);
            }
            return rGo;
        }

        /// <summary>
        /// Depth-first search of root and everything below it for a transform with this name.
        /// </summary>
        public static Transform FindTransform(Transform rRoot, string sName)
        {
            if (rRoot == null)
            {
                return null;
            }
            if (rRoot.name == sName)
            {
                return rRoot;
            }
            for (int i = 0; i < rRoot.childCount; i++)
            {
                Transform rFound = FindTransform(rRoot.GetChild(i), sName);
                if (rFound != null)
                {
                    return rFound;
                }
            }
            return null;
        }

        /// <summary>
        /// Back-out ease from 'from' to 'to': passes 'to' by about 10% and settles on it at t = 1.
        /// </summary>
        public static float OverShoot(float fTime, float fFrom, float fTo)
        {
            float fT = Mathf.Clamp01(fTime) - 1f;
            const float fS = 1.70158f;
            float fK = fT * fT * ((fS + 1f) * fT + fS) + 1f;
            return fFrom + (fTo - fFrom) * fK;
        }

        public static T ReceiveComponent<T>(this GameObject rGo) where T : Component
        {
            T rComp = rGo.GetComponent<T>();
            if (rComp == null)
            {
                rComp = rGo.AddComponent<T>();
            }
            return rComp;
        }
    }

    /// <summary>
    /// A list whose owner calls Refresh() to tell bound views that its contents changed.
    /// </summary>
    public class ObservableList<T> : List<T>
    {
        public event Action Refreshed;

        public void Refresh()
        {
            Action rHandler = Refreshed;
            if (rHandler != null)
            {
                rHandler();
            }
        }
    }

    /// <summary>
    /// Reflection shortcuts.
    /// </summary>
    public static class ReflectionAssist
    {
        /// <summary>
        /// Creates an instance through the constructor (public or not) matching the arguments.
        /// </summary>
        public static object Construct(Type rType, params object[] rArgs)
        {
            BindingFlags rFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return Activator.CreateInstance(rType, rFlags, null, rArgs, null);
        }
    }

    /// <summary>
    /// Runs coroutines for code that is not a MonoBehaviour, on a hidden host object.
    /// </summary>
    public class CoroutineManager : TSingleton<CoroutineManager>
    {
        private class CoroutineHost : MonoBehaviour
        {
        }

        private CoroutineHost mHost;

        private CoroutineManager()
        {
        }

        public void Initialize()
        {
            UtilTool.SafeDestroy(mHost != null ? mHost.gameObject : null);
            mHost = UtilTool.CreateGameObject("__coroutine_manager").AddComponent<CoroutineHost>();
        }

        public Coroutine Start(IEnumerator rRoutine)
        {
            if (mHost == null)
            {
                Initialize();
            }
            return mHost.StartCoroutine(rRoutine);
        }
    }

    /// <summary>
    /// Awaitable waits counted in game time.
    /// </summary>
    public static class WaitAsync
    {
        public static Task WaitForSeconds(float fSeconds)
        {
            return Engine.Delay(fSeconds);
        }
    }
}
