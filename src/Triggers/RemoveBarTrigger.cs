/*
 * On entry, fades out the first progress bar found showing. Then, per restartMode, it either
 * leaves that bar's trigger in place, removes it until the room reloads, or removes it and keeps
 * it from loading again this session.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BondingHelper.Triggers
{
    [CustomEntity("BondingHelper/RemoveBarTrigger")]
    public class RemoveBarTrigger : Trigger
    {
        public float fadeOutLength;
        public RestartModes restartMode;
        /// <summary>
        /// Non-null while a fade runs, so only one bar fades per trigger at a time.
        /// </summary>
        private Coroutine fadeOutRoutine;

        public RemoveBarTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            fadeOutLength = data.Float("fadeOutLength");
            restartMode = data.Enum<RestartModes>("restartMode", RestartModes.AfterRetry);
        }

        public override void OnEnter(Player player) {
            foreach (ProgressBarTrigger trigger in Scene.Tracker.GetEntities<ProgressBarTrigger>()) {
                if (trigger.bar.displayed && fadeOutRoutine == null) {
                    fadeOutRoutine = new Coroutine(FadeOutComponent(trigger), true);
                    Add(fadeOutRoutine);
                }
            }
        }

        private IEnumerator FadeOutComponent(ProgressBarTrigger trigger) {
            // Stays true during the fade, so no other progress trigger starts a bar in the
            // meantime.
            trigger.bar.displayed = true;
            if (fadeOutLength > 0) {
                for (float f = 1f; f > 0f; f -= Engine.DeltaTime / fadeOutLength) {
                    // CubeOut keeps alpha high early on: at f = 0.5 it is 0.875.
                    trigger.bar.alpha = Ease.CubeOut(f);
                    yield return null;
                }
            }
            trigger.bar.alpha = 0f;
            trigger.bar.displayed = false;
            switch (restartMode) {
                case RestartModes.AfterRetry:
                    (Scene as Level).Remove(trigger);
                    break;
                case RestartModes.AfterChapterRestart:
                    (Scene as Level).Remove(trigger);
                    (Scene as Level).Session.DoNotLoad.Add(trigger.id);
                    break;
                case RestartModes.Immediately:
                    // The trigger stays, so entering it again can show the bar again.
                    break;
            }
            fadeOutRoutine = null;
        }


        public enum RestartModes
        {
            Immediately = 1,
            AfterRetry,
            AfterChapterRestart
        }
    }
}
