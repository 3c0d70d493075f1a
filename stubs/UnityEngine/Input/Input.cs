// Stand-in for the Unity engine: Input, the keyboard and mouse as a device that the host sets.
// A key pressed before a frame reads as down for that frame; the down flag ends with the frame.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine {

    public enum KeyCode { Space = 32, T = 116, LeftShift = 304 }

    public static class Input {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        static readonly HashSet<int> buttons = new HashSet<int>();

        static Input() {
            World.FrameEnded += pressed.Clear;
            World.ResetStatics += () => { held.Clear(); pressed.Clear(); buttons.Clear(); };
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetMouseButton(int button) => buttons.Contains(button);

        // ---- host side ----
        public static void PressKey(KeyCode key) {
            if (held.Add(key)) pressed.Add(key);
        }
        public static void ReleaseKey(KeyCode key) => held.Remove(key);
        public static void PressMouseButton(int button) => buttons.Add(button);
        public static void ReleaseMouseButton(int button) => buttons.Remove(button);
    }
}
