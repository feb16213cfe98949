// Stand-in for Rewired's controllers (the Rewired input library is not available here): the keyboard and mouse every
// player has, and joysticks plugged into a player (by the Host, or on Windows by 003_part's joystick manager). Each
// holds its elements' values of the current update by element name: the keyboard's keys (by KeyCode name) and the
// mouse's elements from the engine's input state, or on Windows from 003_part's keyboard and mouse sources; a joystick's
// "Axis n" (-1..1) and "Button n" (0 or 1) as its device reports them.
using System;
using System.Collections.Generic;
using Rewired.Interfaces;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public abstract class Controller
    {
        internal readonly Dictionary<string, float> values = new Dictionary<string, float>();

        internal Controller(string name, ControllerType type)
        {
            this.name = name;
            this.type = type;
        }

        public string name { get; }
        public ControllerType type { get; }

        // An element's value; "<axis> +" and "<axis> -" are the halves of an axis, each 0..1.
        internal float Element(string elementName)
        {
            if (values.TryGetValue(elementName, out float value)) return value;
            if (elementName.EndsWith(" +") && values.TryGetValue(elementName[..^2], out value)) return Math.Max(0f, value);
            if (elementName.EndsWith(" -") && values.TryGetValue(elementName[..^2], out value)) return Math.Max(0f, -value);
            return 0f;
        }

        // A source's data of this update, its elements named by the source's hardware map.
        protected void Read(HardwareControllerMap_Game map, Action<ControllerDataUpdater> updateInputData)
        {
            var data = new ControllerDataUpdater(map.axisElementIds.Length, map.buttonElementIds.Length);
            updateInputData(data);
            values.Clear();
            for (int i = 0; i < data.axisCount; i++) values[map.elementIdentifiers[map.axisElementIds[i]].name] = data.axisValues[i];
            for (int i = 0; i < data.buttonCount; i++) if (data.buttonValues[i]) values[map.elementIdentifiers[map.buttonElementIds[i]].name] = 1f;
        }

        public abstract class Extension { }
    }

    public sealed class Keyboard : Controller
    {
        static readonly KeyCode[] keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
        internal IUnifiedKeyboardSource source;

        internal Keyboard() : base("Keyboard", ControllerType.Keyboard) { }

        internal void Read()
        {
            if (source != null)
            {
                Read(source.ControllerMap, source.UpdateInputData);
                return;
            }
            values.Clear();
            foreach (KeyCode key in keys) if (key < KeyCode.Mouse0 && Input.GetKey(key)) values[key.ToString()] = 1f;
        }
    }

    public sealed class Mouse : Controller
    {
        internal IUnifiedMouseSource source;
        Vector3 lastPosition;

        internal Mouse() : base("Mouse", ControllerType.Mouse) { }

        internal void Read()
        {
            if (source != null)
            {
                Read(source.ControllerMap, source.UpdateInputData);
                return;
            }
            IList<string> names = Consts.rawInputUnifiedMouseElementNames;
            values.Clear();
            (values[names[0]], values[names[1]], values[names[2]]) = (Input.mousePosition.x - lastPosition.x, Input.mousePosition.y - lastPosition.y, Input.mouseScrollDelta.y);
            for (int i = 0; i < 5; i++) if (Input.GetMouseButton(i)) values[names[3 + i]] = 1f;
            lastPosition = Input.mousePosition;
        }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(string name) : base(name, ControllerType.Joystick) { }
    }

    public sealed class ControllerStatusChangedEventArgs : System.EventArgs
    {
        internal ControllerStatusChangedEventArgs(string name) { this.name = name; }

        public string name { get; }
    }
}
