/*
 * Holds the bindable state of the sign-in panel. Each setter stores the value and then calls
 * PropChanged with a name string, and that string must match the property name exactly for the
 * change to reach its binding.
 */
using Game.Core;
using Knight.Core;
using UnityEngine.UI;

namespace Game
{
    [DataBinding]
    public class SignInViewModel : ViewModel
    {
        /// <summary>
        /// RefreshPanel replaces this list as a whole, so a single assignment signals the new set
        /// of cells.
        /// </summary>
        private ObservableList<SignInItem> mItems;

        [DataBinding]
        public ObservableList<SignInItem> Items
        {
            get { return mItems; }
            set
            {
                mItems = value;
                PropChanged("Items");
            }
        }

        private string mAward7ItemIcon;

        [DataBinding]
        public string Award7ItemIcon
        {
            get { return mAward7ItemIcon; }
            set
            {
                mAward7ItemIcon = value;
                PropChanged("Award7ItemIcon");
            }
        }

        private string mAward7ItemDesc;

        [DataBinding]
        public string Award7ItemDesc
        {
            get { return mAward7ItemDesc; }
            set
            {
                mAward7ItemDesc = value;
                PropChanged("Award7ItemDesc");
            }
        }

        private bool mIs7Received;

        /// <summary>
        /// The notified name uses the property's spelling, Is7Reveived, which differs from the
        /// field's spelling. Renaming the property means renaming this string and the controller's
        /// assignment with it.
        /// </summary>
        [DataBinding]
        public bool Is7Reveived
        {
            get { return mIs7Received; }
            set
            {
                mIs7Received = value;
                PropChanged("Is7Reveived");
            }
        }

        private string mBtnReceiveSprite;


        /// <summary>
        /// Holds a localized text chosen by the controller, 34 when a claim is possible and 35
        /// otherwise, not a sprite reference.
        /// </summary>
        [DataBinding]
        public string BtnReceiveSprite
        {
            get { return mBtnReceiveSprite; }
            set
            {
                mBtnReceiveSprite = value;
                PropChanged("BtnReceiveSprite");
            }
        }

        private string mAward7ItemName;
        [DataBinding]
        public string Award7ItemName
        {
            get { return mAward7ItemName; }
            set
            {
                mAward7ItemName = value;
                PropChanged("Award7ItemName");
            }
        }
        
        private bool mIsCurDayReceived;
        /// <summary>
        /// The controller sets this to whether a claim can be made now, not whether today has
        /// already been claimed.
        /// </summary>
        [DataBinding]
        public bool IsCurDayReceived
        {
            get { return mIsCurDayReceived; }
            set
            {
                mIsCurDayReceived = value;
                PropChanged("IsCurDayReceived");
            }
        }

        private string  mAward7TitleName;
        /// <summary>
        /// Holds localized text 31 filled with the seventh day's absolute number.
        /// </summary>
        [DataBinding]
        public string Award7TitleName
        {
            get { return mAward7TitleName; }
            set
            {
                mAward7TitleName = value;
                PropChanged("Award7TitleName");
            }
        }

    }
}
