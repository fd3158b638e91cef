/*
 * Tests for the progress bar that ProgressBarTrigger shows. The tests load levels from JSON built
 * by BarTrigger, move the player, run frames and read the bar's alpha, display state and progress
 * value, plus the x positions that DrawnX pulls from the render log. Between them they cover
 * fading in and out, icon placement for normal and HD art, progress in each orientation, and what
 * each RemoveBarTrigger restart mode does after a retry.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Celeste.Mod.BondingHelper.Triggers;
using Microsoft.Xna.Framework;
using Xunit;

namespace Celeste.Mod.BondingHelper.Tests
{
    public class ProgressBarTest : LevelTest
    {
        [Fact]
        public void EnteringFadesTheBarInAndItsIconFollowsThePlayerBetweenTheNodes() {
            // The first trigger fades in over half a second. The second starts at x 280, and both
            // share the same nodes.
            Load(PlayerJson + BarTrigger(3, 0, "\"fadeInLength\": 0.5") + BarTrigger(4, 280, ""));
            ProgressBarTrigger trigger = Get<ProgressBarTrigger>();

            MovePlayer(20, 170);
            Assert.Equal(0f, trigger.bar.alpha);
            Frames(15);
            // Fifteen frames into the half-second fade, alpha must be strictly between zero and
            // one.
            Assert.InRange(trigger.bar.alpha, 0.1f, 0.99f);
            Frames(20);
            Assert.Equal(1f, trigger.bar.alpha);

            MovePlayer(150, 170);
            // Player x 150 is halfway between the nodes at 50 and 250. The bar's left edge is
            // 1110, which is 1000 + (320 - 100) / 2 as in the centring test. The icon moves over
            // the bar width minus its own width, so it sits at 1110 plus half of 100 - 8.
            Assert.Equal(1110 + 0.5f * (100 - 8), DrawnX("progressIcon"));

            MovePlayer(300, 170, 2);
            // After entering the second trigger, exactly one ProgressBarTrigger remains in the
            // level.
            Assert.Single(Level.Entities.OfType<ProgressBarTrigger>());
        }

        [Theory]
        [InlineData("false", "barBG", "progressIcon")]
        [InlineData("true", "barBGLarge", "progressIconLarge")]
        public void TheBarIsCentredAndItsIconRunsFromTheBarsLeftEndUntilItsRightEdgeMeetsTheBars(string hd, string barBG, string icon) {
            // The game's engine width is its 320 game pixels, not the HUD's 1920.
            Monocle.Engine.Width = 320;
            Load(PlayerJson + BarTrigger(3, 0, $"\"HD\": {hd}, \"fadeInLength\": 0"));

            MovePlayer(20, 170);
            // The HD bar, 800 wide, is centred on the 1920 HUD. The normal bar, 100 wide, is
            // centred on the 320 engine width, plus the 1000 offset.
            Assert.Equal(hd == "true" ? (1920 - 800) / 2 : 1000 + (320 - 100) / 2, DrawnX(barBG));
            Assert.Equal(DrawnX(barBG), DrawnX(icon));
            MovePlayer(300, 170);
            // At full progress the icon's right edge lines up with the bar's right edge.
            Assert.Equal(DrawnX(barBG) + Width(barBG), DrawnX(icon) + Width(icon));
        }

        [Theory]
        [InlineData("LeftToRight")]
        [InlineData("RightToLeft")]
        [InlineData("BottomToTop")]
        [InlineData("TopToBottom")]
        public void ProgressIsNoneBeforeTheStartHalfInTheMiddleAndFullPastTheEnd(string orientation) {
            Load(PlayerJson + $$"""{"name": "BondingHelper/ProgressBarTrigger", "id": 3, "nodes": [[50, 20], [250, 120]], "values": {"orientation": "{{orientation}}"} }""");
            ProgressBarTrigger trigger = Get<ProgressBarTrigger>();
            Player player = Get<Player>();
            trigger.bar.setPlayer(player);
            float direction = Math.Sign(trigger.end - trigger.start);
            // The direction sign makes the three samples sit before the start, at the midpoint and
            // past the end, even when end is less than start. The expected progress is then i /
            // 2f, giving 0, 0.5 and 1.
            float[] along = { trigger.start - 10 * direction, (trigger.start + trigger.end) / 2, trigger.end + 10 * direction };

            for (int i = 0; i < 3; i++) {
                // Vertical orientations read the player's Y and horizontal ones read its X, so
                // only that axis is set.
                player.Position = orientation.EndsWith("Top") || orientation.EndsWith("Bottom") ? new Vector2(0, along[i]) : new Vector2(along[i], 0);
                Assert.Equal(i / 2f, trigger.bar.CalcDistPercent());
            }
        }

        /// <summary>
        /// Each case gives the restart mode, whether the trigger is still in the level right after
        /// the fade-out, and whether a bar trigger exists after a retry.
        /// </summary>
        [Theory]
        [InlineData("AfterRetry", false, true)]
        [InlineData("AfterChapterRestart", false, false)]
        [InlineData("Immediately", true, true)]
        public void RemoveBarFadesTheBarOutAndItsRestartModeSaysWhenTheBarsTriggerComesBack(string mode, bool keptNow, bool loadedAfterRetry) {
            Load(PlayerJson + BarTrigger(3, 0, "\"fadeInLength\": 0")
                + $$"""{"name": "BondingHelper/RemoveBarTrigger", "id": 4, "x": 200, "y": 130, "width": 40, "height": 40, "values": {"fadeOutLength": 0.5, "restartMode": "{{mode}}"} }""");
            ProgressBarTrigger trigger = Get<ProgressBarTrigger>();
            MovePlayer(20, 170, 2);
            Assert.Equal(1f, trigger.bar.alpha);

            // The remove trigger covers x 200 to 240, so this lands the player inside it partway
            // through its half-second fade-out.
            MovePlayer(220, 170, 15);
            Assert.InRange(trigger.bar.alpha, 0.01f, 0.99f);
            Frames(20);
            Assert.Equal(0f, trigger.bar.alpha);
            Assert.False(trigger.bar.displayed);
            Assert.Equal(keptNow, Level.Entities.Contains(trigger));
            // A trigger that is kept must show the bar again when the player re-enters it.
            if (keptNow) {
                MovePlayer(20, 170);
                Assert.True(trigger.bar.displayed);
            }

            Retry();
            Assert.Equal(loadedAfterRetry, Level.Entities.OfType<ProgressBarTrigger>().Any());
        }

        private static string BarTrigger(int id, int x, string values) {
            return $$"""{"name": "BondingHelper/ProgressBarTrigger", "id": {{id}}, "x": {{x}}, "y": 130, "width": 40, "height": 40, "nodes": [[50, 0], [250, 0]], "values": { {{values}} } },""";
        }

        private float DrawnX(string texture) {
            // Reads the x from the first "draw ... at (x," record for the texture in the render
            // output. The invariant culture matches the dot used as the decimal separator.
            return float.Parse(Regex.Match(Render(), $@"draw BondingHelper/ProgressBar/{texture} at \(([-\d.]+),").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        private static int Width(string texture) {
            return GFX.Game["BondingHelper/ProgressBar/" + texture].Width;
        }
    }
}
