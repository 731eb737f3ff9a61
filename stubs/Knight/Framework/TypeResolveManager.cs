// Replacement for the Knight framework: finds types by full or short name in the game and framework assemblies.
using System;
using System.Collections.Generic;
using System.Reflection;
using Knight.Core;
using UnityEngine;

namespace Knight.Framework.TypeResolve
{
    /// <summary>
    /// Resolves type names over the added assemblies, then this (Stubs) assembly, then a loaded "Game" assembly.
    /// </summary>
    public class TypeResolveManager : TSingleton<TypeResolveManager>
    {
        private readonly List<Assembly> mAssemblies = new List<Assembly>();
        private readonly Dictionary<string, Type> mCache = new Dictionary<string, Type>();

        private TypeResolveManager()
        {
        }

        public void Initialize()
        {
            mAssemblies.Clear();
            mCache.Clear();
        }

        public void AddAssembly(string rName)
        {
            Assembly rAssembly = FindLoaded(rName);
            if (rAssembly == null)
            {
                try
                {
                    rAssembly = Assembly.Load(rName);
                }
                catch (Exception rException)
                {
                    Debug.LogError("Cannot load assembly " + rName + ": " + rException.Message);
                    return;
                }
            }
            if (!mAssemblies.Contains(rAssembly))
            {
                mAssemblies.Add(rAssembly);
                mCache.Clear();
            }
        }

        private static Assembly FindLoaded(string rName)
        {
            foreach (Assembly rAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (rAssembly.GetName().Name == rName)
                {
                    return rAssembly;
                }
            }
            return null;
        }

        /// <summary>
        /// The type with this full name, else the first one with this short name; null when none.
        /// </summary>
        public Type GetType(string rTypeName)
        {
            if (string.IsNullOrEmpty(rTypeName))
            {
                return null;
            }
            Type rType;
            lock (mCache)
            {
                if (mCache.TryGetValue(rTypeName, out rType))
                {
                    return rType;
                }
            }
            List<Assembly> rSearch = new List<Assembly>(mAssemblies);
            rSearch.Add(typeof(TypeResolveManager).Assembly);
            Assembly rGame = FindLoaded("Game");
            if (rGame != null)
            {
                rSearch.Add(rGame);
            }
            foreach (Assembly rAssembly in rSearch)
            {
                rType = rAssembly.GetType(rTypeName);
                if (rType != null)
                {
                    break;
                }
            }
            for (int i = 0; rType == null && i < rSearch.Count; i++)
            {
                foreach (Type rCandidate in rSearch[i].GetTypes())
                {
                    if (rCandidate.Name == rTypeName)
                    {
                        rType = rCandidate;
                        break;
                    }
                }
            }
            if (rType != null)
            {
                lock (mCache)
                {
                    mCache[rTypeName] = rType;
                }
            }
            return rType;
        }

        /// <summary>
        /// A new instance of the named type through the constructor (public or not) matching the arguments.
        /// </summary>
        public object Instantiate(string rTypeName, params object[] rArgs)
        {
            Type rType = GetType(rTypeName);
            if (rType == null)
            {
                Debug.LogError("Cannot resolve type " + rTypeName);
                return null;
            }
            return ReflectionAssist.Construct(rType, rArgs);
        }

        public T Instantiate<T>(string rTypeName) where T : class
        {
            return Instantiate(rTypeName) as T;
        }
    }
}
