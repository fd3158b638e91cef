/*
 * Shared base for the level tests. The tests share static state: SaveData.Instance, the module
 * registration and hooks, and Console.Out while Render captures output. For that reason the
 * assembly turns off parallel test runs, and each test resets the invincible assist in its
 * constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Celeste.Mod.BondingHelper.Tests
{
    /// <summary>
    /// Registers the module as the loader does and loads levels at world (1000, 500), 320×180,
    /// through the stand-in's loader; unloads the module after each test.
    /// </summary>
    public abstract class LevelTest : IDisposable
    {
        /// <summary>
        /// Both fragments end in a comma so they can be concatenated; Load parses with
        /// AllowTrailingCommas. The player's hitbox spans y from 159 to 170, so its bottom touches
        /// the floor's top at 170 without overlapping it.
        /// </summary>
        protected const string PlayerJson = """{"name": "player", "id": 1, "x": 20, "y": 170},""";
        protected const string FloorJson = """{"name": "solid", "id": 2, "y": 170, "width": 320, "height": 10},""";
        protected readonly BondingHelperModule Module = new BondingHelperModule();
        protected Level Level;
        private LevelData data;

        protected LevelTest() {
            SaveData.Instance.Assists.Invincible = false;
            Everest.Register(Module);
        }

        public void Dispose() {
            Module.Unload();
        }

        protected void Load(string entities) {
            // In the $$ raw string only {{entities}} is interpolated; single braces are literal
            // JSON.
            data = new LevelData(JsonDocument.Parse($$"""{"level": "test", "bounds": [1000, 500, 320, 180], "entities": [{{entities}}]}""", new JsonDocumentOptions { AllowTrailingCommas = true }).RootElement);
            Level = new Level(data, new Session());
        }

        protected void Retry() {
            // Rebuilds from the last loaded LevelData while keeping the session, as a game retry
            // would.
            Level = new Level(data, Level.Session);
        }

        protected T Get<T>() where T : Entity {
            return Level.Entities.OfType<T>().First();
        }

        protected void Frames(int count) {
            for (int i = 0; i < count; i++) {
                // BeforeUpdate runs first so that pending adds and removes, and any hooks on it,
                // apply before entities update, the same order Program uses.
                Level.BeforeUpdate();
                Level.Update();
            }
        }

        /// <summary>
        /// Puts the player at a level-relative position and runs frames.
        /// </summary>
        protected Player MovePlayer(float x, float y, int frames = 1) {
            Player player = Get<Player>();
            // The 1000 and 500 must match the bounds written by Load.
            player.Position = new Vector2(1000 + x, 500 + y);
            Frames(frames);
            return player;
        }

        protected string Render() {
            TextWriter output = Console.Out;
            StringWriter rendered = new StringWriter();
            // Every draw prints a line, so redirecting Console.Out captures one render as text;
            // the original writer is restored afterwards.
            Console.SetOut(rendered);
            Level.Render();
            Console.SetOut(output);
            return rendered.ToString();
        }

        protected static bool Mirrored(Entity entity) {
            return entity.Components.OfType<MirrorReflection>().Any();
        }
    }
}
