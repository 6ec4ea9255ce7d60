// The host's commands for the other mods' state. The mods come from the plug-ins folder, so the
// host does not reference them: it calls their setters by reflection.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using SysConsole = System.Console;

static partial class Program
{
    static readonly string[] ModFolders = { "SkillsReworked", "TalentTree", "PathOfValheiman" };

    // Every plug-in, or with VALHUD_NO_MODS=1 every plug-in folder but the other mods'.
    static void StartPlugins()
    {
        if (Environment.GetEnvironmentVariable("VALHUD_NO_MODS") != "1") { Chainloader.Start(Paths.PluginPath); return; }
        foreach (var dir in Directory.GetDirectories(Paths.PluginPath).OrderBy(d => d, StringComparer.Ordinal))
            if (!ModFolders.Contains(Path.GetFileName(dir))) Chainloader.Start(dir);
    }

    static object Call(string type, string method, params object[] args)
    {
        var t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type, false)).FirstOrDefault(x => x != null)
            ?? throw new ArgumentException(type + " is not loaded (the mod is missing)");
        return t.GetMethod(method).Invoke(null, args);
    }

    static bool Mods(string[] w, string rest)
    {
        switch (w[0])
        {
            case "xp": Call("SkillsReworked.Systems.Progression.LevelXpCalculator", "SetProgress", _player, int.Parse(w[1]), F(w[2])); return true;
            case "points": Call("SkillsReworked.Systems.Attributes.AttributePointService", "SetAvailablePoints", _player, int.Parse(w[1])); return true;
            case "talentpoints": Call("Core.TalentPointBudgetService", "SetAvailablePoints", _player, int.Parse(w[1])); return true;
            case "talent": Call("TalentTree.TalentTreePlugin", "Activate", _player, w[1], F(w[2])); return true;
            case "endurance": Call("PassiveTree.Endurance", "Set", F(w[1]), w.Length > 2 && w[2] == "active"); return true;
            // The game's own status list and the skills mod's own XP bar.
            case "status":
                var list = new System.Collections.Generic.List<StatusEffect>();
                _player.GetSEMan().GetHUDStatusEffects(list);
                SysConsole.WriteLine("status: " + string.Join(", ", list.Select(se => (se.m_name + " " + se.GetIconText()).Trim())));
                var own = Hud.instance.m_healthBarRoot.parent.Find("SkillsReworked_LevelXpBar");
                if (own != null) SysConsole.WriteLine("SkillsReworked_LevelXpBar scale=" + own.localScale.x.ToString("0.##", Inv));
                return true;
        }
        return false;
    }
}
