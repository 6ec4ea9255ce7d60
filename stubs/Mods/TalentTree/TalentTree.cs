// Stand-in for the talent mod (TalentTree) read by reflection, written for this project, not the
// real mod: the unspent talent points, the talents' icons and the talent effects, status effects
// of the mod's own type put on the player.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Integration;
using UnityEngine;

namespace TalentTree
{
    [BepInPlugin("PrileVio.TalentTree", "TalentTree", "1.0.0")]
    public class TalentTreePlugin : BaseUnityPlugin
    {
        // For the host: puts the talent's effect on the player for the given time, or renews it.
        public static void Activate(Player player, string talent, float seconds)
        {
            var list = player.GetSEMan().m_statusEffects;
            var se = list.OfType<TalentEffect>().FirstOrDefault(e => e.m_name == talent);
            if (se == null) list.Add(se = new TalentEffect { name = "Talent_" + talent, m_name = talent, m_icon = IconRegistry.Get(talent) });
            se.m_ttl = seconds;
            se.m_time = 0f;
        }
    }

    public class TalentEffect : StatusEffect { }
}

namespace Core
{
    public static class TalentPointBudgetService
    {
        private static readonly Dictionary<Player, int> Points = new Dictionary<Player, int>();

        public static int GetAvailablePoints(Player player) =>
            player != null && Points.TryGetValue(player, out int n) ? n : 0;

        // For the host.
        public static void SetAvailablePoints(Player player, int points) => Points[player] = points;
    }
}

namespace Integration
{
    // The talents' icons by name: a few from the start, others made on first use.
    public static class IconRegistry
    {
        private static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        static IconRegistry()
        {
            foreach (var n in new[] { "Bloodlust", "Bulwark", "Fleetfoot" }) Get(n);
        }

        public static Sprite Get(string name)
        {
            if (_sprites.TryGetValue(name, out var s)) return s;
            var tex = new Texture2D(32, 32) { name = "talent_" + name };
            int h = name.Sum(ch => ch);
            tex.SetPixels32(Enumerable.Repeat(new Color32((byte)(h * 37), (byte)(h * 71), (byte)(h * 113), 255), 32 * 32).ToArray());
            return _sprites[name] = Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        }
    }
}
