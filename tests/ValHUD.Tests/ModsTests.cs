/*
 * Runs the example host program in a new temporary directory with a script of commands and checks
 * its text output. Element cuts one HUD element and everything nested under it out of a numbered
 * dump, and LineOf picks one child line from that block. No collection is shared, since each run
 * has its own directory.
 */
using System.IO;
using System.Linq;
using Xunit;

// The other mods the HUD reads (the stand-ins in stubs/Mods), tried through the example program.
public class ModsTests
{
    /// <summary>
    /// The env pairs go to HostRun.Run together with the directory and the script.
    /// </summary>
    private static string Run(string script, params (string, string)[] env) =>
        HostRun.Run(Directory.CreateTempSubdirectory("valhud-mods-").FullName, script, env);

    // An element of the HUD with everything under it, from the n-th dump of the output ("" if absent).
    private static string Element(string output, string name, int dump = 0)
    {
        // Dumps are split on "\nframe ", and index dump + 1 skips the text before the first one,
        // so dump 1 is the text after the second marker; elements sit four spaces in and their
        // children at least six.
        var lines = output.Split("\nframe ")[dump + 1].Split('\n');
        int at = System.Array.FindIndex(lines, l => l.StartsWith("    " + name + " "));
        if (at < 0) return "";
        var under = lines.Skip(at + 1).TakeWhile(l => l.StartsWith("      "));
        return string.Join("\n", under.Prepend(lines[at]));
    }

    /// <summary>
    /// The name must be followed by a space, so looking up "Icon" never matches "IconGroup".
    /// </summary>
    private static string LineOf(string block, string name) =>
        block.Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith(name + " ")) ?? "";

    [Fact]
    public void XpBarShowsLevelXpAndPercentAndItsIconsWithUnspentPoints()
    {
        string output = Run("set 10. XP Bar/TextFormat Lv {0}  {1}/{2} XP  {3}%\nxp 5 0.4\nframes 20\ndump\n"
            + "points 2\ntalentpoints 1\nframes 20\ndump\nstatus\nset 10. XP Bar/Visible false\nframes 2\nstatus\n");
        string before = Element(output, "XpBar", 0), after = Element(output, "XpBar", 1);
        // Level 5 with progress 0.4 gives 0.4 × 350 = 140 of 350 XP, shown as 40%.
        Assert.Contains("text=\"Lv 5  140/350 XP  40%\"", before);
        Assert.Contains("fill=0.4", LineOf(before, "Fill"));
        Assert.Contains("(inactive)", LineOf(before, "IconGroup"));
        Assert.Contains("(inactive)", LineOf(before, "TalentIconGroup"));
        Assert.DoesNotContain("(inactive)", LineOf(after, "IconGroup"));
        Assert.DoesNotContain("(inactive)", LineOf(after, "TalentIconGroup"));
        // The other mod's own bar is scaled to 0 while this bar shows and back to 1 once Visible
        // is false.
        Assert.Contains("SkillsReworked_LevelXpBar scale=0", output);
        Assert.Contains("SkillsReworked_LevelXpBar scale=1", output); // back while ours is hidden
    }

    [Fact]
    public void TalentEffectsAreListedAndLeaveTheGameListWhileShown()
    {
        string output = Run("set 11. Talent Effects/ShowName true\ntalent Rage 90\neffect Rested 300\nframes 5\ndump\nstatus\n"
            + "set 00. General/Enabled false\nframes 2\nstatus\n");
        // Splitting at "Effect2" keeps only the first effect's lines; 90 seconds shows as 1:30.
        string effect = Element(output, "TalentEffects").Split("Effect2")[0];
        Assert.Contains("sprite=talent_Rage", LineOf(effect, "Icon"));
        Assert.Contains("text=\"Rage  1:30\"", LineOf(effect, "Text"));
        // While shown, Rage is missing from the game's status list; once General is disabled it is
        // listed again.
        Assert.Contains("status: Rested 5:00\n", output);
        Assert.Contains("status: Rage 1:30, Rested 5:00\n", output);
    }

    [Fact]
    public void EnduranceLayerSitsAtTheThreshold()
    {
        string output = Run("endurance 45\nplayer maxhealth 150\nframes 2\ndump\n");
        string layer = LineOf(Element(output, "HealthBar"), "Endurance");
        Assert.DoesNotContain("(inactive)", layer);
        // An endurance of 45 against a max health of 150 puts the layer at 45 / 150 = 0.3.
        Assert.Contains("fill=0.3", layer);
    }

    [Fact]
    public void WithoutTheModsThereIsNoXpBarNorTalentEffectsAndTheLogSaysSoOnce()
    {
        // General is turned off and on again and 70 frames pass, so each "not installed" message
        // must still appear only once across the rebuild.
        string output = Run("frames 2\nset 00. General/Enabled false\nframes 2\nset 00. General/Enabled true\nframes 70\ndump\n",
            ("VALHUD_NO_MODS", "1"));
        Assert.Contains("    HealthBar ", output);
        Assert.Equal("", Element(output, "XpBar"));
        Assert.Equal("", Element(output, "TalentEffects"));
        foreach (var said in new[] { "SkillsReworked is not installed", "TalentTree is not installed", "Path of Valheiman not found" })
            Assert.Single(output.Split('\n'), l => l.Contains(said));
    }
}
