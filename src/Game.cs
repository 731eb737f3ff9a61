/*
 * Declares shared enumerations: AI behaviour states, the phases a game stage moves through, and
 * whether an actor is the player or an enemy.
 */
using System;
using System.Threading.Tasks;
using Knight.Core;
using Knight.Framework.Net;
using UnityEngine;


namespace Game
{
    using LoadNetworkProcessPred = Func<int, string, Task>;

    public enum AIState
    {
        Rand,
        Walk,
        Target,
        Danger
    }

    public enum GameStageState
    {
        LoadAssets,
        InitData,
		GameReadyGo,
		GameStarting,
		GameRelive,
		GameEnd,
    }

    public enum ActorType
    {
        Player,
        Enemy
    }
}
