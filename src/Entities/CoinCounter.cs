/*
 * Shows a session counter's value as white text on the HUD layer. It starts hidden and becomes
 * visible once a chosen session flag is set, and nothing here hides it again afterwards.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using Celeste.Mod.BondingHelper;
using Celeste;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BondingHelper.Entities
{
    [Tracked(false)]
    [CustomEntity("BondingHelper/CoinCounter")]
    public class CoinCounter : Entity
    {
        private Vector2 renderOffset;
        private String activateFlag;
        private String counterName;

        public CoinCounter(EntityData data, Vector2 offset): base(data.Position + offset) {
            // Draw position in HUD coordinates; the entity's own map position is not used when
            // drawing.
            renderOffset = new Vector2(data.Int("renderX", 0), data.Int("renderY", 0));
            activateFlag = data.Attr("activateFlag", "");
            // An empty name falls back to the same default counter that CustomCollectible adds to.
            counterName = data.Attr("counterName","").Equals("") ? "bondingHelper_defaultCounter" : data.Attr("counterName", "");
            Visible = false;
            Tag = Tags.HUD;
        }

        public override void Render(){
            base.Render();
            ActiveFont.Draw((Scene as Level).Session.GetCounter(counterName).ToString(), renderOffset, Color.White);

        }

        public override void Update(){
            base.Update();
            if ((Scene as Level).Session.GetFlag(activateFlag)){
                Visible = true;
            }
        }
    }
}
