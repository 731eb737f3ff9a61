/*
 * View model for one of the six regular sign-in day cells, filled by RefreshPanel. DayIndex holds
 * the sign-in row ID and has no data binding.
 */
using Game.Core;
using UnityEngine.UI;

namespace Game
{
    [DataBinding]
    public class SignInItem : ViewModel
    {
        public int DayIndex { get; set; }

        [DataBinding]
        public string DayBg { get; set; }

        [DataBinding]
        public string AwardItemIcon { get; set; }

        [DataBinding]
        public string AwardItemDesc { get; set; }

        [DataBinding]
        public bool IsReceived { get; set; }

        [DataBinding]
        public string AwardCount { get; set; }
    }
}
