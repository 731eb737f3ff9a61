using System;
using Game.Core;
using Knight.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// Opens and closes popups for the game code, and holds the UI rect the name tags are placed
    /// in.
    /// </summary>
    public class FrameManager : TSingleton<FrameManager>
    {
        private RectTransform mPlayerNamesRootTrans;

        private FrameManager() { }

        /// <summary>
        /// A RectTransform "PlayerNames" under the UI root, made on first use.
        /// </summary>
        public RectTransform PlayerNamesRootTrans
        {
            get
            {
                if (mPlayerNamesRootTrans == null)
                {
                    GameObject rGo = UtilTool.CreateGameObject("PlayerNames", UIRoot.Instance.GlobalsRoot);
                    mPlayerNamesRootTrans = rGo.AddComponent<RectTransform>();
                }
                return mPlayerNamesRootTrans;
            }
        }

        /// <summary>
        /// Opens the view as a popup; rOnOpened runs once its controller listens (events subscribed
        /// and OnInitialize done).
        /// </summary>
        public async void OpenPopupUI(string rViewName, Action<View> rOnOpened = null)
        {
            try
            {
                View rView = await TSingleton<ViewManager>.Instance.OpenAsync(rViewName, View.State.Popup);
                if (rView != null && rOnOpened != null)
                {
                    rOnOpened(rView);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void CloseView(string rGUID)
        {
            TSingleton<ViewManager>.Instance.CloseView(rGUID);
        }
    }
}
