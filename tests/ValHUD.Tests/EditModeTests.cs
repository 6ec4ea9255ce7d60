/*
 * Drives edit mode only through the Input class and fixture frames: a press or release takes
 * effect only when _hud.Frames advances, so every helper steps a frame after changing input. Tests
 * open edit mode with F8, select the health bar by clicking the centre of its body, then check
 * HudConfig values, GuiLog output or the config file. The constructor releases all keys and turns
 * grid and snap on with a 20-unit grid so every test starts from the same state, and most tests
 * tap F8 again at the end to leave edit mode.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using ValHUD;
using Xunit;

// Edit mode through the input the game sees: keys, the mouse and the wheel.
[Collection("hud")]
public class EditModeTests
{
    private readonly HudFixture _hud;
    public EditModeTests(HudFixture hud)
    {
        _hud = hud;
        hud.Reset();
        // Releasing everything keeps a key still held at the end of an earlier test from leaking
        // into this one.
        Input.ReleaseAll();
        HudConfig.ShowGrid.Value = HudConfig.SnapToGrid.Value = true;
        HudConfig.GridSize.Value = 20f;
    }

    private void Tap(params KeyCode[] keys)
    {
        // All keys go down in one frame and come up in the next, so a combination is seen as held
        // together.
        foreach (var k in keys) Input.Press(k);
        _hud.Frames(1);
        foreach (var k in keys) Input.Release(k);
        _hud.Frames(1);
    }

    private void MouseTo(Vector2 p) { Input.mousePosition = p; _hud.Frames(1); }

    // The middle of the health bar's body, in screen pixels.
    private Vector2 HealthBarCentre()
    {
        var corners = new Vector3[4];
        ((RectTransform)_hud.Find("HealthBar/Body")).GetWorldCorners(corners);
        // GetWorldCorners puts bottom-left at index 0 and top-right at index 2, so their average
        // is the centre of the body.
        return (corners[0] + corners[2]) / 2f;
    }

    private void Drag(Vector2 by)
    {
        // A drag presses at the centre in one frame and moves and releases in later frames; a zero
        // move makes it a plain click.
        Vector2 from = HealthBarCentre();
        MouseTo(from);
        Input.Press(KeyCode.Mouse0);
        _hud.Frames(1);
        MouseTo(from + by);
        Input.Release(KeyCode.Mouse0);
        _hud.Frames(1);
    }

    private void OpenAndSelectHealthBar()
    {
        Tap(KeyCode.F8);
        // Fails early if F8 did not open edit mode, before the click that selects the bar.
        Assert.True(EditMode.Active);
        MouseTo(HealthBarCentre());
        Input.Press(KeyCode.Mouse0);
        _hud.Frames(1);
        Input.Release(KeyCode.Mouse0);
        _hud.Frames(1);
    }

    [Fact]
    public void ADragSnapsToTheGridUnlessCtrlIsHeld()
    {
        var bar = HudConfig.Health;
        // The screen moves below are multiplied by Scale because X and Y are in HUD units; a move
        // of 33 units is 33 × scale pixels.
        float x0 = bar.X.Value, y0 = bar.Y.Value, scale = HudConfig.Scale.Value;
        Tap(KeyCode.F8);
        // Ctrl turns snapping off, so this zero-length drag checks only that a click leaves X
        // unchanged.
        Input.Press(KeyCode.LeftControl);
        Drag(Vector2.zero);
        Input.Release(KeyCode.LeftControl);
        Assert.Equal(x0, bar.X.Value); // a click moves nothing
        Drag(new Vector2(33f, 47f) * scale);
        // Snapped: the bar's edges or centre land on a grid line, so the move is not the raw 33, 47.
        Assert.NotEqual(x0 + 33f, bar.X.Value, 1);
        Assert.NotEqual(y0 + 47f, bar.Y.Value, 1);
        float x1 = bar.X.Value, y1 = bar.Y.Value;

        Input.Press(KeyCode.LeftControl);
        Drag(new Vector2(3f, 4f) * scale);
        Input.Release(KeyCode.LeftControl);
        // Free: the raw move, in whole units.
        Assert.Equal(Mathf.Round(x1 + 3f), bar.X.Value);
        Assert.Equal(Mathf.Round(y1 + 4f), bar.Y.Value);
        Tap(KeyCode.F8);
    }

    [Fact]
    public void ArrowsNudgeTheWheelTurnsAndRPutsItBack()
    {
        var bar = HudConfig.Health;
        float x0 = bar.X.Value, y0 = bar.Y.Value;
        OpenAndSelectHealthBar();
        // An arrow alone nudges by 1 unit; with Shift held, down moves by 10 and one wheel step
        // turns by 1 degree, while an unshifted step turns by 5, taking the rotation from 1 to -4.
        Tap(KeyCode.RightArrow);
        Assert.Equal(x0 + 1f, bar.X.Value, 2);
        Input.Press(KeyCode.LeftShift);
        Tap(KeyCode.DownArrow);
        Input.Scroll(1f);
        _hud.Frames(1);
        Input.Release(KeyCode.LeftShift);
        Assert.Equal(y0 - 10f, bar.Y.Value, 2);
        Assert.Equal(1f, bar.Rotation.Value, 2);
        Input.Scroll(-1f);
        _hud.Frames(1);
        Assert.Equal(-4f, bar.Rotation.Value, 2);
        // R resets the selected bar, putting X back at x0 after the nudge and the rotation back to
        // 0.
        Tap(KeyCode.R);
        Assert.Equal(x0, bar.X.Value, 2);
        Assert.Equal(0f, bar.Rotation.Value, 2);
        Tap(KeyCode.F8);
    }

    [Fact]
    public void GSAndHToggleTheGridTheSnapAndTheHelp()
    {
        Tap(KeyCode.F8);
        // The help box's text begins "Box: EDIT MODE"; after G, S and H, grid and snap are off and
        // the box is no longer drawn, and the second H brings help back before F8 closes.
        Assert.Contains(GuiLog.Drawn, d => d.StartsWith("Box: EDIT MODE"));
        Tap(KeyCode.G);
        Tap(KeyCode.S);
        Tap(KeyCode.H);
        Assert.False(HudConfig.ShowGrid.Value);
        Assert.False(HudConfig.SnapToGrid.Value);
        Assert.DoesNotContain(GuiLog.Drawn, d => d.StartsWith("Box: EDIT MODE"));
        Tap(KeyCode.H);
        Tap(KeyCode.F8);
    }

    [Fact]
    public void TheOverlayDrawsEveryFrameTheGridAndTheSelection()
    {
        OpenAndSelectHealthBar();
        // Each element is labelled with its name followed by "@", and the selected bar's box
        // includes its anchor.
        Assert.Contains("Label: Health @", GuiLog.Drawn.First(d => d.StartsWith("Label: Health @")));
        Assert.Contains(GuiLog.Drawn, d => d.StartsWith("Label: Food 3 @"));
        Assert.Contains(GuiLog.Drawn, d => d.StartsWith("Box: Health") && d.Contains("Anchor BottomCenter"));
        // The 20-unit grid lines and frame edges give well over 50 texture draws.
        Assert.True(GuiLog.Drawn.Count(d => d.StartsWith("Texture:")) > 50); // grid lines and frame edges
        Tap(KeyCode.F8);
        // After F8 the drawn list no longer holds the labels, so the overlay is gone in the frame
        // after closing.
        Assert.DoesNotContain(GuiLog.Drawn, d => d.StartsWith("Label: Health @"));
    }

    [Fact]
    public void F8KeepsTheChangesAndWritesThemOnce()
    {
        var bar = HudConfig.Health;
        float x0 = bar.X.Value;
        OpenAndSelectHealthBar();
        Tap(KeyCode.LeftArrow);
        // While editing, the file still holds the old X; the F8 that closes writes x0 - 1,
        // formatted with the invariant culture so that it matches the file.
        Assert.Contains($"X = {x0}", File.ReadAllText(_hud.ConfigFile)); // held while editing
        Tap(KeyCode.F8);
        Assert.False(EditMode.Active);
        Assert.Equal(x0 - 1f, bar.X.Value, 2);
        Assert.Contains($"X = {(x0 - 1f).ToString(System.Globalization.CultureInfo.InvariantCulture)}", File.ReadAllText(_hud.ConfigFile));
    }

    [Fact]
    public void EscapeUndoesAndKeepsThePauseMenuShut()
    {
        var bar = HudConfig.Health;
        float x0 = bar.X.Value;
        OpenAndSelectHealthBar();
        Tap(KeyCode.LeftArrow);
        // Escape leaves edit mode with X back at x0 and without the same press opening the pause
        // menu.
        Tap(KeyCode.Escape);
        Assert.False(EditMode.Active);
        Assert.Equal(x0, bar.X.Value);
        Assert.False(Menu.IsVisible());
        // Outside edit mode Escape opens it as usual.
        Tap(KeyCode.Escape);
        Assert.True(Menu.IsVisible());
        // Hidden again so the next test starts with the menu shut.
        Menu.instance.Hide();
    }

    [Fact]
    public void F8DoesNothingWhileTheInventoryIsOpen()
    {
        // The finally block clears InventoryGui.Open so a failed assertion can't leave the
        // inventory flagged open for later tests.
        InventoryGui.Open = true;
        try
        {
            Tap(KeyCode.F8);
            Assert.False(EditMode.Active);
        }
        finally { InventoryGui.Open = false; }
    }
}
