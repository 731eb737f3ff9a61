/*
 * Holds the game's tuning values as static readonly fields, plus helpers that turn a score
 * difference into hit speeds and getters that read reward and relive settings from the parameter
 * table. The hit helpers are linear in fScoreSub, so a negative difference lowers the result. Each
 * getter reads Param1 of a fixed row ID through the RofManager singleton on every call, so nothing
 * is cached. The getters depend on the table being loaded, which GameLogicManager awaits early in
 * startup.
 */
using UnityEngine;

namespace Game
{
    public class Constant
    {		
		public static readonly float BaseMoveSpeed = 1.10f; //怪物初始移动速度

		public static readonly float ScoreToMoveSpeed = -0.005f; //分数对怪物移动速度的影响

		public static readonly float ScoreToScale = 0.15f; //分数对玩家大小的影响

        public static readonly float BaseGravity = 2.25f; //基础重力加速度

        public static readonly float PlayerRadius = 1.5f; //玩家圆半径

        public static readonly float MainAnyScale = 0.875f; //主玩家缩放

        public static readonly float HardScaleFactorPer = 0.00833f;

        public static readonly float HitSpeedDecay = 1.20f; //玩家撞击怪物产生的运动速度衰减

        public static readonly float HitForceMoveSpeed = 5.85f; //玩家撞击怪物后的强制移动速度

        public static readonly float HitArsesForceMoveSpeedRate = 1.10f; //玩家撞击物体后的强制移动速度系数

        public static readonly float HitArsesForwardDecay = 0.00f;

        public static readonly float HitArsesForwardCondationAngle = 30;

        public static readonly float HitScoreToSpeedMaxRate = 0.225f; //撞击对速度影响

        public static readonly float HitScoreToSpeedMinRate = 0.15f;

        // 手指操作灵活性
        public static readonly float ControlMin = 6; //控制灵敏度(数值越小灵敏度越高)
        public static readonly float HitScaleTime = 0.08f; //撞击导致玩家缩放速率(值越大速率越慢)
        public static readonly float ScoreToScaleTime = 0.3f; //分数对玩家缩放速率(值越大速率越慢)

        /// <summary>
        /// The pairs below give a minimum and maximum bound for each interval.
        /// </summary>
        public static readonly float AICondationSpaceTimeMin = 0.5f;		//AI状况检测的最小间隔时间	
        public static readonly float AICondationSpaceTimeMax = 0.7f;		//AI状况检测的最大间隔时间	
        public static readonly float AICondationSceneBoardSpaceTimeMin = 0.04f;		//AI状况检测的最小间隔时间	
        public static readonly float AICondationSceneBoardSpaceTimeMax = 0.05f;		//AI状况检测的最大间隔时间	
        public static readonly float AIStateTimeMin =2f;		//AI状况的最小时间
        public static readonly float AIStateTimeMax =  8f;		//AI状况的最大时间
        public static readonly float AILookRotationTime = 90f; //AI紧张时的转向速度
        public static readonly float AIWalkRandomFactor = 0.8f; //AI随机因子

        public static readonly float LevelScaleSpeed = 0.001f; //每一关玩家的自动变大/小速度增值

        public static readonly bool FreeControl = true; //是否采用自由操作

        public static readonly int RushItemID = 1401; //可以狂暴的道具

        /// <summary>
        /// Fifteen heights rising by 1.5 from 55 to 76; an index above 14 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static readonly float[] CameraDistance = { 55f, 56.5f, 58f, 59.5f, 61f, 62.5f, 64f, 65.5f, 67f, 68.5f, 70f, 71.5f, 73f, 74.5f, 76f }; //等级镜头高度

        /// <summary>
        /// Eight fixed colors, the pool that GetRandFixColor draws from.
        /// </summary>
        public static readonly Color[] Colors = new Color[] { Color.black,Color.red,Color.yellow,Color.white,Color.green,Color.cyan,Color.magenta,Color.blue};

        //获取随机固定的颜色
        public static Color GetRandFixColor()
        {
            // The int overload of Random.Range excludes its maximum, so the index runs 0 to 7 and
            // every entry can be picked.
            return Colors[Random.Range(0,Colors.Length)];
        }

        //获取随机颜色.
        public static Color GetRandColor()
        {
            // The float overload includes both ends, and the three-argument Color constructor sets
            // alpha to 1, so the result is always opaque.
            return new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
        }

        //核心计算 得出玩家/怪物撞击后的潜行最小速度
        public static float CalcHitMinMoveSpeed(float fScoreSub)
        {
            // Example: fScoreSub 10 gives 1.10*2 + 0.15*10 = 3.7.
            return BaseMoveSpeed * 2 + HitScoreToSpeedMinRate * fScoreSub;
        }

        //核心计算 得出玩家/怪物撞击后的潜行最大速度
        public static float CalcHitMaxMoveSpeed(float fScoreSub)
        {
            // Example: fScoreSub 10 gives 5.85 + 0.225*10 = 8.1.
            return HitForceMoveSpeed + HitScoreToSpeedMaxRate * fScoreSub;
        }

        //得出撞击物体后的强制移动速度
        public static float CalcHitArsesForceMoveSpeedRate(float fScoreSub)
        {
            // Float division, so nothing is truncated. Example: fScoreSub 10 gives 1.10 + 0.1 =
            // 1.2.
            return HitArsesForceMoveSpeedRate + fScoreSub / 100;
        }

        //获取看视频赠送金币数
        public static int GetAddCoinNumByVideo()
        {
            // Reads parameter row 1; the other getters differ only in the row they read (rows 1 to
            // 8, each used once).
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(1).Param1;
        }

        //游戏结束看视频获取的金币和现有金币乘积数
        public static int GetGameOverGainedCoinMutiNum()
        {
            // Row 6; it pairs with the ratio read from row 7 below.
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(6).Param1;
        }

        //游戏结束显示复活按钮的累计击杀数
        public static int GetGameOverReliveCountNum()
        {
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(8).Param1;
        }

        //游戏结束看视频获取的金币和现有金币乘积系数
        public static int GetGameOverGainedCoinMutiRatio()
        {
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(7).Param1;
        }

        //复活花费的金币数
        public static int GetReliveConsumeCoint()
        {
            // Row 2 holds the relive cost in coins.
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(2).Param1;
        }

        //看视频抽奖次数增加的次数
        public static int GetLotteryCountByVideo()
        {
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(3).Param1;
        }

        //看视频赠送金币数的次数
        public static int GetGainCionCountByVideo()
        {
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(5).Param1;
        }

        //击杀怪物赠送金币的次数
        public static int GetCionCountByKill()
        {
            return Knight.Core.TSingleton<RofManager>.Instance.RofParameterTable.GetDataByID(4).Param1;
        }
    }
}
