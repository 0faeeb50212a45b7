/*
 * Shows a hint character with text, optionally without a background; HideAsync returns a handle to
 * await the hiding.
 */
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public interface ICharacterHint
    {
        void Show(HintCharacterId characterId, string text);
        void ShowWithoutBackground(HintCharacterId characterId, string text);
        void Hide();
        IAsyncWaitHandle HideAsync();
    }
}
