// Stand-in for the skills mod (SkillsReworked) read by reflection, written for this project, not
// the real mod: the character Level kept as a skill in the game's Skills, the XP each Level needs,
// the unspent attribute points and the mod's own Level XP bar beside the vanilla health bar.
using System.Collections.Generic;
using BepInEx;
using SkillsReworked.Systems.Progression;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsReworked.Bootstrap
{
    [BepInPlugin("PrileVio.SkillsReworked", "SkillsReworked", "1.0.0")]
    public class SkillsReworkedPlugin : BaseUnityPlugin
    {
        // The character Level: a skill type of the mod's own, beyond the game's.
        public static Skills.SkillType LevelSkillType => (Skills.SkillType)1000;

        private Image _bar;

        // The mod's own Level XP bar, made once the game's Hud exists and filled every frame.
        private void Update()
        {
            var hud = Hud.instance;
            if (hud == null) return;
            if (_bar == null)
            {
                var go = new GameObject("SkillsReworked_LevelXpBar", typeof(RectTransform), typeof(Image));
                go.transform.SetParent(hud.m_healthBarRoot.parent, false);
                ((RectTransform)go.transform).sizeDelta = new Vector2(200f, 6f);
                _bar = go.GetComponent<Image>();
                _bar.type = Image.Type.Filled;
            }
            var skill = Player.m_localPlayer?.GetSkills().GetSkill(LevelSkillType);
            _bar.fillAmount = skill == null ? 0f : LevelXpCalculator.GetCurrentLevelFraction(skill);
        }
    }
}

namespace SkillsReworked.Systems.Progression
{
    public static class LevelXpCalculator
    {
        public static float GetRequirementForLevel(int level) => 100f + 50f * Mathf.Max(0, level);

        // The skill's accumulator holds the XP gained in its current Level.
        public static float GetCurrentLevelFraction(Skills.Skill skill) =>
            skill.m_accumulator / GetRequirementForLevel((int)skill.m_level);

        public static int GetPlayerLevel(Player player) => (int)LevelSkill(player).m_level;

        // For the host: the Level and the part of the next one already gained.
        public static void SetProgress(Player player, int level, float fraction)
        {
            var skill = LevelSkill(player);
            skill.m_level = level;
            skill.m_accumulator = fraction * GetRequirementForLevel(level);
        }

        private static Skills.Skill LevelSkill(Player player) =>
            player.GetSkills().GetSkill(Bootstrap.SkillsReworkedPlugin.LevelSkillType);
    }
}

namespace SkillsReworked.Systems.Attributes
{
    public static class AttributePointService
    {
        private static readonly Dictionary<Player, int> Points = new Dictionary<Player, int>();

        public static int GetAvailablePoints(Player player) =>
            player != null && Points.TryGetValue(player, out int n) ? n : 0;

        // For the host.
        public static void SetAvailablePoints(Player player, int points) => Points[player] = points;
    }
}
