namespace Game
{
    /// <summary>
    /// Account and award event ids; each equals the id its listener subscribes to.
    /// </summary>
    public enum EEvent
    {
        Refresh_Accout = 31001,
        UI_Refresh_Actor = 31002,
        MessageBox_ShowAwardItem = 60001,
    }

    /// <summary>
    /// UI event ids; each equals the id its listener subscribes to.
    /// </summary>
    public enum EventIDs
    {
        EventID_UpdateCoinView = 31001,
        EventID_UpdateBagSlot = 31002,
        EventID_NotifyAdsOpenState = 40001,
        EventID_SetBoxAwardSpriteType = 60001,
    }

    /// <summary>
    /// Game event ids; each equals the id its listener subscribes to.
    /// </summary>
    public class EventType
    {
        public const int OnGameAbortHandler = 10001;
        public const int OnCoinValueChanged = 31001;
        public const int OnMessageTipsHandler = 50002;
    }

    /// <summary>
    /// Round event ids: the kill count HUD and the end of a world's start.
    /// </summary>
    public class FrameEventType
    {
        public const int SoloGameKillCountChange = 10002;
        public const int SogoGameInitComplete = 50001;
    }

    /// <summary>
    /// Language table ids the code names.
    /// </summary>
    public class MultiLanguageID
    {
        public const int ShowCoinCount = 67;
        public const int TurnTable = 72;
        public const int TurnTable_Tip = 73;
        public const int WatchAds = 74;
        public const int Lottery = 75;
        public const int YouHaveToWatchAdsAfterOneDay = 76;
    }

    /// <summary>
    /// How a locked item is obtained (the item table's ObtainType).
    /// </summary>
    public enum EItemObtainType
    {
        EIOLT_NIRVANACOIN = 1,
        EIOLT_ENGRAVING = 2,
        EIOLT_IIAE = 3,
    }

    /// <summary>
    /// Bag item kinds, the item table's Type: avatar skin, bubble (shadow) effect, halo effect.
    /// </summary>
    public enum EBagItemType
    {
        EBIT_AVATAR = 1,
        EBIT_BUBBLEEFFECT = 2,
        EBIT_HALOEFFECT = 3,
    }
}
