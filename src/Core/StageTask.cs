using System.Threading.Tasks;

namespace Game.Core
{
    /// <summary>
    /// One step of a game mode's start: initialized first, then run after the step before it.
    /// </summary>
    public class StageTask
    {
        public string name;

        internal GameStageState State;
        internal bool IsInitialized;

        internal bool Init()
        {
            IsInitialized = OnInit();
            return IsInitialized;
        }

        internal Task Run()
        {
            return OnRun_Async();
        }

        protected virtual bool OnInit()
        {
            return true;
        }

        protected virtual Task OnRun_Async()
        {
            return Task.CompletedTask;
        }
    }
}
