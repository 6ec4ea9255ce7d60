// The host's part: what the game and the mod loader do for the plug-in. It loads the plug-ins
// folder through the stand-in loader, creates the game's Hud and a local player, runs frames and
// takes one command a line from a script file or standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SysConsole = System.Console;

static partial class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static Player _player;

    static int Main(string[] args)
    {
        string root = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        Paths.BepInExRootPath = root;
        Paths.ConfigPath = Environment.GetEnvironmentVariable("VALHUD_CONFIG") ?? Path.Combine(root, "config");
        Paths.PluginPath = Path.Combine(root, "plugins");
        Directory.CreateDirectory(Paths.ConfigPath);

        new GameObject("Menu").AddComponent<Menu>();
        _player = new GameObject("Player").AddComponent<Player>();
        StartPlugins();
        new GameObject("Hud").AddComponent<Hud>();
        Host.RunFrame();

        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : SysConsole.In;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            try { Run(line); }
            catch (Exception e) { SysConsole.WriteLine("error: " + e.Message); }
        }
        return 0;
    }

    static float F(string s) => float.Parse(s, Inv);

    static void Run(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(w[0].Length).Trim();
        switch (w[0])
        {
            case "frames": for (int i = 0, n = int.Parse(w[1]); i < n; i++) Host.RunFrame(); break;
            // A key goes down for one frame, then up.
            case "press": Keys(w, true); Host.RunFrame(); Keys(w, false); Host.RunFrame(); break;
            case "hold": Keys(w, true); break;
            case "release": Keys(w, false); break;
            case "mouse":
                if (w[1] == "move") Input.mousePosition = new Vector3(F(w[2]), F(w[3]));
                else if (w[1] == "down") Input.Press(KeyCode.Mouse0);
                else if (w[1] == "up") Input.Release(KeyCode.Mouse0);
                break;
            case "wheel": Input.Scroll(F(w[1])); Host.RunFrame(); break;
            // "set <section>/<key> <value>": the settings window's way of changing a setting.
            case "set":
            case "get":
                {
                    int slash = rest.IndexOf('/');
                    string section = rest.Substring(0, slash), after = rest.Substring(slash + 1);
                    int space = after.IndexOf(' ');
                    string key = space < 0 ? after : after.Substring(0, space), value = space < 0 ? "" : after.Substring(space + 1);
                    var def = new ConfigDefinition(section, key);
                    var entry = ConfigFile.All.Where(c => c.ContainsKey(def)).Select(c => c[def]).FirstOrDefault()
                        ?? throw new ArgumentException($"no setting [{section}] {key}");
                    if (w[0] == "set") entry.SetSerializedValue(value);
                    SysConsole.WriteLine($"[{section}] {key} = {entry.GetSerializedValue()}");
                    break;
                }
            case "player": SetPlayer(w[1], F(w[2])); break;
            // "food <slot 1-3> <seconds left> [burn time]"
            case "food":
                {
                    int slot = int.Parse(w[1]) - 1;
                    var foods = _player.m_foods;
                    var item = new ItemDrop.ItemData();
                    item.m_shared.m_icons = new[] { Icon("food" + w[1]) };
                    if (w.Length > 3) item.m_shared.m_foodBurnTime = F(w[3]);
                    var food = new Player.Food { m_name = "food" + w[1], m_item = item, m_time = F(w[2]) };
                    if (slot < foods.Count) foods[slot] = food; else foods.Add(food);
                    break;
                }
            case "nofood": _player.m_foods.Clear(); break;
            // "power <name> <cooldown>", or "power none"
            case "power":
                _player.m_guardianSE = w[1] == "none" ? null : new StatusEffect { name = w[1], m_name = w[1], m_icon = Icon(w[1]) };
                _player.m_guardianPowerCooldown = w.Length > 2 ? F(w[2]) : 0f;
                break;
            case "effect": _player.GetSEMan().m_statusEffects.Add(new StatusEffect { name = w[1], m_name = w[1], m_icon = Icon(w[1]), m_ttl = F(w[2]) }); break;
            case "open": Blocker(w[1], true); break;
            case "close": Blocker(w[1], false); break;
            case "dump": Dump(); break;
            case "gui":
                foreach (var d in GuiLog.Drawn) SysConsole.WriteLine("  " + d);
                foreach (var u in Application.OpenedUrls) SysConsole.WriteLine("  opened: " + u);
                break;
            case "log": SysConsole.WriteLine(rest); break;
            default:
                if (!Window(w, rest) && !Mods(w, rest)) throw new ArgumentException("unknown command " + w[0]);
                break;
        }
    }

    static void Keys(string[] w, bool down)
    {
        foreach (var k in w.Skip(1))
        {
            var key = Enum.Parse<KeyCode>(k, true);
            if (down) Input.Press(key); else Input.Release(key);
        }
    }

    static void SetPlayer(string field, float v)
    {
        switch (field)
        {
            case "health": _player.m_health = v; break;
            case "maxhealth": _player.m_maxHealth = v; break;
            case "stamina": _player.m_stamina = v; break;
            case "maxstamina": _player.m_maxStamina = v; break;
            case "eitr": _player.m_eitr = v; break;
            case "maxeitr": _player.m_maxEitr = v; break;
            case "adrenaline": _player.m_adrenaline = v; break;
            case "maxadrenaline": _player.m_maxAdrenaline = v; break;
            case "weight": _player.GetInventory().m_totalWeight = v; break;
            case "maxweight": _player.m_maxCarryWeight = v; break;
            default: throw new ArgumentException("unknown player field " + field);
        }
    }

    // The game's windows that edit mode checks.
    static void Blocker(string what, bool open)
    {
        switch (what)
        {
            case "inventory": InventoryGui.Open = open; break;
            case "map": Minimap.Open = open; break;
            case "menu": if (open) Menu.instance.Show(); else Menu.instance.Hide(); break;
            default: throw new ArgumentException("unknown window " + what);
        }
    }

    // A game icon: a small opaque square.
    static Sprite Icon(string name)
    {
        var tex = new Texture2D(16, 16) { name = name };
        tex.SetPixels32(Enumerable.Repeat(new Color32(200, 160, 90, 255), 256).ToArray());
        return Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 100f);
    }

    static void Dump()
    {
        var hud = Hud.instance;
        SysConsole.WriteLine($"frame {Time.frameCount}  menu {(Menu.IsVisible() ? "open" : "shut")}");
        SysConsole.WriteLine("vanilla:");
        foreach (var t in new Transform[] { hud.m_healthBarRoot, hud.m_staminaBar2Root, hud.m_eitrBarRoot, hud.m_adrenalineBarRoot, hud.m_gpRoot, hud.m_healthPanel })
            SysConsole.WriteLine($"  {t.name} scale={t.localScale.x.ToString("0.##", Inv)}");
        SysConsole.WriteLine("hud:");
        var container = hud.m_rootObject.transform.Find("ValHUD");
        if (container != null) Walk(container, 1);
        SysConsole.WriteLine("gui:");
        foreach (var d in GuiLog.Drawn) SysConsole.WriteLine("  " + d);
    }

    static void Walk(Transform t, int depth)
    {
        var rt = (RectTransform)t;
        var s = new System.Text.StringBuilder(new string(' ', depth * 2));
        s.Append(t.name);
        if (!t.gameObject.activeSelf) s.Append(" (inactive)");
        Vector3 p = t.position;
        s.Append(string.Format(Inv, " pos=({0:0.#},{1:0.#}) size=({2:0.#},{3:0.#})", p.x, p.y, rt.rect.width, rt.rect.height));
        float rot = t.localEulerAngles.z;
        if (rot > 0.01f) s.Append(string.Format(Inv, " rot={0:0.#}", rot > 180 ? rot - 360 : rot));
        var g = t.GetComponent<Graphic>();
        if (g != null)
        {
            s.Append(" color=" + ColorUtility.ToHtmlStringRGBA(g.color));
            if (!g.enabled) s.Append(" (off)");
        }
        if (g is Image img && img.type == Image.Type.Filled) s.Append(" fill=" + img.fillAmount.ToString("0.###", Inv));
        var fill = g?.GetType().GetProperty("Fill");
        if (fill != null && fill.PropertyType == typeof(float)) s.Append(" fill=" + ((float)fill.GetValue(g)).ToString("0.###", Inv));
        var cg = t.GetComponent<CanvasGroup>();
        if (cg != null) s.Append(" alpha=" + cg.alpha.ToString("0.##", Inv));
        if (g is TMP_Text text) s.Append(" text=\"" + text.text + "\"");
        if (g is Image im && im.sprite != null) s.Append(" sprite=" + im.sprite.name);
        SysConsole.WriteLine(s);
        for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), depth + 1);
    }
}
