// Stand-in for Rewired's input data (the editor asset the Rewired input manager holds; the Rewired input library is not
// available here): read from the game's Resources/RewiredInputData.json when Rewired starts. It holds the map categories
// (the players' maps of a category start enabled unless it says otherwise), the actions (id, name, category), the default keyboard maps of the first players and the joystick map every player gets.
// A binding names a controller element: a key by its KeyCode name, a joystick's "Axis n" or "Button n" ("Axis n +" and
// "Axis n -" are the axis' halves), a mouse element by Rewired's mouse element names; "negative" makes it push its
// action below zero.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Rewired.Data
{
    sealed class InputData
    {
        public Entry[] mapCategories = new Entry[0];
        public Entry[] actions = new Entry[0];
        public Binding[][] keyboardMaps = new Binding[0][];
        public Binding[] joystickMap = new Binding[0];

        public sealed class Entry
        {
            public int id, category;
            public string name;
            public bool startEnabled = true;
        }

        public sealed class Binding
        {
            public int action;
            public string element;
            public bool negative;
        }

        internal static InputData Load()
        {
            var asset = Resources.Load<TextAsset>("RewiredInputData");
            return asset == null ? new InputData() : JsonSerializer.Deserialize<InputData>(asset.text, new JsonSerializerOptions { IncludeFields = true });
        }

        /// A player's default bindings on a controller type.
        internal IEnumerable<ActionElementMap> Defaults(int playerId, ControllerType type)
        {
            Binding[] map = type == ControllerType.Joystick ? joystickMap
                : type == ControllerType.Keyboard && playerId < keyboardMaps.Length ? keyboardMaps[playerId] : new Binding[0];
            return map.Select(b => new ActionElementMap(type, b.action, b.element, b.negative));
        }
    }
}
