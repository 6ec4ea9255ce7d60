using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    // The active forsaken power, and how long until it is usable. When the power is ready the
    // icon can glow, optionally pulsing. The glow and outline style follow the power, and the
    // name is taken from the power itself, in the player's language.
    internal class GuardianWidget : HudWidget
    {
        /// <summary>
        /// The name given to the base becomes the name of the widget's root object.
        /// </summary>
        public GuardianWidget() : base("ForsakenPower")
        {
            var c = HudConfig.Guardian;
            _move = new MoveSettings(c.Anchor, c.X, c.Y, c.Rotation);
        }

        // The text caches and the last style applied, so nothing is re-printed or re-styled
        // while it stays the same.
        private SlotView _slot;
        /// <summary>
        /// -1 never matches a real count, so the first cooldown always builds its text.
        /// </summary>
        private int _cooldownShown = -1;
        private string _cooldownText = "";
        private string _nameText = "";
        private bool _glowAlways;
        private bool _glowWhenReady;
        private bool _pulse;
        private bool _customIcons;
        private float _pulseTime;
        private readonly MoveSettings _move;
        private string _styledFor;
        private StatusEffect _nameFor;

        public override MoveSettings Move => _move;

        protected override void Build(ResolvedHud r)
        {
            var s = r.Guardian;
            Fx = s.Fx;
            if (!s.Visible) { Root.gameObject.SetActive(false); return; }
            Root.sizeDelta = new Vector2(s.Size, s.Size);
            _slot = new SlotView(Root, s, s.ShowName, true, true);
            _glowAlways = s.Fx.Glow;
            _glowWhenReady = s.GlowWhenReady;
            _pulse = s.ReadyGlowPulse;
            _customIcons = s.CustomIcons;
            _slot.SetGlow(_glowAlways, 1f);
        }

        protected override void GetPlacement(ResolvedHud r, out HudAnchor anchor, out Vector2 position, out float rotation)
        {
            var s = r.Guardian;
            anchor = s.Anchor;
            position = new Vector2(s.X, s.Y);
            rotation = s.Rotation;
        }

        public override void Tick(Player player, float dt)
        {
            if (_slot == null) return;
            player.GetGuardianPowerHUD(out var se, out var cooldown);
            if (se == null)
            {
                // No power at all: the slot stays, but shows no icon, cooldown or name.
                _slot.SetIcon(null, 1f);
                _slot.SetLabel("");
                _slot.SetName("");
                // With no power the glow falls back to the always-on setting alone, so a ready
                // glow from an earlier power does not linger.
                _slot.SetGlow(_glowAlways, 1f);
                return;
            }

            bool ready = cooldown <= 0f;
            ApplyBossGlow(se);
            UpdateGlow(ready, dt);
            // The icon is dimmed to 35% alpha while the power cools down.
            _slot.SetIcon(IconFor(se), ready ? 1f : 0.35f);
            _slot.SetLabel(ready ? "" : CooldownText(cooldown));
            // The localised name only changes when the power does.
            if (se != _nameFor)
            {
                _nameFor = se;
                _nameText = Localization.instance.Localize(se.m_name).ToUpperInvariant();
            }
            _slot.SetName(_nameText);
        }

        // The cooldown counts down in whole seconds, so the text is rebuilt once a second.
        private string CooldownText(float cooldown)
        {
            // Rounded up, so 4.2 s left reads as 5 and a positive cooldown never reads as 0.
            // Values of 0 or below take the ready path instead.
            int seconds = Mathf.CeilToInt(cooldown);
            if (seconds != _cooldownShown)
            {
                _cooldownShown = seconds;
                _cooldownText = StatusEffect.GetTimeString(cooldown, false, false);
            }
            return _cooldownText;
        }

        // Outline and glow style per power, matched by the power's name; powers without their
        // own settings get a black, zero-width outline and the widget's default glow. Only
        // re-applied when the power changes.
        private void ApplyBossGlow(StatusEffect se)
        {
            // An instantiated copy carries a "(Clone)" suffix in its name. Stripping it lets the
            // copy and the asset match the same settings entry.
            string id = se.name.Replace("(Clone)", "").Trim();
            if (id == _styledFor) return;
            _styledFor = id;
            HudConfig.PowerGlows.TryGetValue(id, out var p);
            if (p != null)
            {
                _slot.SetOutlineStyle(p.OutlineColor.Value, p.OutlineWidth.Value);
            }
            else
            {
                _slot.SetOutlineStyle(Color.black, 0f);
            }
            if (p != null && p.UseOwnGlow.Value)
            {
                _slot.SetGlowStyle(p.Tint.Value, p.Radius.Value, p.Strength.Value);
            }
            else
            {
                // The widget's default glow is read from the current settings each time a new
                // power is styled.
                var d = HudConfig.Guardian.Resolve().Fx;
                _slot.SetGlowStyle(d.GlowColor, d.GlowSize, d.GlowIntensity);
            }
        }

        // A custom icon for the power when enabled and available, otherwise the game's own.
        private Sprite IconFor(StatusEffect se)
        {
            if (!_customIcons) return se.m_icon;
            var custom = PowerIcons.Custom(PowerIcons.Key(se));
            // Unity's object test also falls back to the game's icon when the custom sprite has
            // been destroyed.
            return custom ? custom : se.m_icon;
        }

        // Ready: solid or pulsing. Cooling down: off again and the pulse phase rewinds, so it
        // does not snap on mid-breath next time. Always-on glow is the player's own choice and
        // ignores both.
        private void UpdateGlow(bool ready, float dt)
        {
            if (_glowAlways)
            {
                _slot.SetGlow(true, 1f);
                return;
            }
            if (!_glowWhenReady || !ready)
            {
                _slot.SetGlow(false, 1f);
                _pulseTime = 0f;
                return;
            }
            _pulseTime += dt;
            // The cosine term runs 0..1, so alpha breathes between 0.55 and 1 with a period of
            // about 2.1 s (2π / 3). At _pulseTime 0 it starts fully lit.
            float alpha = _pulse
                ? 0.55f + 0.45f * (0.5f + 0.5f * Mathf.Cos(_pulseTime * 3f))
                : 1f;
            _slot.SetGlow(true, alpha);
        }
    }
}
