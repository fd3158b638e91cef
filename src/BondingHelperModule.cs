/*
 * Registers the mod with Everest. The constructor stores the single instance that the static
 * Settings, Session and SaveData accessors cast from, and Load and Unload install and remove the
 * mirror controller's scene hook.
 */
using System;
using Monocle;

namespace Celeste.Mod.BondingHelper {
    public class BondingHelperModule : EverestModule {
        public static BondingHelperModule Instance { get; private set; }

        public override Type SettingsType => typeof(BondingHelperModuleSettings);
        public static BondingHelperModuleSettings Settings => (BondingHelperModuleSettings) Instance._Settings;

        public override Type SessionType => typeof(BondingHelperModuleSession);
        public static BondingHelperModuleSession Session => (BondingHelperModuleSession) Instance._Session;

        public override Type SaveDataType => typeof(BondingHelperModuleSaveData);
        public static BondingHelperModuleSaveData SaveData => (BondingHelperModuleSaveData) Instance._SaveData;

        public BondingHelperModule() {
            Instance = this;
            Logger.SetLogLevel(nameof(BondingHelperModule), LogLevel.Info);
        }


        public override void Load()
        {
            Entities.MirrorEntityController.Load();

        }

        /// <summary>
        /// Must remove the same hook that Load added, so that scene updates no longer call into the
        /// mod after it unloads.
        /// </summary>
        public override void Unload()
        {
            Entities.MirrorEntityController.Unload();
        }

    }
}
