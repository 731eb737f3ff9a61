using System.Threading.Tasks;

namespace Game.Core
{
    /// <summary>
    /// Logic of one view, named by the view prefab's View component. OnInitialize runs on every
    /// open, OnUpdate every frame while the view is open.
    /// </summary>
    public class ViewController
    {
        public View View { get; internal set; }

        public string GUID
        {
            get { return View != null ? View.GUID : null; }
        }

        internal Task Initialize()
        {
            return OnInitialize();
        }

        internal void Update()
        {
            OnUpdate();
        }

        protected virtual Task OnInitialize()
        {
            return Task.CompletedTask;
        }

        protected virtual void OnUpdate()
        {
        }
    }
}
