/*
 * Checks that the module's static Settings, Session and SaveData accessors return the instances
 * held by the registered module. It also checks that a MirrorEntityController mirrors a solid only
 * while that module is loaded.
 */
using Xunit;

namespace Celeste.Mod.BondingHelper.Tests
{
    public class BondingHelperModuleTest : LevelTest
    {
        private const string MirroredSolid = """{"name": "BondingHelper/MirrorEntityController", "id": 1, "values": {"affectedEntities": "Solid"}},"""
            + """{"name": "solid", "id": 2, "y": 170, "width": 320, "height": 10}""";

        [Fact]
        public void LoadAttachesTheMirrorHookAndUnloadDetachesIt() {
            Assert.Same(Module._Settings, Assert.IsType<BondingHelperModuleSettings>(BondingHelperModule.Settings));
            Assert.Same(Module._Session, Assert.IsType<BondingHelperModuleSession>(BondingHelperModule.Session));
            Assert.Same(Module._SaveData, Assert.IsType<BondingHelperModuleSaveData>(BondingHelperModule.SaveData));

            Load(MirroredSolid);
            Frames(1);
            Assert.True(Mirrored(Get<Solid>()));

            // After Unload, the same controller in a fresh level leaves the solid without a
            // MirrorReflection, so mirroring depends on the loaded module and not on the
            // controller alone. Dispose then calls Unload again.
            Module.Unload();
            Load(MirroredSolid);
            Frames(1);
            Assert.False(Mirrored(Get<Solid>()));
        }
    }
}
