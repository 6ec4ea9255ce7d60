/*
 * Picks its config entries and its resolved spec by kind, then in Build makes either an OrbBar or
 * a StatBar as its view. Each Tick reads the player's current and maximum value for that kind and
 * hands them to the view. Preview settings replace the reading with fixed fractions of the
 * maximum. Eitr and adrenaline hide while the player has none of them. Only health goes on to feed
 * the shield and endurance layers.
 */
using UnityEngine;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    // One of the four vital bars: health, stamina, eitr or adrenaline, drawn as a bar or an orb.
    // Health also carries the shield and endurance layers.
    internal class BarWidget : HudWidget
    {
        /// <summary>
        /// Its name is the kind plus "Bar", for example "HealthBar". The move settings wrap this
        /// kind's anchor, position and rotation entries.
        /// </summary>
        public BarWidget(BarKind kind) : base(kind + "Bar")
        {
            _kind = kind;
            var c = Config;
            _move = new MoveSettings(c.Anchor, c.X, c.Y, c.Rotation);
        }

        private readonly BarKind _kind;
        private readonly MoveSettings _move;
        private IResourceView _view;
        private OrbBar _orb;
        private bool _optional;
        private bool _snapped;

        public override MoveSettings Move => _move;

        /// <summary>
        /// Any kind other than health, stamina or eitr falls through to adrenaline; Spec and Read
        /// follow the same rule.
        /// </summary>
        private BarConfig Config => _kind == BarKind.Health ? HudConfig.Health
            : _kind == BarKind.Stamina ? HudConfig.Stamina
            : _kind == BarKind.Eitr ? HudConfig.Eitr
            : HudConfig.Adrenaline;

        private BarSpec Spec(ResolvedHud r) => _kind == BarKind.Health ? r.Health
            : _kind == BarKind.Stamina ? r.Stamina
            : _kind == BarKind.Eitr ? r.Eitr
            : r.Adrenaline;

        protected override void Build(ResolvedHud r)
        {
            var s = Spec(r);
            Fx = s.Fx;
            // An invisible bar never gets a view, so Tick returns at once.
            if (!s.Visible) { Root.gameObject.SetActive(false); return; }
            var icon = _kind == BarKind.Health ? ShapeKind.Plus
                : _kind == BarKind.Stamina ? ShapeKind.Circle
                : _kind == BarKind.Eitr ? ShapeKind.Bolt
                : ShapeKind.Diamond;
            // An adrenaline bar rests when empty, not when full.
            bool hideWhenEmpty = _kind == BarKind.Adrenaline;
            // _orb is set only for orbs, so OnPlaced does nothing for a straight bar.
            if (s.IsOrb) _view = _orb = new OrbBar(Root, s, icon, hideWhenEmpty);
            else _view = new StatBar(Root, s, icon, hideWhenEmpty);
            _optional = _kind == BarKind.Eitr || _kind == BarKind.Adrenaline;
        }

        protected override void GetPlacement(ResolvedHud r, out HudAnchor anchor, out Vector2 position, out float rotation)
        {
            var s = Spec(r);
            anchor = s.Anchor;
            position = new Vector2(s.X, s.Y);
            rotation = s.Rotation;
        }

        // The orb's liquid stays level whatever the element's rotation.
        protected override void OnPlaced(float rotation) => _orb?.KeepUpright(rotation);

        public override void Tick(Player player, float dt)
        {
            if (_view == null) return;
            Read(player, out float current, out float max);
            var c = Config;
            bool preview = c.ForceVisible != null && c.ForceVisible.Value;
            if (preview)
            {
                // A preview with no maximum uses 100, so the bar shows 75 of 100.
                if (max <= 0f) max = 100f;
                current = max * 0.75f;
            }
            if (_optional)
            {
                // No eitr or adrenaline at all: the bar hides unless asked to stay.
                bool shown = max > 0f || (c.ShowWhenNone != null && c.ShowWhenNone.Value) || EditMode.Active;
                // SetActive is called only when the state differs.
                if (Root.gameObject.activeSelf != shown) Root.gameObject.SetActive(shown);
                if (!shown) return;
            }
            // The first reading snaps a bar's trail instead of sliding down from full.
            if (!_snapped && _view is StatBar bar) bar.SnapTrail(current, max);
            // The flag is set even for an orb, which never snaps. A hidden optional bar returns
            // before this point, so its snap happens on the first tick it is shown.
            _snapped = true;
            _view.UpdateValue(current, max, dt);
            if (_kind != BarKind.Health) return;

            // The preview shield is 60% of the maximum, rounded; for example, a max of 150 gives
            // 90. Otherwise zero and zero clear the layer.
            if (c.ShieldPreview != null && c.ShieldPreview.Value) _view.UpdateShield(Mathf.Round(max * 0.6f), max, dt);
            else _view.UpdateShield(0f, 0f, dt);

            // The preview threshold is 45% of the maximum, with its active state unknown. When
            // Endurance cannot be read, a zero threshold is passed.
            if (c.EndurancePreview != null && c.EndurancePreview.Value) _view.UpdateEndurance(max * 0.45f, current, max, null);
            else if (Endurance.TryRead(out float threshold, out bool? active)) _view.UpdateEndurance(threshold, current, max, active);
            else _view.UpdateEndurance(0f, current, max, null);
        }

        private void Read(Player p, out float current, out float max)
        {
            switch (_kind)
            {
                case BarKind.Health: current = p.GetHealth(); max = p.GetMaxHealth(); break;
                case BarKind.Stamina: current = p.GetStamina(); max = p.GetMaxStamina(); break;
                case BarKind.Eitr: current = p.GetEitr(); max = p.GetMaxEitr(); break;
                default: current = p.GetAdrenaline(); max = p.GetMaxAdrenaline(); break;
            }
        }
    }
}
