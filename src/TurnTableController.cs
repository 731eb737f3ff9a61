/*
 * Runs an eight-slot prize wheel. OnInitialize refills the daily spin count on a new calendar day,
 * loads the award rows into mAwardList and the bound slots, and builds eight 45-degree angle
 * regions. A lottery tap is ignored while a spin runs and refused with a toast when no spins are
 * left; otherwise the wheel spins at once after an ads-open event, or after a successfully viewed
 * video ad. DoLottery picks an award by weighted roll, sets a target angle five turns past it and
 * spends one saved spin. OnUpdate eases the wheel to that target and, when the curve ends, shows
 * the award popup and grants the award through SaveAwardToBag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Core;
using UnityEngine;
using UnityEngine.UI;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.Game;
using Color = UnityEngine.Color;
using Object = System.Object;

namespace Game
{
    /// <summary>
    /// Bindable state of the wheel view: each setter stores the value and then raises PropChanged
    /// with the property's own name, which must match the name string exactly for the bound view to
    /// refresh.
    /// </summary>
    [DataBinding]
    public class TurnTableViewModel : ViewModel
    {
        /// <summary>
        /// True while no spins are left; OnInitialize and DoLottery set it together with
        /// LotteryName.
        /// </summary>
        [DataBinding] public bool IsLoterryBtnGray
        {
            get => mIsLoterryBtnGray;
            set
            {
                mIsLoterryBtnGray = value;
                this.PropChanged("IsLoterryBtnGray");
            }
        }
        [DataBinding] public string LotteryName
        {
            get => mLotteryName;
            set
            {
                mLotteryName = value;
                this.PropChanged("LotteryName");
            }
        }
        /// <summary>
        /// Only the z component is set; OnUpdate writes it on each frame of a spin, and DoLottery
        /// resets it to the last resting angle.
        /// </summary>
        [DataBinding] public Vector3 RealRotateAngle
        {
            get => mRealRotateAngle;
            set
            {
                mRealRotateAngle = value;
                this.PropChanged("RealRotateAngle");
            }
        }
        /// <summary>
        /// Slots 0 to 7 are filled in reverse order of the table rows: InitAwardList writes row 7
        /// into slot 0 and row 0 into slot 7.
        /// </summary>
        [DataBinding] public string AwardName0
        {
            get => mAwardName0;
            set
            {
                mAwardName0 = value;
                this.PropChanged("AwardName0");
            }
        }
        [DataBinding] public string AwardImg0
        {
            get => mAwardImg0;
            set
            {
                mAwardImg0 = value;
                this.PropChanged("AwardImg0");
            }
        }
        [DataBinding] public string AwardName1
        {
            get => mAwardName1;
            set
            {
                mAwardName1 = value;
                this.PropChanged("AwardName1");
            }
        }
        [DataBinding] public string AwardImg1
        {
            get => mAwardImg1;
            set
            {
                mAwardImg1 = value;
                this.PropChanged("AwardImg1");
            }
        }
        [DataBinding] public string AwardName2
        {
            get => mAwardName2;
            set
            {
                mAwardName2 = value;
                this.PropChanged("AwardName2");
            }
        }

        [DataBinding] public string AwardImg2
        {
            get => mAwardImg2;
            set
            {
                mAwardImg2 = value;
                this.PropChanged("AwardImg2");
            }
        }
        [DataBinding] public string AwardName3
        {
            get => mAwardName3;
            set
            {
                mAwardName3 = value;
                this.PropChanged("AwardName3");
            }
        }

        [DataBinding] public string AwardImg3
        {
            get => mAwardImg3;
            set
            {
                mAwardImg3 = value;
                this.PropChanged("AwardImg3");
            }
        }
        [DataBinding] public string AwardName4
        {
            get => mAwardName4;
            set
            {
                mAwardName4 = value;
                this.PropChanged("AwardName4");
            }
        }

        [DataBinding] public string AwardImg4
        {
            get => mAwardImg4;
            set
            {
                mAwardImg4 = value;
                this.PropChanged("AwardImg4");
            }
        }
        [DataBinding] public string AwardName5
        {
            get => mAwardName5;
            set
            {
                mAwardName5 = value;
                this.PropChanged("AwardName5");
            }
        }

        [DataBinding] public string AwardImg5
        {
            get => mAwardImg5;
            set
            {
                mAwardImg5 = value;
                this.PropChanged("AwardImg5");
            }
        }
        [DataBinding] public string AwardName6
        {
            get => mAwardName6;
            set
            {
                mAwardName6 = value;
                this.PropChanged("AwardName6");
            }
        }

        [DataBinding] public string AwardImg6
        {
            get => mAwardImg6;
            set
            {
                mAwardImg6 = value;
                this.PropChanged("AwardImg6");
            }
        }
        [DataBinding] public string AwardName7
        {
            get => mAwardName7;
            set
            {
                mAwardName7 = value;
                this.PropChanged("AwardName7"); 
            }
        }

        [DataBinding] public string AwardImg7
        {
            get => mAwardImg7;
            set
            {
                mAwardImg7 = value;
                this.PropChanged("AwardImg7");
            }
        }
        
        [DataBinding] public string Title
        {
            get => mTitle;
            set
            {
                mTitle = value;
                this.PropChanged("Title");
            }
        }

        [DataBinding] public string Tip
        {
            get => mTip;
            set
            {
                mTip = value;
                this.PropChanged("Tip");
            }
        }
        
        private Vector3 mRealRotateAngle;
        private string mLotteryName;
        internal object rAwardName;
        private string mTitle;
        private string mTip;
        private string mAwardName0;
        private string mAwardImg0;
        private string mAwardName1;
        private string mAwardImg1;
        private string mAwardName2;
        private string mAwardImg2;
        private string mAwardName3;
        private string mAwardImg3;
        private string mAwardName4;
        private string mAwardImg4;
        private string mAwardName5;
        private string mAwardImg5;
        private string mAwardName6;
        private string mAwardImg6;
        private string mAwardName7;
        private string mAwardImg7;
        private bool mIsLoterryBtnGray;
    }

    public class TurnTableController : ViewController
    {
        [GameBinding("TurnTable")]
        public TurnTableViewModel TurnTable;
        
        private List<RofTurntableRow> mCurTurtableItems;
        /// <summary>
        /// True from DoLottery until the wheel stops in OnUpdate or the view closes; it gates
        /// OnUpdate, blocks new taps and tells OnBtnClose that an award is still owed.
        /// </summary>
        private bool mIsClickedBtnLottery;
        
        private int mLotteryCount;
        /// <summary>
        /// Index into mAwardList of the award picked by the latest spin; it is -1 until the first
        /// spin.
        /// </summary>
        private int mCurAwardIndex;
        private int mRotateCount;
        private int mRegionCount;
        private float mRotateAngleZ;
        private float mTotalRotateTime;
        private float mTotalRotateAngleZ;
        private float mCurRotateTime;
        /// <summary>
        /// Width of one region in degrees, 360 / 8 = 45.
        /// </summary>
        private float mPerRegionAngleZ;
        private float mRandomAngleZ;
        /// <summary>
        /// Angle range of each region, stored as (start, end), with both values negative because
        /// the wheel's target angles are negative.
        /// </summary>
        private List<Vector2> mRegionList;
        private List<AwardItems> mAwardList;
        /// <summary>
        /// Weights in the same order as mAwardList, so an index returned by CountProbality is also
        /// an award index.
        /// </summary>
        private List<int> mProbalityList;

        /// <summary>
        /// Resting z angle of the wheel after the last spin, kept within one turn so that each spin
        /// starts where the previous one stopped.
        /// </summary>
        private float mLastAngleZ;

        /// <summary>
        /// Set by the ads-open event; the next tap then grants a spin without playing a video and
        /// clears this flag.
        /// </summary>
        private bool mIsNotifyAdsOpen;

        [DataBinding]
        protected void OnBtnClose_Clicked(EventArg rEventArg)
        {
            // The spin was spent when the wheel started, so closing before it stops still grants
            // the picked award.
            if (mIsClickedBtnLottery)
            {
                SaveAwardToBag(mCurAwardIndex);
                mIsClickedBtnLottery = false;
            }
            FrameManager.Instance.CloseView(this.GUID);
        }
        
        [DataBinding]
        protected void OnBtnLottery_Clicked(EventArg rEventArg)
        {
            // A tap while the wheel turns would play a video or take the free spin for a spin
            // that DoLottery then ignores.
            if (mIsClickedBtnLottery) { return; }
            if (CheckCurDateIsOverOneDay())//检测是否跨天
            {
                TSingleton<Account>.Instance.GameActor.Value.LotteryCount = Constant.GetLotteryCountByVideo();
            }
            if (TSingleton<Account>.Instance.GameActor.Value.LotteryCount == 0)
            {
                Toast.Instance.Show(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.YouHaveToWatchAdsAfterOneDay),1.5f);
                return;
            }
            // DoLottery spends the added spin again, so the stored count ends unchanged while the
            // wheel still turns.
            if (mIsNotifyAdsOpen)
            {
                TSingleton<Account>.Instance.GameActor.Value.LotteryCount += 1;
                DoLottery();
                mIsNotifyAdsOpen = false;
                return;
            }
            // The spin starts only when the callback reports a successful view; any other result
            // changes nothing.
            TSingleton<AdsManager>.Instance.PlayVideoAds((bIsSuccessfulView, bIsCallToActionClicked) =>
            {
                if (bIsSuccessfulView)
                {
                    DoLottery();
                }
            });
        }

        [Event((ushort)EventIDs.EventID_NotifyAdsOpenState)]
        protected void OnNotifyAdsHandler(EventArg rEventArg)
        {
            mIsNotifyAdsOpen = true;
        }

        protected override async Task OnInitialize()
        {
            await base.OnInitialize();
            TurnTable.RealRotateAngle = Vector3.zero;
            mIsClickedBtnLottery = false;
            TurnTable.Title = TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.TurnTable);
            TurnTable.Tip = TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.TurnTable_Tip);
            mLastAngleZ = 0;
            mCurAwardIndex = -1;
            // The first open on a later calendar day refills the spin count and stamps the current
            // time as the last spin date.
            if (CheckCurDateIsOverOneDay())
            {
                TSingleton<Account>.Instance.GameActor.Value.LotteryCount = Constant.GetLotteryCountByVideo();
                TSingleton<Account>.Instance.GameActor.Value.LotteryDateTime = DateTime.Now.Ticks;
            }
            mLotteryCount = TSingleton<Account>.Instance.GameActor.Value.LotteryCount;
            // With no spins left, the button shows the watch-ads text and is greyed out.
            TurnTable.LotteryName = mLotteryCount == 0 ? TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.WatchAds) : TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.Lottery);
            TurnTable.IsLoterryBtnGray = mLotteryCount == 0;
            // Each spin makes five full turns plus the offset into the picked region, and lasts
            // 2.8 seconds of frame time.
            mRotateCount = 5;
            mTotalRotateTime = 2.8f;
            mCurRotateTime = 0;
            mRotateAngleZ = 0f;
            mTotalRotateAngleZ = 0f;
            mRegionCount = 8;
            mRegionList = new List<Vector2>();
            mAwardList = new List<AwardItems>();
            mProbalityList = new List<int>();
            mPerRegionAngleZ = 360f / mRegionCount;
            for (int i = 0; i < mRegionCount; i++)
            {
                // Region i spans from -45 * i to -45 * (i + 1) degrees; for example, region 0 is
                // (0, -45) and region 7 is (-315, -360).
                var regionAngle = new Vector2(-mPerRegionAngleZ * i, -mPerRegionAngleZ * (i + 1));
                mRegionList.Add(regionAngle);
            }
            // mAwardList must exist before this call, and the weight list is built after it from
            // the loaded awards.
            InitAwardList();
            for (int i = 0; i < mAwardList.Count; i++)
            {
                mProbalityList.Add(mAwardList[i].AwardProbality);
            }
        }

        protected override void OnUpdate()
        {
            if (!mIsClickedBtnLottery)
            {
                return;
            }
            mCurRotateTime += Time.deltaTime;
            // Elapsed time as a fraction of the 2.8-second spin, clamped to 0..1; for example, 1.4
            // seconds gives 0.5 before the curve reshapes it.
            var time = Mathf.InverseLerp(0, mTotalRotateTime, mCurRotateTime);
            time = TurTableData.Instance.AnimAccleCurve.Curve.Evaluate(time);
            // Interpolates from the resting angle to the target, so a spin from 0 to -1820 passes
            // through -910 when the curve gives 0.5.
            mRotateAngleZ = Mathf.Lerp(mLastAngleZ, mTotalRotateAngleZ, time);
            TurnTable.RealRotateAngle = new Vector3(0, 0, mRotateAngleZ);
            // The spin ends when the curve reaches 1, with the wheel on the target (Lerp may round
            // to a float next to it, so the angle is not compared). InverseLerp clamps to 1 once
            // the time is up, so this holds only if the curve in TurTableData evaluates to 1 at 1.
            // Otherwise the wheel never stops.
            if (time >= 1f)
            {
                // The popup receives the picked award list through the box-award event once it is
                // open.
                FrameManager.Instance.OpenPopupUI("KNAwardMassageBox", rView =>
                {
                    TSingleton<EventManager>.Instance.Distribute((ulong)EventIDs.EventID_SetBoxAwardSpriteType,mAwardList[mCurAwardIndex].Awards);
                });
                // The award is granted here, and mIsClickedBtnLottery is cleared right after so
                // that OnBtnClose does not grant it a second time.
                SaveAwardToBag(mCurAwardIndex);
                mIsClickedBtnLottery = false;
                // The C# remainder keeps the sign, so a stop at -1820 leaves -20, and the next
                // spin starts there instead of snapping back to 0.
                mLastAngleZ = TurnTable.RealRotateAngle.z%360;
            }
        }

        /// <summary>
        /// Reads the turntable rows into mAwardList and shows each row's award in slot 7 - i; rows
        /// past the eighth are loaded but get no slot.
        /// </summary>
        private void InitAwardList()
        {
            mCurTurtableItems = new List<RofTurntableRow>();
            var rowNum = TSingleton<RofManager>.Instance.RofTurntable.RowNum;
            CurShowAward rCurAward = new CurShowAward();
            for (int i = 0; i < rowNum; i++)
            {
                var item = TSingleton<RofManager>.Instance.RofTurntable.GetDataByRow(i);
                // AwardConfigItem holds a JSON array, which is parsed into the award list for this
                // row.
                var jsonNode = Knight.Core.WindJson.JsonParser.Parse(item.AwardConfigItem);
                var arr = jsonNode.ToArray<AwardConfigItem>();
                mAwardList.Add(new AwardItems
                {
                    AwardID = item.ID,
                    AwardProbality = item.Probality,
                    Awards = arr
                }) ;
                // A row with no awards is kept in the list, but the loop over rows stops here, so
                // later rows are not loaded.
                if (mAwardList[i].Awards.Length == 0)
                {
                    break;
                }
                // Every award in the row writes to the same slot, so the slot ends up showing the
                // row's last award.
                for (int j = 0; j < mAwardList[i].Awards.Length; j++)
                {
                    var rAward = mAwardList[i].Awards[j];
                    // Award ID 1 is coins: its name is built from the count and it uses a fixed
                    // icon; other IDs take their name and icon from the item table.
                    if (rAward.ID == 1)
                    {
                        rCurAward.CurAwardName = string.Format(TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.ShowCoinCount),rAward.Count);
                        rCurAward.CurAwardImg = "icon_yinzhang";
                    }
                    else
                    {
                        var rItemRow = TSingleton<RofManager>.Instance.RofItemTable.GetDataByID(rAward.ID);
                        rCurAward.CurAwardName = rItemRow.Name;
                        rCurAward.CurAwardImg = rItemRow.Icon;
                    }
                    if (rCurAward == null)
                    {
                        Debug.LogError("未找到奖励");
                        break;
                    }
                    // Row i fills slot 7 - i, which matches RandomAwardByProb sending award i to
                    // region 7 - i.
                    switch (i)
                    {
                        case 7:
                            TurnTable.AwardName0 = rCurAward.CurAwardName;
                            TurnTable.AwardImg0 = rCurAward.CurAwardImg;
                            break;
                        case 6:
                            TurnTable.AwardName1 = rCurAward.CurAwardName;
                            TurnTable.AwardImg1 = rCurAward.CurAwardImg;
                            break;
                        case 5:
                            TurnTable.AwardName2 = rCurAward.CurAwardName;
                            TurnTable.AwardImg2 = rCurAward.CurAwardImg;
                            break;
                        case 4:
                            TurnTable.AwardName3 = rCurAward.CurAwardName;
                            TurnTable.AwardImg3 = rCurAward.CurAwardImg;
                            break;
                        case 3:
                            TurnTable.AwardName4 = rCurAward.CurAwardName;
                            TurnTable.AwardImg4 = rCurAward.CurAwardImg;
                            break;
                        case 2:
                            TurnTable.AwardName5 = rCurAward.CurAwardName;
                            TurnTable.AwardImg5 = rCurAward.CurAwardImg;
                            break;
                        case 1:
                            TurnTable.AwardName6 = rCurAward.CurAwardName;
                            TurnTable.AwardImg6 = rCurAward.CurAwardImg;
                            break;
                        case 0:
                            TurnTable.AwardName7 = rCurAward.CurAwardName;
                            TurnTable.AwardImg7 = rCurAward.CurAwardImg;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Weighted pick: rolls an int from 0 to 98 and returns the first index whose running sum
        /// of weights exceeds the roll. With weights 50, 30 and 20, a roll of 60 passes 50, stops
        /// at 80 and returns 1. If all the weights add up to no more than the roll, -1 is returned.
        /// The list needs at least one entry, because element 0 is read first.
        /// </summary>
        private int CountProbality(IList<int> rProbalityList)
        {
            int nIndex = -1;
            int nRoll = UnityEngine.Random.Range(0, 99);
            int nTotal = rProbalityList[0];
            if (nTotal > nRoll)
            {
                return 0;
            }
            for (int i = 1; i < rProbalityList.Count; i++)
            {
                nTotal += rProbalityList[i];
                if (nTotal > nRoll)
                {
                    nIndex = i;
                    break;
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Picks an award, stores its index in mCurAwardIndex and returns a random z angle inside
        /// the region that shows it; when CountProbality gives -1, it returns -1 and leaves
        /// mCurAwardIndex as it was.
        /// </summary>
        private float RandomAwardByProb()
        {
            var index = CountProbality(mProbalityList);
            if (index == -1)
            {
                Debug.LogError("不存在奖励范围："+index);
                return -1;
            }
            mCurAwardIndex = index;
            // Subtracting 10 from the start and adding 10 to the end moves each bound 10 degrees
            // inside the region; for example, award 0 gets an angle between -325 and -350 in
            // region 7.
            switch (index)
            {
                case 7:
                    return UnityEngine.Random.Range(mRegionList[0].x-10, mRegionList[0].y+10);
                case 6:
                    return UnityEngine.Random.Range(mRegionList[1].x-10, mRegionList[1].y+10);
                case 5:
                    return UnityEngine.Random.Range(mRegionList[2].x-10, mRegionList[2].y+10);
                case 4:
                    return UnityEngine.Random.Range(mRegionList[3].x-10, mRegionList[3].y+10);
                case 3:
                    return UnityEngine.Random.Range(mRegionList[4].x-10, mRegionList[4].y+10);
                case 2:
                    return UnityEngine.Random.Range(mRegionList[5].x-10, mRegionList[5].y+10);
                case 1:
                    return UnityEngine.Random.Range(mRegionList[6].x-10, mRegionList[6].y+10);
                case 0:
                    return UnityEngine.Random.Range(mRegionList[7].x-10, mRegionList[7].y+10);
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Starts a spin only when none is running; because of this guard, a second call during a
        /// spin does nothing and spends no extra spin.
        /// </summary>
        private void DoLottery()
        {
            if (!mIsClickedBtnLottery)
            {
                mIsClickedBtnLottery = true;
                mCurRotateTime = 0;
                TurnTable.RealRotateAngle = new Vector3(0, 0, mLastAngleZ);
                mRandomAngleZ = RandomAwardByProb();
                // Five full turns backward plus the chosen offset: an offset of -20 gives a target
                // of -1800 - 20 = -1820.
                mTotalRotateAngleZ = -(mRotateCount * 360) + mRandomAngleZ;
                // The spin is spent and the date stamped before the wheel stops, so the count is
                // already saved if the view closes mid-spin.
                TSingleton<Account>.Instance.GameActor.Value.LotteryDateTime = DateTime.Now.Ticks;
                TSingleton<Account>.Instance.GameActor.Value.LotteryCount--;
                TSingleton<Account>.Instance.GameActor.Save();
                mLotteryCount = TSingleton<Account>.Instance.GameActor.Value.LotteryCount;
                TurnTable.LotteryName = mLotteryCount == 0 ? TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.WatchAds) : TSingleton<LocalizationManager>.Instance.GetMultiLanguage(MultiLanguageID.Lottery);
                TurnTable.IsLoterryBtnGray = mLotteryCount == 0;
            }
        }

        /// <summary>
        /// Grants only the first entry of the award's list: coins add their count to CoinCount,
        /// while an item adds 1 to its bag stack, whatever its Count is.
        /// </summary>
        private void SaveAwardToBag(int nIndex)
        {
            //是否为银章
            if (mAwardList[nIndex].Awards[0].ID == 1)
            {
                TSingleton<Account>.Instance.GameActor.Value.CoinCount += mAwardList[nIndex].Awards[0].Count;
                TSingleton<Account>.Instance.GameActor.Save();
                TSingleton<EventManager>.Instance.Distribute((ulong)EventIDs.EventID_UpdateCoinView);
            }
            else
            {
                // A missing or empty bag is replaced by a new list holding only this item.
                if (TSingleton<Account>.Instance.GameBag.Value.Items == null || TSingleton<Account>.Instance.GameBag.Value.Items.Count == 0)
                {
                    TSingleton<Account>.Instance.GameBag.Value.Items = new List<BagItem>();
                    TSingleton<Account>.Instance.GameBag.Value.Items.Add(new BagItem { ItemID = mAwardList[nIndex].Awards[0].ID, Count = 1 });
                }
                else
                {
                    for (int i = 0; i < TSingleton<Account>.Instance.GameBag.Value.Items.Count; i++)
                    {
                        if (TSingleton<Account>.Instance.GameBag.Value.Items[i].ItemID == mAwardList[nIndex].Awards[0].ID)
                        {
                            TSingleton<Account>.Instance.GameBag.Value.Items[i].Count = TSingleton<Account>.Instance.GameBag.Value.Items[i].Count+1;
                            break;
                        }
                        else
                        {
                            // If the last entry is reached with no match, the item is new and is
                            // appended; the break keeps the loop from reaching the added entry.
                            if (i == TSingleton<Account>.Instance.GameBag.Value.Items.Count - 1)
                            {
                                TSingleton<Account>.Instance.GameBag.Value.Items.Add(new BagItem { ItemID = mAwardList[nIndex].Awards[0].ID, Count = 1 });
                                break;
                            }
                        }
                    }
                }
                // The bag is saved and the slot view is told to refresh, both when a new list was
                // made and when an existing one changed.
                TSingleton<Account>.Instance.GameBag.Save();
                TSingleton<EventManager>.Instance.Distribute((ulong)EventIDs.EventID_UpdateBagSlot);
            }
        }

        /// <summary>
        /// Compares calendar dates on the local clock, not elapsed hours: a spin at 23:59 and a
        /// check at 00:01 the next day already count as a new day. A stored value of 0 ticks is
        /// year 1, so an account that has never spun also returns true.
        /// </summary>
        private bool CheckCurDateIsOverOneDay()
        {
            var rLastLotteryTime = new DateTime(TSingleton<Account>.Instance.GameActor.Value.LotteryDateTime);
            if (DateTime.Now.Date > rLastLotteryTime.Date)
            {
                return true;
            }
            return false;
        }
    }
}
