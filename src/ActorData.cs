namespace Game
{
    /// <summary>
    /// Saved player choices and limits; the three Chosen IDs are item IDs looked up in the item
    /// table.
    /// </summary>
    public class ActorData
    {
        /// <summary>
        /// 当前皮肤.
        /// </summary>
        public int ChosenSkinID;

        /// <summary>
        /// 当前光圈.
        /// </summary>
        public int ChosenHaloID;

        /// <summary>
        /// 当前阴影.
        /// </summary>
        public int ChosenShandowID;


        /// <summary>
        /// 剩余抽奖次数.
        /// </summary>
        public int LotteryCount;

        /// <summary>
        /// 剩余看视频次数.
        /// </summary>
        public int VideoCount;


        /// <summary>
        /// 抽奖截至时间.
        /// </summary>
        public long LotteryDateTime;

        /// <summary>
        /// 看视频截至时间.
        /// </summary>
        public long VideoDateTime;

        /// <summary>
        /// Choujiang打开获得金币个数.
        /// </summary>
        public int CoinCount;
    }
}
