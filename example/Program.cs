// Does the host's part and no more: loads the module as the loader does, loads the level of the
// map file named on the command line, runs its steps and prints the state after each one.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BondingHelper;
using Microsoft.Xna.Framework;
using Monocle;

// Reads the JSON map named by the first argument, builds one Level from it and replays its "steps"
// in order. A retry step rebuilds the level with the same session. A render step draws. Any other
// step slides the first player in a straight line over a number of frames. After every step it
// prints the cumulative frame count, the player, the session's flags, counters and DoNotLoad ids,
// and then every entity, marking those that carry a MirrorReflection.
BondingHelperModule module = new BondingHelperModule();
Everest.Register(module);
JsonElement map = JsonDocument.Parse(File.ReadAllText(args[0])).RootElement;
// A missing "invincible" property leaves the assist off; it is set before the level is built.
SaveData.Instance.Assists.Invincible = map.TryGetProperty("invincible", out JsonElement invincible) && invincible.GetBoolean();
LevelData data = new LevelData(map);
Level level = new Level(data, new Session());
int frame = 0;
foreach (JsonElement step in map.GetProperty("steps").EnumerateArray()) {
    if (step.TryGetProperty("retry", out _)) {
        Console.WriteLine("retry");
        // Keeping the old Session carries its flags, counters and DoNotLoad ids into the new
        // level, so entities recorded in DoNotLoad are not rebuilt.
        level = new Level(data, level.Session);
    } else if (step.TryGetProperty("render", out _)) {
        Console.WriteLine("render");
        level.Render();
    } else {
        // First throws if the level holds no Player entity.
        Player player = level.Entities.OfType<Player>().First();
        Vector2 from = player.Position;
        // "to" is level-relative: with bounds [1000, 500, …] and "to" [108, 120] the target is
        // world (1108, 620).
        Vector2 to = new Vector2(data.Bounds.X + step.GetProperty("to")[0].GetSingle(), data.Bounds.Y + step.GetProperty("to")[1].GetSingle());
        int frames = step.GetProperty("frames").GetInt32();
        Console.WriteLine($"to {Calc.Text(to)} over {frames} frames");
        for (int i = 1; i <= frames; i++, frame++) {
            // Because i runs from 1 to frames, the last frame lands exactly on the target. A step
            // of 0 frames neither moves the player nor advances the count. The position is set
            // before the frame, so that frame's collision checks see it.
            player.Position = Vector2.Lerp(from, to, i / (float) frames);
            level.BeforeUpdate();
            level.Update();
        }
    }
    Session session = level.Session;
    Player shown = level.Entities.OfType<Player>().First();
    Console.WriteLine($"frame {frame}: player {Calc.Text(shown.Position)} {(shown.Dead ? "dead" : "alive")}; flags [{string.Join(", ", session.Flags)}]; "
        + $"counters [{string.Join(", ", session.Counters.Select(c => $"{c.Key}={c.Value}"))}]; doNotLoad [{string.Join(", ", session.DoNotLoad.Select(id => $"{id.Level}:{id.ID}"))}]");
    foreach (Entity entity in level.Entities) {
        Console.WriteLine($"  {entity.GetType().Name} {Calc.Text(entity.Position)} {(entity.Visible ? "visible" : "hidden")} depth {entity.Depth}"
            + (entity.Components.OfType<MirrorReflection>().Any() ? " mirrored" : ""));
    }
}
module.Unload();
