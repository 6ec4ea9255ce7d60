/*
 * Exercises layout handling through HudConfig: loading built-in and saved layouts, save, save as,
 * revert and delete, each returning a message and setting an ok flag. Saved layouts are JSON files
 * named after the layout in LayoutStore.Dir. IsModified turns true once a value is changed after a
 * load or save, and a failed load leaves both the values and CurrentLayout as they were.
 */
using System.IO;
using ValHUD;
using ValHUD.Layouts;
using UnityEngine;
using Xunit;

[Collection("hud")]
public class LayoutTests
{
    /// <summary>
    /// Reset runs before every test, so CurrentLayout starts as "ValHUD", as the corrupt-file test
    /// checks at its end.
    /// </summary>
    public LayoutTests(HudFixture hud) => hud.Reset();

    [Fact]
    public void LoadingTheOtherBuiltInLayoutChangesTheColours()
    {
        string message = HudConfig.LoadLayout("ValHUD Green", out bool ok);
        Assert.True(ok, message);
        Assert.Equal("ValHUD Green", HudConfig.CurrentLayout);
        // The colour is compared as an RGBA hex string, which avoids comparing floats.
        Assert.Equal("2E7D32FF", ColorUtility.ToHtmlStringRGBA(HudConfig.Health.Color.Value));
        Assert.False(HudConfig.IsModified);
        HudConfig.Health.X.Value += 10f;
        Assert.True(HudConfig.IsModified);
        // A built-in layout is read-only.
        Assert.Equal("Built-in layouts can't be changed: use Save as to keep your version.", HudConfig.SaveLayout(out ok));
        Assert.False(ok);
        Assert.Equal("Built-in layouts can't be deleted.", HudConfig.DeleteLayout("ValHUD Green", out ok));
    }

    [Fact]
    public void SaveAsRevertSaveAndDelete()
    {
        float x = HudConfig.Health.X.Value;
        // Save as writes Mine.json and makes Mine the current layout.
        HudConfig.SaveLayoutAs("Mine", out bool ok);
        Assert.True(ok);
        Assert.True(File.Exists(Path.Combine(LayoutStore.Dir, "Mine.json")));
        Assert.Equal("Mine", HudConfig.CurrentLayout);

        HudConfig.Health.X.Value = x + 50f;
        Assert.True(HudConfig.IsModified);
        // Revert reads the saved values back, undoing the +50.
        HudConfig.RevertLayout(out ok);
        Assert.True(ok);
        Assert.Equal(x, HudConfig.Health.X.Value);

        HudConfig.Health.X.Value = x + 50f;
        HudConfig.SaveLayout(out ok);
        Assert.True(ok);
        Assert.False(HudConfig.IsModified);
        // Loading another layout and then Mine again shows that x + 50 came from the file, not
        // from memory.
        HudConfig.LoadLayout("ValHUD", out _);
        HudConfig.LoadLayout("Mine", out _);
        Assert.Equal(x + 50f, HudConfig.Health.X.Value);

        HudConfig.DeleteLayout("Mine", out ok);
        Assert.True(ok);
        Assert.False(LayoutStore.Exists("Mine"));
        // Deleting the current layout leaves CurrentLayout empty, so a plain save then asks for a
        // name.
        Assert.Equal("", HudConfig.CurrentLayout);
        Assert.Equal("This layout has no name yet: use Save as.", HudConfig.SaveLayout(out ok));
    }

    [Fact]
    public void SaveAsRefusesEmptyReservedAndBuiltInNames()
    {
        // A name of spaces counts as empty, "nul" is refused as a device name, and the built-in
        // check ignores case.
        Assert.Equal("Type a name first.", HudConfig.SaveLayoutAs("  ", out bool ok));
        Assert.False(ok);
        Assert.Contains("is a name Windows keeps for devices", HudConfig.SaveLayoutAs("nul", out ok));
        Assert.Contains("is the name of a built-in layout", HudConfig.SaveLayoutAs("valhud green", out ok));
        Assert.False(ok);
    }

    [Fact]
    public void AMissingOrCorruptLayoutLeavesTheHudAsItWas()
    {
        float x = HudConfig.Health.X.Value;
        Assert.Equal("There is no layout called \"Nowhere\".", HudConfig.LoadLayout("Nowhere", out bool ok));
        Assert.False(ok);

        Directory.CreateDirectory(LayoutStore.Dir);
        string path = Path.Combine(LayoutStore.Dir, "Broken.json");
        // The JSON is cut off, so loading fails, the file is renamed with a .corrupt suffix and
        // the HUD keeps its values and its current layout.
        File.WriteAllText(path, "{ \"Values\": { \"01. Health Bar\": { \"X\": ");
        string message = HudConfig.LoadLayout("Broken", out ok);
        Assert.False(ok);
        Assert.Contains("It was renamed to \"Broken.json.corrupt\"", message);
        Assert.True(File.Exists(path + ".corrupt"));
        Assert.False(File.Exists(path));
        Assert.Equal(x, HudConfig.Health.X.Value);
        Assert.Equal("ValHUD", HudConfig.CurrentLayout);
    }

    [Fact]
    public void AnOldLayoutHasItsKeysTranslated()
    {
        Directory.CreateDirectory(LayoutStore.Dir);
        // Old keys: BlinkWhenEdible false becomes EdibleStyle None, and SlantStyle Forward with
        // SlantAmount 4 become StartShape Forward and StartSlant 4, while EndShape stays Flat.
        File.WriteAllText(Path.Combine(LayoutStore.Dir, "Old.json"),
            "{ \"Name\": \"Old\", \"Values\": { \"06. Food 1\": { \"BlinkWhenEdible\": \"false\" }, \"02. Stamina Bar\": { \"SlantStyle\": \"Forward\", \"SlantAmount\": \"4\" } } }");
        HudConfig.LoadLayout("Old", out bool ok);
        Assert.True(ok);
        Assert.Equal(EdibleStyle.None, HudConfig.Foods[0].EdibleStyle.Value);
        Assert.Equal(BarEnd.Forward, HudConfig.Stamina.StartShape.Value);
        Assert.Equal(4f, HudConfig.Stamina.StartSlant.Value);
        Assert.Equal(BarEnd.Flat, HudConfig.Stamina.EndShape.Value);
        // The file is deleted so it doesn't stay in the layout directory for later tests.
        HudConfig.DeleteLayout("Old", out _);
    }
}
