using UnityEngine;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    // One food slot: the food's icon and the time it has left. Once the food can be eaten again,
    // the icon dims or blinks, as the slot's settings say.
    internal class FoodWidget : HudWidget
    {
        public FoodWidget(int index) : base("Food" + (index + 1))
        {
            _index = index;
            var c = HudConfig.Foods[index];
            _move = new MoveSettings(c.Anchor, c.X, c.Y, c.Rotation);
        }

        private readonly int _index;
        private readonly MoveSettings _move;
        private SlotView _slot;
        private SlotSpec _spec;
        private float _blinkTime;

        public override MoveSettings Move => _move;

        protected override void Build(ResolvedHud r)
        {
            var s = _spec = r.Foods[_index];
            Fx = s.Fx;
            if (!s.Visible) { Root.gameObject.SetActive(false); return; }
            Root.sizeDelta = new Vector2(s.Size, s.Size);
            _slot = new SlotView(Root, s, false);
            _slot.SetGlow(s.Fx.Glow, 1f);
        }

        protected override void GetPlacement(ResolvedHud r, out HudAnchor anchor, out Vector2 position, out float rotation)
        {
            var s = r.Foods[_index];
            anchor = s.Anchor;
            position = new Vector2(s.X, s.Y);
            rotation = s.Rotation;
        }

        public override void Tick(Player player, float dt)
        {
            if (_slot == null) return;
            var foods = player.GetFoods();
            var food = _index < foods.Count ? foods[_index] : null;
            // An empty slot shows its ring only when asked to, or while the HUD is being edited.
            bool shown = food != null || _spec.ShowWhenEmpty || EditMode.Active;
            if (Root.gameObject.activeSelf != shown) Root.gameObject.SetActive(shown);
            if (food == null)
            {
                _slot.SetIcon(null, 1f);
                _slot.SetLabel("");
                _blinkTime = 0f;
                return;
            }
            _slot.SetIcon(food.m_item.GetIcon(), EdibleAlpha(food.CanEatAgain(), dt));
            // Minutes while a minute or more is left, then seconds, as the vanilla HUD counts.
            _slot.SetLabel(food.m_time >= 60f ? Mathf.CeilToInt(food.m_time / 60f) + "m" : Mathf.CeilToInt(food.m_time) + "s");
        }

        // Dim: a fixed opacity. Blink: a pulse of 1.3, 2.5 or 3.8 seconds a cycle, starting lit.
        private float EdibleAlpha(bool edible, float dt)
        {
            if (!edible || _spec.EdibleStyle == EdibleStyle.None) { _blinkTime = 0f; return 1f; }
            if (_spec.EdibleStyle == EdibleStyle.Dim) return _spec.EdibleOpacity;
            float cycle = _spec.BlinkSpeed == BlinkSpeed.ThreeTimesVanilla ? 3.8f
                : _spec.BlinkSpeed == BlinkSpeed.TwiceVanilla ? 2.5f
                : 1.3f;
            _blinkTime += dt;
            return 0.5f + 0.5f * Mathf.Cos(_blinkTime * 2f * Mathf.PI / cycle);
        }
    }
}
