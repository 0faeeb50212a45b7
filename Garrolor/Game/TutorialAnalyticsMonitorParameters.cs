/*
 * Two plain property bags of analytics screen-name strings: one for market steps (resource choice,
 * its value, trade and back buttons), one for selecting and creating a building.
 */
namespace Garrolor.Game
{
  public class MarketAnalyticsMonitorParameter
  {
    public string ScreenNameSelectResource { get; set; }
    public string ScreenNameSelectResourceValue { get; set; }
    public string ScreenNameClickTradeButton { get; set; }
    public string ScreenNameClickBackButton { get; set; }
  }

  public class BuildingAnalyticsMonitorParameter
  {
    public string ScreenNameAfterSelectBuilding { get; set; }
    public string ScreenNameAfterCreateBuilding { get; set; }
  }
}
