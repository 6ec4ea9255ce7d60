/*
 * Turns a rule text into limit/step pairs, sorted by limit, plus a fall-back step, and picks the
 * step for a bar's maximum. Parse builds the rule, and on any unreadable part it warns and returns
 * the default rule. StepFor then returns the step of the first limit at or above the maximum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ValHUD
{
    // "Bar: Division Rule" picks the spacing of a bar's separators from its
    // maximum: rules read "limit:step" pairs separated by commas, with a bare
    // number as the fall-back.
    internal class DivisionRule
    {
        public static readonly DivisionRule Default = Parse(DefaultText);
        public const string DefaultText = "100:10, 200:20, 25";
        private readonly List<float> _limits = new List<float>();
        private readonly List<float> _steps = new List<float>();
        private float _fallback = 25f;

        public float StepFor(float max)
        {
            // Example with the default rule: a max of 150 passes 100, stops at 200 and gives 20. A
            // max of 100 gives 10. A max of 300 gives the fall-back 25.
            for (int i = 0; i < _limits.Count; i++)
                if (max <= _limits[i]) return _steps[i];
            return _fallback;
        }

        public static DivisionRule Parse(string text)
        {
            DivisionRule r = new DivisionRule();
            bool ok = true;
            // Null or empty text keeps no pairs and a fall-back of 25.
            foreach (string raw in (text ?? "").Split(','))
            {
                string part = raw.Trim();
                if (part.Length == 0) continue;
                string[] f = part.Split(':');
                float a, b;
                // A pair needs a positive step, while its limit may be any number. A lone positive
                // number replaces the fall-back.
                if (f.Length == 2 && TryF(f[0], out a) && TryF(f[1], out b) && b > 0f)
                {
                    r._limits.Add(a);
                    r._steps.Add(b);
                }
                else if (f.Length == 1 && TryF(f[0], out a) && a > 0f) r._fallback = a;
                else ok = false;
            }
            // Equal limits keep their typed order, so the first one wins.
            r.SortByLimit();
            if (!ok)
            {
                Plugin.Log?.LogWarning("ValHUD: could not read Bar: Division Rule \"" + text +
                    "\", using \"100:10, 200:20, 25\".");
                // Returning r here stops a default text that fails from calling Parse on itself
                // over and over.
                return text == DefaultText ? r : Parse(DefaultText);
            }
            return r;
        }

        private void SortByLimit()
        {
            for (int i = 1; i < _limits.Count; i++)
                for (int j = i; j > 0 && _limits[j] < _limits[j - 1]; j--)
                {
                    float l = _limits[j]; _limits[j] = _limits[j - 1]; _limits[j - 1] = l;
                    float s = _steps[j]; _steps[j] = _steps[j - 1]; _steps[j - 1] = s;
                }
        }

        private static bool TryF(string s, out float v)
        {
            return float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }
    }
}
