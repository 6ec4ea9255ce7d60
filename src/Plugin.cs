using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ValHUD
{
    // The start: the mod loader creates this component, and Awake sets everything going.
    [BepInPlugin(Guid, "ValHUD", "1.6.1")]
    [BepInDependency(SkillsReworkedXp.Guid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(TalentTreePoints.Guid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "ValHUD";

        internal static ManualLogSource Log;

        // The plug-in's own folder: its icons and fonts sit beside it.
        internal static string Folder => Path.GetDirectoryName(typeof(Plugin).Assembly.Location);

        private void Awake()
        {
            Log = Logger;
            HudConfig.Bind(Config);
            EditMode.Available = true;
            var harmony = new Harmony(Guid);
            ValHudController.Patch(harmony);
            TalentBuffs.Apply(harmony);
            Config.SettingChanged += (_, e) => ValHudController.OnSettingChanged(e.ChangedSetting);
        }
    }
}
