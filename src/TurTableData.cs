/*
 * Static access point to a bound AnimCurve. Awake stores this object in __instance, so Instance is
 * null before any Awake runs and then refers to the object awoken most recently.
 */
using Game.Core;
using Knight.Framework;
using UnityEngine;
using UnityEngine.UI;
using Knight.Framework.Game;

namespace Game
{
    public class TurTableData : TGameMB<TurTableData>
    {
        private static TurTableData __instance;

        public static TurTableData Instance
        {
            get { return __instance; }
        }

        [GameBinding("AnimAccleCurve")]
        public AnimCurve AnimAccleCurve;//加速度曲线

        public override void Awake()
        {
            __instance = this;
        }
    }
}
