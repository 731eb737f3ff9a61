/*
 * Bindable data for the award popup. AwardConfigItem is the plain input read from event arguments,
 * CurAward is one displayed row, and AwardBoxViewModel exposes the list of rows. Each setter
 * stores its value and raises PropChanged with the property's own name.
 */
using Knight.Core;
using UnityEngine.UI;
using DataBindingAttribute = UnityEngine.UI.DataBindingAttribute;
using ViewModel = Game.Core.ViewModel;

namespace Game
{
    /// <summary>
    /// Plain data that raises no notifications. ID 1 means coins and any other ID is an item-table
    /// row; Count is shown only for coins.
    /// </summary>
    public class AwardConfigItem
    {
        public int ID;
        public int Count;
    }
    
    /// <summary>
    /// 获得奖励道具属性
    /// </summary>
    [DataBinding]
    public class CurAward : ViewModel
    {
        private string mCurAwardImg;
        private string mCurAwardName;
        
        [DataBinding]
        public string CurAwardName
        {
            get { return mCurAwardName; }
            set
            {
                mCurAwardName = value;
                this.PropChanged("CurAwardName");
            }
        }
        
        [DataBinding]
        public string CurAwardImg
        {
            get { return mCurAwardImg; }
            set
            {
                mCurAwardImg = value;
                this.PropChanged("CurAwardImg");
            }
        }
    }

    [DataBinding]
    internal class AwardBoxViewModel : ViewModel
    {
        
        /// <summary>
        /// 已获道具
        /// </summary>
        private ObservableList<CurAward> mCurGainAwards;

        [DataBinding]
        public ObservableList<CurAward> CurGainAwards
        {
            get { return mCurGainAwards; }
            set
            {
                // Assigning a new list notifies bindings. Adds to the existing list are announced
                // by the Refresh call in the controller instead.
                mCurGainAwards = value;
                this.PropChanged("CurGainAwards");
            }
        }
    }
}
