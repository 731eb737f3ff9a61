/*
 * Holds the bindable state of the picker screen. Each setter stores its value and then calls
 * PropChanged with the property's name.
 */
using Game.Core;
using Knight.Core;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// 皮肤主界面VM
    /// </summary>
    [DataBinding]
    public class SkinViewModel : ViewModel
    {
        private ObservableList<SkinItem> mSkinItems;
        private string mChosenImgName;
        private bool mIsLockImgActive;

        /// <summary>
        /// Localized label of the action button that the controller sets, such as text 3 for an
        /// item already chosen or text 4 for one not yet chosen.
        /// </summary>
        [DataBinding]
        public string ChoseBtnText
        {
            get { return mChoseBtnText; }
            set
            {
                mChoseBtnText = value;
                PropChanged("ChoseBtnText");
            }
        }

        private string mChoseBtnText;

        /// <summary>
        /// Set from the current item's lock flag, and cleared after a purchase.
        /// </summary>
        [DataBinding]
        public bool IsLockImgActive
        {
            get { return mIsLockImgActive; }
            set
            {
                mIsLockImgActive = value;
                PropChanged("IsLockImgActive");
            }
        }

        /// <summary>
        /// 列表Vm
        /// </summary>
        [DataBinding]
        public ObservableList<SkinItem> SkinItems
        {
            get { return mSkinItems; }
            set
            {
                mSkinItems = value;
                PropChanged("SkinItems");
            }
        }

        /// <summary>
        /// Image图片名称标记
        /// </summary>
        [DataBinding]
        public string ChosenImgName
        {
            get { return mChosenImgName; }
            set
            {
                mChosenImgName = value;
                PropChanged("ChosenImgName");
            }
        }
    }
}
