/*
 * Drives CustomCollectible and CoinCounter through level loads, player moves and frames, then
 * asserts on session flags, counters, DoNotLoad ids, fade, flight, visibility and rendered text.
 */
using System.Linq;
using Celeste.Mod.BondingHelper.Entities;
using Monocle;
using Xunit;

namespace Celeste.Mod.BondingHelper.Tests
{
    public class CustomCollectibleTest : LevelTest
    {
        [Fact]
        public void TouchSetsTheFlagAddsTheScoreOnceAndFliesUpFadingOut() {
            Load(PlayerJson + """{"name": "BondingHelper/CustomCollectible", "id": 2, "x": 100, "y": 100, "values": {"collectFlag": "got", "counterName": "coins", "scoreValue": 5}},"""
                + """{"name": "BondingHelper/CustomCollectible", "id": 3, "x": 200, "y": 100, "values": {"scoreValue": 3}}""");
            CustomCollectible coin = Get<CustomCollectible>();
            Sprite sprite = coin.Components.OfType<Sprite>().First();

            MovePlayer(108, 120);
            int alpha = 255;
            // Over 40 frames the alpha never rises and falls by at most 63 per frame. Ending at 0
            // therefore means the fade took at least 5 frames, since 4 × 63 = 252 < 255, and
            // finished within 40.
            for (int i = 0; i < 40; i++) {
                Frames(1);
                Assert.InRange(alpha - sprite.Color.A, 0, 63);
                alpha = sprite.Color.A;
            }
            Assert.True(Level.Session.GetFlag("got"));
            Assert.Equal(5, Level.Session.GetCounter("coins"));
            Assert.Equal(0, alpha);
            // Level y 100 is world y 600, so 552 means the coin ended 48 pixels higher.
            Assert.Equal(552f, coin.Y);
            Assert.False(coin.Visible || coin.Collidable);

            MovePlayer(208, 120);
            // This coin has no counterName, so its score of 3 lands in
            // bondingHelper_defaultCounter. It sits 100 pixels to the right, so the first touch
            // did not collect it.
            Assert.Equal(3, Level.Session.GetCounter("bondingHelper_defaultCounter"));
        }

        [Fact]
        public void FruitCountsNothingAndHidesAtOnceAndPersistentOneDoesNotLoadAgain() {
            Load(PlayerJson + """{"name": "BondingHelper/CustomCollectible", "id": 2, "x": 100, "y": 100, "values": {"collectFlag": "got", "fruit": true, "persistent": true}}""");
            CustomCollectible fruit = Get<CustomCollectible>();

            MovePlayer(108, 120);
            Assert.True(Level.Session.GetFlag("got"));
            Assert.Empty(Level.Session.Counters);
            Assert.False(fruit.Visible);
            // The id pairs the level name "test", set by LevelTest.Load, with entity id 2. Retry
            // reuses the session, and Level skips ids in DoNotLoad.
            Assert.Contains(new EntityID("test", 2), Level.Session.DoNotLoad);

            Retry();
            Assert.Empty(Level.Entities.OfType<CustomCollectible>());
        }
    }

    public class CoinCounterTest : LevelTest
    {
        [Fact]
        public void ShowsTheCounterOnceItsFlagIsSetAndStaysShown() {
            Load("""{"name": "BondingHelper/CoinCounter", "id": 1, "values": {"activateFlag": "show", "counterName": "coins", "renderX": 50, "renderY": 60}}""");
            CoinCounter counter = Get<CoinCounter>();
            Frames(1);
            // The counter is hidden before its flag is set, even after a frame has run.
            Assert.False(counter.Visible);

            Level.Session.SetFlag("show");
            Level.Session.SetCounter("coins", 7);
            Frames(1);
            Assert.Equal(Tags.HUD, counter.Tag);
            // The text is drawn at (50, 60) exactly, not offset by the level's world position, so
            // renderX and renderY are screen coordinates.
            Assert.Contains("text \"7\" at (50, 60)", Render());

            Level.Session.SetFlag("show", false);
            Frames(1);
            // Clearing the flag after the counter has been shown does not hide it again.
            Assert.True(counter.Visible);
        }
    }
}
