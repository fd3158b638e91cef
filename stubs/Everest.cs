// Stand-in for the mod loader (Everest) and for MonoMod's generated On.* hooks: a plain replacement
// written from the mod's callers, holding only what the mod, the example and the tests use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public virtual Type SettingsType => typeof(EverestModuleSettings);
        public virtual Type SessionType => typeof(EverestModuleSession);
        public virtual Type SaveDataType => typeof(EverestModuleSaveData);

        public abstract void Load();

        public abstract void Unload();
    }

    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public class EverestModuleSaveData { }

    public static class Everest
    {
        public static readonly List<EverestModule> Modules = new List<EverestModule>();

        /// <summary>
        /// What the loader does with a module it has created: makes its settings, session and
        /// save data from the module's types, then loads it.
        /// </summary>
        public static void Register(EverestModule module) {
            module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
            module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
            module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
            Modules.Add(module);
            module.Load();
        }
    }

    public enum LogLevel
    {
        Info
    }

    public static class Logger
    {
        public static void SetLogLevel(string tag, LogLevel level) { }

        public static void Log(string tag, string text) {
            Console.WriteLine($"[{tag}] {text}");
        }
    }
}

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public readonly string[] IDs;

        public CustomEntityAttribute(params string[] ids) {
            IDs = ids;
        }
    }
}

namespace Celeste.Mod.Helpers
{
    public static class FakeAssembly
    {
        /// <summary>
        /// An assembly whose types are the game's and those of the registered modules.
        /// </summary>
        public static Assembly GetFakeEntryAssembly() {
            return new Fake();
        }

        private class Fake : Assembly
        {
            public override Type[] GetTypes() {
                return Everest.Modules.Select(m => m.GetType().Assembly).Prepend(typeof(Everest).Assembly)
                    .Distinct().SelectMany(a => a.GetTypes()).ToArray();
            }
        }
    }
}

namespace On.Monocle
{
    public static class Scene
    {
        public delegate void orig_BeforeUpdate(global::Monocle.Scene self);

        public delegate void hook_BeforeUpdate(orig_BeforeUpdate orig, global::Monocle.Scene self);

        public static event hook_BeforeUpdate BeforeUpdate;

        /// <summary>
        /// Calls the hooks, the last attached outermost, the innermost calling the real method.
        /// </summary>
        internal static void Run(global::Monocle.Scene self, orig_BeforeUpdate real) {
            orig_BeforeUpdate call = real;
            foreach (hook_BeforeUpdate hook in BeforeUpdate?.GetInvocationList() ?? new Delegate[0]) {
                orig_BeforeUpdate inner = call;
                call = scene => hook(inner, scene);
            }
            call(self);
        }
    }
}
