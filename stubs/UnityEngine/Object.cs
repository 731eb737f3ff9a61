// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of every engine object; a destroyed object compares equal to null.</summary>
    public class Object
    {
        private static int sNextId;
        internal int mInstanceId = ++sNextId;
        internal bool mDestroyed;
        private string mName = "";

        public virtual string name
        {
            get { return mName; }
            set { mName = value; }
        }

        public int GetInstanceID() { return mInstanceId; }

        internal Object ShallowCopy()
        {
            Object rCopy = (Object)MemberwiseClone();
            rCopy.mInstanceId = ++sNextId;
            rCopy.mDestroyed = false;
            return rCopy;
        }

        private static bool IsNull(Object rObj) { return (object)rObj == null || rObj.mDestroyed; }

        public static bool operator ==(Object rA, Object rB)
        {
            bool bANull = IsNull(rA), bBNull = IsNull(rB);
            if (bANull || bBNull) return bANull && bBNull;
            return ReferenceEquals(rA, rB);
        }

        public static bool operator !=(Object rA, Object rB) { return !(rA == rB); }

        public static implicit operator bool(Object rObj) { return !IsNull(rObj); }

        public override bool Equals(object rOther)
        {
            if (rOther == null) return mDestroyed;
            return rOther is Object rObj && this == rObj;
        }

        public override int GetHashCode() { return mInstanceId; }

        public override string ToString() { return mDestroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public static Object Instantiate(Object rOriginal) { return Cloner.Clone(rOriginal, null); }
        public static Object Instantiate(Object rOriginal, Transform rParent) { return Cloner.Clone(rOriginal, rParent); }
        public static T Instantiate<T>(T rOriginal) where T : Object { return (T)Cloner.Clone(rOriginal, null); }
        public static T Instantiate<T>(T rOriginal, Transform rParent) where T : Object { return (T)Cloner.Clone(rOriginal, rParent); }

        /// <summary>Destroys at once: the object leaves its hierarchy and the scene.</summary>
        public static void Destroy(Object rObj)
        {
            // Unity only marks the object here and destroys it after the current Update loop. This
            // stub removes it and runs OnDestroy during the call, so code that reads the object
            // later in the same frame sees it as null sooner than in Unity.
            if (IsNull(rObj)) return;
            if (rObj is GameObject rGo)
            {
                rGo.DestroyTree(true);
            }
            else if (rObj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed: destroy the GameObject instead.");
            }
            else if (rObj is Component rComp)
            {
                rComp.mGameObject.mComponents.Remove(rComp);
                rComp.DestroySelf();
            }
            else
            {
                rObj.mDestroyed = true;
            }
        }

        public static void DestroyImmediate(Object rObj) { Destroy(rObj); }
        /// <summary>
        /// bAllowDestroyingAssets is ignored. Unity refuses to destroy an asset unless it is true,
        /// while this stub destroys it either way.
        /// </summary>
        public static void DestroyImmediate(Object rObj, bool bAllowDestroyingAssets) { Destroy(rObj); }
        /// <summary>
        /// Empty body. In Unity the object survives scene loads, but here the call has no effect.
        /// </summary>
        public static void DontDestroyOnLoad(Object rObj) { }
    }

    /// <summary>A node of the scene: a transform, components and an active flag.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true;
        internal readonly bool mIsAsset;
        private string mTag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string sName)
        {
            name = sName;
            mIsAsset = Engine.IsAssetMode;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            Engine.RegisterObject(this);
        }

        public GameObject(string sName, params Type[] rComponents) : this(sName)
        {
            foreach (Type rType in rComponents) AddComponent(rType);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is stored, while Unity throws when the tag is not defined in the project. A
        /// null value becomes Untagged in this stub.
        /// </summary>
        public string tag { get { return mTag; } set { mTag = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is stored, while Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform rT = mTransform; rT != null; rT = rT.mParent)
                {
                    if (!rT.mGameObject.mActiveSelf) return false;
                }
                return !mDestroyed;
            }
        }

        public bool CompareTag(string sTag) { return mTag == sTag; }

        public void SetActive(bool bActive)
        {
            if (mActiveSelf == bActive) return;
            mActiveSelf = bActive;
            if (bActive) Engine.AwakeTree(this);
            else StopTreeCoroutines();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type rType)
        {
            if (rType == typeof(Transform)) return mTransform;
            if (rType == typeof(RectTransform))
            {
                if (!(mTransform is RectTransform)) mTransform.ReplaceWith(new RectTransform());
                return mTransform;
            }
            if (rType.IsAbstract || !typeof(Component).IsAssignableFrom(rType))
            {
                Debug.LogError("AddComponent: " + rType.Name + " is not a concrete component type.");
                return null;
            }
            Component rComp = (Component)Activator.CreateInstance(rType, true);
            rComp.mGameObject = this;
            mComponents.Add(rComp);
            if (rComp is MonoBehaviour rMb)
            {
                Engine.RegisterBehaviour(rMb);
                if (activeInHierarchy) Engine.CallAwake(rMb);
            }
            return rComp;
        }

        public T GetComponent<T>()
        {
            foreach (Component rComp in mComponents)
            {
                if (!rComp.mDestroyed && rComp is T rT) return rT;
            }
            return default(T);
        }

        public Component GetComponent(Type rType)
        {
            foreach (Component rComp in mComponents)
            {
                if (!rComp.mDestroyed && rType.IsInstanceOfType(rComp)) return rComp;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> rList = new List<T>();
            foreach (Component rComp in mComponents)
            {
                if (!rComp.mDestroyed && rComp is T rT) rList.Add(rT);
            }
            return rList.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool bIncludeInactive)
        {
            T[] rAll = GetComponentsInChildren<T>(bIncludeInactive);
            return rAll.Length > 0 ? rAll[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool bIncludeInactive)
        {
            List<T> rList = new List<T>();
            CollectInChildren(rList, bIncludeInactive);
            return rList.ToArray();
        }

        private void CollectInChildren<T>(List<T> rList, bool bIncludeInactive)
        {
            if (!bIncludeInactive && !activeInHierarchy) return;
            rList.AddRange(GetComponents<T>());
            foreach (Transform rChild in mTransform.mChildren)
            {
                rChild.mGameObject.CollectInChildren(rList, bIncludeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform rT = mTransform; rT != null; rT = rT.mParent)
            {
                T rFound = rT.mGameObject.GetComponent<T>();
                if (rFound != null) return rFound;
            }
            return default(T);
        }

        private void StopTreeCoroutines()
        {
            foreach (Component rComp in mComponents)
            {
                if (rComp is MonoBehaviour rMb) Engine.StopCoroutines(rMb);
            }
            foreach (Transform rChild in mTransform.mChildren) rChild.mGameObject.StopTreeCoroutines();
        }

        internal void DestroyTree(bool bDetach)
        {
            if (mDestroyed) return;
            if (bDetach && mTransform.mParent != null) mTransform.mParent.mChildren.Remove(mTransform);
            foreach (Transform rChild in mTransform.mChildren.ToArray()) rChild.mGameObject.DestroyTree(false);
            foreach (Component rComp in mComponents.ToArray()) rComp.DestroySelf();
            mDestroyed = true;
            Engine.UnregisterObject(this);
        }

        /// <summary>Marks the tree destroyed without calling any script (Engine.Reset).</summary>
        internal void Discard()
        {
            foreach (Component rComp in mComponents) rComp.mDestroyed = true;
            mDestroyed = true;
        }
    }

    /// <summary>Base of everything attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject == null ? null : mGameObject.mTransform; } }

        public override string name
        {
            get { return mGameObject == null ? base.name : mGameObject.name; }
            set { if (mGameObject != null) mGameObject.name = value; else base.name = value; }
        }

        public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
        public bool CompareTag(string sTag) { return mGameObject.CompareTag(sTag); }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type rType) { return mGameObject.GetComponent(rType); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool bIncludeInactive) { return mGameObject.GetComponentInChildren<T>(bIncludeInactive); }
        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool bIncludeInactive) { return mGameObject.GetComponentsInChildren<T>(bIncludeInactive); }
        public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

        /// <summary>Called on a fresh copy made by Instantiate, before fields are remapped.</summary>
        internal virtual void OnCloned(Component rSource) { }

        internal virtual void DestroySelf() { mDestroyed = true; }
    }

    /// <summary>A component that can be enabled or disabled.</summary>
    public class Behaviour : Component
    {
        private bool mEnabled = true;

        /// <summary>
        /// The setter only stores the flag. Unity also calls OnEnable or OnDisable on the script
        /// when the value changes.
        /// </summary>
        public bool enabled { get { return mEnabled; } set { mEnabled = value; } }
        public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
    }

    /// <summary>Base of game scripts: magic methods Awake/Start/Update/LateUpdate/OnDestroy and coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mStarted;

        public Coroutine StartCoroutine(IEnumerator rRoutine)
        {
            if (rRoutine == null) return null;
            if (mGameObject == null || !mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, rRoutine);
        }

        public void StopCoroutine(Coroutine rRoutine) { if (rRoutine != null) rRoutine.mDone = true; }

        public void StopAllCoroutines() { Engine.StopCoroutines(this); }

        internal override void DestroySelf()
        {
            if (mDestroyed) return;
            Engine.StopCoroutines(this);
            if (mAwoken) Engine.CallMagic(this, "OnDestroy");
            base.DestroySelf();
        }
    }

    /// <summary>Deep copy of hierarchies for Object.Instantiate.</summary>
    internal static class Cloner
    {
        private static readonly MethodInfo sMemberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object rOriginal, Transform rParent)
        {
            if (rOriginal == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject rSourceGo = rOriginal as GameObject;
            if (rSourceGo == null && rOriginal is Component rSourceComp) rSourceGo = rSourceComp.mGameObject;
            if (rSourceGo == null)
            {
                // An object with no GameObject gets a member-wise copy, so its reference fields
                // are shared with the original. Unity copies such objects through serialization
                // instead.
                Object rCopy = rOriginal.ShallowCopy();
                rCopy.name = rOriginal.name + "(Clone)";
                return rCopy;
            }
            Dictionary<object, object> rMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject rRoot = CopyTree(rSourceGo, rMap);
            rRoot.name = rSourceGo.name + "(Clone)";
            foreach (KeyValuePair<object, object> rPair in rMap)
            {
                if (rPair.Value is Component rComp && !(rComp is Transform)) RemapFields(rComp, rMap);
            }
            if (rParent != null) rRoot.mTransform.SetParent(rParent, false);
            Engine.AwakeTree(rRoot);
            return (Object)rMap[rOriginal];
        }

        private static GameObject CopyTree(GameObject rSource, Dictionary<object, object> rMap)
        {
            GameObject rGo = new GameObject(rSource.name);
            if (rSource.mTransform is RectTransform) rGo.mTransform.ReplaceWith(new RectTransform());
            rGo.tag = rSource.tag;
            rGo.layer = rSource.layer;
            rGo.mActiveSelf = rSource.mActiveSelf;
            rGo.mTransform.CopyPose(rSource.mTransform);
            rMap[rSource] = rGo;
            rMap[rSource.mTransform] = rGo.mTransform;
            foreach (Component rComp in rSource.mComponents)
            {
                if (rComp is Transform || rComp.mDestroyed) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included.
                // Unity's Instantiate copies only serialized fields and leaves the others at their
                // initializer values.
                Component rCopy = (Component)rComp.ShallowCopy();
                rCopy.mGameObject = rGo;
                if (rCopy is MonoBehaviour rMb)
                {
                    rMb.mAwoken = false;
                    rMb.mStarted = false;
                    Engine.RegisterBehaviour(rMb);
                }
                rCopy.OnCloned(rComp);
                rGo.mComponents.Add(rCopy);
                rMap[rComp] = rCopy;
            }
            foreach (Transform rChild in rSource.mTransform.mChildren)
            {
                GameObject rChildCopy = CopyTree(rChild.mGameObject, rMap);
                rChildCopy.mTransform.mParent = rGo.mTransform;
                rGo.mTransform.mChildren.Add(rChildCopy.mTransform);
            }
            return rGo;
        }

        private static FieldInfo[] GetFields(Type rType)
        {
            lock (sFields)
            {
                if (sFields.TryGetValue(rType, out FieldInfo[] rCached)) return rCached;
                List<FieldInfo> rList = new List<FieldInfo>();
                for (Type rT = rType; rT != null && rT != typeof(MonoBehaviour) && rT != typeof(Behaviour)
                    && rT != typeof(Component) && rT != typeof(Object) && rT != typeof(object); rT = rT.BaseType)
                {
                    foreach (FieldInfo rField in rT.GetFields(BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!typeof(Delegate).IsAssignableFrom(rField.FieldType)) rList.Add(rField);
                    }
                }
                return sFields[rType] = rList.ToArray();
            }
        }

        private static void RemapFields(object rTarget, Dictionary<object, object> rMap)
        {
            foreach (FieldInfo rField in GetFields(rTarget.GetType()))
            {
                object rValue = rField.GetValue(rTarget);
                object rNew = CopyValue(rValue, rMap, 0);
                if (!ReferenceEquals(rValue, rNew)) rField.SetValue(rTarget, rNew);
            }
        }

        /// <summary>Objects of the copied tree map to their copies; lists, arrays and [Serializable] classes are copied.</summary>
        private static object CopyValue(object rValue, Dictionary<object, object> rMap, int nDepth)
        {
            if (rValue == null) return null;
            if (rValue is Object) return rMap.TryGetValue(rValue, out object rMapped) ? rMapped : rValue;
            Type rType = rValue.GetType();
            if (rType.IsValueType || rValue is string || rValue is Delegate || nDepth > 8) return rValue;
            if (rValue is Array rArray)
            {
                if (rArray.Rank != 1) return rArray.Clone();
                Array rNewArray = Array.CreateInstance(rType.GetElementType(), rArray.Length);
                for (int nIndex = 0; nIndex < rArray.Length; nIndex++)
                {
                    rNewArray.SetValue(CopyValue(rArray.GetValue(nIndex), rMap, nDepth + 1), nIndex);
                }
                return rNewArray;
            }
            if (IsList(rType) && rType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null) != null)
            {
                IList rNewList = (IList)Activator.CreateInstance(rType, true);
                foreach (object rItem in (IList)rValue) rNewList.Add(CopyValue(rItem, rMap, nDepth + 1));
                return rNewList;
            }
            if ((rType.Attributes & TypeAttributes.Serializable) != 0 && !rType.IsArray
                && (rType.Namespace == null || !rType.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                object rCopy = sMemberwiseClone.Invoke(rValue, null);
                foreach (FieldInfo rField in GetFields(rType))
                {
                    rField.SetValue(rCopy, CopyValue(rField.GetValue(rCopy), rMap, nDepth + 1));
                }
                return rCopy;
            }
            return rValue;
        }

        private static bool IsList(Type rType)
        {
            for (Type rT = rType; rT != null; rT = rT.BaseType)
            {
                if (rT.IsGenericType && rT.GetGenericTypeDefinition() == typeof(List<>)) return true;
            }
            return false;
        }
    }
}
