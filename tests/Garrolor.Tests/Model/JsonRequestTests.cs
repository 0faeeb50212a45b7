/*
 * Checks the JSON helpers in both directions: named members are appended to one StringBuilder, and
 * single values are written, parsed with SimpleJSON and read back. The boolean argument marks
 * whether a comma goes before the member. The first call passes false, and the expected text has
 * no comma before viewRect; the later calls pass true.
 */
using System.Text;
using Garrolor.Game;
using Garrolor.Game.Serialization;
using Xunit;

namespace Garrolor.Tests.Model
{
    public class JsonRequestTests
    {
        [Fact]
        public void WritesTheJsonDataOfARequest()
        {
            var text = new StringBuilder("{");
            JsonHelpers.Serialize(text, "viewRect", false, new TileIdRect(0, 10, 9, 19));
            JsonHelpers.Serialize(text, "groupId", true, 21);
            JsonHelpers.Serialize(text, "route", true, new[] { new TileId(1, 2), new TileId(2, 2) });
            // Stone is given 0 and does not appear in the expected text, so the test requires zero
            // amounts in a resource array to be left out.
            JsonHelpers.Serialize(text, "resources", true, new ResourceArray(new ResourceValue(ResourceTypeId.Wood, 10), new ResourceValue(ResourceTypeId.Stone, 0)));
            JsonHelpers.Serialize(text, "units", true, new UnitArray(new[] { new UnitTypeCountPair(UnitTypeId.Warrior, 3), new UnitTypeCountPair(UnitTypeId.Archer, 1) }));
            text.Append('}');

            Assert.Equal(
                "{\"viewRect\":{\"leftTopCorner\":{\"x\":0,\"y\":10},\"rightBottomCorner\":{\"x\":9,\"y\":19}}," +
                "\"groupId\":21,\"route\":[{\"x\":1,\"y\":2},{\"x\":2,\"y\":2}]," +
                "\"resources\":{\"Wood\":10},\"units\":{\"Warrior\":3,\"Archer\":1}}",
                text.ToString());
        }

        [Fact]
        public void ReadsBackWhatItWrites()
        {
            var text = new StringBuilder();
            // A negative coordinate is used so the round trip covers a minus sign in the written
            // number.
            JsonHelpers.Serialize(text, new TileId(-3, 4));
            var tile = JsonHelpers.DeserializeTileId(SimpleJSON.JSON.Parse(text.ToString()));
            Assert.Equal(new TileId(-3, 4), tile);

            // a battle's state with the seed 0 (its default) is still an object
            text.Clear();
            JsonHelpers.Serialize(text, new BattleState { Seed = 0, ArmyState = new BattleArmyState { Score = 5 } });
            var battle = JsonHelpers.DeserializeBattleState(SimpleJSON.JSON.Parse(text.ToString()));
            Assert.Equal(5, battle.ArmyState.Score);
        }
    }
}
