/*
 * A tutorial scenario aimed at one building type, with its analytics monitor parameter.
 */
using System;
namespace Garrolor.Game
{
    public interface ICreateBuildingTutorialScenario : ITutorialScenario, IDisposable
    {
       TileBuildingId TargetBuilding { get; }
       BuildingAnalyticsMonitorParameter AnalyticsMonitor { get; }

    }
}
