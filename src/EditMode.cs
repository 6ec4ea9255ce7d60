using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using ValHUD.Widgets;

namespace ValHUD
{
    /// <summary>
    /// Edit mode: the player moves, nudges and rotates HUD widgets with the mouse and keyboard.
    ///
    /// All input is read through BepInEx's UnityInput.
    /// </summary>
    internal static class EditMode
    {
        /// <summary>True if this machine can open edit mode.</summary>
        public static bool Available;

        /// <summary>True while edit mode is open.</summary>
        public static bool Active { get; private set; }

        /// <summary>
        /// True while edit mode is open and on the frame it closes.
        ///
        /// Escape closes edit mode (and undoes the changes). The game still opens the pause
        /// menu when that same Escape reaches it, so the exit frame is reported as well and
        /// the game is told not to.
        /// </summary>
        public static bool BlocksGameMenu => Active || _closedFrame == Time.frameCount;

        /// <summary>
        /// Frame on which edit mode last closed; -1 so that BlocksGameMenu is false before the
        /// first close, since frame counts start at zero.
        /// </summary>
        private static int _closedFrame = -1;

        private static readonly List<Saved> _start = new List<Saved>();

        private static bool _changed;
        private static bool _prefsChanged;

        private static string _selected;
        private static string _hovered;

        private static bool _dragging;
        private static bool _dragMoved;

        /// <summary>True while a widget is being dragged and has moved.</summary>
        internal static bool Dragging => _dragging && _dragMoved;

        /// <summary>True while a widget is selected.</summary>
        internal static bool HasSelection => SelectedTitle.Length > 0;

        private static Vector2 _dragFrom;
        private static float _dragX;
        private static float _dragY;

        private static KeyCode _heldArrow = KeyCode.None;
        private static Vector2 _heldStep;
        private static float _repeatAt;

        private static RectTransform _container;
        private static Camera _camera;

        /// <summary>Copies of the three settings that change while editing, taken when edit mode opened.</summary>
        private struct Saved
        {
            public MoveSettings Move;
            public float X, Y, Rotation;
        }

        /// <summary>Called once a frame by the widget host, only if <see cref="Available"/>.</summary>
        public static void Update(RectTransform container, List<HudWidget> widgets, HashSet<HudWidget> broken)
        {
            if (!Available)
            {
                return;
            }

            // Enabled frames are stamped with this; disabled ones keep the previous stamp.
            LastUpdateFrame = Time.frameCount;

            bool pressed = KeyPressed();

            // Not open: the only thing to do here is check the toggle key. Every other input is
            // left to the game.
            if (!Active)
            {
                if (pressed)
                {
                    string why = Blocker(container);
                    if (why == null)
                    {
                        Enter(container, widgets);
                    }
                    else
                    {
                        Plugin.Log.LogInfo("ValHUD: edit mode did not open (" + why + ").");
                    }
                }

                return;
            }

            // Scenes that reuse the game's HUD can replace the object the widgets live on.
            if (container != _container)
            {
                // A new container also means a new camera, which hit testing and conversions
                // depend on.
                SetContainer(container);
            }

            // Opening the build menu, a popup, the death screen... closes edit mode and
            // keeps the changes made so far.
            string wrong = Blocker(container);
            if (wrong != null)
            {
                Exit(true, wrong);
                return;
            }

            // The toggle key closes edit mode and keeps the changes.
            if (pressed)
            {
                Exit(keep: true);
                return;
            }

            // Escape undoes the changes and closes edit mode; BlocksGameMenu keeps the vanilla
            // pause menu from opening on the same frame.
            if (UnityInput.Current.GetKeyDown(KeyCode.Escape))
            {
                Exit(keep: false);
                return;
            }

            // Mouse runs before keys, so the arrow keys see this frame's drag state. BuildFrames
            // runs last so it reflects every change made this frame.
            HandleMouse(widgets, broken);
            HandleKeys(widgets, broken);
            BuildFrames(widgets, broken);
        }

        /// <summary>
        /// Closes edit mode. With <paramref name="keep"/> false every changed setting goes back
        /// to what it was when edit mode opened.
        /// </summary>
        public static void Exit(bool keep, string reason = null)
        {
            if (!Active)
            {
                return;
            }

            Active = false;
            // Recorded on every exit, not only on Escape, so that BlocksGameMenu also covers this
            // frame.
            _closedFrame = Time.frameCount;
            // _dragging must not stay set, or the move would carry on at the next press.
            _dragging = false;
            _heldArrow = KeyCode.None;

            // The cleanup below has to run even if undoing the changes fails.
            try
            {
                // Restore is needed only if something was written. Restore itself goes through
                // Set, so unchanged entries are skipped.
                if (!keep && _changed)
                {
                    foreach (Saved s in _start)
                    {
                        Restore(s);
                    }
                }
            }
            finally
            {
                // Saving was held from Enter onward. This call releases it and asks for a save
                // only if a position or a preference actually changed.
                HudConfig.ReleaseSaves(_changed || _prefsChanged);
                EditOverlay.Hide();
                Frames.Clear();
                _start.Clear();
                _container = null;
                _camera = null;
            }

            Plugin.Log.LogInfo("ValHUD: edit mode closed, "
                               + (keep ? "changes kept" : "changes undone")
                               + (reason == null ? "." : " (closed by itself: " + reason + ")."));
        }

        // ---- Entering / leaving ---------------------------------------------------------

        private static void Enter(RectTransform container, List<HudWidget> widgets)
        {
            _start.Clear();
            foreach (HudWidget w in widgets)
            {
                MoveSettings m = w.Move;
                // The values are copied now. Undo and R restore these copies, not whatever the
                // entries hold at the time of the restore.
                _start.Add(new Saved { Move = m, X = m.X.Value, Y = m.Y.Value, Rotation = m.Rotation.Value });
            }

            SetContainer(container);
            // Cleared after SetContainer and before HoldSaves, so that only edits made in this
            // session count toward the save on exit.
            _changed = _prefsChanged = false;
            _hovered = null;
            _selected = null;
            _dragging = false;
            _heldArrow = KeyCode.None;
            SelectedTitle = SelectedInfo = "";
            _infoFor = null;
            // NaN means there is no snap line. BuildFrames checks with IsNaN before converting.
            _snapX = _snapY = float.NaN;

            HudConfig.HoldSaves();

            Active = true;
            LastUpdateFrame = Time.frameCount;
            EditOverlay.Show();
            Plugin.Log.LogInfo("ValHUD: edit mode opened.");
        }

        private static void SetContainer(RectTransform container)
        {
            _container = container;
            Canvas canvas = container != null ? container.GetComponentInParent<Canvas>() : null;
            if (canvas != null)
            {
                canvas = canvas.rootCanvas;
            }

            // Overlay canvases take a null camera in the RectTransformUtility calls. Other render
            // modes need the root canvas's world camera for the conversions to land in the right
            // place.
            _camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : canvas.worldCamera;
        }

        /// <returns>Why edit mode cannot open right now, or null if it can.</returns>
        private static string Blocker(RectTransform container)
        {
            Player p = Player.m_localPlayer;
            if (p == null)
            {
                return "no player";
            }
            if (p.IsDead())
            {
                return "the character is dead";
            }
            if (p.InCutscene())
            {
                return "cutscene";
            }
            if (p.InPlaceMode())
            {
                return "a build piece is selected: put the hammer away first";
            }
            if (container == null || !container.gameObject.activeInHierarchy)
            {
                return "the HUD is hidden";
            }
            if (InventoryGui.IsVisible())
            {
                return "the inventory is open";
            }
            if (Menu.IsVisible())
            {
                return "the game menu is open";
            }
            if (Minimap.IsOpen())
            {
                return "the map is open";
            }
            if (StoreGui.IsVisible())
            {
                return "a store is open";
            }
            if (TextInput.IsVisible())
            {
                return "a text box is open";
            }
            if (Console.IsVisible())
            {
                return "the console is open";
            }
            if (Hud.InRadial())
            {
                return "the radial menu is open";
            }
            if (Hud.IsPieceSelectionVisible())
            {
                return "the build menu is open";
            }
            if (UnifiedPopup.IsVisible())
            {
                return "a game popup is open";
            }
            if (GameCamera.InFreeFly())
            {
                return "free camera";
            }
            if (PlayerCustomizaton.IsBarberGuiVisible())
            {
                return "the barber";
            }
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return "the chat is open";
            }
            if (TextViewer.instance != null && TextViewer.instance.IsVisible())
            {
                return "a text window is open";
            }
            if (SettingsWindowOpen())
            {
                return "the settings window (F1) is open";
            }
            return null;
        }

        /// <summary>The last frame on which <see cref="Update"/> ran with edit mode available.</summary>
        internal static int LastUpdateFrame { get; private set; }

        // ---- Input ----------------------------------------------------------------------

        private static bool _searchedSettingsWindow;
        private static Func<bool> _settingsWindowShown;

        private static void HandleMouse(List<HudWidget> widgets, HashSet<HudWidget> broken)
        {
            IInputSystem input = UnityInput.Current;
            Vector2 mouse = input.mousePosition;

            HudWidget under = HitTest(mouse, widgets, broken);

            // The snap lines only stay up while a move is actually being snapped.
            _snapX = _snapY = float.NaN;

            // Only a fresh press starts a selection. Clicking empty space clears the selection.
            if (!_dragging && input.GetMouseButtonDown(0))
            {
                _selected = under != null ? under.Name : null;
                // If the point cannot be mapped into the container, the widget is still selected
                // but no drag begins.
                if (under != null && ToLocal(mouse, out _dragFrom))
                {
                    _dragging = true;
                    _dragMoved = false;
                    _dragX = under.Move.X.Value;
                    _dragY = under.Move.Y.Value;
                }
            }

            HudWidget selected = Find(_selected, widgets, broken);

            if (_dragging)
            {
                // Letting go, or losing the selected widget (it broke or vanished), ends the drag.
                if (!input.GetMouseButton(0) || selected == null)
                {
                    _dragging = false;
                }
                else if (ToLocal(mouse, out Vector2 local))
                {
                    // The 9 is a squared distance, so a press has to travel more than 3 units
                    // before it counts as a drag rather than a click.
                    if ((local - _dragFrom).sqrMagnitude > 9f)
                    {
                        _dragMoved = true;
                    }
                    // The travel is divided by the HUD scale because X and Y are stored unscaled.
                    // Example: at scale 2, a drag of 40 container units moves X by 20. The 0.01
                    // floor keeps a zero or negative scale from dividing by zero.
                    DragTo(selected, (local - _dragFrom) / Mathf.Max(0.01f, HudConfig.Scale.Value));
                }
            }

            // While dragging, the hover stays on the dragged widget even if the mouse runs ahead
            // of it.
            _hovered = _dragging ? _selected : (under != null ? under.Name : null);

            // Spin: the wheel turns by 5 degrees, with Shift by 1 degree.
            float spin = input.mouseScrollDelta.y;
            if (selected != null && spin != 0f)
            {
                float step = Shift() ? 1f : 5f;
                float angle = selected.Move.Rotation.Value + Mathf.Sign(spin) * step;
                // Rotation is kept within -180..180. Example: 178 plus 5 gives 183, which wraps to
                // -177. A single wheel step can cross the boundary only once, so one correction
                // each way is enough.
                if (angle > 180f)
                {
                    angle -= 360f;
                }
                if (angle < -180f)
                {
                    angle += 360f;
                }
                // Rounding to tenths stops float drift from building up over many wheel steps.
                Set(selected.Move.Rotation, Mathf.Round(angle * 10f) / 10f);
            }
        }

        private static void DragTo(HudWidget w, Vector2 travel)
        {
            float x = _dragX + travel.x;
            float y = _dragY + travel.y;

            // A press that never moved is still a click, and it must not move anything.
            if (!_dragMoved)
            {
                return;
            }

            if (SnapActive)
            {
                // The arrow keys are the way to fine tune; they are not snapped.
                Snap(w, ref x, ref y);

                x = Mathf.Round(x * 10f) / 10f;
                y = Mathf.Round(y * 10f) / 10f;
            }
            else
            {
                x = Mathf.Round(x);
                y = Mathf.Round(y);
            }

            Set(w.Move.X, x);
            Set(w.Move.Y, y);
        }

        /// <summary>The widget under the mouse. Widgets later in the list are drawn on top.</summary>
        private static HudWidget HitTest(Vector2 mouse, List<HudWidget> widgets, HashSet<HudWidget> broken)
        {
            // The list is walked backwards so that the topmost widget wins where widgets overlap.
            for (int i = widgets.Count - 1; i >= 0; i--)
            {
                HudWidget w = widgets[i];
                if (!broken.Contains(w) && w.Root != null && w.Root.gameObject.activeInHierarchy
                    && RectTransformUtility.RectangleContainsScreenPoint(w.Root, mouse, _camera))
                {
                    return w;
                }
            }
            return null;
        }

        private static bool ToLocal(Vector2 screen, out Vector2 local)
        {
            local = Vector2.zero;
            return _container != null
                && RectTransformUtility.ScreenPointToLocalPointInRectangle(_container, screen, _camera, out local);
        }

        // ---- Keyboard -------------------------------------------------------------------

        /// <summary>The arrow keys and the step each one moves the selected widget by.</summary>
        private static readonly KeyCode[] Arrows = {
            KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow,
        };

        private static readonly Vector2[] ArrowSteps = {
            Vector2.left, Vector2.right, Vector2.up, Vector2.down,
        };

        private static void HandleKeys(List<HudWidget> widgets, HashSet<HudWidget> broken)
        {
            if (UnityInput.Current.GetKeyDown(KeyCode.H))
            {
                HelpHidden = !HelpHidden;
            }

            ToggleKey(KeyCode.G, HudConfig.ShowGrid);
            ToggleKey(KeyCode.S, HudConfig.SnapToGrid);

            HudWidget selected = Find(_selected, widgets, broken);
            // Called even without a selection, so that the held-key repeat state keeps track of
            // key releases.
            Vector2 step = ArrowStep();

            if (selected == null)
            {
                return;
            }

            // Arrow steps are 1 unit, or 10 with Shift, and are never snapped. They are ignored
            // during a drag so the drag's base position stays valid.
            if (step != Vector2.zero && !_dragging)
            {
                float mult = Shift() ? 10f : 1f;
                Set(selected.Move.X, selected.Move.X.Value + step.x * mult);
                Set(selected.Move.Y, selected.Move.Y.Value + step.y * mult);
            }

            if (UnityInput.Current.GetKeyDown(KeyCode.R) && !_dragging)
            {
                foreach (Saved s in _start)
                {
                    // The saved entry is found by identity of its X setting, which belongs to a
                    // single widget.
                    if (ReferenceEquals(s.Move.X, selected.Move.X))
                    {
                        Restore(s);
                        return;
                    }
                }
            }
        }

        /// <summary>The arrow pressed this frame, held down by the key repeat. Zero when none is pressed.</summary>
        private static Vector2 ArrowStep()
        {
            IInputSystem input = UnityInput.Current;

            for (int i = 0; i < Arrows.Length; i++)
            {
                if (input.GetKeyDown(Arrows[i]))
                {
                    _heldArrow = Arrows[i];
                    _heldStep = ArrowSteps[i];
                    // The first repeat comes 0.4 s after the press, then one every 0.05 s.
                    // Unscaled time is used so the repeat also works while the game is paused or
                    // slowed.
                    _repeatAt = Time.unscaledTime + 0.4f;
                    return _heldStep;
                }
            }

            if (_heldArrow == KeyCode.None)
            {
                return Vector2.zero;
            }

            if (!input.GetKey(_heldArrow))
            {
                _heldArrow = KeyCode.None;
                return Vector2.zero;
            }

            if (Time.unscaledTime < _repeatAt)
            {
                return Vector2.zero;
            }

            _repeatAt = Time.unscaledTime + 0.05f;
            return _heldStep;
        }

        /// <returns>True on the frame the toggle key goes down while all of its modifiers are held.</returns>
        private static bool KeyPressed()
        {
            KeyboardShortcut sc = HudConfig.EditModeKey.Value;
            // An unbound key (None) can never open edit mode.
            if (sc.MainKey == KeyCode.None || !UnityInput.Current.GetKeyDown(sc.MainKey))
            {
                return false;
            }

            foreach (KeyCode m in sc.Modifiers)
            {
                if (!UnityInput.Current.GetKey(m))
                {
                    return false;
                }
            }
            return true;
        }

        private static void ToggleKey(KeyCode key, ConfigEntry<bool> entry)
        {
            if (!UnityInput.Current.GetKeyDown(key))
            {
                return;
            }
            entry.Value = !entry.Value;
            _prefsChanged = true;
        }

        /// <summary>True while either Shift key is held.</summary>
        private static bool Shift()
        {
            return UnityInput.Current.GetKey(KeyCode.LeftShift) || UnityInput.Current.GetKey(KeyCode.RightShift);
        }

        /// <summary>True while a move snaps to the grid: snapping is on (S) and Ctrl is not held.</summary>
        internal static bool SnapActive
        {
            get
            {
                return HudConfig.SnapToGrid.Value
                       && !UnityInput.Current.GetKey(KeyCode.LeftControl)
                       && !UnityInput.Current.GetKey(KeyCode.RightControl);
            }
        }

        /// <summary>The grid spacing in screen pixels at the current scale.</summary>
        private static float GridStep()
        {
            // Example: a grid size of 10 at scale 1.5 gives a spacing of 15. Floors of 1 and 0.01
            // keep the step positive.
            return Mathf.Max(1f, HudConfig.GridSize.Value) * Mathf.Max(0.01f, HudConfig.Scale.Value);
        }

        /// <summary>One drop's snap lines, in screen pixels from the left and the top.</summary>
        internal static float SnapGuiX = float.NaN;
        internal static float SnapGuiY = float.NaN;

        private static float _snapX = float.NaN;
        private static float _snapY = float.NaN;

        /// <summary>
        /// Moves the drop so the boundary closest to a grid line lands on one.
        /// </summary>
        /// <param name="x">The drop position, in container units. Changed in place.</param>
        /// <returns>True if the widget has screen rectangle to measure.</returns>
        private static bool Snap(HudWidget w, ref float x, ref float y)
        {
            if (_container == null || w.Root == null)
            {
                return false;
            }

            // The widget's current bounds, in the container's units.
            w.Root.GetWorldCorners(_corners);
            // Starting from the opposite extremes means the first corner always sets all four
            // bounds.
            float left = float.MaxValue, right = float.MinValue;
            float bottom = float.MaxValue, top = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = _container.InverseTransformPoint(_corners[i]);
                left = Mathf.Min(left, p.x);
                right = Mathf.Max(right, p.x);
                bottom = Mathf.Min(bottom, p.y);
                top = Mathf.Max(top, p.y);
            }
            float k = Mathf.Max(0.01f, HudConfig.Scale.Value);
            float step = GridStep();

            // Whichever of the two edges or the middle lies nearest to a grid line is snapped
            // to it, after the travel of the drag is added.
            float travelX = (x - w.Move.X.Value) * k;
            float travelY = (y - w.Move.Y.Value) * k;

            // Worked example with scale k = 2, grid step 20 and a widget spanning 13 to 53 after
            // the travel: the shifts are +7 (left to 20), -13 (middle 33 to 20) and +7 (right to
            // 60). Ties keep the earlier boundary, so left wins with +7, and X gains 7 / 2 = 3.5
            // container units.
            x = w.Move.X.Value + (travelX + NearestShift(left + travelX, (left + right) / 2f + travelX, right + travelX, step, out _snapX)) / k;
            y = w.Move.Y.Value + (travelY + NearestShift(bottom + travelY, (bottom + top) / 2f + travelY, top + travelY, step, out _snapY)) / k;
            return true;
        }

        /// <summary>
        /// The shift that lands any of three boundaries nearest to a grid line. The others
        /// follow from it.
        /// </summary>
        private static float NearestShift(float a, float b, float c, float step, out float line)
        {
            // Each shift is the signed distance from a boundary to its nearest multiple of step.
            // The strict "<" comparisons below mean a tie goes to a, then b.
            float sa = Mathf.Round(a / step) * step - a;
            float sb = Mathf.Round(b / step) * step - b;
            float sc = Mathf.Round(c / step) * step - c;
            float shift = sa;
            float snappedTo = a;
            if (Mathf.Abs(sb) < Mathf.Abs(shift)) { shift = sb; snappedTo = b; }
            if (Mathf.Abs(sc) < Mathf.Abs(shift)) { shift = sc; snappedTo = c; }
            // The grid line that was reached, in container units. It is stored so the renderer can
            // draw the snap guide.
            line = snappedTo + shift;
            return shift;
        }

        /// <summary>Writes a setting, remembering that it changed.</summary>
        private static void Set(ConfigEntry<float> e, float value)
        {
            // Skipping near-equal values keeps a click without movement from counting as a change.
            if (Mathf.Approximately(e.Value, value))
            {
                return;
            }
            e.Value = value;
            _changed = true;
        }

        private static void Restore(Saved s)
        {
            Set(s.Move.X, s.X);
            Set(s.Move.Y, s.Y);
            Set(s.Move.Rotation, s.Rotation);
        }

        private static HudWidget Find(string name, List<HudWidget> widgets, HashSet<HudWidget> broken)
        {
            if (name == null)
            {
                return null;
            }
            foreach (HudWidget w in widgets)
            {
                if (w.Name == name)
                {
                    // A broken widget is treated as absent, and that also ends any drag on it.
                    return broken.Contains(w) ? null : w;
                }
            }
            return null;
        }

        // ---- What the renderer draws ----------------------------------------------------

        /// <summary>One of these per widget's quad, corners clockwise from the bottom left, in GUI pixels.</summary>
        internal struct Frame
        {
            public Vector2 A, B, C, D;
            public string Title;
            public FrameState State;
        }

        internal enum FrameState { Normal, Hovered, Selected }

        internal static readonly List<Frame> Frames = new List<Frame>();

        /// <summary>The grid's origin and spacing, in GUI pixels.</summary>
        internal static bool GridVisible;
        internal static Vector2 GridCenter;
        internal static Vector2 GridSpacing;

        internal static bool HasAnchorMarker;
        internal static Vector2 AnchorGui, OriginGui;

        internal static bool HelpHidden;

        internal static string SelectedTitle { get; private set; } = "";
        internal static string SelectedInfo { get; private set; } = "";

        private static string _infoFor;
        private static float _infoX;
        private static float _infoY;
        private static float _infoR;
        private static HudAnchor _infoAnchor;

        private static readonly Vector3[] _corners = new Vector3[4];

        private static void BuildFrames(List<HudWidget> widgets, HashSet<HudWidget> broken)
        {
            Frames.Clear();

            float screenHeight = Screen.height;

            foreach (HudWidget w in widgets)
            {
                if (broken.Contains(w) || w.Root == null || !w.Root.gameObject.activeInHierarchy)
                {
                    continue;
                }

                w.Root.GetWorldCorners(_corners);

                Frames.Add(new Frame
                {
                    A = Gui(_corners[0], screenHeight), B = Gui(_corners[1], screenHeight),
                    C = Gui(_corners[2], screenHeight), D = Gui(_corners[3], screenHeight),
                    Title = Title(w.Name),
                    State = w.Name == _selected ? FrameState.Selected
                          : w.Name == _hovered ? FrameState.Hovered : FrameState.Normal,
                });
            }

            // The grid is laid out in the container's units, from the container's origin.
            GridVisible = HudConfig.ShowGrid.Value && _container != null;
            if (GridVisible)
            {
                float step = GridStep();
                // The grid origin is the container's local zero, not its corner.
                Vector2 o = Gui(_container.TransformPoint(Vector3.zero), screenHeight);
                GridCenter = o;
                GridSpacing = new Vector2(
                    Mathf.Abs(Gui(_container.TransformPoint(new Vector3(step, 0f, 0f)), screenHeight).x - o.x),
                    Mathf.Abs(Gui(_container.TransformPoint(new Vector3(0f, step, 0f)), screenHeight).y - o.y));
            }

            HudWidget sel = Find(_selected, widgets, broken);
            if (sel == null)
            {
                SelectedTitle = SelectedInfo = "";
                _infoFor = null;
                HasAnchorMarker = false;
            }
            else
            {
                Info(sel);

                // The anchor point on the container and the widget's own position, for the
                // marker drawn between them.
                Rect rect = _container.rect;
                // The anchor point is treated as a fraction of the container rect, from its
                // minimum corner.
                Vector2 anchor = HudWidget.AnchorPoint(sel.Move.Anchor.Value);
                AnchorGui = Gui(_container.TransformPoint(new Vector3(
                    rect.xMin + anchor.x * rect.width,
                    rect.yMin + anchor.y * rect.height, 0f)), screenHeight);
                OriginGui = Gui(sel.Root.position, screenHeight);
                HasAnchorMarker = true;
            }

            // The snap lines were found in container coordinates and are converted here to GUI
            // pixels for drawing.
            SnapGuiX = float.IsNaN(_snapX) ? float.NaN
                : Gui(_container.TransformPoint(new Vector3(_snapX, 0f, 0f)), screenHeight).x;
            SnapGuiY = float.IsNaN(_snapY) ? float.NaN
                : Gui(_container.TransformPoint(new Vector3(0f, _snapY, 0f)), screenHeight).y;
        }

        /// <summary>World position to screen pixels measured from the top left corner.</summary>
        private static Vector2 Gui(Vector3 world, float screenHeight)
        {
            Vector2 p = RectTransformUtility.WorldToScreenPoint(_camera, world);
            // Unity's screen Y runs upward, while GUI Y runs from the top, so Y is flipped.
            return new Vector2(p.x, screenHeight - p.y);
        }

        private static void Info(HudWidget w)
        {
            MoveSettings m = w.Move;
            // The info string is rebuilt only when something shown in it changed, to avoid
            // formatting it every frame.
            if (w.Name == _infoFor && m.X.Value == _infoX && m.Y.Value == _infoY
                && m.Rotation.Value == _infoR && m.Anchor.Value == _infoAnchor)
            {
                return;
            }

            _infoFor = w.Name;
            _infoX = m.X.Value;
            _infoY = m.Y.Value;
            _infoR = m.Rotation.Value;
            _infoAnchor = m.Anchor.Value;

            SelectedTitle = Title(w.Name);
            // The invariant culture keeps "." as the decimal mark in every locale.
            SelectedInfo = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Anchor {0}    X {1:0.#}    Y {2:0.#}    Rotation {3:0.#}°",
                _infoAnchor, _infoX, _infoY, _infoR);
        }

        /// <summary>Display titles, cached by widget name.</summary>
        private static readonly Dictionary<string, string> _titles = new Dictionary<string, string>();

        private static string Title(string name)
        {
            if (_titles.TryGetValue(name, out string t))
            {
                return t;
            }
            // Example: "HealthBar" becomes "Health", and "Food2" becomes "Food 2".
            if (name.EndsWith("Bar"))
            {
                t = name.Substring(0, name.Length - 3);
            }
            else if (name == "ForsakenPower")
            {
                t = "Forsaken power";
            }
            else if (name.StartsWith("Food"))
            {
                t = "Food " + name.Substring("Food".Length);
            }
            else
            {
                t = name;
            }
            _titles[name] = t;
            return t;
        }

        // ---- Other people's UI ----------------------------------------------------------

        /// <summary>
        /// Calls the settings window's DisplayingWindow getter. Resolved once by name, so
        /// other people's plugins stay optional.
        /// </summary>
        private static bool SettingsWindowOpen()
        {
            if (!_searchedSettingsWindow)
            {
                // The search runs once even if it fails or finds nothing, so plugins are not
                // scanned every frame.
                _searchedSettingsWindow = true;
                try
                {
                    // The configuration manager is looked for first; any other plugin with a
                    // DisplayingWindow property is the fallback.
                    foreach (bool configManagerOnly in new[] { true, false })
                    {
                        foreach (PluginInfo info in Chainloader.PluginInfos.Values)
                        {
                            object instance = info.Instance;
                            if (configManagerOnly && (info.Metadata?.GUID ?? "").IndexOf("ConfigurationManager",
                                StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                continue;
                            }

                            PropertyInfo p = instance?.GetType().GetProperty("DisplayingWindow",
                                BindingFlags.Instance | BindingFlags.Public);
                            // Only a public bool getter can be bound to Func<bool>. CreateDelegate
                            // would throw on anything else.
                            if (p != null && p.PropertyType == typeof(bool) && p.GetGetMethod() != null)
                            {
                                _settingsWindowShown = (Func<bool>)Delegate.CreateDelegate(
                                    typeof(Func<bool>), instance, p.GetGetMethod());
                                break;
                            }
                        }

                        if (_settingsWindowShown != null)
                        {
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("ValHUD: could not find the settings window (" + e.Message + ").");
                }
            }

            if (_settingsWindowShown == null)
            {
                return false;
            }
            try
            {
                return _settingsWindowShown();
            }
            catch
            {
                // A getter that throws is dropped for good. After that the settings window never
                // blocks edit mode.
                _settingsWindowShown = null;
                return false;
            }
        }
    }
}
