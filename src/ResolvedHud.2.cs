using System.Collections.Generic;

namespace ValHUD
{
    /// <summary>The configured look of the whole HUD, with every setting already resolved.</summary>
    internal class ResolvedHud
    {
        /// <summary>
        /// One of these is built per bar. The slots are the single power slot plus one entry per
        /// food slot in Foods.
        /// </summary>
        public BarSpec Health, Stamina, Eitr, Adrenaline;
        public SlotSpec Guardian;
        public readonly List<SlotSpec> Foods = new List<SlotSpec>();
    }
}
