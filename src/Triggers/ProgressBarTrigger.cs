/*
 * Each trigger builds its ProgressBar in the constructor and adds it to the scene on Awake. On
 * entry it fades the bar in if no other bar is showing. Its first two nodes mark the tracked span,
 * ordered by orientation so that start is where progress reads 0. RemoveBarTrigger finds these
 * triggers through the tracker to fade their bars out.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BondingHelper.Triggers
{
    public enum BarOrientations
    {
        LeftToRight = 1,
        RightToLeft = 2,
        BottomToTop = 3,
        TopToBottom = 4
    }

    [CustomEntity("BondingHelper/ProgressBarTrigger")]
    [Tracked(false)]
    public class ProgressBarTrigger : Trigger
    {
        /// <summary>
        /// RemoveBarTrigger adds this id to DoNotLoad in its chapter-restart mode.
        /// </summary>
        public EntityID id;
        private Vector2[] nodes;
        public float start;
        public float end;
        public float fadeInLength;
        public float barYOffset;
        public float iconYOffset;
        private MTexture progressIcon;
        public ProgressBar bar;

        public ProgressBarTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset)
        {
            this.id = id;
            BarOrientations orientation = data.Enum("orientation", BarOrientations.LeftToRight);
            nodes = data.NodesOffset(offset);
            // Needs at least two nodes. RightToLeft with node X values 300 and 100 gives start 300
            // and end 100. BottomToTop takes the larger Y as start, since Y grows downward.
            switch (orientation) {
                case BarOrientations.LeftToRight:
                    start = Math.Min(nodes[0].X, nodes[1].X);
                    end = Math.Max(nodes[0].X, nodes[1].X);
                    break;
                case BarOrientations.RightToLeft:
                    start = Math.Max(nodes[0].X, nodes[1].X);
                    end = Math.Min(nodes[0].X, nodes[1].X);
                    break;
                case BarOrientations.BottomToTop:
                    start = Math.Max(nodes[0].Y, nodes[1].Y);
                    end = Math.Min(nodes[0].Y, nodes[1].Y);
                    break;
                case BarOrientations.TopToBottom:
                    start = Math.Min(nodes[0].Y, nodes[1].Y);
                    end = Math.Max(nodes[0].Y, nodes[1].Y);
                    break;
            }

            bool HD = data.Bool("HD", false);
            fadeInLength = data.Float("fadeInLength", 1);
            barYOffset = data.Float("barYOffset", HD ? 20 : 4);
            iconYOffset = data.Float("iconYOffset", HD ? 20: 0);
            MTexture bgImage = GFX.Game[data.Attr("barBG", HD ? "BondingHelper/ProgressBar/barBGLarge" : "BondingHelper/ProgressBar/barBG")];
            progressIcon = GFX.Game[data.Attr("progressIcon", HD ? "BondingHelper/ProgressBar/progressIconLarge" : "BondingHelper/ProgressBar/progressIcon")];
            // The bar is centred horizontally, in the 1920-wide HUD space for HD and the 320 game
            // pixels otherwise; it is pinned to 0 if wider.
            float renderX = ((HD ? 1920f : 320f) - bgImage.Width) / 2;
            if (renderX < 0) { renderX = 0; }
            bar = new ProgressBar(renderX, barYOffset, iconYOffset, bgImage, progressIcon, start, end, orientation, HD);
            bar.displayed = false;
        }

        public override void OnEnter(Player player) {
            if (!bar.displayed) {
                // If another bar is already shown, this trigger removes itself and leaves its own
                // bar in the scene at alpha 0.
                foreach (ProgressBar otherBar in Scene.Tracker.GetEntities<ProgressBar>()) {
                    if (otherBar.displayed) {
                        RemoveSelf();
                        return;
                    }
                }

                bar.setPlayer(player);
                Add(new Coroutine(FadeInComponent(bar), true));
            }
        }

        /// <summary>
        /// The bar is added here, before the base Awake, so it exists from the start at alpha 0.
        /// </summary>
        public override void Awake(Scene scene) {
            Scene.Add(bar);
            base.Awake(scene);
        }

        /// <summary>
        /// Sets displayed first so other triggers see it at once. f rises by DeltaTime /
        /// fadeInLength per frame, so the fade takes about fadeInLength seconds, and a length of 0
        /// or less jumps straight to full.
        /// </summary>
        private IEnumerator FadeInComponent(ProgressBar progressBar) {
            progressBar.displayed = true;
            if (fadeInLength > 0) {
                for (float f = 0f; f < 1f; f += Engine.DeltaTime / fadeInLength) {
                    progressBar.alpha = Ease.CubeOut(f);
                    yield return null;
                }
            }
            progressBar.alpha = 1f;
        }
    }
}
