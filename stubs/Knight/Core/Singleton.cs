// Replacement for the Knight framework: lazily created singletons and the registry that drops them all.
using System;
using System.Collections.Generic;

namespace Knight.Core
{
    /// <summary>
    /// A singleton created once, on first access, through T's parameterless (usually private) constructor.
    /// </summary>
    public class TSingleton<T> where T : class
    {
        private static T mInstance;

        public static T Instance
        {
            get
            {
                if (mInstance == null)
                {
                    lock (SingletonRegistry.Lock)
                    {
                        if (mInstance == null)
                        {
                            mInstance = (T)Activator.CreateInstance(typeof(T), true);
                            SingletonRegistry.Add(() => mInstance = null);
                        }
                    }
                }
                return mInstance;
            }
        }
    }

    /// <summary>
    /// A singleton of a class with a public parameterless constructor, reached through GetInstance().
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T mInstance;

        public static T GetInstance()
        {
            if (mInstance == null)
            {
                lock (SingletonRegistry.Lock)
                {
                    if (mInstance == null)
                    {
                        mInstance = new T();
                        SingletonRegistry.Add(() => mInstance = null);
                    }
                }
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Knows every TSingleton/Singleton instance created so far; Reset() drops them all for a fresh boot.
    /// </summary>
    public static class SingletonRegistry
    {
        internal static readonly object Lock = new object();
        private static readonly List<Action> mResets = new List<Action>();

        internal static void Add(Action rReset)
        {
            mResets.Add(rReset);
        }

        public static void Reset()
        {
            lock (Lock)
            {
                foreach (Action rReset in mResets)
                {
                    rReset();
                }
                mResets.Clear();
            }
        }
    }

    /// <summary>
    /// Knight's dictionary type: a plain Dictionary.
    /// </summary>
    public class Dict<K, V> : Dictionary<K, V>
    {
    }
}
