// Stand-in for the game's own types that the HUD reads: Hud with its vanilla pieces, Player
// (health, stamina, eitr, adrenaline, foods, the forsaken power, weight, skills, status effects),
// StatusEffect, SEMan, Skills, Localization, ItemDrop, Inventory, the pause menu and the windows
// whose visibility edit mode checks. Written for this project: plain state the host program sets,
// not the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Imitates the game's HUD, player, status effects, skills, localization and window state as plain
/// fields that the host program sets. Hud.Awake builds a screen canvas with a root object and named
/// child pieces, including three food bars, icons and timers. Hud.Update writes the local player's
/// health, rounded up, into the food text. Each frame, Player.Update subtracts the frame time from
/// every food's timer and drops foods at or below zero. It also lowers the power's cooldown to no
/// less than zero and advances every status effect. SEMan then removes effects whose time has
/// reached a positive lifetime. Escape toggles the pause menu. Each other window is a static flag
/// that its getter returns.
/// </summary>
public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public RectTransform m_healthBarRoot, m_staminaBar2Root, m_eitrBarRoot, m_adrenalineBarRoot, m_gpRoot;
    public RectTransform m_healthPanel, m_foodBarRoot, m_foodBaseBar;
    public Image m_foodIcon;
    public TMP_Text m_foodText;
    public Image[] m_foodBars;
    public Image[] m_foodIcons;
    public TMP_Text[] m_foodTime;

    public static bool RadialOpen, PieceSelectionOpen;
    public static bool InRadial() => RadialOpen;
    public static bool IsPieceSelectionVisible() => PieceSelectionOpen;

    // The vanilla HUD: a screen canvas, the root object and the pieces the plug-in may hide.
    private void Awake()
    {
        instance = this;
        var canvasGo = new GameObject("HudCanvas", typeof(RectTransform));
        canvasGo.transform.SetParent(transform, false);
        canvasGo.AddComponent<Canvas>();
        var canvasRt = (RectTransform)canvasGo.transform;
        canvasRt.anchorMin = Vector2.zero; canvasRt.anchorMax = Vector2.one; canvasRt.sizeDelta = Vector2.zero;
        m_rootObject = new GameObject("hudroot", typeof(RectTransform));
        var root = (RectTransform)m_rootObject.transform;
        root.SetParent(canvasGo.transform, false);
        root.anchorMin = Vector2.zero; root.anchorMax = Vector2.one; root.sizeDelta = Vector2.zero;
        RectTransform Piece(string n, Transform parent) { var t = (RectTransform)new GameObject(n, typeof(RectTransform)).transform; t.SetParent(parent, false); return t; }
        m_healthPanel = Piece("healthpanel", root);
        m_healthBarRoot = Piece("HealthBar", m_healthPanel);
        m_staminaBar2Root = Piece("StaminaBar2", root);
        m_eitrBarRoot = Piece("EitrBar", root);
        m_adrenalineBarRoot = Piece("AdrenalineBar", root);
        m_gpRoot = Piece("GuardianPower", root);
        m_foodBarRoot = Piece("FoodBars", m_healthPanel);
        m_foodBaseBar = Piece("FoodBaseBar", m_healthPanel);
        m_foodIcon = Piece("FoodIcon", m_healthPanel).gameObject.AddComponent<Image>();
        m_foodText = Piece("FoodText", m_healthPanel).gameObject.AddComponent<TextMeshProUGUI>();
        m_foodBars = new Image[3]; m_foodIcons = new Image[3]; m_foodTime = new TMP_Text[3];
        for (int i = 0; i < 3; i++)
        {
            m_foodBars[i] = Piece("foodbar" + i, m_foodBarRoot).gameObject.AddComponent<Image>();
            m_foodIcons[i] = Piece("foodicon" + i, m_healthPanel).gameObject.AddComponent<Image>();
            m_foodTime[i] = Piece("foodtime" + i, m_healthPanel).gameObject.AddComponent<TextMeshProUGUI>();
        }
    }

    private void Update()
    {
        // The vanilla health readout, so a hidden or shown piece has something to show.
        var p = Player.m_localPlayer;
        if (p != null) m_foodText.text = Mathf.CeilToInt(p.GetHealth()).ToString(CultureInfo.InvariantCulture);
    }

    private void OnDestroy() { if (instance == this) instance = null; }
}

public class Character : MonoBehaviour
{
    public float m_health = 100f, m_maxHealth = 100f;
    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public bool IsDead() => m_health <= 0f;
    public SEMan GetSEMan() => m_seman;
    protected readonly SEMan m_seman = new SEMan();
}

public class Humanoid : Character
{
    protected readonly Inventory m_inventory = new Inventory();
    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public float m_stamina = 100f, m_maxStamina = 100f;
    public float m_eitr, m_maxEitr;
    public float m_adrenaline, m_maxAdrenaline;
    public float m_maxCarryWeight = 300f;
    public bool m_inCutscene, m_placeMode;
    public StatusEffect m_guardianSE;
    public float m_guardianPowerCooldown;
    public readonly List<Food> m_foods = new List<Food>();
    private readonly Skills m_skills = new Skills();

    public class Food
    {
        public string m_name = "";
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health, m_stamina, m_eitr;

        // A food can be eaten again once half of its time has run out.
        public bool CanEatAgain() => m_time < m_item.m_shared.m_foodBurnTime / 2f;
    }

    private void Awake() { if (m_localPlayer == null) m_localPlayer = this; }
    private void OnDestroy() { if (m_localPlayer == this) m_localPlayer = null; }

    // Food, the power's cooldown and status effects run down with time.
    private void Update()
    {
        float dt = Time.deltaTime;
        m_foods.RemoveAll(f => (f.m_time -= dt) <= 0f);
        m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
        m_seman.Tick(dt);
    }

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public float GetAdrenaline() => m_adrenaline;
    public float GetMaxAdrenaline() => m_maxAdrenaline;
    public float GetMaxCarryWeight() => m_maxCarryWeight;
    public List<Food> GetFoods() => m_foods;
    public Skills GetSkills() => m_skills;
    public bool InCutscene() => m_inCutscene;
    public bool InPlaceMode() => m_placeMode;

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianSE;
        cooldown = m_guardianPowerCooldown;
    }
}

public class Inventory
{
    public float m_totalWeight;
    public float GetTotalWeight() => m_totalWeight;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;

        public class SharedData
        {
            public string m_name = "";
            public Sprite[] m_icons = new Sprite[0];
            public float m_foodBurnTime = 1800f;
            public float m_food, m_foodStamina, m_foodEitr;
        }
    }
}

public class StatusEffect : UnityEngine.Object
{
    public string m_name = "";
    public Sprite m_icon;
    public bool m_hidden;
    public float m_ttl;
    public float m_time;

    public float GetRemaningTime() => m_ttl > 0f ? Mathf.Max(0f, m_ttl - m_time) : 0f;

    // The time left under the icon, or "" for an effect without an end.
    public virtual string GetIconText() => m_ttl > 0f ? GetTimeString(GetRemaningTime()) : "";

    // 75 s reads "1m 15s"; under a minute only seconds; with sufix, "s" and "m" units are written.
    public static string GetTimeString(float time, bool sufix = false, bool alwaysShowMinutes = false)
    {
        if (time <= 0f) return "";
        int total = Mathf.CeilToInt(time), m = total / 60, s = total % 60;
        if (m > 0 || alwaysShowMinutes) return sufix ? $"{m}m {s}s" : $"{m}:{s:00}";
        return sufix ? s + "s" : s.ToString(CultureInfo.InvariantCulture);
    }
}

public class SEMan
{
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    // The effects the status list in the corner of the screen shows.
    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (var se in m_statusEffects)
            if (!se.m_hidden && se.m_icon != null) effects.Add(se);
    }

    internal void Tick(float dt)
    {
        foreach (var se in m_statusEffects) se.m_time += dt;
        m_statusEffects.RemoveAll(se => se.m_ttl > 0f && se.m_time >= se.m_ttl);
    }
}

public class Skills
{
    public enum SkillType { None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8, Run = 102, Jump = 100, All = 999 }

    public class Skill
    {
        public SkillType m_type;
        public float m_level;
        public float m_accumulator;
        public Skill(SkillType type) { m_type = type; }
    }

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skill GetSkill(SkillType type)
    {
        if (!m_skillData.TryGetValue(type, out var s)) m_skillData[type] = s = new Skill(type);
        return s;
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    // "$key" tokens become their translation; unknown ones lose the "$".
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var t) ? t : m.Groups[1].Value);
}

// The pause menu: Escape opens it, unless something keeps it shut.
public class Menu : MonoBehaviour
{
    public static Menu instance;
    private bool m_visible;
    public static bool IsVisible() => instance != null && instance.m_visible;
    private void Awake() => instance = this;
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) { if (m_visible) Hide(); else Show(); }
    }
    public void Show() => m_visible = true;
    public void Hide() => m_visible = false;
}

public static class InventoryGui { public static bool Open; public static bool IsVisible() => Open; }
public static class Minimap { public static bool Open; public static bool IsOpen() => Open; }
public static class StoreGui { public static bool Open; public static bool IsVisible() => Open; }
public static class TextInput { public static bool Open; public static bool IsVisible() => Open; }
public static class Console { public static bool Open; public static bool IsVisible() => Open; }
public static class UnifiedPopup { public static bool Open; public static bool IsVisible() => Open; }
public static class GameCamera { public static bool FreeFly; public static bool InFreeFly() => FreeFly; }
public static class PlayerCustomizaton { public static bool Open; public static bool IsBarberGuiVisible() => Open; }
public class Chat { public static Chat instance; public bool m_focused; public bool HasFocus() => m_focused; }
public class TextViewer { public static TextViewer instance; public bool m_visible; public bool IsVisible() => m_visible; }
