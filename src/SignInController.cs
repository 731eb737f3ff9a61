/*
 * Runs a seven-day sign-in calendar that repeats. RefreshPanel works out which week to show from
 * the saved claim count, loads that week's sign-in rows into mCurSignInItems, shows the first six
 * as SignInItem cells and shows the seventh in separate SignIn fields. The claim handler pays the
 * reward at position claim count modulo 7 in that list, then advances and saves the count and the
 * timestamp, broadcasts refresh events and rebuilds the panel. RefreshPanel has to run in
 * OnInitialize before any claim, because the claim handler indexes the list that RefreshPanel
 * fills.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Core;
using Knight.Core;
using Knight.Core.WindJson;
using Knight.Framework;
using Knight.Framework.Game;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class SignInController : ViewController
    {
        [GameBinding("SignIn")]
        public SignInViewModel SignIn;
        /// <summary>
        /// Holds the seven sign-in rows of the week on screen, in day order. RefreshPanel replaces
        /// it, so it must be rebuilt whenever the claim count changes.
        /// </summary>
        private List<RofSignInRow> mCurSignInItems;

        protected override async Task OnInitialize()
        {
            await base.OnInitialize();

            RefreshPanel();
        }

        [DataBinding]
        void OnBtnClose_Clicked(EventArg rEventArg)
        {
            FrameManager.Instance.CloseView(GUID);
        }

        [DataBinding]
        void OnBtnReceived_Clicked(EventArg rEventArg)
        {
            // CheckCanReceiveToday returns true when a full day has passed since the last claim;
            // false means the player already claimed today.
            if (!CheckCanReceiveToday())
            {
                return;
            }

            // Gives the zero-based position of the next day in the current window. Example: 9
            // claims gives index 2, which is row ID 10 in the window 8..14.
            int nWhichDayToReceive = Account.Instance.GameSignIn.Value.CurReceivedDay % 7;
            AwardConfigItem rAwardItem =
                JsonParser.Parse(mCurSignInItems[nWhichDayToReceive].AwardConfigItem)
                    .ToObject<AwardConfigItem>();

            // The count and the timestamp are saved before the payout, so the next
            // CheckCanReceiveToday call already sees this claim.
            Account.Instance.GameSignIn.Value.CurReceivedDay += 1;
            Account.Instance.GameSignIn.Value.DateTime = DateTime.Now.Ticks;
            Account.Instance.GameSignIn.Save();

            // Award ID 1 is added to the actor's coin count; any other ID goes into the bag.
            if (rAwardItem.ID == 1)
            {
                Account.Instance.GameActor.Value.CoinCount += rAwardItem.Count;
                Account.Instance.GameActor.Save();
            }
            else
            {
                Account.Instance.AddBagItem(rAwardItem.ID, rAwardItem.Count);
            }

            EventManager.Instance.Distribute((int)EEvent.Refresh_Accout);
            EventManager.Instance.Distribute((int)EEvent.UI_Refresh_Actor);
            
            // Rebuilt after the count changes, so the claimed day is marked as received and the
            // button label switches.
            RefreshPanel();

            FrameManager.Instance.OpenPopupUI("KNAwardMassageBox", rView =>
            {
                EventManager.Instance.Distribute((int)EEvent.MessageBox_ShowAwardItem, rAwardItem);
            });
        }

        private void RefreshPanel()
        {
            int nCurReceivedDay = Account.Instance.GameSignIn.Value.CurReceivedDay;
            // Number of whole weeks already claimed. Example: 9 claims gives 1, so the window
            // starts at day 8.
            int nTotalWeeks = nCurReceivedDay / 7;

            //如果不为0则说明还没到这周的结尾
            //人为的不将这周总的周数加1
            if (nCurReceivedDay % 7 == 0 && !CheckCanReceiveToday())
            {
                // Example: after 7 claims, with the last one less than 24 hours ago, this gives 0
                // weeks and days 1..7 stay on screen. Once a claim is allowed again, the window
                // moves to days 8..14.
                nTotalWeeks -= 1;
            }

            // Sign-in row IDs are absolute day numbers, so week w covers IDs w*7+1 through w*7+7.
            int nBeginNum = nTotalWeeks * 7 + 1;
            int nEndNum = nBeginNum + 6;

            mCurSignInItems = new List<RofSignInRow>();
            for (int i = nBeginNum; i <= nEndNum; i++)
            {
                RofSignInRow rRow = RofManager.Instance.RofSignInTable.GetDataByID(i);
                mCurSignInItems.Add(rRow);
            }


            ObservableList<SignInItem> rSignInItems = new ObservableList<SignInItem>();
            // Count - 1 stops before the seventh row, which is shown through the Award7 fields
            // below.
            for (int i = 0; i < mCurSignInItems.Count - 1; i++)
            {
                AwardConfigItem rAward = JsonParser.Parse(mCurSignInItems[i].AwardConfigItem)
                    .ToObject<AwardConfigItem>();
                RofItemRow rItem = RofManager.Instance.RofItemTable.GetDataByID(rAward.ID);

                //金币替代月饼
                if (rAward.ID == 1)
                {
                    // Coin rewards use a fixed icon and localized text 1 instead of the item
                    // table. DayBg fills localized text 31 with the absolute day number. Example:
                    // week 1 with i = 2 gives day 10.
                    SignInItem rSignInItem = new SignInItem()
                    {
                        DayBg = string.Format(LocalizationManager.Instance.GetMultiLanguage(31), nTotalWeeks * 7 + i + 1),
                        DayIndex = mCurSignInItems[i].ID,
                        AwardItemIcon = "icon_yinzhang",
                        AwardItemDesc = String.Format(LocalizationManager.Instance.GetMultiLanguage(1)),
                        IsReceived = CheckWhichDayIsReceived(mCurSignInItems[i].ID, nCurReceivedDay),
                        AwardCount = "x" + rAward.Count,
                    };
                    rSignInItems.Add(rSignInItem);
                }
                else
                {
                    SignInItem rSignInItem = new SignInItem()
                    {
                        DayBg = string.Format(LocalizationManager.Instance.GetMultiLanguage(31), nTotalWeeks * 7 + i + 1),
                        DayIndex = mCurSignInItems[i].ID,
                        AwardItemIcon = rItem == null ? null : rItem.Icon,
                        AwardItemDesc = rItem == null ? null : rItem.Name,
                        IsReceived = CheckWhichDayIsReceived(mCurSignInItems[i].ID, nCurReceivedDay),
                        AwardCount = "x" + rAward.Count,
                    };
                    rSignInItems.Add(rSignInItem);
                }
            }

            SignIn.Items = rSignInItems;

            // This is the same row as the last entry of mCurSignInItems, looked up again by
            // nEndNum.
            RofSignInRow rSeventDayRow = RofManager.Instance.RofSignInTable.GetDataByID(nEndNum);
            AwardConfigItem rAward7 =
                JsonParser.Parse(rSeventDayRow.AwardConfigItem).ToObject<AwardConfigItem>();
            RofItemRow rItem7 = RofManager.Instance.RofItemTable.GetDataByID(rAward7.ID);

            SignIn.Award7TitleName = string.Format(LocalizationManager.Instance.GetMultiLanguage(31), nTotalWeeks * 7 + 7);
            SignIn.Award7ItemIcon = rItem7 == null ? null : rItem7.Icon;
            SignIn.Award7ItemName = rItem7 == null ? null : rItem7.Name;
            SignIn.Award7ItemDesc = "x" + rAward7.Count;
            SignIn.Is7Reveived = CheckWhichDayIsReceived(rSeventDayRow.ID, nCurReceivedDay);
            // Uses localized label 34 when a claim is possible now and label 35 otherwise.
            SignIn.BtnReceiveSprite = CheckCanReceiveToday()
                ? LocalizationManager.Instance.GetMultiLanguage(34)
                : LocalizationManager.Instance.GetMultiLanguage(35);
            // IsCurDayReceived is actually true when a claim can be made now (see
            // CheckCanReceiveToday).
            SignIn.IsCurDayReceived = CheckCanReceiveToday();
        }

        private bool CheckCanReceiveToday()
        {
            // Stored ticks of 0 give the earliest representable date, so a player who has never
            // claimed can always claim.
            DateTime rLastDateTime = new DateTime(Account.Instance.GameSignIn.Value.DateTime);
            DateTime rCurDateTime = DateTime.Now;
            // Days counts whole elapsed 24-hour spans, not calendar days. Example: a claim at
            // 23:00 blocks further claims until 23:00 the next day.
            return (rCurDateTime - rLastDateTime).Days >= 1;
        }

        /// <summary>
        /// 检测这一周的第几天已被签到
        /// </summary>
        private bool CheckWhichDayIsReceived(int nWhichDay, int nCurDayIndex)
        {
            // A day counts as received when its row ID is at most the claim count, so 10 claims
            // mark days 1..10. A zero timestamp forces false.
            return nCurDayIndex >= nWhichDay && Account.Instance.GameSignIn.Value.DateTime != 0;
        }
    }


    /// <summary>
    /// 签到界面保存的数据
    /// </summary>
    public class SignInData
    {
        /// <summary>
        /// 签到索引，会自动累计到第7之后接着去领取
        /// </summary>
        public int CurReceivedDay;
        /// <summary>
        /// Ticks of DateTime.Now at the last claim, or 0 before the first claim.
        /// </summary>
        public long DateTime;
    }
}
