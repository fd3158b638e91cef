/*
 * A trigger that drops a new DeadlyScaryRock every time the player enters it. It passes along the
 * texture, sound, bounce, semisolid and debris settings, which are read with defaults in the
 * constructor.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BondingHelper.Triggers
{
    [CustomEntity("BondingHelper/KillWithARockTrigger")]
    public class KillWithARockTrigger : Trigger
    {
        private float nodeX;
        private string rockPath;
        private string debrisPath;
        private string breakSound;
        private bool bounceable;
        private bool ignoreSemisolids;
        private int debrisCount;
        /// <summary>
        /// Holds only the latest rock; earlier rocks keep falling on their own.
        /// </summary>
        private DeadlyScaryRock rock;

        public KillWithARockTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            // Requires at least one node; only its X is used, moved into world pixels like the
            // level bounds the rock is placed against.
            nodeX = data.Nodes[0].X + offset.X;
            rockPath = data.Attr("rockTexture", "BondingHelper/KillWithARock/defaultRock");
            debrisPath = data.Attr("debrisTexture", "BondingHelper/KillWithARock/defaultDebris");
            breakSound = data.Attr("breakSound", "event:/BondingHelper_RockBreak");
            bounceable = data.Bool("bounceable", true);
            ignoreSemisolids = data.Bool("ignoreSemisolids", false);
            debrisCount = data.Int("debrisCount", 3);
        }

        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            Level level = Scene as Level;
            // The texture is looked up again on each entry, so every rock gets its own Image.
            Image rockImage = new Image(GFX.Game[rockPath]);

            // Y is the level's top minus the rock height, so the rock starts just above the room,
            // with its left edge at the node's X.
            rock = new DeadlyScaryRock(new Vector2(nodeX, level.Bounds.Top - rockImage.Height), rockImage, debrisPath, breakSound, bounceable, ignoreSemisolids,debrisCount);
            level.Add(rock);
        }
    }
}
