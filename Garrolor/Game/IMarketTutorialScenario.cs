/*
 * Internal tutorial scenario aimed at one resource type, carrying its market analytics monitor.
 */
using System;
namespace Garrolor.Game
{
    internal interface IMarketTutorialScenario : ITutorialScenario, IDisposable
    {
        ResourceTypeId TargetResource { get; }
        MarketAnalyticsMonitorParameter AnalyticsMonitor { get; }

    }
}
