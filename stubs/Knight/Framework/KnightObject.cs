// Replacement for the Knight framework: the base of game objects that receive network messages.
using System.Threading.Tasks;
using Knight.Core;
using Knight.Framework.Net;

namespace Knight.Framework.Game
{
    /// <summary>
    /// A plain object whose [MessageHandler] methods are registered on Initialize and which its owner updates.
    /// </summary>
    public class KnightObject
    {
        public async Task Initialize()
        {
            TSingleton<NetworkEventMananger>.Instance.Register(this);
            await OnInitialize();
        }

        public void Update()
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
