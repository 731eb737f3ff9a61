// Stand-in for the Unity engine: Time, Input, Application, Screen and Debug.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Game time, advanced by Engine.Step.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Gives game time, advanced only by Step, unlike Unity, where this is real time since
        /// startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static int frameCount { get; private set; }

        internal static void Set(float fTime, float fDeltaTime, int nFrame)
        {
            time = fTime;
            deltaTime = fDeltaTime;
            frameCount = nFrame;
        }
    }

    /// <summary>Phase of a touch.</summary>
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    /// <summary>One finger on the screen.</summary>
    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>Keyboard keys (Unity's values).</summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    /// <summary>Input the host fed for the current frame.</summary>
    public static class Input
    {
        private static readonly object sLock = new object();
        private static readonly HashSet<KeyCode> sPendingKeys = new HashSet<KeyCode>();
        private static readonly List<Touch> sPendingTouches = new List<Touch>();
        private static readonly HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
        private static readonly List<Touch> sTouches = new List<Touch>();

        public static bool GetKeyDown(KeyCode eKey) { return sKeys.Contains(eKey); }

        public static int touchCount { get { return sTouches.Count; } }

        public static Touch GetTouch(int nIndex)
        {
            if (nIndex < 0 || nIndex >= sTouches.Count) throw new ArgumentException("Index out of bounds.");
            return sTouches[nIndex];
        }

        /// <summary>Host side: the key goes down during the next Step.</summary>
        public static void FeedKey(KeyCode eKey)
        {
            lock (sLock) sPendingKeys.Add(eKey);
        }

        /// <summary>Host side: a touch visible during the next Step.</summary>
        public static void FeedTouch(TouchPhase ePhase, Vector2 rPosition)
        {
            lock (sLock) sPendingTouches.Add(new Touch { fingerId = sPendingTouches.Count, phase = ePhase, position = rPosition });
        }

        internal static void BeginFrame()
        {
            lock (sLock)
            {
                sKeys.UnionWith(sPendingKeys);
                sTouches.AddRange(sPendingTouches);
                sPendingKeys.Clear();
                sPendingTouches.Clear();
            }
        }

        internal static void EndFrame()
        {
            sKeys.Clear();
            sTouches.Clear();
        }

        internal static void Clear()
        {
            lock (sLock)
            {
                sPendingKeys.Clear();
                sPendingTouches.Clear();
            }
            EndFrame();
        }
    }

    /// <summary>Platforms the game distinguishes.</summary>
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    /// <summary>Application settings, read from environment variables on each access.</summary>
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() { Engine.IsQuit = true; }

        public static string dataPath { get { return FromEnv("GAME_DATA_PATH", "Game_Data"); } }
        public static string persistentDataPath { get { return FromEnv("GAME_SAVE", "save"); } }
        public static string streamingAssetsPath { get { return FromEnv("GAME_ASSETS", "assets"); } }

        public static RuntimePlatform platform
        {
            get
            {
                string sValue = Environment.GetEnvironmentVariable("GAME_PLATFORM");
                // Unset or unknown values give LinuxPlayer, unlike Unity, which reports the
                // platform actually running.
                return Enum.TryParse(sValue, true, out RuntimePlatform ePlatform) ? ePlatform : RuntimePlatform.LinuxPlayer;
            }
        }

        private static string FromEnv(string sName, string sDefault)
        {
            string sValue = Environment.GetEnvironmentVariable(sName);
            return string.IsNullOrEmpty(sValue) ? Path.Combine(Directory.GetCurrentDirectory(), sDefault) : sValue;
        }
    }

    /// <summary>Screen size in pixels (a portrait phone).</summary>
    public static class Screen
    {
        /// <summary>
        /// A fixed 1080 x 1920, unlike Unity, which reports the current window or display size.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    /// <summary>Logging to standard output, one line per call.</summary>
    public static class Debug
    {
        private static readonly object sLock = new object();

        private static void Write(string sKind, object rMessage)
        {
            lock (sLock) Console.Out.WriteLine("[" + sKind + "] " + (rMessage == null ? "Null" : rMessage.ToString()));
        }

        public static void Log(object rMessage) { Write("Log", rMessage); }
        public static void LogWarning(object rMessage) { Write("Warning", rMessage); }
        public static void LogError(object rMessage) { Write("Error", rMessage); }
        public static void LogErrorFormat(string sFormat, params object[] rArgs) { Write("Error", string.Format(sFormat, rArgs)); }

        public static void LogException(Exception rException)
        {
            // Logs only the innermost exception's type and message, with no stack trace, unlike
            // Unity.
            Exception rEx = rException;
            while (rEx is System.Reflection.TargetInvocationException && rEx.InnerException != null) rEx = rEx.InnerException;
            Write("Exception", rEx == null ? "Null" : rEx.GetType().FullName + ": " + rEx.Message);
        }
    }
}
