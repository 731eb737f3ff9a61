/*
 * Plain data holders: one pairs an award ID and an AwardProbality value with an array of
 * AwardConfigItem entries, the other holds an award image string and a name string.
 */
using Knight.Core;
using UnityEngine.UI;

namespace Game
{
    public class AwardItems
    {

        public int AwardID { get; set; }

        public int AwardProbality { get; set; }

        public AwardConfigItem[] Awards { get; set; }

    }

    public class CurShowAward
    {
        public string CurAwardImg { get; set; }
        public string CurAwardName { get; set; }
    }
}
