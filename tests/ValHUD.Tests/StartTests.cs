/*
 * The plug-in runs inside a shared HudFixture. Every test in the "hud" collection uses it, and
 * xUnit runs them one after another, not in parallel. A test sets Player fields or HudConfig
 * values, advances frames with Frames, then looks up HUD objects by path under the HUD root and
 * reads their text, fill, colour or scale. Several tests set config values back before they
 * return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValHUD;
using ValHUD.UI;
using Xunit;

// The plug-in as the loader starts it: the HUD built under the game's Hud and ticked each frame.
[Collection("hud")]
public class StartTests
{
    private readonly HudFixture _hud;
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset runs before each test body.
    /// </summary>
    public StartTests(HudFixture hud) { _hud = hud; hud.Reset(); }

    /// <summary>
    /// A path is relative to the HUD root, and the empty path finds the root itself.
    /// </summary>
    private string Text(string path) => _hud.Find(path).GetComponent<TMP_Text>().text;
    private float Fill(string path) => _hud.Find(path).GetComponent<ShapeGraphic>().Fill;

    [Fact]
    public void TheHudShowsThePlayersValues()
    {
        _hud.Player.m_health = 40f;
        _hud.Player.m_maxHealth = 120f;
        _hud.Player.m_stamina = 25f;
        _hud.Frames(1);
        Assert.Equal("40", Text("HealthBar/Value"));
        // 40 of 120 health fills one third of the bar, checked to 3 decimals.
        Assert.Equal(1f / 3f, Fill("HealthBar/Body/Fill"), 3);
        Assert.Equal("25", Text("StaminaBar/Value"));
        Assert.Equal("RussoOne-Regular", _hud.Find("HealthBar/Value").GetComponent<TMP_Text>().font.name); // the shipped numbers font
        Assert.Equal(Vector3.zero, Hud.instance.m_healthBarRoot.localScale); // the vanilla bar is hidden
        _hud.Player.m_maxHealth = 200f;
        HudConfig.Health.ShieldPreview.Value = true;
        _hud.Frames(2);
        Assert.Equal("120 / 200", Text("HealthBar/ShieldValue/ShieldText")); // a whole preview value
        HudConfig.Health.ShieldPreview.Value = false;
    }

    [Fact]
    public void AMoveRelayoutsAtOnceAndAStyleChangeRebuildsNextFrame()
    {
        var bar = _hud.Find("HealthBar");
        float x = bar.position.x;
        HudConfig.Health.X.Value += 100f;
        // The move takes effect with no frame advanced, and the offset is multiplied by
        // HudConfig.Scale.
        Assert.Equal(x + 100f * HudConfig.Scale.Value, bar.position.x, 2);

        _hud.Player.m_health = 40f;
        HudConfig.Health.Color.Value = Color.green;
        _hud.Frames(1);
        // Unity's == treats a destroyed object as null, which Assert.Null would not see.
        Assert.True(bar == null); // the old bar is gone
        Assert.Equal(Color.green, _hud.Find("HealthBar/Body/Fill").GetComponent<ShapeGraphic>().color);
        // After the rebuild the trail sits at the current fill (0.4) rather than holding an older
        // value.
        Assert.Equal(0.4f, Fill("HealthBar/Body/Trail"), 3); // no damage trail after the rebuild
    }

    [Fact]
    public void EnabledOffBringsTheVanillaHudBack()
    {
        HudConfig.Enabled.Value = false;
        _hud.Frames(1);
        // A null root means the whole HUD was removed.
        Assert.Null(_hud.Find(""));
        Assert.Equal(Vector3.one, Hud.instance.m_healthBarRoot.localScale);
        Assert.Equal(Vector3.one, Hud.instance.m_foodIcons[0].transform.localScale);
        HudConfig.Enabled.Value = true;
        _hud.Frames(1);
        Assert.NotNull(_hud.Find("HealthBar"));
        Assert.Equal(Vector3.zero, Hud.instance.m_healthBarRoot.localScale);
    }

    [Fact]
    public void EitrHidesWithoutEitrUnlessShownWhenEmptyOrPreviewed()
    {
        Assert.False(_hud.Find("EitrBar").gameObject.activeSelf);
        HudConfig.Eitr.ShowWhenNone.Value = true;
        _hud.Frames(2);
        Assert.True(_hud.Find("EitrBar").gameObject.activeSelf);
        HudConfig.Eitr.ShowWhenNone.Value = false;
        HudConfig.Eitr.ForceVisible.Value = true;
        _hud.Frames(2);
        Assert.Equal(0.75f, Fill("EitrBar/Body/Fill"), 3);
        HudConfig.Eitr.ForceVisible.Value = false;
    }

    /// <summary>
    /// Each food has a burn time of 1800 seconds and left seconds remaining, with an icon loaded
    /// through IconLoader.
    /// </summary>
    private static Player.Food Food(float left) => new Player.Food
    {
        m_item = new ItemDrop.ItemData { m_shared = { m_icons = new[] { IconLoader.Get("tree.png", false) }, m_foodBurnTime = 1800f } },
        m_time = left
    };

    [Fact]
    public void AFoodSlotShowsTimeLeftAndDimsOrBlinksOnceEdible()
    {
        HudConfig.Foods[0].EdibleStyle.Value = EdibleStyle.Dim;
        HudConfig.Foods[0].EdibleOpacity.Value = 0.4f;
        HudConfig.Foods[1].EdibleStyle.Value = EdibleStyle.Blink;
        HudConfig.Foods[2].ShowWhenEmpty.Value = false;
        _hud.Player.m_foods.Add(Food(1700f));
        _hud.Player.m_foods.Add(Food(600f));
        _hud.Frames(2);
        Image Icon(int slot) => _hud.Find($"Food{slot}/Slot/Icon").GetComponent<Image>();
        // 1700 seconds is about 28.3 minutes, shown as "29m", so minutes round up.
        Assert.Equal("29m", Text("Food1/Slot/Label"));
        Assert.Equal(1f, Icon(1).color.a); // not edible yet
        // Only two foods are added, so slot 3 is empty, and with ShowWhenEmpty off it is hidden.
        Assert.False(_hud.Find("Food3").gameObject.activeSelf);

        _hud.Player.m_foods[0].m_time = 45f;
        _hud.Frames(1);
        Assert.Equal("45s", Text("Food1/Slot/Label"));
        Assert.Equal(0.4f, Icon(1).color.a, 3);
        // Over 40 single frames, the Blink slot's icon alpha must swing by more than 0.5.
        var alphas = Enumerable.Range(0, 40).Select(_ => { _hud.Frames(1); return Icon(2).color.a; }).ToList();
        Assert.True(alphas.Max() - alphas.Min() > 0.5f, "the edible food does not blink");
    }

    [Fact]
    public void ThePowerSlotCountsItsCooldownDown()
    {
        HudConfig.Guardian.ShowName.Value = true;
        Localization.instance.m_translations["se_eikthyr"] = "Eikthyr";
        _hud.Player.m_guardianSE = new StatusEffect { name = "GP_Eikthyr", m_name = "$se_eikthyr", m_icon = IconLoader.Get("tree.png", false) };
        _hud.Player.m_guardianPowerCooldown = 3.5f;
        var log = new List<string>();
        Action<LogLevel, string, string> hook = (_, _, text) => log.Add(text);
        // Logged is static, so the hook is removed before the asserts run.
        ManualLogSource.Logged += hook;
        _hud.Frames(1);
        var icon = _hud.Find("ForsakenPower/Slot/Icon").GetComponent<Image>();
        // A cooldown of 3.5 seconds shows as "4", rounding up, and the icon is dimmed to 0.35
        // alpha.
        Assert.Equal("4", Text("ForsakenPower/Slot/Label"));
        Assert.Equal(0.35f, icon.color.a, 3);
        Assert.Equal("EIKTHYR", Text("ForsakenPower/Slot/Name"));
        _hud.Frames(240);
        ManualLogSource.Logged -= hook;
        // Over 240 frames, the missing power icon is reported only once, not on every frame.
        Assert.Single(log, l => l.Contains("icons/powers/GP_Eikthyr.png: not found")); // said once
        Assert.Equal("", Text("ForsakenPower/Slot/Label"));
        Assert.Equal(1f, icon.color.a);
    }
}
