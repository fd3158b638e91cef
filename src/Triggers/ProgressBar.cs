/*
 * Draws a background bar and an icon that slides along it in proportion to the player's progress
 * between start and end on one axis. ProgressBarTrigger creates it, sets its player and drives its
 * alpha. Until setPlayer is called the progress is 0, and alpha starts at 0, so nothing shows. HD
 * bars draw in HUD space and keep updating while the level is frozen. Other bars draw in game
 * pixels offset by the camera, so they stay fixed on screen.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BondingHelper.Triggers
{
    [Tracked(false)]
    public class ProgressBar : Entity
    {
        private MTexture barBG;
        private MTexture progressIcon;
        private Vector2 barOffset;
        private Vector2 iconOffset;
        private Player player;
        private float start;
        private float end;
        private BarOrientations orientation;
        public bool HD;
        /// <summary>
        /// Multiplies the draw colour, so 0 hides the bar and 1 shows it fully.
        /// </summary>
        public float alpha;
        /// <summary>
        /// Triggers read this to keep only one bar showing at a time.
        /// </summary>
        public bool displayed;

        public ProgressBar(float xOffset, float barYOffset, float iconYOffset, MTexture bgImage, MTexture progressIcon, float start, float end, BarOrientations orientation, bool HD) {
            this.barBG = bgImage;
            this.start = start;
            this.end = end;
            this.orientation = orientation;
            this.progressIcon = progressIcon;
            this.barOffset = new Vector2(xOffset, barYOffset);
            this.iconOffset = new Vector2(xOffset, iconYOffset);
            this.HD = HD;
            if (HD) {
                Tag = Tags.HUD | Tags.FrozenUpdate;
            }
        }

        public override void Render() {
            if (HD) {
                barBG.Draw(barOffset, Vector2.Zero, Color.White * alpha);
                // As in game pixels, the icon travels the bar width minus its own, so at 100% its
                // right edge meets the bar's.
                progressIcon.Draw(iconOffset + new Vector2(CalcDistPercent() * (barBG.Width - progressIcon.Width), 0), Vector2.Zero, Color.White * alpha);
            } else {
                barBG.Draw(barOffset + (Scene as Level).Camera.Position, Vector2.Zero, Color.White * alpha);
                Vector2 offset = iconOffset + (Scene as Level).Camera.Position + new Vector2(CalcDistPercent() * (barBG.Width - progressIcon.Width), 0);
                // Flooring keeps the icon on whole game pixels.
                progressIcon.Draw(Calc.Floor(offset), Vector2.Zero, Color.White * alpha);
            }
        }

        /// <summary>
        /// Returns 0 before start, 1 past end, and otherwise the share of the span covered. For
        /// LeftToRight with start 100 and end 300, a player at X 250 gives 150 / 200 = 0.75.
        /// </summary>
        public float CalcDistPercent() {
            if (player == null) {
                return 0;
            }
            float fullDist = Math.Abs(start - end);
            float baseDist;
            switch (orientation) {
                // LeftToRight, and any value outside the enum, use the horizontal increasing case.
                default:
                    if (player.Position.X >= start && player.Position.X <= end) {
                        baseDist = player.Position.X - start;
                    } else if (player.Position.X < start) {
                        return 0;
                    } else {
                        return 1;
                    }
                    break;
                case BarOrientations.RightToLeft:
                    if (player.Position.X <= start && player.Position.X >= end) {
                        baseDist = start - player.Position.X;
                    } else if (player.Position.X > start) {
                        return 0;
                    } else {
                        return 1;
                    }
                    break;
                // Y grows downward, so bottom-to-top progress counts from the larger start Y
                // toward the smaller end Y.
                case BarOrientations.BottomToTop:
                    if (player.Position.Y <= start && player.Position.Y >= end) {
                        baseDist = start - player.Position.Y;
                    } else if (player.Position.Y > start) {
                        return 0;
                    } else {
                        return 1;
                    }
                    break;
                case BarOrientations.TopToBottom:
                    if (player.Position.Y >= start && player.Position.Y <= end) {
                        baseDist = player.Position.Y - start;
                    } else if (player.Position.Y < start) {
                        return 0;
                    } else {
                        return 1;
                    }
                    break;
            }
            return Math.Abs(baseDist / fullDist);
        }

        public void setPlayer(Player player) {
            this.player = player;
        }
    }
}
