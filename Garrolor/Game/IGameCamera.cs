/*
 * Lets settings push a shadow quality onto the game camera.
 */
#region Using Directives

#endregion

namespace Garrolor.Game
{
    public interface IGameCamera
    {
        ShadowsQualityId ShadowsQuality { set; get; }
    }
}
