using System;

namespace Garrolor.Game
{
    // What every view has; the views that are game objects take Enabled from IUnityGameView.
    public interface IView
    {
        void UpdateView();
    }

    public interface IMvcView : IView
    {
        Boolean Enabled { get; set; }
    }

    /// <summary>
    /// Does not extend IMvcView; views needing Enabled implement both, as IUnitViewManager does.
    /// </summary>
    public interface IMvcView<T> : IView
    {
        T Model { get; }
    }

    public interface IMvcViewController<T>
    {
        T View { get; }
    }
}
