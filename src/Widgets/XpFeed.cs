using UnityEngine;

namespace ValHUD.Widgets
{
    // The XP reading, taken at most once per frame; edit mode gets a fixed sample reading.
    internal static class XpFeed
    {
        private static bool _ok;
        private static XpReading _reading;
        /// <summary>
        /// 54 of 120 XP matches the 0.45 fraction.
        /// </summary>
        private static readonly XpReading Fake = new XpReading { Level = 12, Fraction = 0.45f, Xp = 54f, Needed = 120f };
        /// <summary>
        /// -1 never equals a frame count, so the first call always reads. Later calls in the same
        /// frame reuse that one read.
        /// </summary>
        private static int _frame = -1;

        public static bool Get(Player player, out XpReading r)
        {
            if (EditMode.Active)
            {
                r = Fake;
                return true;
            }
            if (_frame != Time.frameCount)
            {
                _frame = Time.frameCount;
                _ok = SkillsReworkedXp.TryRead(player, out _reading);
            }
            r = _reading;
            return _ok;
        }
    }
}
