using System.Collections;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the unit frame in the auto attack mode.
    /// </summary>
    public interface IUiAutoBattleUnitFrame : IUiUnitFrame
    {
        void SetUnitCount(int count);

        void SetHealth(int health);

        /// <summary>
        /// Returns an IEnumerator so callers can run it as a coroutine.
        /// </summary>
        IEnumerator PlayDeathAnimation(bool isAllUnitsDead);
    }
}
