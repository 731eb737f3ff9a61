using System.Threading.Tasks;

namespace Game.Core
{
    /// <summary>
    /// The game's logic entry, created by GameMainLogic from the Game assembly. Update runs every
    /// frame from the moment the manager exists, also while Initialize is still loading.
    /// </summary>
    public interface IGameLogicManager
    {
        Task Initialize();
        void Update();
    }
}
