/*
 * Opens the popup view by name. In the open callback it broadcasts the texts and actions that
 * MessageBoxController stores.
 */
using System;

using Game.Core;
using Knight.Core;
using Knight.Framework;

using UnityEngine;

namespace Game
{
    public class MessageBoxManager : TSingleton<MessageBoxManager>
    {
        private MessageBoxManager() { }
       
        public void Open(string rTitle, string rTips, string rConfirmName, string rCancelName, Action rConfirmAction = null, Action rCancelAction = null)
        {
            FrameManager.Instance.OpenPopupUI("KNMessageBox", (rView) =>
            {
                TSingleton<EventManager>.Instance.Distribute(EventType.OnMessageTipsHandler, rTitle, rTips, rConfirmName, rCancelName, rConfirmAction, rCancelAction);
            });
        }

        public void Open(string rTips, Action rConfirmAction = null, Action rCancelAction = null)
        {
            // Short form that uses a fixed default title and fixed button labels.
            Open("提示", rTips, "确认", "取消", rConfirmAction, rCancelAction);
        }
    }
}
