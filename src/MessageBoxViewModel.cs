/*
 * Bindable texts of the message box: title, body and the two button labels. MessageBoxController
 * writes them from the event arguments. Each setter stores the value and calls PropChanged with
 * the property's name so bound labels refresh, which means that string must match the property
 * name.
 */
using Game.Core;

using UI = UnityEngine.UI;

/// <summary>
/// @file     Script/Game/UI/MessageBoxViewModel.cs
/// @brief    UI绑定数据(带有[UI.DataBinding]的属性可以绑定UI,格式参考范例)
/// @date     2012-05-09 14:15:08
/// </summary>
namespace Game 
{
    [UI.DataBinding]
	public class MessageBoxViewModel : ViewModel
    {
        public MessageBoxViewModel() { }
        #region 数据绑定属性

        private string mMessageTips;
        private string mMessageTitle;
        private string mConfirmName;
        private string mCancelName;

        //提示
        [UI.DataBinding]
        public string MessageTips
        {
            get { return mMessageTips; }
            set
            {
                mMessageTips = value;
                PropChanged("MessageTips");
            }
        }

        [UI.DataBinding]
        public string MessageTitle
        {
            get { return mMessageTitle; }
            set
            {
                mMessageTitle = value;
                PropChanged("MessageTitle");
            }
        }
        /// <summary>
        /// Label for the confirm button. The short Open overload supplies a fixed default.
        /// </summary>
        [UI.DataBinding]
        public string ConfirmName
        {
            get { return mConfirmName; }
            set
            {
                mConfirmName = value;
                PropChanged("ConfirmName");
            }
        }
        /// <summary>
        /// Label for the cancel button. The close button also runs the cancel action.
        /// </summary>
        [UI.DataBinding]
        public string CancelName
        {
            get { return mCancelName; }
            set
            {
                mCancelName = value;
                PropChanged("CancelName");
            }
        }
        #endregion
    }
}
