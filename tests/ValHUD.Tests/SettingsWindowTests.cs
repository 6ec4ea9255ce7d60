/*
 * Each test sends a text script of user actions (press, click, type, set, frames) to the example
 * program through HostRun.Run and checks the text it prints from the gui, dump and get commands.
 * Each script writes "log ---" just before the part under test. Run keeps only the output from the
 * last such mark, so earlier output cannot satisfy an assertion. Most runs get their own new
 * temporary config folder. One test passes the same folder to two runs, so the second run starts
 * from what the first left behind.
 */
using System;
using System.IO;
using Xunit;

// The settings window (its stand-in), driven through the example program as a user would.
public class SettingsWindowTests
{
    // Runs the script in a fresh config folder; returns what was printed after its last "log ---".
    private static string Run(string script, string dir = null)
    {
        // Without a dir, each call gets a new folder, so no saved layout or setting carries over
        // from another test.
        string output = HostRun.Run(dir ?? Directory.CreateTempSubdirectory("valhud-window-").FullName, script);
        // The search is ordinal. If the script has no mark, the whole output is returned, and the
        // returned text starts with the "---" itself.
        int mark = output.LastIndexOf("---", StringComparison.Ordinal);
        return mark < 0 ? output : output.Substring(mark);
    }

    [Fact]
    public void TheWindowOpensAndClosesOnItsKey()
    {
        Assert.Contains("Window: Configuration Manager", Run("press F1\nlog ---\ngui\n"));
        // A second F1 press toggles the window shut again.
        Assert.DoesNotContain("Window: Configuration Manager", Run("press F1\npress F1\nlog ---\ngui\n"));
    }

    [Fact]
    public void TheLayoutPanelShowsTheCurrentLayout()
    {
        string dir = Directory.CreateTempSubdirectory("valhud-window-").FullName;
        // An empty script only starts and exits the program once in this folder, so the next run
        // is its second start.
        Run("", dir);
        string gui = Run("window open\nlog ---\ngui\n", dir); // the second start, nothing changed
        Assert.Contains("Label: Layout: ValHUD   built-in, read-only", gui);
        Assert.DoesNotContain("Modified", gui);
        Assert.Contains("Button: ● ValHUD (disabled)", gui);
    }

    [Fact]
    public void LoadingTheOtherBuiltInLayoutChangesTheColours()
    {
        // The dump comes right after loading ValHUD Green. The later clicks switch back to ValHUD
        // and open the layouts folder, and their output follows the dump.
        string dump = Run("window open\nclick ValHUD Green\nlog ---\ndump\nclick ValHUD\nclick Open layouts folder\nget 01. Health Bar/Color\ngui\n");
        Assert.Contains("Label: Layout: ValHUD Green", dump);
        Assert.Matches(@"Fill pos=\S+ size=\S+ color=2E7D32FF", dump); // the health bar's green
        Assert.Contains("[01. Health Bar] Color = 7B1F16FF", dump); // the layout button, not the plug-in's name label
        Assert.Matches(@"opened: file:///\S+/ValHUD/layouts\n", dump);
    }

    [Fact]
    public void SaveAsSavesUnderTheTypedName()
    {
        string gui = Run("window open\nclick New name:\ntype Mine\nclick Save as\nlog ---\ngui\n");
        Assert.Contains("Label: Layout: Mine   your layout", gui);
        Assert.Contains("Label: Saved \"Mine\".", gui);
    }

    [Fact]
    public void SaveRevertAndDeleteEachConfirmedBySecondClick()
    {
        // The mark comes after Save as, so everything checked is from the edits that follow. X is
        // saved at -50, changed to -20, then reverted, and the get shows what Revert restored.
        string output = Run("window open\nclick New name:\ntype Mine\nclick Save as\nlog ---\n" +
            "click X\ntype -50\nclick Save\nclick X\ntype -20\nclick Revert\nclick Click again to confirm\nget 01. Health Bar/X\n" +
            "click Delete\ngui\nclick Click again to confirm\ngui\n");
        // Every click in the script must have reached some control.
        Assert.DoesNotContain("nothing took the click", output);
        Assert.Contains("layout \"Mine\" saved", output);
        Assert.Contains("[01. Health Bar] X = -50", output); // what Save wrote, back after Revert
        Assert.Contains("Label: Click Delete again to delete \"Mine\" for good.", output);
        Assert.Contains("Label: Deleted \"Mine\".", output);
        Assert.Contains("Label: Layout: (unsaved)   not saved yet", output);
    }

    [Fact]
    public void SaveAsWithAnEmptyOrReservedNameSaysWhy()
    {
        string gui = Run("window open\nclick New name:\ntype\nclick Save as\nlog ---\ngui\n");
        Assert.Contains("Label: Type a name first.", gui);
        gui = Run("window open\nclick New name:\ntype CON\nclick Save as\nlog ---\ngui\n");
        Assert.Contains("Label: \"CON\" is a name Windows keeps for devices (CON, NUL, COM1...). Choose another name.", gui);
    }

    [Fact]
    public void AStyleThatShowsOtherSettingsRefreshesTheList()
    {
        Assert.DoesNotContain("Label: Orb: Back Image", Run("window open\nlog ---\ngui\n"));
        Assert.Contains("Label: Orb: Back Image", Run("window open\nclick Orb\nlog ---\ngui\n"));
        // The HUD is switched off before the window opens. Two frames then let the changed
        // Gradient style refresh the list.
        string off = Run("set 00. General/Enabled false\nwindow open\nset 01. Health Bar/Gradient None\nframes 2\nlog ---\ngui\n");
        // Only the Health Bar section, before the Stamina Bar heading, is checked, because other
        // bars may still list their End Color.
        Assert.DoesNotContain("Label: Bar: End Color", off.Split("[02. Stamina Bar]")[0]); // also while the HUD is off
    }

    [Fact]
    public void TheOrbImagePickerListsTheOrbPngsAndSetsThePick()
    {
        // The gui listing is taken while the picker is open. The click on a listed file then sets
        // the pick.
        string output = Run("window open\nclick Orb\nclick Choose\nlog ---\ngui\nclick orbs/orb-frame.png\nget 01. Health Bar/OrbBackImage\n");
        Assert.Contains("Button: orbs/orb-back.png", output);
        Assert.Contains("Button: orbs/orb-glass.png", output);
        Assert.Contains("[01. Health Bar] OrbBackImage = orbs/orb-frame.png", output);
    }
}
