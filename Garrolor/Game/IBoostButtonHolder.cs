/*
 * A resources HUD container that also raises BoostClicked for its boost button.
 */
using System;
namespace Garrolor.Game
{
    public interface IBoostButtonHolder : IResourcesHudContainer
    {
        event EventHandler BoostClicked;
    }
}
