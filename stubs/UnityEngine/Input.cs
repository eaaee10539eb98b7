// Stand-in for Unity's Input: there is no device; a key that the host presses (UnityStandIn.Keyboard)
// is down for the next frame, and the pointer never is.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadPlus = 270, KeypadMinus = 269, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static int downFrame = -1;

        static bool Pressed(KeyCode key) { return downFrame == Player.frameCount && down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return Pressed(key); }
        public static bool GetKeyUp(KeyCode key) { return Pressed(key); }
    }
}

namespace UnityStandIn
{
    /// <summary>The host's keyboard: a pressed key is down during the next frame, which this runs.</summary>
    public static class Keyboard
    {
        public static void Press(UnityEngine.KeyCode key)
        {
            UnityEngine.Input.down.Clear();
            UnityEngine.Input.down.Add(key);
            UnityEngine.Input.downFrame = Player.frameCount + 1;
            Player.Frame();
        }
    }
}
