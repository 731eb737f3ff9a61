/*
 * Holds the player's persistent data as four storage tables and offers bag helpers over one of
 * them. Initialize starts DataStorageManager, registers each table under a fixed name and only
 * then calls LoadAll. It must run before any bag method reads GameBag.Value. The bag is a list of
 * item ID and count pairs, saved as soon as it changes.
 */
using Knight.Core;
using Knight.Framework;
using System.Collections.Generic;

namespace Game
{
    public class BagItem
    {
        public int ItemID;
        public int Count;
    }

    public class Bag
    {
        public List<BagItem> Items;
    }

    public class Account : TSingleton<Account>
    {
        public TDataStorageTable<GameLevelData> GameLevel;
        public TDataStorageTable<Bag> GameBag;
        public TDataStorageTable<SignInData> GameSignIn;
        public TDataStorageTable<ActorData> GameActor;

        private Account()
        {
        }

        public void Initialize()
        {
            TSingleton<DataStorageManager>.Instance.Initialize();

            GameLevel = new TDataStorageTable<GameLevelData>();
            TSingleton<DataStorageManager>.Instance.AddTable("GameLevel", GameLevel);

            GameBag = new TDataStorageTable<Bag>();
            TSingleton<DataStorageManager>.Instance.AddTable("GameBag", GameBag);

            GameSignIn = new TDataStorageTable<SignInData>();
            TSingleton<DataStorageManager>.Instance.AddTable("GameSignIn", GameSignIn);

            GameActor = new TDataStorageTable<ActorData>();
            TSingleton<DataStorageManager>.Instance.AddTable("GameActor", GameActor);

            TSingleton<DataStorageManager>.Instance.LoadAll();
        }

        /// <summary>
        /// Merges by ItemID: an existing entry gets nCount added, otherwise a new entry is
        /// appended, so IDs stay unique when only this method adds items. The list is created on
        /// first use.
        /// </summary>
        public void AddBagItem(int nItemID, int nCount)
        {
            if (GameBag.Value.Items == null)
            {
                GameBag.Value.Items = new List<BagItem>();
            }

            BagItem rItem = GameBag.Value.Items.Find(rTmp => { return rTmp.ItemID == nItemID; });
            if (rItem == null)
            {
                GameBag.Value.Items.Add(new BagItem() { ItemID = nItemID, Count = nCount });
            }
            else
            {
                rItem.Count += nCount;
            }
            GameBag.Save();
        }
        /// <summary>
        /// Returns 0 when the bag list or the rush entry is missing.
        /// </summary>
        public int GetRushItemCount()
        {
            if (GameBag.Value.Items == null) { return 0; }
            List<BagItem> rBagItems = GameBag.Value.Items;
            BagItem rItem = rBagItems.Find(rTmp => { return rTmp.ItemID == Constant.RushItemID; });
            if (rItem == null) { return 0; }
            return rItem.Count;
        }

        public void ConsumeRushItem(int nCount)
        {
            if (GameBag.Value.Items == null) { return; }

            BagItem rItem = GameBag.Value.Items.Find(rTmp => { return rTmp.ItemID == Constant.RushItemID; });
            if (rItem == null) { return; }

            // Clamped at zero and the entry kept, so owning 3 and consuming 5 leaves a count of 0.
            // Nothing is saved when there is no entry.
            rItem.Count -= nCount;
            if (rItem.Count < 0) { rItem.Count = 0; }
            GameBag.Save();
        }
    }
}
