/*
 * Builds the HUD's drawing pieces (stat bars, orbs, plain shapes, icon glows and slots) straight
 * from HudConfig.Resolve() and checks the meshes and components they leave under a fresh root.
 * Each test changes HudConfig values first and resolves afterwards, because the widgets are given
 * only the resolved snapshot. Layers are found by child name, so these tests rely on names such as
 * Fill, Trail, Shine, Divisions and Liquid staying as they are.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ValHUD;
using ValHUD.UI;
using Xunit;

// The drawing classes, built from resolved settings as the widgets build them.
[Collection("hud")]
public class DrawingTests
{
    private readonly HudFixture _hud;
    /// <summary>
    /// xUnit makes a new instance for every test, so hud.Reset() here gives each test default
    /// settings even though the "hud" collection shares one fixture.
    /// </summary>
    public DrawingTests(HudFixture hud) { _hud = hud; hud.Reset(); }

    /// <summary>
    /// A 500 by 300 root with no parent, so the layers of one test never mix with those of another.
    /// </summary>
    private static RectTransform NewRoot() => UiUtil.Rect("TestRoot", null, new Vector2(500, 300), Vector2.zero);

    /// <summary>
    /// The true argument also searches inactive children, so hidden layers are still found; First
    /// throws when no child has that name.
    /// </summary>
    private static ShapeGraphic Layer(RectTransform root, string name) =>
        root.GetComponentsInChildren<ShapeGraphic>(true).First(g => g.name == name);

    [Fact]
    public void AStatBarShowsCurrentAndMaxAndItsTrailCatchesUp()
    {
        HudConfig.Health.ValueShowMax.Value = true;
        var bar = new StatBar(NewRoot(), HudConfig.Resolve().Health, ShapeKind.Plus);
        // The first update at 100 of 100 fills both the fill and the trail, so the drop to 40 that
        // follows leaves the trail behind at first while the fill is already at 0.4.
        bar.UpdateValue(100f, 100f, 0.1f);
        bar.UpdateValue(40f, 100f, 0.1f);
        Assert.Equal("40 / 100", bar.ValueText.text);
        var root = (RectTransform)bar.ValueText.transform.parent;
        Assert.Equal(0.4f, Layer(root, "Fill").Fill, 3);
        Assert.True(Layer(root, "Trail").Fill > 0.9f); // the afterimage holds first
        // Thirty more steps of 0.1, three in all, are enough for the trail to reach the fill at
        // 0.4.
        for (int i = 0; i < 30; i++) bar.UpdateValue(40f, 100f, 0.1f);
        Assert.Equal(0.4f, Layer(root, "Trail").Fill, 3);
        // The gloss follows the fill instead of covering the empty part.
        Assert.Equal(0.4f, Layer(root, "Shine").Fill, 3);
        Assert.Equal(0.4f, Layer(root, "Shade").Fill, 3);
    }

    [Fact]
    public void DivisionTicksFollowTheRule()
    {
        // With this rule the test expects 9 marks at a max of 100 (every 10, from 10 to 90) and 7
        // at a max of 150 (every 20, from 20 to 140).
        HudConfig.Health.DivisionRuleText.Value = "100:10, 200:20, 25";
        var root = NewRoot();
        var bar = new StatBar(root, HudConfig.Resolve().Health, ShapeKind.Plus);
        var ticks = Layer(root, "Divisions");
        int VertexCount(float max)
        {
            bar.UpdateValue(max, max, 0.1f);
            // Rebuild is called directly so MeshVertices reflects the new max without waiting for
            // a UI frame.
            ticks.Rebuild();
            return ticks.MeshVertices.Count;
        }
        int at100 = VertexCount(100f), at150 = VertexCount(150f);
        Assert.True(at100 > 0);
        // Each mark takes the same number of vertices, so at100 / 9 is the count per mark, and
        // seven times that is the count expected at 150.
        Assert.Equal(at100 / 9 * 7, at150); // 9 marks every 10, then 7 marks every 20
    }

    [Fact]
    public void AnOrbsLevelFollowsTheValueByHeightOrByAreaAndStaysLevel()
    {
        HudConfig.Health.Style.Value = BarStyle.Orb;
        var heightRoot = NewRoot();
        var byHeight = new OrbBar(heightRoot, HudConfig.Resolve().Health, ShapeKind.Plus);
        byHeight.UpdateValue(25f, 100f, 0.1f);
        // Area filling is switched on only after the first orb is built, so byHeight keeps filling
        // by height while byArea fills by area.
        HudConfig.Health.OrbFillByArea.Value = true;
        var areaRoot = NewRoot();
        var byArea = new OrbBar(areaRoot, HudConfig.Resolve().Health, ShapeKind.Plus);
        byArea.UpdateValue(25f, 100f, 0.1f);

        var liquid = Layer(areaRoot, "Liquid");
        Assert.Equal(0.25f, Layer(heightRoot, "Liquid").Fill, 3);
        // The height at which a level chord cuts off a quarter of a disc is about 0.298 of the
        // diameter, hence a range rather than an exact value.
        Assert.InRange(liquid.Fill, 0.29f, 0.31f); // a quarter of the disc's area is 0.3 of its height

        // The root is turned by 30 degrees and the same angle is passed to KeepUpright, so the
        // liquid's world rotation must come back to zero; eulerAngles wraps into 0 to 360, so
        // values just under 360 count as level too.
        areaRoot.localEulerAngles = new Vector3(0, 0, 30f);
        byArea.KeepUpright(30f);
        float z = liquid.transform.eulerAngles.z;
        Assert.True(z < 0.01f || z > 359.99f, "liquid turned by " + z);
    }

    [Fact]
    public void EveryShapeKindDrawsInsideItsRect()
    {
        foreach (ShapeKind kind in System.Enum.GetValues(typeof(ShapeKind)))
        {
            // Each shape gets an 80 by 40 rect centred on the origin, so every vertex must lie
            // within 40 in x and 20 in y; the extra 0.01 covers float error.
            var g = UiUtil.Shape(kind.ToString(), NewRoot(), kind, Vector2.zero, new Vector2(80, 40), Color.white);
            // Ticks is given one tick at 0.5 with width 2 so that it has something to draw.
            if (kind == ShapeKind.Ticks) g.SetTicks(new[] { 0.5f }, 2f);
            g.Rebuild();
            Assert.True(g.MeshVertices.Count >= 3, kind + " drew nothing");
            Assert.All(g.MeshVertices, v => Assert.True(Mathf.Abs(v.position.x) <= 40.01f && Mathf.Abs(v.position.y) <= 20.01f, kind + " left its rect"));
        }
        // A fill floor keeps the start below it empty, also with a gradient ramp inside the fill.
        var bar = UiUtil.Shape("Floor", NewRoot(), ShapeKind.Bar, Vector2.zero, new Vector2(80, 40), Color.white);
        // On a bar spanning x from -40 to 40, a floor of 0.75 sits at -40 + 0.75 × 80 = 20, which
        // is the limit the assertion below checks.
        bar.FillFloor = 0.75f;
        bar.Gradient = GradientDirection.Horizontal;
        bar.GradientFollowsFill = true;
        bar.GradientRamp = 0.5f;
        bar.Rebuild();
        Assert.NotEmpty(bar.MeshVertices);
        Assert.All(bar.MeshVertices, v => Assert.True(v.position.x >= 19.99f, "drawn below the floor at " + v.position.x));
    }

    [Fact]
    public void IconGlowMakesAnOutlineAndAGlowFromAPng()
    {
        Sprite icon = IconLoader.Get("first-aid.png", true);
        Assert.NotNull(icon);
        // Outline and For must each return a sprite with some opaque and some fully transparent
        // pixels and a scale above 1.
        foreach (var result in new[] { IconGlow.Outline(icon, 0.1f), IconGlow.For(icon, 0.25f, 1f) })
        {
            Assert.NotNull(result.Sprite);
            var alpha = result.Sprite.texture.GetPixels32().Select(p => p.a).ToArray();
            Assert.Contains(alpha, a => a > 0);
            Assert.Contains(alpha, a => a == 0);
            Assert.True(result.Scale.x > 1f); // it reaches past the icon
        }
    }

    [Fact]
    public void ASlotShowsIconLabelAndNameOrItsEmptyRing()
    {
        var slot = new SlotView(NewRoot(), HudConfig.Resolve().Guardian, true);
        Sprite icon = IconLoader.Get("tree.png", true);
        slot.SetIcon(icon, 1f);
        slot.SetLabel("12");
        slot.SetName("EIKTHYR");
        Assert.True(slot.Icon.enabled);
        Assert.Same(icon, slot.Icon.sprite);
        Assert.Equal("12", slot.Label.text);
        Assert.Equal("EIKTHYR", slot.Name.text);
        // With an icon set the Empty ring is hidden; passing null to SetIcon disables the icon
        // image and shows the ring instead.
        var ring = Layer(slot.Root, "Empty");
        Assert.False(ring.enabled);
        slot.SetIcon(null, 1f);
        Assert.False(slot.Icon.enabled);
        Assert.True(ring.enabled);
    }

    [Fact]
    public void AMissingIconFileFallsBackToTheBuiltInShape()
    {
        HudConfig.Health.IconFile.Value = "no-such-icon.png";
        var root = NewRoot();
        new StatBar(root, HudConfig.Resolve().Health, ShapeKind.Plus);
        // Find takes a path relative to root, so the icon must sit under a child named IconGroup.
        var icon = root.Find("IconGroup/Icon");
        Assert.Equal(ShapeKind.Plus, icon.GetComponent<ShapeGraphic>().Kind);
        // When the file is missing, the icon is a ShapeGraphic of the kind passed to StatBar and
        // carries no Image.
        Assert.Null(icon.GetComponent<Image>());
        HudConfig.Health.IconFile.Value = "first-aid"; // ".png can be left out"
        root = NewRoot();
        new StatBar(root, HudConfig.Resolve().Health, ShapeKind.Plus);
        // The loaded sprite is named without the extension.
        Assert.Equal("first-aid", root.Find("IconGroup/Icon").GetComponent<Image>().sprite.name);
    }
}
