/*
 * Shows carried weight against carry capacity as text, with an optional icon. Build sizes the root
 * and places the text and icon in a horizontal or vertical layout row, depending on the text side.
 * Tick then reads the inventory weight and maximum carry weight each frame, or fixed sample values
 * in edit mode. It hides the root when the weight is under the Show Above percentage, picks a
 * normal, warning or over colour, and rewrites the text only when a floored number or that colour
 * state changes. Tick does nothing until Build has created the text, so a hidden widget never
 * updates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    // Carried weight over current carry capacity, with an optional icon, wherever the player
    // wants it.
    internal class WeightWidget : HudWidget
    {
        /// <summary>
        /// The anchor, position and rotation config entries, taken from the weight settings when
        /// the widget is constructed.
        /// </summary>
        private readonly MoveSettings _move;

        // The last values printed, so the text is only rewritten when something changed.
        private TextMeshProUGUI _text;
        private WeightSpec _spec;

        /// <summary>
        /// Replaced in Build by the checked format, which is given the floored weight as {0} and
        /// the floored capacity as {1}.
        /// </summary>
        private string _format = "{0}";
        /// <summary>
        /// These starting values can never match a real reading, so the first Tick after Build
        /// always writes the text.
        /// </summary>
        private int _lastWeight = int.MinValue;
        private int _lastMax = int.MinValue;
        /// <summary>
        /// 0 is normal, 1 is past the warning percentage, and 2 is at or over capacity.
        /// </summary>
        private int _lastState = -1;

        public WeightWidget() : base("Weight")
        {
            var c = HudConfig.Weight;
            _move = new MoveSettings(c.Anchor, c.X, c.Y, c.Rotation);
        }

        public override MoveSettings Move => _move;

        protected override void Build(ResolvedHud r)
        {
            var s = _spec = r.Weight;
            Fx = new EffectSpec { Shadow = false, Glow = false, Shine = false };
            if (!s.Visible)
            {
                Root.gameObject.SetActive(false);
                return;
            }
            // A fixed text size, so the widget does not reflow as the numbers change.
            float textWidth = s.FontSize * 6f;
            // For example, a font size of 20 gives a text box 120 wide and 26 high.
            float textHeight = s.FontSize * 1.3f;
            bool iconShown = s.Icon.Show;
            bool horizontal = s.TextSide == WeightTextSide.Left || s.TextSide == WeightTextSide.Right;
            float gap = iconShown ? s.Spacing : 0f;
            float iconSize = iconShown ? s.Icon.Size : 0f;
            // With a font size of 20, a shown icon of 24 and spacing of 4, a horizontal layout is
            // 24 + 4 + 120 = 148 wide and max(24, 26) = 26 high.
            Root.sizeDelta = horizontal
                ? new Vector2(iconSize + gap + textWidth, Mathf.Max(iconSize, textHeight))
                : new Vector2(Mathf.Max(iconSize, textWidth), iconSize + gap + textHeight);

            var row = UiUtil.Rect("Row", Root, Vector2.zero, Vector2.zero);
            UiUtil.Stretch(row);
            HorizontalOrVerticalLayoutGroup layout = horizontal
                ? (HorizontalOrVerticalLayoutGroup)row.gameObject.AddComponent<HorizontalLayoutGroup>()
                : row.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.spacing = s.Spacing;
            // The group sizes each child from its LayoutElement preferred size and does not
            // stretch it to fill the row.
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;

            // The text comes first when it sits left of the icon or above it.
            bool textFirst = s.TextSide == WeightTextSide.Left || s.TextSide == WeightTextSide.Top;
            // Text below the icon is top-aligned and text on its left is right-aligned, so in both
            // cases it sits against the icon; any other side is left-aligned.
            var align = s.TextSide == WeightTextSide.Bottom ? TextAlignmentOptions.Top
                : s.TextSide == WeightTextSide.Left ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
            if (textFirst) MakeText(row, s, textWidth, textHeight, align);
            if (iconShown)
            {
                var icon = BarParts.CreateIcon(row, s.Icon, new Vector2(0.5f, 0.5f), ShapeKind.Diamond, "WeightIcon");
                var le = icon.gameObject.AddComponent<LayoutElement>();
                le.preferredWidth = le.preferredHeight = s.Icon.Size;
            }
            if (!textFirst) MakeText(row, s, textWidth, textHeight, align);
            _format = BarParts.CheckFormat(s.Format);
            // A rebuild clears the caches, so the new text object is filled on the next Tick even
            // if the values are unchanged.
            _lastWeight = _lastMax = int.MinValue;
            _lastState = -1;
        }

        // The text is a layout child, so the row places it.
        private void MakeText(RectTransform row, WeightSpec s, float w, float h, TextAlignmentOptions align)
        {
            _text = UiUtil.Text("WeightText", row, Vector2.zero, new Vector2(w, h), s.FontSize, align, true, s.Text);
            var le = _text.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = w;
            le.preferredHeight = h;
        }

        protected override void GetPlacement(ResolvedHud r, out HudAnchor anchor, out Vector2 position, out float rotation)
        {
            var s = r.Weight;
            anchor = s.Anchor;
            position = new Vector2(s.X, s.Y);
            rotation = s.Rotation;
        }

        public override void Tick(Player player, float dt)
        {
            if (_text == null) return;
            float weight, max;
            if (EditMode.Active)
            {
                // Sample values while the HUD is being edited.
                weight = 123f;
                max = 300f;
            }
            else
            {
                // With no player or inventory, the widget is hidden rather than left showing stale
                // numbers.
                if (player == null || player.GetInventory() == null) { SetShown(false); return; }
                weight = player.GetInventory().GetTotalWeight();
                max = player.GetMaxCarryWeight();
            }
            // Show Above: the readout can be limited to weights over a percentage of capacity;
            // edit mode shows it regardless, so it can still be placed.
            bool wanted = _spec.ShowAbovePercent <= 0f || EditMode.Active
                || (max > 0f && weight >= max * _spec.ShowAbovePercent / 100f);
            SetShown(wanted);
            if (!wanted) return;
            // Flooring means 123.9 shows as 123, and fractional changes alone never rewrite the
            // text.
            int w = Mathf.FloorToInt(weight), m = Mathf.FloorToInt(max);
            int state = 0;
            // For example, with a capacity of 300 and a warning at 80 percent, the warning starts
            // at 240 and the over state at 300; the over state wins.
            if (!EditMode.Active && max > 0f)
            {
                if (weight >= max) state = 2;
                else if (_spec.WarnAbovePercent > 0f && weight >= max * _spec.WarnAbovePercent / 100f) state = 1;
            }
            if (w == _lastWeight && m == _lastMax && state == _lastState) return;
            _lastWeight = w;
            _lastMax = m;
            _lastState = state;
            _text.text = string.Format(_format, w, m);
            _text.color = state == 2 ? _spec.OverColor : state == 1 ? _spec.WarnColor : _spec.Text.Color;
        }

        private void SetShown(bool on)
        {
            // SetActive is only called when the state actually differs.
            if (Root.gameObject.activeSelf != on) Root.gameObject.SetActive(on);
        }
    }
}
