/*
 * Checks which entities a MirrorEntityController marks with a MirrorReflection on the first frame.
 * Listed type names, with or without namespace, match exact types only. A SwapBlock's path entity
 * follows its block, and soloSwapBlockFix sets both depths.
 */
using Xunit;

namespace Celeste.Mod.BondingHelper.Tests
{
    public class MirrorEntityControllerTest : LevelTest
    {
        private const string Entities = PlayerJson + FloorJson
            + """{"name": "jumpThru", "id": 3, "x": 80, "y": 100, "width": 40},"""
            + """{"name": "swapBlock", "id": 4, "x": 200, "y": 60, "width": 24, "height": 24},""";

        [Fact]
        public void OnTheFirstUpdateItMirrorsEveryEntityOfAListedTypeButNoSubclass() {
            Load(Entities + """{"name": "BondingHelper/MirrorEntityController", "id": 5, "values": {"affectedEntities": "Celeste.Solid, JumpThru"}}""");
            // Nothing is mirrored at load; the controller acts during the first frame.
            Assert.False(Mirrored(Get<Solid>()));

            Frames(1);
            Assert.True(Mirrored(Get<Solid>()));
            Assert.True(Mirrored(Get<JumpThru>()));
            // SwapBlock derives from Solid yet stays unmirrored, so "Celeste.Solid" matches the
            // exact type only.
            Assert.False(Mirrored(Get<SwapBlock>()));
            Assert.False(Mirrored(Get<SwapBlock>().path));
            Assert.False(Mirrored(Get<Player>()));
        }

        [Theory]
        [InlineData(true, 1000000, 1000001)]
        [InlineData(false, 0, 0)]
        public void ASwapBlocksPathIsMirroredTooAndSoloSwapBlockFixPutsBothAtTheBack(bool fix, int blockDepth, int pathDepth) {
            // With the fix, the block moves to depth 1000000 and its path to 1000001, one step
            // further back. Without it, both keep depth 0.
            Load(Entities + $$"""{"name": "BondingHelper/MirrorEntityController", "id": 5, "values": {"affectedEntities": "SwapBlock", "soloSwapBlockFix": {{(fix ? "true" : "false")}}} }""");
            SwapBlock block = Get<SwapBlock>();

            Frames(1);
            Assert.True(Mirrored(block) && Mirrored(block.path));
            Assert.Equal(blockDepth, block.Depth);
            Assert.Equal(pathDepth, block.path.Depth);
        }
    }
}
