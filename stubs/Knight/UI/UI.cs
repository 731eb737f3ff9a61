// Replacement for the Knight framework: its UI part (data-binding attribute, UI root, toasts).
using System;
using Knight.Core;

namespace UnityEngine.UI
{
    /// <summary>
    /// Marks view-model members and controller methods that views bind to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field)]
    public class DataBindingAttribute : Attribute
    {
    }

    /// <summary>
    /// The UI root object with its "Globals" rect and the UI camera.
    /// </summary>
    public class UIRoot : TSingleton<UIRoot>
    {
        public GameObject GlobalsRoot;
        public Camera UICamera;

        private UIRoot()
        {
        }

        public void Initialize()
        {
            GameObject rRoot = new GameObject("UIRoot");
            GlobalsRoot = new GameObject("Globals");
            GlobalsRoot.AddComponent<RectTransform>();
            GlobalsRoot.transform.SetParent(rRoot.transform, false);
            GameObject rCameraGo = new GameObject("UICamera");
            rCameraGo.transform.SetParent(rRoot.transform, false);
            UICamera = rCameraGo.AddComponent<Camera>();
        }
    }

    /// <summary>
    /// Short messages shown to the player, one line each.
    /// </summary>
    public class Toast : TSingleton<Toast>
    {
        private Toast()
        {
        }

        public void Show(string rText, float fTime)
        {
            Console.WriteLine("[Toast] " + rText);
        }
    }
}
