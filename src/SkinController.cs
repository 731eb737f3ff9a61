/*
 * Lets the player pick per-tab items from the item table and apply them to the main player.
 * GetSkinItems rebuilds GameSkin.SkinItems for a tab, and CurSkinItem receives a copy of the
 * selected entry for the detail view. SetCurSkinItem must run before RefreshSkinList, because
 * RefreshSkinList labels the action button from CurSkinItem's lock and chosen flags. Pressing the
 * action button on a locked item either buys it with coins after a confirmation or opens another
 * popup and closes this view. On an unlocked item it saves the item's ID in the account slot for
 * the current tab and updates the actor's material, shadow or halo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Core;
using Knight.Core;
using Knight.Framework;
using Knight.Framework.Game;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Game
{
    public class SkinController : ViewController
    {
        [GameBinding("GameSkin")]
        public SkinViewModel GameSkin;

        /// <summary>
        /// Bound detail view of the selected entry. It holds copied values, so it is a separate
        /// object from the list entries.
        /// </summary>
        [GameBinding("SkinItem")]
        public SkinItem CurSkinItem;

        /// <summary>
        /// Active tab, from 0 to 2. Rows whose Type equals this value plus 1 are listed, and the
        /// same value plus 1 picks which chosen ID in the account is used.
        /// </summary>
        private int mCurTabIndex;
        private int mCurSelectIndex;

        /// <summary>
        /// Opens on tab 0 with the first entry selected. Reading index 0 expects the tab to list at
        /// least one item.
        /// </summary>
        protected override async Task OnInitialize()
        {
            await base.OnInitialize();
            mCurTabIndex = 0;
            GameSkin.SkinItems = new ObservableList<SkinItem>();
            GetSkinItems(mCurTabIndex);
            GameSkin.SkinItems.Refresh();
            SetCurSkinItem(0);
            RefreshSkinList(0);
            GameSkin.ChosenImgName = CurSkinItem.IsChosen ? "btn_huise" : "btn_chengse";
        }

        [DataBinding]
        protected void OnBtnCancel_Clicked(EventArg rEventArg)
        {
            FrameManager.Instance.CloseView(GUID);
        }

        [DataBinding]
        protected void OnBtnSelect_Clicked(int nIndex, EventArg rEventArg)
        {
            // SetCurSkinItem runs first, because RefreshSkinList reads CurSkinItem's flags.
            SetCurSkinItem(nIndex);
            RefreshSkinList(nIndex);
        }

        /// <summary>
        /// 更新皮肤列表信息
        /// </summary>
        /// <param name="nIndex"></param>
        private void RefreshSkinList(int nIndex)
        {
            // Only the entry at nIndex ends up selected.
            for (int i = 0; i < GameSkin.SkinItems.Count; i++)
            {
                GameSkin.SkinItems[i].IsSelected = i == nIndex;
            }

            // A locked entry gets text 44 when it is sold for coins and text 5 otherwise, always
            // with the orange image. An unlocked entry gets text 3 and the grey image when chosen,
            // and text 4 with orange when not.
            if (CurSkinItem.IsLocked)
            {
                RofItemRow rRow = RofManager.Instance.RofItemTable.GetDataByID(GameSkin.SkinItems[nIndex].SkinID);
                switch (rRow.ObtainType)
                {
                    case (uint)EItemObtainType.EIOLT_NIRVANACOIN:
                        GameSkin.ChoseBtnText = LocalizationManager.Instance.GetMultiLanguage(44);
                        break;
                    default:
                        GameSkin.ChoseBtnText = LocalizationManager.Instance.GetMultiLanguage(5);
                        break;
                }

                GameSkin.ChosenImgName = "btn_chengse";
            }
            else
            {
                GameSkin.ChoseBtnText = CurSkinItem.IsChosen
                    ? LocalizationManager.Instance.GetMultiLanguage(3)
                    : LocalizationManager.Instance.GetMultiLanguage(4);
                GameSkin.ChosenImgName = CurSkinItem.IsChosen ? "btn_huise" : "btn_chengse";
            }

            GameSkin.SkinItems.Refresh();
        }

        [DataBinding]
        protected void OnBtnChosen_Clicked(EventArg rEventArg)
        {
            Actor rMainActor = World.Instance.GameMode.MainPlayer;
            // Locked items are never chosen in this branch, because every handled obtain type
            // returns. A locked item whose obtain type matches no case continues to the choosing
            // code below.
            if (CurSkinItem.IsLocked)
            {
                RofItemRow row = RofManager.Instance.RofItemTable.GetDataByID(CurSkinItem.SkinID);
                switch (row.ObtainType)
                {
                    case (uint)EItemObtainType.EIOLT_NIRVANACOIN:
                        RofItemRow rItemConfig = RofManager.Instance.RofItemTable.GetDataByID(CurSkinItem.SkinID);
                        // With too few coins, localized text 46 is shown through Toast with 3 as
                        // its second argument, and nothing is deducted.
                        if (Account.Instance.GameActor.Value.CoinCount < rItemConfig.Price)
                        {
                            Toast.Instance.Show(LocalizationManager.Instance.GetMultiLanguage(46), 3);
                            return;
                        }

                        // Opens a box with title 47, message 48 filled with the price, and button
                        // texts 49 and 50. Coins are only taken inside the lambda, and null is
                        // passed as the final callback.
                        MessageBoxManager.Instance.Open(
                            LocalizationManager.Instance.GetMultiLanguage(47),
                            string.Format(LocalizationManager.Instance.GetMultiLanguage(48),
                                rItemConfig.Price),
                            LocalizationManager.Instance.GetMultiLanguage(49),
                            LocalizationManager.Instance.GetMultiLanguage(50), () =>
                            {
                                //扣除金币
                                Account.Instance.GameActor.Value.CoinCount -= rItemConfig.Price;
                                // Coins are deducted and saved before the item is added to the
                                // bag. The purchase only unlocks the item, so choosing it takes
                                // another press.
                                Account.Instance.GameActor.Save();

                                EventManager.Instance.Distribute((int)EEvent.Refresh_Accout);

                                //付款成功后解锁物品
                                Account.Instance.AddBagItem(rItemConfig.ID, 1);
                                
                                CurSkinItem.IsLocked = false;

                                FrameManager.Instance.OpenPopupUI("KNAwardMassageBox", rView =>
                                {
                                    EventManager.Instance.Distribute((int)EEvent.MessageBox_ShowAwardItem,
                                        new AwardConfigItem() { ID = rItemConfig.ID, Count = 1 });
                                });

                                // CurSkinItem holds copies, so every list entry with the same
                                // SkinID must be unlocked separately for the list to agree with
                                // it.
                                for (int i = 0; i < GameSkin.SkinItems.Count; i++)
                                {
                                    if (GameSkin.SkinItems[i].SkinID == CurSkinItem.SkinID)
                                    {
                                        GameSkin.SkinItems[i].IsLocked = false;
                                    }
                                }

                                GameSkin.SkinItems.Refresh();
                                CurSkinItem.IsLocked = false;
                                CurSkinItem.SkinDetail = LocalizationManager.Instance.GetMultiLanguage(2);
                                GameSkin.ChoseBtnText = LocalizationManager.Instance.GetMultiLanguage(4);
                                // Hides the lock image, as SetCurSkinItem would for an unlocked
                                // item.
                                GameSkin.IsLockImgActive = false;
                            }, null);
                        return;
                    case (uint)EItemObtainType.EIOLT_ENGRAVING:
                        // The other two obtain types open the turntable or sign-in popup instead
                        // and close this view.
                        FrameManager.Instance.OpenPopupUI("KNTurntable");
                        FrameManager.Instance.CloseView(GUID);
                        return;
                    case (uint)EItemObtainType.EIOLT_IIAE:
                        FrameManager.Instance.OpenPopupUI("KNSignIn");
                        FrameManager.Instance.CloseView(GUID);
                        return;
                }
            }

            // Pressing on an item that is already chosen changes nothing.
            if (CurSkinItem.IsChosen)
            {
                return;
            }

            CurSkinItem.IsChosen = !CurSkinItem.IsChosen;

            // Only entries whose SkinID matches the current item keep the chosen flag, so one item
            // per tab is marked as chosen.
            for (int i = 0; i < GameSkin.SkinItems.Count; i++)
            {
                if (CurSkinItem.IsChosen)
                {
                    GameSkin.SkinItems[i].IsChosen = CurSkinItem.SkinID == GameSkin.SkinItems[i].SkinID;
                }
                else
                {
                    GameSkin.SkinItems[i].IsChosen = false;
                }
            }

            GameSkin.SkinItems.Refresh();
            if (CurSkinItem.IsChosen)
            {
                SaveChosenItemID();
            }
            else
            {
                CancelChosenItem();
            }

            // Tab 0 updates the main player's material, tab 1 its shadow effect and tab 2 its halo
            // effect, each from the ID just stored in the account.
            if (mCurTabIndex == 0)
            {
                rMainActor.UpdateActorMaterial(Account.Instance.GameActor.Value.ChosenSkinID);
            }
            else if (mCurTabIndex == 1)
            {
                rMainActor.UpdateActorShadowEffect(Account.Instance.GameActor.Value.ChosenShandowID);
            }
            else if (mCurTabIndex == 2)
            {
                rMainActor.UpdateActorHaloEffect(Account.Instance.GameActor.Value.ChosenHaloID);
            }

            GameSkin.ChosenImgName = CurSkinItem.IsChosen ? "btn_huise" : "btn_chengse";
            GameSkin.ChoseBtnText = CurSkinItem.IsChosen
                ? LocalizationManager.Instance.GetMultiLanguage(3)
                : LocalizationManager.Instance.GetMultiLanguage(4);
        }

        [DataBinding]
        protected void OnTabChangedFunc(EventArg rEventArg)
        {
            // The tab index is the first event argument. GetSkinItems receives it as a parameter,
            // and mCurTabIndex is set before any later choose or save reads it.
            int nIndex = rEventArg.Get<int>(0);
            GameSkin.SkinItems.Clear();
            GetSkinItems(nIndex);
            mCurTabIndex = nIndex;
            GameSkin.SkinItems.Refresh();
            // Selects the first entry of the new tab. As in OnInitialize, this expects the tab to
            // list at least one item.
            SetCurSkinItem(0);
            RefreshSkinList(0);
        }

        private void GetSkinItems(int nTabIndex)
        {
            // A missing bag list is replaced with an empty one, so the ownership scan below can
            // run.
            Bag rBag = Account.Instance.GameBag.Value;
            if (rBag.Items == null)
            {
                rBag.Items = new List<BagItem>();
            }

            // The list is cleared here as well, so callers do not have to clear it first.
            GameSkin.SkinItems.Clear();
            RofTable<RofItemRow> rTableAll = RofManager.Instance.RofItemTable;
            // Scans every row of the item table. A row belongs to the tab when its Type is the tab
            // index plus 1, so tab 0 lists Type 1.
            for (int i = 0; i < rTableAll.RowNum; i++)
            {
                RofItemRow rRow = rTableAll.GetDataByRow(i);
                if (rRow.Type == nTabIndex + 1)
                {
                    SkinItem rItem = new SkinItem();
                    rItem.SkinID = rRow.ID;
                    rItem.IsLocked = true;
                    // Linear scan of the bag: owning an item with the same ID unlocks the entry.
                    for (int j = 0; j < rBag.Items.Count; j++)
                    {
                        if (rBag.Items[j].ItemID == rRow.ID)
                        {
                            rItem.IsLocked = false;
                            break;
                        }
                    }

                    // The tab index plus 1 is compared with the EBagItemType values to choose
                    // which account ID marks this entry as chosen.
                    switch (nTabIndex + 1)
                    {
                        case (int)EBagItemType.EBIT_AVATAR:
                            rItem.IsChosen = Account.Instance.GameActor.Value.ChosenSkinID == rRow.ID;
                            break;
                        case (int)EBagItemType.EBIT_BUBBLEEFFECT:
                            rItem.IsChosen = Account.Instance.GameActor.Value.ChosenShandowID == rRow.ID;
                            break;
                        case (int)EBagItemType.EBIT_HALOEFFECT:
                            rItem.IsChosen = Account.Instance.GameActor.Value.ChosenHaloID == rRow.ID;
                            break;
                    }


                    rItem.ResName = rRow.ResName;
                    rItem.IsSelected = i == 0;
                    rItem.SkinName = rRow.Name;

                    // Unlocked entries show text 2. Locked ones show text 51 with the price, or
                    // 5002 or 5003, depending on the obtain type. Any other obtain type leaves the
                    // detail text null.
                    if (!rItem.IsLocked)
                    {
                        rItem.SkinDetail = LocalizationManager.Instance.GetMultiLanguage(2);
                    }
                    else
                    {
                        switch (rRow.ObtainType)
                        {
                            case (uint)EItemObtainType.EIOLT_NIRVANACOIN:
                                rItem.SkinDetail = string.Format(LocalizationManager.Instance.GetMultiLanguage(51), rRow.Price);
                                break;
                            case (uint)EItemObtainType.EIOLT_ENGRAVING:
                                rItem.SkinDetail = string.Format(LocalizationManager.Instance.GetMultiLanguage(5002));
                                break;
                            case (uint)EItemObtainType.EIOLT_IIAE:
                                rItem.SkinDetail = string.Format(LocalizationManager.Instance.GetMultiLanguage(5003));
                                break;
                        }
                    }


                    rItem.SkinPhotoName = rRow.Icon;
                    GameSkin.SkinItems.Add(rItem);
                }
            }
        }

        /// <summary>
        /// 设置皮肤道具
        /// </summary>
        private void SetCurSkinItem(int nIndex)
        {
            // Values are copied rather than shared, so later flag changes on CurSkinItem do not
            // reach the list entry, and the reverse holds too.
            CurSkinItem.SkinID = GameSkin.SkinItems[nIndex].SkinID;
            CurSkinItem.SkinName = GameSkin.SkinItems[nIndex].SkinName;
            CurSkinItem.ResName = GameSkin.SkinItems[nIndex].ResName;
            CurSkinItem.SkinPhotoName = GameSkin.SkinItems[nIndex].SkinPhotoName;
            CurSkinItem.SkinDetail = GameSkin.SkinItems[nIndex].SkinDetail;
            CurSkinItem.IsChosen = GameSkin.SkinItems[nIndex].IsChosen;
            CurSkinItem.IsLocked = GameSkin.SkinItems[nIndex].IsLocked;
            CurSkinItem.IsSelected = true;

            GameSkin.IsLockImgActive = CurSkinItem.IsLocked;

            if (!CurSkinItem.IsLocked)
            {
                CurSkinItem.SkinDetail = LocalizationManager.Instance.GetMultiLanguage(2);
            }
        }

        /// <summary>
        /// 保存选中的道具
        /// </summary>
        void SaveChosenItemID()
        {
            // The tab index plus 1 selects the account field, as in GetSkinItems. The actor data
            // is saved afterwards.
            switch (mCurTabIndex + 1)
            {
                case (int)EBagItemType.EBIT_AVATAR:
                    Account.Instance.GameActor.Value.ChosenSkinID = CurSkinItem.SkinID;
                    break;
                case (int)EBagItemType.EBIT_BUBBLEEFFECT:
                    Account.Instance.GameActor.Value.ChosenShandowID = CurSkinItem.SkinID;
                    break;
                case (int)EBagItemType.EBIT_HALOEFFECT:
                    Account.Instance.GameActor.Value.ChosenHaloID = CurSkinItem.SkinID;
                    break;
            }

            Account.Instance.GameActor.Save();
        }

        /// <summary>
        /// 取消选中
        /// </summary>
        void CancelChosenItem()
        {
            // Resets the current tab's chosen ID in the account to 0 and saves it.
            switch (mCurTabIndex + 1)
            {
                case (int)EBagItemType.EBIT_AVATAR:
                    Account.Instance.GameActor.Value.ChosenSkinID = 0;
                    break;
                case (int)EBagItemType.EBIT_BUBBLEEFFECT:
                    Account.Instance.GameActor.Value.ChosenShandowID = 0;
                    break;
                case (int)EBagItemType.EBIT_HALOEFFECT:
                    Account.Instance.GameActor.Value.ChosenHaloID = 0;
                    break;
            }

            Account.Instance.GameActor.Save();
        }
    }
}
