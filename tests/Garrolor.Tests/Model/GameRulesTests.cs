/*
 * Builds GameRules from JSON assembled in code and checks the building costs and market trade
 * values read back from it. MakeRules deserializes the text into GameRulesData and then passes
 * that data to GameRules.Sync; the tests then read back level 3 of the Palace and the Wood to
 * Stone rate.
 */
using System.Linq;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using SimpleJSON;
using Xunit;

namespace Garrolor.Tests.Model
{
    public class GameRulesTests
    {
        // Palace levels n = 1..10 cost n*100 wood (boost n hexanite) and take n*60 s; wood trades 3 for 1 stone.
        private static GameRules MakeRules()
        {
            // For n = 3 this produces upgradeTime 180, a base price of 300 wood and a boost price
            // of 3 hexanite; battle stats and income are left empty.
            var levels = string.Join(",", Enumerable.Range(1, 10).Select(n =>
                "{\"level\":" + n + ",\"upgradeTime\":" + (n * 60) + ",\"price\":{\"basePrice\":{\"Wood\":" + (n * 100) +
                "},\"boostPrice\":{\"Hexanite\":" + n + "}},\"battleStats\":{},\"income\":[]}"));
            // Cancelling uses a multiplier of 0.5, and Wood trades for Stone with the values 3 and
            // 1.
            var json = "{\"userEstimations\":{},\"buildingEstimations\":{\"cancelMultiplier\":0.5,\"typeEstimations\":{\"Palace\":{\"levelEstimations\":[" + levels + "]}}}," +
                "\"marketEstimations\":{\"resources\":{\"Wood\":{\"tradeValues\":{\"Stone\":{\"value1\":3,\"value2\":1}}}}}}";
            var data = new GameRulesData();
            JsonHelpers.DeserializeGameRulesData(data, JSON.Parse(json));
            var rules = new GameRules();
            rules.Sync(data);
            return rules;
        }

        [Fact]
        public void BuildingLevelHasItsPriceAndTime()
        {
            var rules = MakeRules();

            // The first argument is passed as null; level 3 is expected to cost 300 wood and take
            // 180 s.
            var costs = rules.GetBuildingCosts(null, TileBuildingId.Palace, 3);

            Assert.Equal(300, costs.Price.BasePrice[ResourceTypeId.Wood]);
            Assert.Equal(180, costs.UpgradeTime);
            Assert.Equal(3, rules.GetBuildingBoostPrice(TileBuildingId.Palace, 3)[ResourceTypeId.Hexanite]);
            Assert.Equal(600, rules.GetBuildingUpgradePrice(TileBuildingId.Palace, 3, false)[ResourceTypeId.Wood]);
            // 150 equals the level's 300 wood times the cancelMultiplier of 0.5.
            Assert.Equal(150, rules.GetBuildingCancelPrice(TileBuildingId.Palace, 3)[ResourceTypeId.Wood]);
        }

        [Fact]
        public void MarketExchangeRateComesFromTheRules()
        {
            var rules = MakeRules();

            var rate = rules.GetTradeData(ResourceTypeId.Wood, ResourceTypeId.Stone);

            Assert.Equal(3, rate.Value1);
            Assert.Equal(1, rate.Value2);
        }
    }
}
