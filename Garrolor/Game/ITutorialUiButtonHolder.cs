namespace Garrolor.Game
{
    /// <summary>
    /// Стэйт с кнопкой подсказок обучения
    /// </summary>
    public interface ITutorialUiButtonHolder
    {
        /// <summary>
        /// The button through which this state shows tutorial hints.
        /// </summary>
        TutorialUiButton TutorialUiButton { get; }
    }
}
