/*
 * Tests DeadlyScaryRock, the rock that KillWithARockTrigger drops. The tests add rocks directly
 * with Drop and then step frames until the rock bounces or is removed, checking player death,
 * bouncing, debris counts and removal. RunUntil caps each wait so that a condition that never
 * holds fails the test.
 */
using System;
using System.Linq;
using Celeste.Mod.BondingHelper.Triggers;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace Celeste.Mod.BondingHelper.Tests
{
    public class RockTest : LevelTest
    {
        private const string JumpThruJson = """{"name": "jumpThru", "id": 3, "x": 80, "y": 100, "width": 40}""";

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EnteringTheTriggerDropsARockAtTheNodeThatKillsThePlayerItLandsOn(bool invincible) {
            SaveData.Instance.Assists.Invincible = invincible;
            Load(PlayerJson + FloorJson + """{"name": "BondingHelper/KillWithARockTrigger", "id": 3, "x": 190, "y": 130, "width": 30, "height": 40, "nodes": [[196, 0]]}""");

            Player player = MovePlayer(204, 170, 2);
            // The rock appears at the node's x plus the 1000 offset, the same offset Drop uses.
            Assert.Equal(new Vector2(1196, 484), Get<DeadlyScaryRock>().Position);
            Frames(120);
            // With the invincibility assist on, the rock lands on the player without killing them.
            Assert.Equal(!invincible, player.Dead);
        }

        [Fact]
        public void APlayerLandingOnTopOfABounceableRockBouncesAndLives() {
            Load(PlayerJson);
            DeadlyScaryRock rock = Drop(100, 50);

            Player player = MovePlayer(108, 52, 10);
            Assert.False(player.Dead);
            // After the player bounces on the rock, the rock stops being collidable.
            Assert.False(rock.Collidable);
        }

        [Fact]
        public void OnAJumpThruItPopsUpSpawnsDebrisAndThenFallsThrough() {
            Load(JumpThruJson);
            DeadlyScaryRock rock = Drop(90, 60);

            RunUntil(() => Debris() > 0);
            Assert.Equal(3, Debris());
            // A negative Y speed means the rock popped upward off the jump-through.
            Assert.True(rock.speed.Y < 0);
            RunUntil(() => rock.Y > 600);
        }

        [Fact]
        public void WithIgnoreSemisolidsItFallsStraightThroughAndIsRemovedBelowTheLevel() {
            Load(JumpThruJson);
            DeadlyScaryRock rock = Drop(90, 60, true);

            // Stopping on either an upward bounce or removal shows which happened first. A null
            // Scene proves the rock never bounced.
            RunUntil(() => rock.speed.Y < 0 || rock.Scene == null);
            Assert.Null(rock.Scene);
            Assert.Equal(0, Debris());
        }

        [Fact]
        public void OnASolidItHopsOnceThenShattersOnTheSecondHit() {
            Load(FloorJson);
            DeadlyScaryRock rock = Drop(100, 140);

            RunUntil(() => rock.speed.Y < 0);
            Assert.Equal(0, Debris());
            RunUntil(() => rock.Scene == null);
            Assert.Equal(3, Debris());
        }

        private DeadlyScaryRock Drop(float x, float y, bool ignoreSemisolids = false) {
            // The last argument is 3, and the tests that count debris expect three pieces.
            DeadlyScaryRock rock = new DeadlyScaryRock(new Vector2(1000 + x, 500 + y), new Image(GFX.Game["BondingHelper/KillWithARock/defaultRock"]),
                "BondingHelper/KillWithARock/defaultDebris", "event:/BondingHelper_RockBreak", true, ignoreSemisolids, 3);
            Level.Add(rock);
            // One frame lets the level process the pending add before the rock is returned.
            Frames(1);
            return rock;
        }

        private int Debris() {
            // Debris is matched by its type name.
            return Level.Entities.Count(e => e.GetType().Name == "LessScaryDebris");
        }

        private void RunUntil(Func<bool> condition) {
            // The 600-frame cap ends the loop even if the condition never becomes true, so the
            // assert below fails instead of the test hanging.
            for (int i = 0; i < 600 && !condition(); i++) {
                Frames(1);
            }
            Assert.True(condition());
        }
    }
}
