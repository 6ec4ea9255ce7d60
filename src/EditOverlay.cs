using UnityEngine;

namespace ValHUD
{
    // Edit mode's renderer: the widget frames, the grid, the snap lines, the anchor marker, the
    // selection's info and the help box, drawn with the immediate-mode GUI over the game.
    internal class EditOverlay : MonoBehaviour
    {
        private static EditOverlay _instance;
        private static Texture2D _white;

        private static readonly Color Normal = new Color(1f, 1f, 1f, 0.35f);
        private static readonly Color Hovered = new Color(1f, 0.85f, 0.3f, 0.8f);
        private static readonly Color Selected = new Color(0.3f, 0.9f, 1f, 1f);
        private static readonly Color Grid = new Color(1f, 1f, 1f, 0.08f);
        private static readonly Color GridCenterLine = new Color(1f, 1f, 1f, 0.25f);
        private static readonly Color Snap = new Color(1f, 0.3f, 0.8f, 0.9f);

        private const string Help =
            "EDIT MODE\n" +
            "Drag an element to move it (snaps to the grid; hold Ctrl to move freely)\n" +
            "Arrow keys: move by 1 (Shift: by 10)\n" +
            "Mouse wheel: turn by 5° (Shift: by 1°)\n" +
            "R: put the selected element back where it was\n" +
            "G: grid on/off    S: snap on/off    H: hide this help\n" +
            "{0}: keep the changes and close    Esc: undo them and close";

        public static void Show()
        {
            if (_instance != null) return;
            var go = new GameObject("ValHUD EditOverlay");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<EditOverlay>();
        }

        public static void Hide()
        {
            if (_instance != null) Destroy(_instance.gameObject);
            _instance = null;
        }

        private void OnGUI()
        {
            // Edit mode stopped updating (the HUD went away): nothing here is current any more.
            if (!EditMode.Active || Time.frameCount - EditMode.LastUpdateFrame > 1) return;
            if (_white == null) { _white = new Texture2D(1, 1); _white.SetPixel(0, 0, Color.white); _white.Apply(); }
            GUI.depth = -1000;

            if (EditMode.GridVisible) DrawGrid();
            if (!float.IsNaN(EditMode.SnapGuiX)) Line(new Rect(EditMode.SnapGuiX - 1f, 0f, 2f, Screen.height), Snap);
            if (!float.IsNaN(EditMode.SnapGuiY)) Line(new Rect(0f, EditMode.SnapGuiY - 1f, Screen.width, 2f), Snap);

            foreach (var f in EditMode.Frames)
            {
                Color c = f.State == EditMode.FrameState.Selected ? Selected : f.State == EditMode.FrameState.Hovered ? Hovered : Normal;
                Rect r = Bounds(f);
                float w = f.State == EditMode.FrameState.Normal ? 1f : 2f;
                Line(new Rect(r.xMin, r.yMin, r.width, w), c);
                Line(new Rect(r.xMin, r.yMax - w, r.width, w), c);
                Line(new Rect(r.xMin, r.yMin, w, r.height), c);
                Line(new Rect(r.xMax - w, r.yMin, w, r.height), c);
                GUI.Label(new Rect(r.xMin, r.yMin - 20f, 200f, 20f), f.Title);
            }

            if (EditMode.HasAnchorMarker)
            {
                Line(new Rect(EditMode.AnchorGui.x - 5f, EditMode.AnchorGui.y - 5f, 10f, 10f), Selected);
                Line(new Rect(EditMode.OriginGui.x - 3f, EditMode.OriginGui.y - 3f, 6f, 6f), Hovered);
            }

            if (EditMode.HasSelection)
                GUI.Box(new Rect(Screen.width / 2f - 250f, 10f, 500f, 44f), EditMode.SelectedTitle + "\n" + EditMode.SelectedInfo);

            if (!EditMode.HelpHidden)
                GUI.Box(new Rect(10f, 10f, 440f, 130f), string.Format(Help, HudConfig.EditModeKey.Value));
        }

        private static void DrawGrid()
        {
            Vector2 o = EditMode.GridCenter, s = EditMode.GridSpacing;
            if (s.x < 2f || s.y < 2f) return;
            for (float x = o.x % s.x; x < Screen.width; x += s.x)
                Line(new Rect(x, 0f, 1f, Screen.height), Mathf.Abs(x - o.x) < 0.5f ? GridCenterLine : Grid);
            for (float y = o.y % s.y; y < Screen.height; y += s.y)
                Line(new Rect(0f, y, Screen.width, 1f), Mathf.Abs(y - o.y) < 0.5f ? GridCenterLine : Grid);
        }

        // The frame's corners, turned or not, as the box that holds them.
        private static Rect Bounds(EditMode.Frame f)
        {
            float xMin = Mathf.Min(f.A.x, f.B.x, f.C.x, f.D.x), xMax = Mathf.Max(f.A.x, f.B.x, f.C.x, f.D.x);
            float yMin = Mathf.Min(f.A.y, f.B.y, f.C.y, f.D.y), yMax = Mathf.Max(f.A.y, f.B.y, f.C.y, f.D.y);
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        private static void Line(Rect r, Color c)
        {
            GUI.color = c;
            GUI.DrawTexture(r, _white);
            GUI.color = Color.white;
        }
    }
}
