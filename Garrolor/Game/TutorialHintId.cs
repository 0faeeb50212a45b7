/*
 * Each hint owns one bit, 1 up to 16384, so any set of hints fits in one int and joins with
 * bitwise OR.
 */
using System;

namespace Garrolor.Game
{
    /// <summary>
    /// Подсказки обучения; прогресс хранится как набор флагов
    /// </summary>
    [Flags]
    public enum TutorialHintId
    {
        /// <summary>
        /// None is the empty set; HasFlag(None) is true for any value.
        /// </summary>
        None = 0,
        WorldSelection = 1 << 0,
        WelcomeWorld = 1 << 1,
        BuildCapital = 1 << 2,
        HeroSelection = 1 << 3,
        CaptureTile = 1 << 4,
        CaptureTilePart2 = 1 << 5,
        BuildStorage = 1 << 6,
        CaptureTileNearEnemy = 1 << 7,
        NoAction = 1 << 8,
        StepOutRealm = 1 << 9,
        OpenWorldMap = 1 << 10,
        BuildGarrison = 1 << 11,
        BuildAcademy = 1 << 12,
        NeutralCamp = 1 << 13,
        NoAction2 = 1 << 14,
    }
}
