/*
 * Shows a popup that lists the awards passed in by the open-awards event. OnInitialize gives the
 * view model an empty observable list. The event handler reads each argument as an
 * AwardConfigItem, turns it into a row with an icon and a name, and appends that row. The list is
 * refreshed once at the end, and the confirm button closes the view by its GUID.
 */
using System;
using System.Threading.Tasks;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.Game;
using Knight.Framework.Sound;
using UnityEngine;
using UnityEngine.UI;
using DataBindingAttribute = UnityEngine.UI.DataBindingAttribute;
using Object = UnityEngine.Object;
using ViewController = Game.Core.ViewController;

namespace Game
{
    internal class AwardBoxController : ViewController
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        [GameBinding("AwardBox")]
        public AwardBoxViewModel AwardBox;
        
        [GameBinding("AwardItem")]
        public CurAward AwardItem;
        
        #region DataBinding
        
        [DataBinding]
        protected void OnBtnConfirm_Clicked(EventArg rEventArg)
        {
            FrameManager.Instance.CloseView(GUID);
        }

        #endregion

        protected override async Task OnInitialize()
        {
            await base.OnInitialize();
            
            // The list must exist before the open-awards event arrives, because the handler only
            // appends to it and never creates it.
            AwardBox.CurGainAwards = new ObservableList<CurAward>();
            
        }

        protected override void OnUpdate()
        {

        }
        
        #region GameEvent
        
        [Event(GameEvent.kEventOpenAwardsBox)]
        private void OpenAwardBoxView(EventArg eventArg)
        {
            for (int i = 0; i < eventArg.Args.Count; i++)
            {
                AwardConfigItem awardConfig = eventArg.Get<AwardConfigItem>(i);
                // ID 1 is handled as coins. The row's name is the localized coin format filled
                // with Count, so Count 50 puts 50 into that template, and a fixed icon is used.
                if (awardConfig.ID == 1)
                {
                    string award = string.Format(
                        TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.ShowCoinCount),
                        awardConfig.Count);
                    AwardBox.CurGainAwards.Add(new CurAward()
                    {
                        CurAwardImg = "icon_yinzhang",
                        CurAwardName = award,
                    });
                }
                else
                {
                    // Any other ID is looked up in the item table for its icon and name. Count is
                    // not shown for these rows.
                    RofItemRow rofItemRow = TSingleton<RofManager>.Instance.RofItemTable.GetDataByID(awardConfig.ID);
                    AwardBox.CurGainAwards.Add(new CurAward()
                    {
                        CurAwardImg = rofItemRow.Icon,
                        CurAwardName = rofItemRow.Name,
                    });
                }
            }
            // Refresh is called once after every row has been added, not after each Add.
            AwardBox.CurGainAwards.Refresh();
        }
    

        #endregion
        
    }
}
