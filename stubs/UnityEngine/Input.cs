// Stand-in for the Unity engine: Input. The start program sets key, button and axis states and the
// mouse position for the next frame (PressKey, PressButton, HoldKey, HoldButton, SetAxis, HoldAxis,
// SetMousePosition, PointAt for a UI object under the pointer).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Input
    {
        // Held now = pressed for this frame or held until released; down/up are the edges.
        private sealed class States<T>
        {
            private readonly HashSet<T> pressed = new HashSet<T>();
            private readonly HashSet<T> holds = new HashSet<T>();
            private HashSet<T> now = new HashSet<T>();
            private HashSet<T> before = new HashSet<T>();

            public void Press(T k) { this.pressed.Add(k); }

            public void Hold(T k, bool held)
            {
                if (held) this.holds.Add(k);
                else this.holds.Remove(k);
            }

            public void Begin()
            {
                (this.before, this.now) = (this.now, this.before);
                this.now.Clear();
                this.now.UnionWith(this.pressed);
                this.now.UnionWith(this.holds);
                this.pressed.Clear();
            }

            public bool Held(T k) => this.now.Contains(k);
            public bool Down(T k) => this.now.Contains(k) && !this.before.Contains(k);
            public bool Up(T k) => !this.now.Contains(k) && this.before.Contains(k);
        }

        private static States<KeyCode> keys = new States<KeyCode>();
        private static States<string> buttons = new States<string>();
        private static readonly Dictionary<string, float> nextAxes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> heldAxes = new Dictionary<string, float>();

        // Where the pointer is on a UI object (no layout is computed) and where it starts.
        public static Vector3 ScreenMiddle => new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);

        // The pointer starts in the middle of the screen, away from the edges that scroll the view.
        public static Vector3 mousePosition { get; private set; } = ScreenMiddle;

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        public static bool GetButton(string buttonName) => buttons.Held(buttonName);

        public static bool GetButtonDown(string buttonName) => buttons.Down(buttonName);

        public static bool GetButtonUp(string buttonName) => buttons.Up(buttonName);

        public static bool GetKey(KeyCode key) => keys.Held(key);

        public static bool GetKeyDown(KeyCode key) => keys.Down(key);

        public static void SetMousePosition(Vector3 position) { mousePosition = position; PointAt(null); }

        // The UI object the pointer rests on (no layout is computed, so the start names it), until
        // the mouse moves.
        internal static GameObject pointedUI { get; private set; }

        // As the event system does: pointer exit to the objects the pointer leaves (the one it rested
        // on and its parents that are not the new one's), then pointer enter from the top down to the new one.
        // A pointer on a UI object is inside the screen, off the edges that scroll the view (in its
        // middle, as no layout is computed).
        public static void PointAt(GameObject ui)
        {
            if (ui != null) mousePosition = ScreenMiddle;
            List<GameObject> left = Chain(pointedUI), entered = Chain(ui);
            pointedUI = ui;
            var data = new PointerEventData(null) { position = mousePosition };
            foreach (GameObject go in left.Except(entered)) foreach (IPointerExitHandler h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
            foreach (GameObject go in entered.Except(left).Reverse()) foreach (IPointerEnterHandler h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
        }

        // The object and its parents up to its root (none for a missing or destroyed object).
        private static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go == null ? null : go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            return chain;
        }

        // Down and held in the next frame, up in the one after.
        public static void PressKey(KeyCode key) { keys.Press(key); }

        public static void PressButton(string buttonName) { buttons.Press(buttonName); }

        public static void HoldButton(string buttonName, bool held) { buttons.Hold(buttonName, held); }

        // Held from the next frame until let go.
        public static void HoldKey(KeyCode key, bool held) { keys.Hold(key, held); }

        // For the next frame only.
        public static void SetAxis(string axisName, float value) { nextAxes[axisName] = value; }

        // From the next frame until it is set again.
        public static void HoldAxis(string axisName, float value) { heldAxes[axisName] = value; }

        internal static void BeginFrame()
        {
            keys.Begin();
            buttons.Begin();
            foreach (KeyValuePair<string, float> axis in heldAxes) axes[axis.Key] = axis.Value;
            foreach (KeyValuePair<string, float> axis in nextAxes) axes[axis.Key] = axis.Value;
            nextAxes.Clear();
        }

        internal static void EndFrame() { axes.Clear(); }

        internal static void Reset()
        {
            keys = new States<KeyCode>();
            buttons = new States<string>();
            nextAxes.Clear();
            axes.Clear();
            heldAxes.Clear();
            mousePosition = ScreenMiddle;
            pointedUI = null;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
