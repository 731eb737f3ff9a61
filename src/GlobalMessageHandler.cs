using Knight.Framework.Game;

namespace Game
{
    /// <summary>
    /// Declares no members of its own; all behaviour comes from KnightObject.
    /// </summary>
    public class GlobalMessageHandler : KnightObject
    {
    }
}
