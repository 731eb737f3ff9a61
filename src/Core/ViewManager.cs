using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.AssetBundles;
using Knight.Framework.TypeResolve;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Core
{
    /// <summary>
    /// Opens views from the view bundle under the UI root, binds their controllers, and updates
    /// and closes them.
    /// </summary>
    public class ViewManager : TSingleton<ViewManager>
    {
        private const string ViewsABPath = "game/ui/views.ab";
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private List<View> mOpenViews = new List<View>();
        private Dictionary<string, View> mCachedViews = new Dictionary<string, View>();
        private int mViewCount;

        private ViewManager() { }

        /// <summary>
        /// The open views in open order.
        /// </summary>
        public List<View> OpenViews
        {
            get { return mOpenViews; }
        }

        public void Initialize()
        {
            mOpenViews.Clear();
            mCachedViews.Clear();
        }

        /// <summary>
        /// Loads the view prefab (at least one frame later), creates or reuses the view, subscribes
        /// its [Event] methods and awaits its OnInitialize. Null when the view cannot be made.
        /// </summary>
        public async Task<View> OpenAsync(string rViewName, View.State eState)
        {
            ABLoaderRequest rRequest = await ABLoader.Instance.LoadAsset(ViewsABPath, rViewName, ABPlatform.Instance.IsSumilateMode_GUI());
            // The cache is looked at after the load, so a view closed meanwhile is reused.
            View rView;
            if (mCachedViews.TryGetValue(rViewName, out rView) && rView != null)
            {
                mCachedViews.Remove(rViewName);
                rView.gameObject.SetActive(true);
            }
            else
            {
                GameObject rPrefab = rRequest != null ? rRequest.Asset as GameObject : null;
                rView = rPrefab != null ? CreateView(rViewName, rPrefab) : null;
                if (rView == null)
                {
                    Debug.LogErrorFormat("Cannot open view {0}.", rViewName);
                    return null;
                }
            }
            rView.ViewState = eState;
            mOpenViews.Add(rView);
            for (int i = 0; i < rView.EventHandlers.Count; i++)
            {
                TSingleton<EventManager>.Instance.Binding(rView.EventHandlers[i].Key, rView.EventHandlers[i].Value);
            }
            await rView.Controller.Initialize();
            // OnUpdate starts once OnInitialize is done, unless the view was closed meanwhile.
            rView.IsOpened = mOpenViews.Contains(rView);
            return rView;
        }

        /// <summary>
        /// Unsubscribes the view's events; a back-cache view is hidden and kept, any other is
        /// destroyed.
        /// </summary>
        public void CloseView(string rGUID)
        {
            View rView = mOpenViews.Find(rItem => rItem.GUID == rGUID);
            if (rView == null)
            {
                return;
            }
            mOpenViews.Remove(rView);
            rView.IsOpened = false;
            for (int i = 0; i < rView.EventHandlers.Count; i++)
            {
                TSingleton<EventManager>.Instance.Unbinding(rView.EventHandlers[i].Key, rView.EventHandlers[i].Value);
            }
            if (rView.IsBackCache)
            {
                rView.gameObject.SetActive(false);
                View rOld;
                if (mCachedViews.TryGetValue(rView.ViewName, out rOld) && rOld != null && rOld != rView)
                {
                    UtilTool.SafeDestroy(rOld.gameObject);
                }
                mCachedViews[rView.ViewName] = rView;
            }
            else
            {
                UtilTool.SafeDestroy(rView.gameObject);
            }
        }

        public void Update()
        {
            // Over a copy: a controller may open or close views in its OnUpdate.
            List<View> rViews = new List<View>(mOpenViews);
            for (int i = 0; i < rViews.Count; i++)
            {
                if (rViews[i].IsOpened)
                {
                    rViews[i].Controller.Update();
                }
            }
        }

        private View CreateView(string rViewName, GameObject rPrefab)
        {
            // The copy is made inactive so no Awake runs before the fields are bound; activating it
            // at the end runs each Awake once.
            bool bActive = rPrefab.activeSelf;
            rPrefab.SetActive(false);
            GameObject rViewGo = UnityEngine.Object.Instantiate(rPrefab, UIRoot.Instance.GlobalsRoot.transform);
            rPrefab.SetActive(bActive);
            rViewGo.name = rViewName;

            View rView = rViewGo.GetComponent<View>();
            ViewController rController = rView != null ? TSingleton<TypeResolveManager>.Instance.Instantiate(rView.ControllerName) as ViewController : null;
            if (rController == null)
            {
                Debug.LogErrorFormat("View {0} has no View component or no controller {1}.", rViewName, rView != null ? rView.ControllerName : "");
                UtilTool.SafeDestroy(rViewGo);
                return null;
            }
            rView.ViewName = rViewName;
            rView.GUID = rViewName + "_" + (++mViewCount);
            rView.Controller = rController;
            rView.EventHandlers = new List<KeyValuePair<ulong, Action<EventArg>>>();
            rController.View = rView;
            BindController(rView, rController);
            BindGameMBs(rViewGo);
            rViewGo.SetActive(true);
            return rView;
        }

        /// <summary>
        /// [GameBinding] fields get a new view model or the component on the named child;
        /// [Event] methods are collected for subscribing while the view is open.
        /// </summary>
        private void BindController(View rView, ViewController rController)
        {
            for (Type rType = rController.GetType(); rType != typeof(ViewController); rType = rType.BaseType)
            {
                FieldInfo[] rFields = rType.GetFields(InstanceFlags);
                for (int i = 0; i < rFields.Length; i++)
                {
                    GameBindingAttribute rAttr = rFields[i].GetCustomAttribute<GameBindingAttribute>();
                    if (rAttr == null)
                    {
                        continue;
                    }
                    if (typeof(ViewModel).IsAssignableFrom(rFields[i].FieldType))
                    {
                        ViewModel rModel = (ViewModel)Activator.CreateInstance(rFields[i].FieldType, true);
                        rModel.PropertyChanged += (rPropName) => rView.OnModelChanged(rModel, rPropName);
                        rFields[i].SetValue(rController, rModel);
                    }
                    else
                    {
                        BindComponent(rFields[i], rAttr.Name, rController, rView.transform);
                    }
                }
                MethodInfo[] rMethods = rType.GetMethods(InstanceFlags);
                for (int i = 0; i < rMethods.Length; i++)
                {
                    foreach (EventAttribute rEvent in rMethods[i].GetCustomAttributes<EventAttribute>(false))
                    {
                        Action<EventArg> rHandler = (Action<EventArg>)Delegate.CreateDelegate(typeof(Action<EventArg>), rController, rMethods[i]);
                        rView.EventHandlers.Add(new KeyValuePair<ulong, Action<EventArg>>(rEvent.ID, rHandler));
                    }
                }
            }
        }

        /// <summary>
        /// Binds the [GameBinding] fields of every TGameMB in the view, which is still inactive:
        /// their Awake runs when the view is activated, after this.
        /// </summary>
        private void BindGameMBs(GameObject rViewGo)
        {
            MonoBehaviour[] rBehaviours = rViewGo.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = 0; i < rBehaviours.Length; i++)
            {
                if (!IsGameMB(rBehaviours[i].GetType()))
                {
                    continue;
                }
                for (Type rType = rBehaviours[i].GetType(); rType != typeof(MonoBehaviour); rType = rType.BaseType)
                {
                    FieldInfo[] rFields = rType.GetFields(InstanceFlags);
                    for (int j = 0; j < rFields.Length; j++)
                    {
                        GameBindingAttribute rAttr = rFields[j].GetCustomAttribute<GameBindingAttribute>();
                        if (rAttr != null)
                        {
                            BindComponent(rFields[j], rAttr.Name, rBehaviours[i], rViewGo.transform);
                        }
                    }
                }
            }
        }

        private static bool IsGameMB(Type rType)
        {
            for (; rType != null; rType = rType.BaseType)
            {
                if (rType.IsGenericType && rType.GetGenericTypeDefinition() == typeof(TGameMB<>))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the field to the named child (deep search) or its component of the field's type;
        /// the field keeps its value when there is none.
        /// </summary>
        private void BindComponent(FieldInfo rField, string rChildName, object rTarget, Transform rRoot)
        {
            Transform rChild = UtilTool.FindTransform(rRoot, rChildName);
            if (rChild == null)
            {
                return;
            }
            if (rField.FieldType == typeof(GameObject))
            {
                rField.SetValue(rTarget, rChild.gameObject);
            }
            else if (typeof(Component).IsAssignableFrom(rField.FieldType))
            {
                Component rComponent = rChild.gameObject.GetComponent(rField.FieldType);
                if (rComponent != null)
                {
                    rField.SetValue(rTarget, rComponent);
                }
            }
        }
    }
}
