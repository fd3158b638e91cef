/*
 * A rock actor that falls under gravity from where KillWithARockTrigger spawns it. Its full hitbox
 * kills a player who is not invincible. When bounceable, a 4-pixel strip at its top lets the
 * player bounce off it instead, after which it stops colliding. The first vertical impact plays
 * the break sound and removes the kill collider, and what follows depends on what was hit. Debris
 * pieces are a nested entity that only fall and vanish off camera.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BondingHelper.Triggers
{
    public class DeadlyScaryRock : Actor
    {
        private Image rockImage;
        private string debrisPath;
        private bool ignoreSemisolids;
        private string breakSound;
        private bool bounceable;
        private int debrisCount;
        /// <summary>
        /// Counts solid impacts: the first one only kicks the rock upward, and the next one breaks
        /// it.
        /// </summary>
        private int solidCollisions;
        private float rotation;
        public Vector2 speed;
        public float gravity;
        private readonly PlayerCollider killbox;
        private Collision onCollideV;
        private Random rand = new Random();


        public DeadlyScaryRock(Vector2 position, Image rockImage, string debrisPath, string breakSound, bool bounceable, bool ignoreSemisolids, int debrisCount) : base(position)
        {
            this.rockImage = rockImage;
            this.debrisPath = debrisPath;
            this.breakSound = breakSound;
            this.ignoreSemisolids = ignoreSemisolids;
            // With ignoreSemisolids set, the rock passes through jump-through platforms from the
            // start.
            IgnoreJumpThrus = ignoreSemisolids;
            this.bounceable = bounceable;
            this.debrisCount = debrisCount;

            Add(rockImage);
            onCollideV = OnCollideV;
            Collider = new Hitbox(rockImage.Width, rockImage.Height, 0f, 0f);

            if (bounceable) {
                Hitbox bounceBox = new Hitbox(rockImage.Width, 4f, 0f, 0f);
                Add(new PlayerCollider(Bounce, bounceBox, null));
            }

            killbox = new PlayerCollider(OnPlayer, null, null);
            Add(killbox);

            gravity = 130f;
            speed = Vector2.Zero;
            Visible = true;
            Collidable = true;
        }

        public void Bounce(Player player) {
            Audio.Play(breakSound);
            Celeste.Freeze(0.1f);
            player.Bounce(Top + 2f);
            Collidable = false;
        }


        public override void Update() {
            base.Update();
            // Moves first and then adds gravity, so a rock starting from rest stays put on its
            // first frame and then gains 130 pixels per second each second.
            MoveV(speed.Y * Engine.DeltaTime, onCollideV);
            speed.Y += gravity * Engine.DeltaTime;

            // Removed once its top is more than its height plus 4 pixels below the level's bottom
            // edge.
            if (Position.Y > (Scene as Level).Bounds.Bottom + rockImage.Height + 4)
            {
                RemoveSelf();
            }
        }

        private void OnPlayer(Player player) {
            if (!SaveData.Instance.Assists.Invincible) {
                player.Die(Vector2.Zero, false, true);
            }
        }


        private void OnCollideV(CollisionData data) {
            Audio.Play(breakSound);
            Remove(killbox);

            if (data.Hit is JumpThru && !ignoreSemisolids) {
                // From here it falls through the platform it hit. With gravity 130 the push
                // subtracts 195 from speed.Y, so a rock falling at 150 then moves up at 45.
                IgnoreJumpThrus = true;
                speed += new Vector2(0f, -gravity * 1.5f) ;
                SpawnDebris();
            }else if (data.Hit is Solid) {
                if (solidCollisions == 0) {
                    solidCollisions += 1;
                    // With gravity 130 this adds -215 to speed.Y, an upward kick.
                    speed += new Vector2(0f, -20f - gravity * 1.5f);
                }else if (solidCollisions > 0) {
                    SpawnDebris();
                    RemoveSelf();
                }
            }
        }

        public void SpawnDebris() {
            Vector2 debrisPosition = Position;
            for (int i = 0; i < debrisCount; i++)
            {
                // rand.Next(n) gives 0 to n-1. For a 16-pixel-wide rock, pieces start between 4
                // pixels left and 11 pixels right of Position, and 0 to 3 pixels below half its
                // height.
                debrisPosition = Position + new Vector2(-4 + rand.Next((int) rockImage.Width), (rockImage.Height / 2) + rand.Next(4));
                Image debrisImage = new Image(GFX.Game[debrisPath]);
                (Scene as Level).Add(new LessScaryDebris(debrisPosition, debrisImage));
            }
        }

        /// <summary>
        /// Debris never collides; it falls from rest with gravity 200 and is removed once below the
        /// level or outside the camera view.
        /// </summary>
        private class LessScaryDebris : Entity {
            private Image debrisImage;
            public Vector2 speed;
            public float gravity;
            private Random rand = new Random();

            public LessScaryDebris(Vector2 position, Image debrisImage) : base(position)
            {
                this.debrisImage = debrisImage;
                Add(debrisImage);

                Collider = new Hitbox(debrisImage.Width, debrisImage.Height, 0f, 0f);
                speed = Vector2.Zero;
                gravity = 200f;
                Collidable = false;
                Visible = true;
            }


            public override void Update() {
                base.Update();
                Position.Y += speed.Y * Engine.DeltaTime;
                speed.Y += gravity * Engine.DeltaTime;

                if (Position.Y > (Scene as Level).Bounds.Bottom + debrisImage.Height + 4 || !InView())
                {
                    RemoveSelf();
                }
            }

            private bool InView() {
                Camera camera = (Scene as Level).Camera;
                // The view is the 320 by 180 game screen, widened by the debris size on every
                // side.
                return X > camera.X - debrisImage.Width && Y > camera.Y - debrisImage.Height && X < camera.X + 320 + (debrisImage.Width) && Y < camera.Y + 180 + (debrisImage.Height);
            }
        }
    }
}
