// Stand-in for Rewired.Consts and ThreadSafeUnityInput (the Rewired input library is not available here): the keyboard
// element list (the engine's keyboard key codes from None up, in code order; of the 132 keyboard elements the rest stay unnamed) and
// the unified mouse's elements (3 axes, then 5 buttons), and the mouse position as the engine reports it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public static class Consts
    {
        const int KeyboardElementCount = 132;

        public static readonly int[] _keyboardKeyValues = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>()
            .Where(k => k < KeyCode.Mouse0).Select(k => (int)k).Distinct().OrderBy(v => v).ToArray();

        public static readonly string[] keyboardKeyNames = _keyboardKeyValues.Select(v => ((KeyCode)v).ToString())
            .Concat(Enumerable.Repeat(string.Empty, Math.Max(0, KeyboardElementCount - _keyboardKeyValues.Length))).ToArray();

        public static readonly IList<string> rawInputUnifiedMouseElementNames = Array.AsReadOnly(new[]
        {
            "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel", "Left Mouse Button", "Right Mouse Button", "Mouse Button 3", "Mouse Button 4", "Mouse Button 5"
        });

        public static readonly int[] rawInputUnifiedMouseElementIdentifierIds = { 0, 1, 2, 3, 4, 5, 6, 7 };
        public static readonly IList<string> rawInputUnifiedMouseAxisPositiveNames = Array.AsReadOnly(new[] { "Mouse Right", "Mouse Up", "Mouse Wheel Up" });
        public static readonly IList<string> rawInputUnifiedMouseAxisNegativeNames = Array.AsReadOnly(new[] { "Mouse Left", "Mouse Down", "Mouse Wheel Down" });
    }

    public static class ThreadSafeUnityInput
    {
        public static MouseInput mouse { get; } = new MouseInput();

        // The position is read from the engine when asked, so monitoring (copying it each frame for other threads) is not needed.
        public sealed class MouseInput
        {
            internal MouseInput() { }

            public Vector2 mousePosition => Input.mousePosition;

            public void Monitor(bool monitor) { }
        }
    }
}
