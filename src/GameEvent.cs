/*
 * Integer IDs for events sent through EventManager, grouped by leading digits: 10xxx game logic,
 * 20xxx items, 30xxx buffs, 31xxx UI refresh, 40xxx ads, 50xxx screens and tips, 60xxx award box.
 * IDs must stay distinct, or listeners of one event would receive another.
 */
namespace Game
{
    public class GameEvent
    {
        public const int kEventOpenAwardsBox = 60001; //打开开奖盒子

        public const int kEventMessageBoxTips = 50002;//弹出顶部提示消息框

        #region 游戏逻辑事件
        /// <summary>
        /// DebugSence distributes this after it rebuilds the world.
        /// </summary>
        public const int KEventGameRestart = 10001;

        public const int kEventGameKillEnemy = 10002; //游戏逻辑时间，杀死敌人

        public const int kEventCreatePlayer = 10003; //游戏逻辑时间，创建玩家

        #region 道具
        public const int kEventItems = 20001; //游戏逻辑时间，道具
        #endregion

        #region BUFF
        public const int kEventBuffRush = 30001; //游戏狂暴buff
        #endregion

        #region 刷新界面
        public const int kEventUpdateCoin = 31001; //更新金币
        public const int kEventUpdateRushItem = 31002; //更新玩家的狂暴道具

        #endregion
        #endregion

        #region 游戏广告事件
        public const int kEventNotifyAds = 40001; //广告事件,通知宿主接收广告消息
        #endregion

        #region 游戏界面
        public const int kEventEnterGameDirect = 50001; //游戏直接进入游戏不显示界面
        #endregion


    }
}
