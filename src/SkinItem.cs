/*
 * List-cell view model for one item in the picker. Each bound property stores its value and calls
 * PropChanged with its own name, while ResName and SkinID are plain properties the controller
 * reads for copying and matching.
 */
using Game.Core;
using Knight.Framework;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// 皮肤列表单元格ItemVM类
    /// </summary>
    [DataBinding]
    public class SkinItem : ViewModel
    {
        private string mSkinName;
        private string mSkinPhotoName;
        private string mSkinDetail;
        private bool mIsLocked;
        private bool mIsChosen;
        private bool mIsSelected;

        /// <summary>
        /// Copied from the item row and passed on to CurSkinItem; it has no binding.
        /// </summary>
        public string ResName { get; set; }
        /// <summary>
        /// Item table ID. The controller matches bag items, purchases and chosen IDs against it.
        /// </summary>
        public int SkinID { get; set; }

        /// <summary>
        /// RefreshSkinList leaves this true only on the entry at the selected index.
        /// </summary>
        [DataBinding]
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                PropChanged("IsSelected");
            }
        }

        /// <summary>
        /// True when this ID equals the account's chosen ID for the tab.
        /// </summary>
        [DataBinding]
        public bool IsChosen
        {
            get { return mIsChosen; }
            set
            {
                mIsChosen = value;
                PropChanged("IsChosen");
            }
        }

        /// <summary>
        /// True unless the bag holds an item with this ID; a coin purchase clears it.
        /// </summary>
        [DataBinding]
        public bool IsLocked
        {
            get { return mIsLocked; }
            set
            {
                mIsLocked = value;
                PropChanged("IsLocked");
            }
        }

        [DataBinding]
        public string SkinPhotoName
        {
            get { return mSkinPhotoName; }
            set
            {
                mSkinPhotoName = value;
                PropChanged("SkinPhotoName");
            }
        }

        [DataBinding]
        public string SkinName
        {
            get { return mSkinName; }
            set
            {
                mSkinName = value;
                PropChanged("SkinName");
            }
        }

        [DataBinding]
        public string SkinDetail
        {
            get { return mSkinDetail; }
            set
            {
                mSkinDetail = value;
                PropChanged("SkinDetail");
            }
        }

        [DataBinding]
        protected void OnBtnSelect_Clicked(EventArg rEventArg)
        {
        }
    }
}
