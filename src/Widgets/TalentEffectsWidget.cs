using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    // The talent power effects, each with its icon and optionally its name and remaining time,
    // in a column of their own.
    internal class TalentEffectsWidget : HudWidget
    {
        private sealed class Row
        {
            public RectTransform Root;
            public Image Icon;
            public TMPro.TextMeshProUGUI Text;
            public StatusEffect Bound;
            public string Name = "";
            public string Time = "";
            public string Shown = "";
        }
        public TalentEffectsWidget() : base("TalentEffects")
        {
            var c = HudConfig.TalentEffects;
            _move = new MoveSettings(c.Anchor, c.X, c.Y, c.Rotation);
        }
        public override MoveSettings Move => _move;

        // The effects change rarely, so the list is polled on a clock rather than every frame.
        private const float PollSeconds = 0.25f;
        private float _next;
        // Edit mode polls every frame, and the first poll after leaving it is not delayed.
        private bool _wasEditing;

        private readonly MoveSettings _move;

        private readonly List<Row> _rows = new List<Row>();
        private readonly List<StatusEffect> _effects = new List<StatusEffect>();
        private TalentEffectsSpec _spec;
        private Sprite _sampleIcon;

        // Preview times for the sample effects.
        private static readonly string[] SampleTimes = { "1:30", "0:45", "12:00", "0:08" };

        protected override void Build(ResolvedHud r)
        {
            var s = _spec = r.TalentEffects;
            Fx = new EffectSpec { Shadow = false, Glow = false, Shine = false };
            // Reset first, because an invisible widget returns early and must not leave the game's
            // icons hidden.
            TalentBuffs.Hiding = false;
            if (!s.Visible)
            {
                Root.gameObject.SetActive(false);
                return;
            }

            // Two columns: the icon, and the name and countdown beside it. The text column has
            // a fixed width so the rows do not reflow as the text changes.
            bool hasText = s.ShowTimer || s.ShowName;
            // The width is guessed from the font size. At FontSize 20 it is 180 with names and 70
            // with the timer alone.
            float textWidth = hasText ? s.FontSize * (s.ShowName ? 9f : 3.5f) : 0f;
            float gap = hasText ? s.TextGap : 0f;
            float rowWidth = s.IconSize + gap + textWidth;
            // At least one row is always built, even when Max Shown is 0 or negative.
            int shown = Mathf.Max(1, s.MaxShown);
            // For example, 3 rows with IconSize 32 and Spacing 4 give a height of 104.
            float height = shown * s.IconSize + (shown - 1) * s.Spacing;
            Root.sizeDelta = new Vector2(rowWidth, height);

            for (int i = 0; i < shown; i++)
            {
                var row = new Row();
                // Row 0 at the top.
                float y = height * 0.5f - s.IconSize * 0.5f - i * (s.IconSize + s.Spacing);
                row.Root = UiUtil.Rect("Effect" + (i + 1), Root, new Vector2(0f, y), new Vector2(rowWidth, s.IconSize));
                row.Icon = UiUtil.Img("Icon", row.Root, new Vector2(-rowWidth * 0.5f + s.IconSize * 0.5f, 0f), new Vector2(s.IconSize, s.IconSize), Color.white);
                if (hasText)
                {
                    float textCenter = -rowWidth * 0.5f + s.IconSize + gap + textWidth * 0.5f;
                    row.Text = UiUtil.Text("Text", row.Root, new Vector2(textCenter, 0f), new Vector2(textWidth, s.IconSize), s.FontSize, TMPro.TextAlignmentOptions.Left, true, s.Text);
                }
                // Rows start hidden and only appear once Tick fills them.
                row.Root.gameObject.SetActive(false);
                _rows.Add(row);
            }
            _sampleIcon = IconLoader.Get("tree.png", false);
            // A zero deadline makes the first Tick after a build poll at once.
            _next = 0f;
            _wasEditing = false;
            // Hide the game's own effect icons only while this widget is visible.
            TalentBuffs.Hiding = s.HideFromGameHud;
        }

        protected override void GetPlacement(ResolvedHud r, out HudAnchor anchor, out Vector2 position, out float rotation)
        {
            var s = r.TalentEffects;
            anchor = s.Anchor;
            position = new Vector2(s.X, s.Y);
            rotation = s.Rotation;
        }

        public override void Tick(Player player, float dt)
        {
            if (_rows.Count == 0) return;
            bool editing = EditMode.Active;
            if (!editing && !_wasEditing && Time.unscaledTime < _next) return;
            // Unscaled time keeps polling while the game's time scale is slowed or stopped.
            _next = Time.unscaledTime + PollSeconds;
            _wasEditing = editing;
            int shown = 0;
            // Cap at the rows actually built: a Preview Count above Max Shown must not index
            // past the end of the row list.
            int sample = _spec.PreviewCount > 0 ? _spec.PreviewCount : editing ? 3 : 0;
            if (sample > 0)
            {
                for (; shown < sample && shown < _rows.Count; shown++)
                {
                    // Sample effects for previewing the layout.
                    Show(_rows[shown], null, TalentBuffs.Sample(shown) ?? _sampleIcon,
                        "Talent effect " + (shown + 1), SampleTimes[shown % SampleTimes.Length]);
                }
            }
            else
            {
                TalentBuffs.Collect(player, _effects);
                for (; shown < _effects.Count && shown < _rows.Count; shown++)
                {
                    var se = _effects[shown];
                    var row = _rows[shown];
                    // The localised name is only resolved when the row's effect changed.
                    string name = row.Bound == se ? row.Name
                        : _spec.ShowName ? Localization.instance.Localize(se.m_name) : "";
                    // An effect with no icon text shows an empty timer.
                    string time = _spec.ShowTimer ? se.GetIconText() ?? "" : "";
                    Show(row, se, se.m_icon, name, time);
                }
            }
            for (int i = shown; i < _rows.Count; i++)
            {
                if (_rows[i].Root.gameObject.activeSelf)
                {
                    _rows[i].Root.gameObject.SetActive(false);
                    _rows[i].Bound = null;
                }
            }
        }

        private void Show(Row row, StatusEffect se, Sprite icon, string name, string time)
        {
            if (!row.Root.gameObject.activeSelf) row.Root.gameObject.SetActive(true);
            // Only assign the sprite and text when they change, so the canvas is not
            // repainted on every poll.
            if (row.Icon.sprite != icon) row.Icon.sprite = icon;
            // Samples bind null, so leaving preview re-resolves every real effect's name.
            row.Bound = se;
            row.Name = name;
            if (row.Text == null) return;
            // With both shown the label is the name, two spaces, then the time.
            string label = _spec.ShowName && _spec.ShowTimer ? name + "  " + time
                : _spec.ShowName ? name : time;
            if (label == row.Shown) return;
            row.Shown = label;
            row.Text.text = label;
        }
    }
}
