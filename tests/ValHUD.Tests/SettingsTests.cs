/*
 * Checks how HudConfig binds its settings, the snapshot Resolve takes, the change kind each
 * setting asks for, settings that write other settings (the style and the apply-style button) and
 * the font list. RestartTests runs the host program twice on one directory to check what survives
 * a restart.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using ValHUD;
using Xunit;

[Collection("hud")]
public class SettingsTests
{
    private readonly HudFixture _hud;
    /// <summary>
    /// Reset runs before each test, so values changed here don't carry into the next.
    /// </summary>
    public SettingsTests(HudFixture hud) { _hud = hud; hud.Reset(); }

    [Fact]
    public void BindWritesEverySectionOfAFreshConfigFile()
    {
        // The file on disk is read directly, so this checks that every section was actually
        // written.
        string text = File.ReadAllText(_hud.ConfigFile);
        foreach (string section in new[] { "00. General", "01. Health Bar", "02. Stamina Bar", "03. Eitr Bar", "04. Adrenaline Bar",
            "05. Forsaken Power", "05.a Glow - Eikthyr", "05.g Glow - Fader", "06. Food 1", "08. Food 3", "09. Weight", "10. XP Bar",
            "11. Talent Effects", "92. Vanilla HUD" })
            Assert.Contains("[" + section + "]", text);
        // The health bar alone carries the shield and endurance settings.
        Assert.NotNull(HudConfig.Health.ShieldShow);
        Assert.NotNull(HudConfig.Health.EnduranceShow);
        Assert.Null(HudConfig.Stamina.ShieldShow);
        Assert.Equal(3, HudConfig.Foods.Count);
        Assert.Equal(7, HudConfig.PowerGlows.Count);
    }

    [Fact]
    public void ResolveGivesTheCurrentValues()
    {
        HudConfig.Health.X.Value = 123f;
        HudConfig.Foods[2].Size.Value = 77f;
        // Resolve takes the values at the moment it is called, so the changes just made appear in
        // r.
        var r = HudConfig.Resolve();
        Assert.Equal(123f, r.Health.X);
        Assert.Equal(77f, r.Foods[2].Size);
    }

    [Fact]
    public void ASettingChangeAsksForWhatItNeeds()
    {
        // Scale asks for a relayout, ShowGrid only affects the edit overlay and is ignored, and a
        // colour asks for a rebuild.
        Assert.Equal(HudConfig.ChangeKind.Relayout, HudConfig.OnSettingChanged(HudConfig.Scale));
        Assert.Equal(HudConfig.ChangeKind.Ignore, HudConfig.OnSettingChanged(HudConfig.ShowGrid));
        Assert.Equal(HudConfig.ChangeKind.Rebuild, HudConfig.OnSettingChanged(HudConfig.Health.Color));
        // The style writes its own placement: an orb centres its number.
        HudConfig.Health.Style.Value = BarStyle.Orb;
        Assert.Equal(BarPoint.Center, HudConfig.Health.ValueAttach.Value);
    }

    [Fact]
    public void ApplyStyleToOtherFoodsCopiesTheLook()
    {
        HudConfig.Foods[0].BorderColor.Value = Color.red;
        // Setting the flag copies food 1's look, here its border colour, onto the other foods and
        // then resets the flag to false.
        HudConfig.Foods[0].ApplyStyleToOtherFoods.Value = true;
        Assert.Equal(Color.red, HudConfig.Foods[1].BorderColor.Value);
        Assert.Equal(Color.red, HudConfig.Foods[2].BorderColor.Value);
        Assert.False(HudConfig.Foods[0].ApplyStyleToOtherFoods.Value); // the button springs back
    }

    [Fact]
    public void TheFontListHasTheGameFontTheDefaultAndTheFontFiles()
    {
        string dir = Path.Combine(Plugin.Folder, "fonts");
        Directory.CreateDirectory(dir);
        // An empty file is enough, since only its name has to appear in the list.
        File.WriteAllText(Path.Combine(dir, "Test-Font.otf"), "");
        try
        {
            var fonts = FontManager.Available("RussoOne-Regular.ttf");
            // "Game" comes first, then the default that was passed in, then the files; the finally
            // block deletes the folder so later tests see no extra fonts.
            Assert.Equal(new[] { "Game", "RussoOne-Regular.ttf" }, fonts.Take(2));
            Assert.Contains("Test-Font.otf", fonts);
        }
        finally { Directory.Delete(dir, true); }
    }
}

// What the program keeps between two starts, tried through the example program.
public class RestartTests
{
    /// <summary>
    /// Each call makes its own temporary directory, so tests never share a config file.
    /// </summary>
    private static string NewDir() => Directory.CreateTempSubdirectory("valhud-host-").FullName;

    [Fact]
    public void SettingsAreWrittenAndReadBackOnTheNextStart()
    {
        string dir = NewDir();
        // The first run only sets values, and the second run on the same directory must read them
        // back from ValHUD.cfg; the colour is given with a # and read back without it, and Scale,
        // never set, reads back its default of 0.7.
        HostRun.Run(dir, "set 01. Health Bar/X 123.5\nset 01. Health Bar/Color #11223344\nset 00. General/EditModeKey F7 + LeftControl\n");
        string output = HostRun.Run(dir, "get 01. Health Bar/X\nget 01. Health Bar/Color\nget 00. General/EditModeKey\nget 00. General/Scale\n");
        Assert.Contains("[01. Health Bar] X = 123.5", output);
        Assert.Contains("[01. Health Bar] Color = 11223344", output);
        Assert.Contains("[00. General] EditModeKey = F7 + LeftControl", output);
        Assert.Contains("[00. General] Scale = 0.7", output);
    }

    [Fact]
    public void ALayoutTypedIntoTheConfigFileLoadsAtStart()
    {
        string dir = NewDir();
        HostRun.Run(dir, "");
        string cfg = Path.Combine(dir, "ValHUD.cfg");
        // The match includes the newline, so only the exact "Layout = ValHUD" line is replaced;
        // the next start must then load ValHUD Green and show its colour.
        File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("Layout = ValHUD\n", "Layout = ValHUD Green\n"));
        string output = HostRun.Run(dir, "get 01. Health Bar/Color\n");
        Assert.Contains("layout \"ValHUD Green\" loaded", output);
        Assert.Contains("[01. Health Bar] Color = 2E7D32FF", output);
    }

    [Fact]
    public void AnOldConfigFileHasItsKeysTranslated()
    {
        string dir = NewDir();
        // An old-format file: SlantStyle PointEnd becomes EndShape Point, SlantAmount becomes
        // EndSlant, and ValueAttach End becomes Right.
        File.WriteAllText(Path.Combine(dir, "ValHUD.cfg"), "[01. Health Bar]\nSlantStyle = PointEnd\nSlantAmount = 6\nValueAttach = End\n");
        string output = HostRun.Run(dir, "get 01. Health Bar/EndShape\nget 01. Health Bar/EndSlant\nget 01. Health Bar/ValueAttach\n");
        Assert.Contains("[01. Health Bar] EndShape = Point", output);
        Assert.Contains("[01. Health Bar] EndSlant = 6", output);
        Assert.Contains("[01. Health Bar] ValueAttach = Right", output);
    }
}
