/*
 * Turns a comma-separated rule text into limit/step pairs plus a fallback step, sorts the pairs by
 * limit, and answers which segment step applies to a given gauge maximum. Unreadable text logs a
 * warning and yields the default rule instead.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ValHUD
{
    // "Step:LimitUpToWhichTheStepApplies" pairs, comma-separated, plus a fallback step for everything
    // above the last limit: the rule behind "a new segment every 10 points up to 100, every 20 up to
    // 200, then every 25".
    internal class DivisionRule
    {
        public const string DefaultText = "100:10, 200:20, 25";
        public static readonly DivisionRule Default = Parse(DefaultText);

        private readonly List<float> _limits = new List<float>();
        private readonly List<float> _steps = new List<float>();
        private float _fallback = 25f;

        public static DivisionRule Parse(string text)
        {
            DivisionRule rule = new DivisionRule();
            bool ok = true;
            // Null text counts as empty, so it gives no pairs and the fallback of 25.
            foreach (string raw in (text ?? "").Split(','))
            {
                string part = raw.Trim();
                if (part.Length == 0) continue;
                string[] pair = part.Split(':');
                // The number before the colon is the limit and the one after is the step, so
                // "100:10" means a step of 10 up to 100. The step must be positive.
                if (pair.Length == 2 && TryF(pair[0], out float limit) && TryF(pair[1], out float step) && step > 0)
                {
                    rule._limits.Add(limit);
                    rule._steps.Add(step);
                }
                else if (pair.Length == 1 && TryF(pair[0], out float fb) && fb > 0)
                    rule._fallback = fb;
                else
                    ok = false;
            }
            rule.SortByLimit();
            if (!ok)
            {
                Plugin.Log?.LogWarning("ValHUD: could not read Bar: Division Rule \"" + text + "\", using \"" + DefaultText + "\".");
                // When the default text itself fails, the partly read rule is returned rather than
                // parsing the same text again.
                return text == DefaultText ? rule : Parse(DefaultText);
            }
            return rule;
        }

        /// <summary>
        /// Insertion sort moves each step together with its limit. Equal limits keep their input
        /// order, so the first one listed wins in StepFor.
        /// </summary>
        private void SortByLimit()
        {
            for (int i = 1; i < _limits.Count; i++)
                for (int j = i; j > 0 && _limits[j] < _limits[j - 1]; j--)
                {
                    float l = _limits[j]; _limits[j] = _limits[j - 1]; _limits[j - 1] = l;
                    float s = _steps[j]; _steps[j] = _steps[j - 1]; _steps[j - 1] = s;
                }
        }

        // The step used for a gauge maximum of "max" points.
        public float StepFor(float max)
        {
            // With the default rule, a max of 150 fails 100, matches 200 and gets 20. A max of 300
            // gets 25.
            for (int i = 0; i < _limits.Count; i++)
                if (max <= _limits[i]) return _steps[i];
            return _fallback;
        }

        private static bool TryF(string s, out float v)
        {
            // The invariant culture makes "." the decimal separator whatever the player's locale
            // is.
            return float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }
    }
}
