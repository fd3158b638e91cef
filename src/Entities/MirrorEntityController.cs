/*
 * Each controller placed in a map overwrites static state with its list of types to mirror and
 * resets init. On the next scene update, the module's BeforeUpdate hook scans the scene once. It
 * adds a MirrorReflection to every entity whose exact type is in the list, plus one to each such
 * swap block's path. Since the state is static, the most recently constructed controller decides
 * what is mirrored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BondingHelper.Entities
{
    [CustomEntity("BondingHelper/MirrorEntityController")]
    public class MirrorEntityController : Entity
    {
        static HashSet<Type> toMirror = new HashSet<Type>();

        static bool soloSwapBlockFix = false;
        /// <summary>
        /// False until a scan has run; each new controller sets it back to false so its own list
        /// gets applied.
        /// </summary>
        static bool init = false;


        public MirrorEntityController(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            init = false;
            toMirror = Utils.TypeHelper.ParseTypeList(data.Attr("affectedEntities",""));
            soloSwapBlockFix = data.Bool("soloSwapBlockFix", false);

            String typesToMirror = "";
            foreach (Type type in toMirror)
            {
                typesToMirror += type.Name + ", ";
            }

            Logger.Log("BondingHelper", "Mirroring these types: "+typesToMirror);
        }

        public static void Load()
        {
            On.Monocle.Scene.BeforeUpdate += AddMirrorHook;
        }

        public static void Unload()
        {
            On.Monocle.Scene.BeforeUpdate -= AddMirrorHook;
        }

        private static void AddMirrorHook(On.Monocle.Scene.orig_BeforeUpdate orig, Scene self)
        {
            // The scan runs after the scene's own pre-update work, over a copy of its entity list.
            orig(self);

            if (!init)
            {
                init = true;
                List<Entity> entities = new List<Entity>(self.Entities);
                foreach (Entity entity in entities)
                {
                    if (toMirror.Contains(entity.GetType()))
                    {
                        Logger.Log("BondingHelper", $"Found entity of type {entity.GetType()} to mirror");
                        entity.Add(new MirrorReflection());

                        if (entity is SwapBlock swapBlock)
                        {
                            swapBlock.path.Add(new MirrorReflection());
                            if (soloSwapBlockFix) {
                                Logger.Log("BondingHelper", $"Setting swap block depth now!");
                                // A larger depth draws further back, so the path is drawn just
                                // behind its block.
                                swapBlock.Depth = 1000000;
                                swapBlock.path.Depth = 1000001;
                            }
                        }
                    }
                }
            }
           
        }
    }
}
