/*
 * A player touch runs OnPlayer once. It plays the sound and sets the optional flag, and for a
 * non-fruit collectible it also adds the score to the session counter and starts the fly-up. A
 * fruit collectible vanishes at once instead. In both cases a separate empty entity is added to
 * the scene to run the sparkle routine, and a persistent collectible's id goes into DoNotLoad so
 * it stays gone on later loads of the room this session.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.BondingHelper;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BondingHelper.Entities
{
    /// <summary>
    /// Collectible that sets a flag, adds its score to a session counter, and plays a fly-up or vanish
    /// effect with sparkles.
    /// </summary>
    [CustomEntity("BondingHelper/CustomCollectible")]
    public class CustomCollectible : Entity
    {
        private Sprite collectibleSprite;
        private string collectSound;
        private string collectFlag;
        private string counterName;
        private int score;
        private bool fruit;
        public bool Persistent;
        /// <summary>
        /// Guards OnPlayer so that overlapping the player on later frames does not collect twice.
        /// </summary>
        private bool collected;

        private EntityID id;


        public CustomCollectible(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
        {
            collected = false;
            collectFlag = data.Attr("collectFlag","").Equals("") ? null : data.Attr("collectFlag", "");
            counterName = data.Attr("counterName", "").Equals("") ? "bondingHelper_defaultCounter" : data.Attr("counterName", "");
            score = data.Int("scoreValue", 1);
            fruit = data.Bool("fruit", false);
            Persistent = data.Bool("persistent", false);
            this.id = id;
            collectSound = data.Attr("collectSound", "").Equals("") ? "event:/BondingHelper_CollectableCollect" : data.Attr("collectSound", "");

            Add(collectibleSprite = GFX.SpriteBank.Create(data.Attr("spriteName", "").Equals("")? "bondingHelper_defaultCollectable" : data.Attr("spriteName", "")));
            // The hitbox matches the sprite's size, with its top-left corner at the entity
            // position.
            base.Collider = new Hitbox(collectibleSprite.Width, collectibleSprite.Height, 0f, 0f);
            Add(new PlayerCollider(OnPlayer, null, null));
        }

        public void OnPlayer(Player player) {
            if (!collected) {
                collected = true;
                Audio.Play(collectSound, Position);
                if (collectFlag != null) {
                    (Scene as Level).Session.SetFlag(collectFlag, true);
                }
                if (!fruit) {
                    (Scene as Level).Session.SetCounter(counterName, (Scene as Level).Session.GetCounter(counterName) + score);
                }

                if (!fruit) {
                    Add(new Coroutine(FlyUpRoutine(), true));
                } else {
                    // Fruit skips the fly-up; hiding it and turning off collision here removes its
                    // presence at once.
                    Visible = (Collidable = false); 
                }
                	
                Entity entity = new Entity();
                Scene.Add(entity);
                entity.Add(new Coroutine(SparklesRoutine(), true));
                if (Persistent) {
                    (Scene as Level).Session.DoNotLoad.Add(id);
                }
            }
        }


        private IEnumerator FlyUpRoutine() {
			float p = 0f;
			float origY = Y;
			Color origColor = collectibleSprite.Color;
			// p grows by 2 per second, so the rise lasts about half a second. It stops early if
			// the collectible overlaps a solid, and the collectible is hidden either way. At p =
			// 0.5, CubeOut gives 0.875, so Y is 42 of the 48 pixels up.
			while (p < 1f && !CollideCheck<Solid>()) {
				Y = Calc.LerpSnap(origY, origY - 48f, Ease.CubeOut(p), 0.1f);
				if (p > 0.5f) {
					// Over the second half the sprite fades from full to nothing.
					collectibleSprite.Color = origColor * (1f - Ease.CubeOut((p - 0.5f) * 2f));
				}
				yield return null;
				p += 2f * Engine.DeltaTime;
			}
			Visible = (Collidable = false);
		}

        /// <summary>
        /// Adds five sparkle entities, one per frame, at random offsets within 66% of the sprite
        /// size around the starting centre. It then waits 36 frames and removes them one per frame.
        /// A 24-pixel sprite gives offsets of up to about 15.8 pixels each way.
        /// </summary>
        private IEnumerator SparklesRoutine()
        {
            float xBound = collectibleSprite.Width * 0.66f;
            float yBound = collectibleSprite.Height * 0.66f;
            Vector2 origCenter = Center;
            Random rng = new Random();

            Entity[] sparkleEntities = new Entity[5];
            for (int i = 0; i < 5; i++)
            {
                Entity entity = new Entity(origCenter);
                Sprite sprite = GFX.SpriteBank.Create("bondingHelper_defaultSparkles");
                entity.Add(sprite);
                entity.Position = origCenter + new Vector2(Calc.Range(rng, -xBound, xBound), Calc.Range(rng, -yBound, yBound));
                sparkleEntities[i] = entity;
                Scene.Add(entity);
                yield return null;
            }
            for (int i = 0; i < 36; i++)
            {
                yield return null;
            }
            for (int j = 0; j < sparkleEntities.Length; j++)
            {
                sparkleEntities[j].RemoveSelf();
                yield return null;
            }

        }
    }
}
