using System;
using System.Diagnostics;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using ValHUD;
using Xunit;

// One plug-in a process, as in the game: the loader starts it once, with the game's Hud and a
// local player, and every test of the collection shares it.
public sealed class HudFixture
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "valhud-tests-" + Guid.NewGuid().ToString("N"));
    public readonly Player Player;

    public HudFixture()
    {
        Paths.ConfigPath = Path.Combine(Root, "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        new GameObject("Menu").AddComponent<Menu>();
        Player = new GameObject("Player").AddComponent<Player>();
        Chainloader.Load(typeof(Plugin));
        new GameObject("Hud").AddComponent<Hud>();
        Frames(1);
    }

    public string ConfigFile => Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");

    public void Frames(int n) { for (int i = 0; i < n; i++) Host.RunFrame(); }

    /// <summary>Back to the built-in layout, the HUD on, and a full-health player with nothing else.</summary>
    public void Reset()
    {
        EditMode.Exit(false);
        HudConfig.Enabled.Value = true;
        HudConfig.LoadLayout(HudConfig.DefaultLayout, out _);
        Player.m_health = Player.m_maxHealth = 100f;
        Player.m_eitr = Player.m_maxEitr = Player.m_adrenaline = Player.m_maxAdrenaline = 0f;
        Player.m_foods.Clear();
        Player.m_guardianSE = null;
        Frames(2);
    }

    /// <summary>An object of the HUD by its path under the container, e.g. "HealthBar/Value".</summary>
    public Transform Find(string path) => Hud.instance.m_rootObject.transform.Find("ValHUD/" + path);
}

[CollectionDefinition("hud", DisableParallelization = true)]
public class HudCollection : ICollectionFixture<HudFixture> { }

// The example program, started as a user starts it, with its own config folder.
public static class HostRun
{
    public static string Run(string configDir, string script, params (string Name, string Value)[] environment)
    {
        string host = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../examples/Host/bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "Host.dll"));
        var psi = new ProcessStartInfo("dotnet", "\"" + host + "\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
        };
        psi.Environment["VALHUD_CONFIG"] = configDir;
        foreach (var (name, value) in environment) psi.Environment[name] = value;
        using var p = Process.Start(psi);
        p.StandardInput.Write(script);
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        p.WaitForExit();
        return output;
    }
}
