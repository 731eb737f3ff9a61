/*
 * Fills in and runs the generic confirm/cancel popup. After MessageBoxManager opens the view, it
 * raises OnMessageTipsHandler. This handler reads the six arguments by position into the view
 * model and the two callbacks. Each button then runs its callback and closes the view.
 */
using System;
using Game.Core;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.Game;
using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;

namespace Game
{
    public class MessageBoxController : ViewController
    {
        #region 类级变量
        [GameBinding("MessageInfo")]
        public MessageBoxViewModel MessageInfo;
        //ConfirmBtn 执行
        private Action mConfirmHandler;
        //CancelBtn 执行
        private Action mCancelHandler;
        #endregion

        #region 消息事件
        /// <summary>
        /// Argument order must match the Distribute call: title, tips, confirm label, cancel label,
        /// confirm action, cancel action. Either action may be null.
        /// </summary>
        [Event(EventType.OnMessageTipsHandler)]
        private void OnMessageTipsHandler(EventArg rEventArg)
        {
            //赋值到Tips
            MessageInfo.MessageTitle = rEventArg.Get<string>(0);
            MessageInfo.MessageTips = rEventArg.Get<string>(1);
            MessageInfo.ConfirmName = rEventArg.Get<string>(2);
            MessageInfo.CancelName = rEventArg.Get<string>(3);
            //赋值到Action
            mConfirmHandler = rEventArg.Get<Action>(4);
            mCancelHandler = rEventArg.Get<Action>(5);
        }
        #endregion 消息事件
        #region 私有方法

        [UI.DataBinding]
        private void OnBtnConfirm_Clicked(EventArg rEventArg)
        {
            UtilTool.SafeExecute(mConfirmHandler);
            TSingleton<ViewManager>.Instance.CloseView(GUID);
        }

        [UI.DataBinding]
        private void OnBtnCancel_Clicked(EventArg rEventArg)
        {
            UtilTool.SafeExecute(mCancelHandler);
            TSingleton<ViewManager>.Instance.CloseView(GUID);
        }

        /// <summary>
        /// The close button counts as a cancel and runs the same handler.
        /// </summary>
        [UI.DataBinding]
        private void OnBtnClose_Clicked(EventArg rEventArg)
        {
            UtilTool.SafeExecute(mCancelHandler);
            TSingleton<ViewManager>.Instance.CloseView(GUID);
        }

        #endregion
    }
}
