using UnityEngine;

namespace ValHUD.UI
{
    // One bar's low-stamina warning: where the threshold sits on the bar, how strongly the
    // layer shows (dormant vs active), and the drain-flash timing - ticked once per frame per
    // bar, so everything that draws it reads the same numbers.
    internal sealed class EnduranceFx
    {
        public EnduranceFx(BarSpec spec)
        {
            _spec = spec;
        }

        // Per-frame results.
        public float Pct;
        public float LayerAlpha;    // visible: dormant vs active, already shimmered
        public float StartAlpha;    // harshness at the threshold itself
        public float EdgeAlpha;     // the threshold line on the bar edge
        public float FlashAlpha;    // 0..1 drain pulse, 0 = off
        public bool Visible;        // threshold and max both set
        public bool Active;         // the active state
        // Gradient length: the active or the dormant setting.
        public float Ramp = 1f;

        private readonly BarSpec _spec;
        /// <summary>
        /// -1 marks no previous reading, so the first tracked frame can never count as a drop.
        /// </summary>
        private float _lastHealth = -1f;
        /// <summary>
        /// Starting far in the past keeps the flash off until a real drop happens.
        /// </summary>
        private float _flashAt = -100f;

        // Call once per frame, before anything reads Pct or the alphas. A threshold or max of
        // 0 means the bar is not tracked. active overrides the state; null falls back to
        // health below the threshold.
        public void Update(float threshold, float health, float max, bool? active)
        {
            float now = Time.unscaledTime;
            Visible = threshold > 0f && max > 0f;
            if (!Visible)
            {
                Active = false;
                // The last reading keeps following while untracked, so re-enabling the warning
                // does not flash for a drop that happened meanwhile.
                _lastHealth = health;
                Pct = LayerAlpha = StartAlpha = EdgeAlpha = FlashAlpha = 0f;
                return;
            }
            // A threshold of 30 on a max of 150 puts the line at 0.2. A threshold above max clamps
            // to the bar's end.
            Pct = Mathf.Clamp01(threshold / max);
            bool on = active ?? health < threshold;
            Active = on;
            float baseOpacity = on ? _spec.EnduranceActiveOpacity : _spec.EnduranceOpacity;
            float baseStart = on ? _spec.EnduranceActiveStartOpacity : _spec.EnduranceStartOpacity;
            Ramp = on ? _spec.EnduranceActiveGradientLength : _spec.EnduranceGradientLength;
            // A gentle shimmer so the layer breathes rather than sitting dead.
            float shimmer = _spec.EnduranceShimmer ? 1f + 0.12f * Mathf.Sin(now * 1.7f) : 1f;
            LayerAlpha = Mathf.Clamp01(baseOpacity * shimmer);
            StartAlpha = Mathf.Clamp01(baseStart * shimmer);
            EdgeAlpha = Mathf.Clamp01((on ? 0.95f : 0.75f) *
                (_spec.EnduranceShimmer ? 1f + 0.08f * Mathf.Sin(now * 1.7f + 0.8f) : 1f));

            // drain flash: fires only on a real loss while active - never on regen
            if (_spec.EnduranceFlash && _lastHealth >= 0f && health < _lastHealth - 0.01f && on)
                _flashAt = now;
            _lastHealth = health;
            // the flash fades out over the flash time
            float t = _spec.EnduranceFlashTime > 0.01f ? 1f - (now - _flashAt) / _spec.EnduranceFlashTime : 0f;
            FlashAlpha = Mathf.Clamp01(t) * Mathf.Clamp01(_spec.EnduranceFlashIntensity);
        }
    }
}
