// Stand-in for Unity's Input System, written for this repository: the keyboard that the host sets
// and presses, one frame at a time.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        /// <summary>
        /// Set by the host; null when there is no keyboard.
        /// </summary>
        public static Keyboard current;
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key key]
        {
            get
            {
                KeyControl control;
                if (!keys.TryGetValue(key, out control)) keys[key] = control = new KeyControl();
                return control;
            }
        }

        /// <summary>
        /// The key reads as pressed until the frame ends.
        /// </summary>
        public void Press(Key key)
        {
            this[key].wasPressedThisFrame = true;
        }

        internal void EndFrame()
        {
            foreach (KeyControl control in keys.Values) control.wasPressedThisFrame = false;
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        public bool wasPressedThisFrame { get; internal set; }
    }
}
