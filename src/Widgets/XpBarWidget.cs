using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    // Skill XP as a bar of its own, shown only while an XP reading is available, with an
    // optional icon for open level-up points and another for open talent points.
    internal class XpBarWidget : HudWidget
    {
        private readonly MoveSettings _move;
        private ValHUD.UI.StatBar _bar;
        private bool _snapped;
        private bool _showText;

        public XpBarWidget() : base("XpBar")
        {
            var c = HudConfig.Xp;
            _move = new MoveSettings(c.Anchor, c.X, c.Y, c.Rotation);
        }
        public override MoveSettings Move => _move;

        // Level-up points icon: the bar's own icon, shown only while points are open.
        private bool _pointsMode;
        private bool _flash;
        private bool _iconShown;
        private float _flashSpeed;
        private float _nextPoints;
        private CanvasGroup _iconGroup;

        // Talent points icon: a second icon placed beside the bar, with its own flash.
        private RectTransform _talent;
        private CanvasGroup _talentGroup;
        private bool _talentShown;
        private bool _talentFlash;
        private float _talentSpeed;
        private float _nextTalent;

        // The last values printed, so the text is only rewritten when something changed.
        private string _format = "Level {0}";
        private int _lastLevel = int.MinValue;
        private int _lastXp = int.MinValue;
        private int _lastNeeded = int.MinValue;
        private int _lastPercent = int.MinValue;

        // Validated per distinct string, not per HUD rebuild, so a typo logs once.
        private static string _badFormat;

        protected override void Build(ResolvedHud r)
        {
            var s = r.XpBar;
            Fx = s.Fx;
            if (!s.Visible) { Root.gameObject.SetActive(false); return; }
            // The player's format must be read here, before the next line overwrites it on the
            // spec.
            _format = CheckFormat(s.ValueFormat);
            // The bar's own figure gets a plain format; the text is written here with all of
            // the format's arguments.
            s.ValueFormat = "{0}";
            _showText = s.ShowValue;
            _bar = new ValHUD.UI.StatBar(Root, s, ValHUD.UI.ShapeKind.Diamond, false) { ExternalValueText = true };
            _snapped = false;
            var cfg = HudConfig.Xp;
            // Points mode needs both the bar's icon and the only-with-points option.
            _pointsMode = s.ShowIcon && cfg.IconOnlyWithPoints.Value;
            _flash = cfg.IconFlash.Value;
            _flashSpeed = cfg.IconFlashSpeed.Value;
            _iconShown = false;
            _nextPoints = 0f;
            _iconGroup = null;
            if (_pointsMode)
            {
                // Hidden until the player has an open point.
                _iconGroup = _bar.Icon.gameObject.AddComponent<CanvasGroup>();
                _iconGroup.blocksRaycasts = false;
                _iconGroup.interactable = false;
                _bar.Icon.gameObject.SetActive(false);
            }
            _talent = null;
            _talentGroup = null;
            _talentShown = false;
            _nextTalent = 0f;
            // The talent icon exists only with its option on and TalentTreePoints.Installed, and
            // Tick skips it when it is null.
            if (cfg.TalentShow.Value && TalentTreePoints.Installed)
            {
                _talentFlash = cfg.TalentFlash.Value;
                _talentSpeed = cfg.TalentFlashSpeed.Value;
                _talent = BarParts.CreateIcon(Root, cfg.TalentLook, ValHUD.UI.StatBar.PivotFor(s), ValHUD.UI.ShapeKind.Diamond, "TalentIconGroup");
                // Based at the bar's edge the attach point names, then nudged by X/Y.
                _talent.anchoredPosition = BarParts.AttachPoint(Root, cfg.TalentAttach.Value)
                    + new Vector2(cfg.TalentOffsetX.Value, cfg.TalentOffsetY.Value);
                _talentGroup = _talent.gameObject.AddComponent<CanvasGroup>();
                _talentGroup.blocksRaycasts = false;
                _talentGroup.interactable = false;
                _talent.gameObject.SetActive(false);
            }
            // Clearing the last values makes a rebuilt bar rewrite its text.
            _lastLevel = _lastXp = _lastNeeded = _lastPercent = int.MinValue;
        }

        protected override void GetPlacement(ResolvedHud r, out HudAnchor anchor, out Vector2 position, out float rotation)
        {
            var s = r.XpBar;
            anchor = s.Anchor;
            position = new Vector2(s.X, s.Y);
            rotation = s.Rotation;
        }

        public override void Tick(Player player, float dt)
        {
            if (_bar == null) return;
            bool has = XpFeed.Get(player, out var xp);
            // The whole widget hides while no reading is available.
            if (Root.gameObject.activeSelf != has) Root.gameObject.SetActive(has);
            if (!has) return;
            // The first reading snaps the bar and its trail instead of animating from empty.
            float value = xp.Fraction * 1000f;
            if (!_snapped)
            {
                _bar.SnapTrail(value, 1000f);
                _snapped = true;
            }
            _bar.UpdateValue(value, 1000f, dt);
            if (_pointsMode) TickIcon(player);
            if (_talent != null) TickTalent(player);
            if (!_showText) return;
            int xpNow = Mathf.RoundToInt(xp.Xp), needed = Mathf.RoundToInt(xp.Needed),
                percent = Mathf.RoundToInt(xp.Fraction * 100f);
            if (xp.Level == _lastLevel && xpNow == _lastXp && needed == _lastNeeded && percent == _lastPercent) return;
            _lastLevel = xp.Level;
            _lastXp = xpNow;
            _lastNeeded = needed;
            _lastPercent = percent;
            // The arguments are {0} level, {1} XP, {2} XP needed and {3} percent. With the
            // edit-mode sample the default format prints "Level 12".
            _bar.ValueText.text = string.Format(_format, xp.Level, xpNow, needed, percent);
        }

        // Level-up points, polled four times a second; edit mode and the preview option
        // always show the icon.
        private void TickIcon(Player player)
        {
            bool show;
            if (EditMode.Active || HudConfig.Xp.IconPreview.Value)
            {
                show = true;
            }
            else
            {
                // Between polls the last result stands. Unscaled time keeps the polling going
                // while game time is slowed or stopped.
                show = _iconShown;
                if (Time.unscaledTime >= _nextPoints)
                {
                    _nextPoints = Time.unscaledTime + 0.25f;
                    show = SkillsReworkedXp.TryReadPoints(player, out int count) && count > 0;
                }
            }
            if (show != _iconShown)
            {
                _iconShown = show;
                _iconGroup.gameObject.SetActive(show);
            }
            if (!show) return;
            // The flash: a sine over the icon's own alpha.
            float alpha = 1f;
            if (_flash && !EditMode.Active && !HudConfig.Xp.IconPreview.Value)
                alpha = Mathf.Lerp(0.3f, 1f, (Mathf.Sin(Time.unscaledTime * _flashSpeed * (2f * Mathf.PI)) + 1f) * 0.5f);
            // The alpha is only written when it differs, so a steady icon leaves the CanvasGroup
            // untouched.
            if (!Mathf.Approximately(_iconGroup.alpha, alpha)) _iconGroup.alpha = alpha;
        }

        // Talent points, polled the same way as the level-up points.
        private void TickTalent(Player player)
        {
            bool show;
            if (EditMode.Active || HudConfig.Xp.TalentPreview.Value)
            {
                show = true;
            }
            else
            {
                show = _talentShown;
                if (Time.unscaledTime >= _nextTalent)
                {
                    _nextTalent = Time.unscaledTime + 0.25f;
                    show = TalentTreePoints.TryRead(player, out int count) && count > 0;
                }
            }
            if (show != _talentShown)
            {
                _talentShown = show;
                _talent.gameObject.SetActive(show);
            }
            if (!show) return;
            float alpha = 1f;
            if (_talentFlash && !EditMode.Active && !HudConfig.Xp.TalentPreview.Value)
                alpha = Mathf.Lerp(0.3f, 1f, (Mathf.Sin(Time.unscaledTime * _talentSpeed * (2f * Mathf.PI)) + 1f) * 0.5f);
            if (!Mathf.Approximately(_talentGroup.alpha, alpha)) _talentGroup.alpha = alpha;
        }

        // Validated once, so a bad format never throws on the HUD's tick. Falls back to the
        // plain wording so a mistake never prints the raw argument numbers.
        private static string CheckFormat(string format)
        {
            // A null or empty format uses the default wording.
            if (string.IsNullOrEmpty(format)) return "Level {0}";
            try
            {
                // This is a test with four arguments: an index above {3}, such as "{4}", or an
                // unbalanced brace throws here rather than on the tick.
                string.Format(format, 1, 1, 1, 1);
                return format;
            }
            catch (System.FormatException)
            {
                // Only the last bad string is remembered, so two bad strings used in turn would
                // log each time.
                if (_badFormat != format)
                {
                    _badFormat = format;
                    Plugin.Log.LogWarning("ValHUD: XP Bar Text: Format \"" + format + "\" is not valid ({0} = Level, {1} = XP, {2} = XP needed, {3} = percent); showing the Level only.");
                }
                return "Level {0}";
            }
        }
    }
}
