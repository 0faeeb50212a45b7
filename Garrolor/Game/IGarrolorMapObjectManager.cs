/*
 * Map object manager that also exposes the resource box collection and a map radius range.
 */
namespace Garrolor.Game
{
    using PrineFen.Foundation;

    public interface IGarrolorMapObjectManager : IMapObjectManager
    {
        IMapObjectCollection<IResourceBox> ResourceBoxes { get; }
        IMapRange MapRadiusView { get; }
    }
}
