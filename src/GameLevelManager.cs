/*
 * Turns the account's stored stage index into the stage to play. Initialize loads every stage row
 * from the table and sorts the rows by StageIndex, and the stored index is then read as a position
 * in that sorted list. Initialize must run before the other methods, because they use the list it
 * builds. The jump methods move the stored index by one, choose the playable stage again and save
 * the account record.
 */
using System;
using System.Collections.Generic;
using Knight.Core;
using UnityEngine;

namespace Game
{
    public class GameLevelData
    {
        public int CurStageIndex;
    }
    public class GameLevelManager : TSingleton<GameLevelManager>
    {
        private string mCurStageKey = "Unity_GameLevelManager_CurStageIndex";
        private GameLevelManager()
        {
        }
        /// <summary>
        /// Sorted ascending by StageIndex, so a position here, not the table row order, is what the
        /// stored index counts.
        /// </summary>
        private List<RofGameStageRow> mGameLevelInfos;
        /// <summary>
        /// Position in mGameLevelInfos of the stage to play; it equals the stored index while that
        /// index is in range.
        /// </summary>
        private int mRealStageIndex;
        public void Initialize()
        {
            mGameLevelInfos = new List<RofGameStageRow>();
            mRealStageIndex = 0;
            //从欧表中读取关卡信息
            var rowNum = TSingleton<RofManager>.Instance.RofGameStageTable.RowNum;
            for (int i = 0; i < rowNum; i++)
            {
                var stageInfo = TSingleton<RofManager>.Instance.RofGameStageTable.GetDataByRow(i);
                mGameLevelInfos.Add(stageInfo);
            }
            mGameLevelInfos.Sort((a,b)=>a.StageIndex.CompareTo(b.StageIndex));
            mRealStageIndex = TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex;
            // Past the last stage or below the first a random stage is played, while the stored
            // index keeps its out-of-range value.
            if (TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex < 0 || TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex >= mGameLevelInfos.Count)//超Index
                mRealStageIndex = UnityEngine.Random.Range(0, mGameLevelInfos.Count);
        }

        public RofGameStageRow GetCurLevelInfo()
        {
            // With no stage rows, Random.Range(0, 0) gives 0, which fails this check, so null is
            // returned.
            if (mRealStageIndex < 0 || mRealStageIndex >= mGameLevelInfos.Count)
            {
                return null;
            }
            return mGameLevelInfos[mRealStageIndex];
        }

        public void JumpToNextLevel()
        {
            // With 10 stages, a stored 9 becomes 10 here, which is out of range, so a random stage
            // from 0 to 9 is played and the stored value stays 10.
            TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex++;
            mRealStageIndex = TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex;
            if (TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex < 0 || TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex >= mGameLevelInfos.Count)//超Index
                mRealStageIndex = UnityEngine.Random.Range(0, mGameLevelInfos.Count);
            // Only the stored index is saved, so a later Initialize picks a new random stage
            // rather than the one played now.
            Save();
        }

        public void JumpToPreLevel()
        {
            TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex--;
            mRealStageIndex = TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex;
            // Below zero or past the last stage a random stage is played, and the stored index
            // keeps its out-of-range value.
            if (TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex < 0 || TSingleton<Account>.Instance.GameLevel.Value.CurStageIndex >= mGameLevelInfos.Count)//超Index
                mRealStageIndex = UnityEngine.Random.Range(0, mGameLevelInfos.Count);
            Save();
        }

        public void Save()
        {
            TSingleton<Account>.Instance.GameLevel.Save();
        }
    }   
}
