/*
 * Plain data holder grouping the spec objects for each HUD element: bars, slots, a food list,
 * weight and talent effects.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ValHUD
{
    internal class ResolvedHud
    {
        public BarSpec Health;
        public BarSpec Stamina;
        public BarSpec Eitr;
        public BarSpec Adrenaline;
        public SlotSpec Guardian;
        /// <summary>
        /// Created at construction and readonly, so it is never null; callers fill this list rather
        /// than replace it.
        /// </summary>
        public readonly List<SlotSpec> Foods = new List<SlotSpec>();
        public WeightSpec Weight;
        public TalentEffectsSpec TalentEffects;
        public BarSpec XpBar;
    }
}
