namespace Garrolor.Game
{
    /// <summary>
    /// Interface of a control that indicates the direction to selected base.
    /// </summary>
    public interface ICompassControl
    {
        void Show();

        void Hide();

        /// <summary>
        /// Angle in degrees that points the control toward the selected base.
        /// </summary>
        void SetRotation(float degrees);
    }
}
