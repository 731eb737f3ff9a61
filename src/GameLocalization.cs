/*
 * Adapts RofManager's string table to the framework's ILocalization; GameLogicManager registers it
 * with LocalizationManager.
 */
using Knight.Framework;

namespace Game
{
    public class GameLocalization : ILocalization
    {
        public string GetMultiLanguage(int nMultiLangID)
        {
            return Knight.Core.TSingleton<RofManager>.Instance.GetMultiLanguage(nMultiLangID);
        }
    }
}
