/*
 * Hooks the game's Hud.Update with a postfix and Menu.Show with a prefix, and keeps all of its
 * state in static fields: the container, the widget list, the set of widgets that threw, and a
 * rebuild flag. The flag starts true, so the first tick builds the widgets. A setting change
 * either sets the flag, so the next tick rebuilds every widget, or places the existing widgets
 * again at once. A failing widget only disables itself. A failure anywhere else in a tick is
 * logged and ends that tick, and the next frame tries again.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using ValHUD.UI;
using ValHUD.Widgets;

namespace ValHUD
{
    // Builds the HUD under the game's own, ticks every widget once a frame after the game's Hud
    // has updated, and answers settings changes with a re-layout or a rebuild.
    internal static class ValHudController
    {
        private static Hud _hud;
        private static RectTransform _container;
        private static readonly List<HudWidget> _widgets = new List<HudWidget>();
        /// <summary>
        /// Holds widgets that threw in Create or Tick; it is cleared by every Destroy, so a rebuild
        /// gives each widget a fresh start.
        /// </summary>
        private static readonly HashSet<HudWidget> _broken = new HashSet<HudWidget>();
        private static bool _rebuild = true;

        public static void RequestRebuild() => _rebuild = true;

        public static void Patch(Harmony harmony)
        {
            harmony.Patch(AccessTools.Method(typeof(Hud), "Update"), postfix: new HarmonyMethod(typeof(ValHudController), nameof(HudUpdated)));
            // When a Harmony prefix returns false, the original Menu.Show is skipped.
            harmony.Patch(AccessTools.Method(typeof(Menu), nameof(Menu.Show)), prefix: new HarmonyMethod(typeof(ValHudController), nameof(KeepMenuShut)));
        }

        // Edit mode uses Escape itself, so the pause menu stays shut while it is open.
        private static bool KeepMenuShut() => !EditMode.BlocksGameMenu;

        public static void OnSettingChanged(ConfigEntryBase entry)
        {
            var kind = HudConfig.OnSettingChanged(entry);
            // A rebuild is deferred to the next Tick. A relayout happens only when a container
            // exists; otherwise the next Build places everything anyway.
            if (kind == HudConfig.ChangeKind.Rebuild) _rebuild = true;
            else if (kind == HudConfig.ChangeKind.Relayout && _container != null)
            {
                var r = HudConfig.Resolve();
                foreach (var w in _widgets) w.Place(r);
            }
        }

        private static void HudUpdated(Hud __instance)
        {
            // Catching here keeps an exception from leaving the postfix and reaching the game's
            // own Hud.Update.
            try { Tick(__instance); }
            catch (Exception e) { Plugin.Log.LogError("ValHUD: " + e); }
        }

        private static void Tick(Hud hud)
        {
            // A different Hud object means the container hangs under the old one's root, so
            // everything is torn down and rebuilt under the new one.
            if (hud != _hud)
            {
                TearDown();
                _hud = hud;
            }
            bool on = HudConfig.Enabled.Value;
            VanillaHud.Apply(hud, on);
            SkillsReworkedXp.HideOriginal(hud, on && HudConfig.Xp.Visible.Value && HudConfig.Xp.HideOriginal.Value);
            if (!on)
            {
                // Turning the HUD off destroys the widgets rather than hiding them; turning it on
                // again rebuilds them, because _container is then null.
                Destroy();
                TalentBuffs.Hiding = false;
                EditMode.Exit(true);
                ConfigWindowRefresh.Tick();
                return;
            }
            // Unity's null check is also true once the container object has been destroyed from
            // outside, so that case rebuilds too.
            if (_rebuild || _container == null) Build(hud);

            var player = Player.m_localPlayer;
            // Without a local player the widgets are not ticked, but edit mode and the config
            // window still update.
            if (player != null)
                foreach (var w in _widgets)
                {
                    if (_broken.Contains(w)) continue;
                    try { w.Tick(player, Time.deltaTime); }
                    catch (Exception e) { Break(w, e); }
                }
            EditMode.Update(_container, _widgets, _broken);
            ConfigWindowRefresh.Tick();
        }

        private static void Build(Hud hud)
        {
            Destroy();
            // If creating the container below throws, _container stays null, so the next tick
            // tries Build again despite the cleared flag.
            _rebuild = false;
            IconGlow.NewGeneration();
            _container = UiUtil.Rect("ValHUD", hud.m_rootObject.transform, Vector2.zero, Vector2.zero);
            UiUtil.Stretch(_container);
            _container.pivot = new Vector2(0.5f, 0.5f);

            var r = HudConfig.Resolve();
            _widgets.Add(new BarWidget(BarKind.Health));
            _widgets.Add(new BarWidget(BarKind.Stamina));
            _widgets.Add(new BarWidget(BarKind.Eitr));
            _widgets.Add(new BarWidget(BarKind.Adrenaline));
            _widgets.Add(new GuardianWidget());
            for (int i = 0; i < HudConfig.FoodCount; i++) _widgets.Add(new FoodWidget(i));
            _widgets.Add(new WeightWidget());
            if (SkillsReworkedXp.Installed) _widgets.Add(new XpBarWidget());
            if (TalentTreePoints.Installed) _widgets.Add(new TalentEffectsWidget());
            // Every widget is created only after the whole list is filled. One that throws here is
            // marked broken and skipped by every later Tick.
            foreach (var w in _widgets)
            {
                try { w.Create(_container, r); }
                catch (Exception e) { Break(w, e); }
            }
        }

        // A widget that throws is hidden and left alone from then on; the others go on.
        private static void Break(HudWidget w, Exception e)
        {
            _broken.Add(w);
            // Root may be null when Create threw before making it.
            if (w.Root != null) w.Root.gameObject.SetActive(false);
            Plugin.Log.LogError($"ValHUD: {w.Name} failed and is hidden ({e}).");
        }

        private static void Destroy()
        {
            if (_container != null) UnityEngine.Object.Destroy(_container.gameObject);
            _container = null;
            _widgets.Clear();
            _broken.Clear();
        }

        private static void TearDown()
        {
            EditMode.Exit(true);
            Destroy();
            VanillaHud.Prune();
            _rebuild = true;
        }
    }
}
