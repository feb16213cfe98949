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
        public Entry[] mapCategories { get; set; } = new Entry[0];
        public Entry[] actions { get; set; } = new Entry[0];
        public Binding[][] keyboardMaps { get; set; } = new Binding[0][];
        public Binding[] joystickMap { get; set; } = new Binding[0];

        public sealed class Entry
        {
            public int id { get; set; }
            public int category { get; set; }
            public string name { get; set; }
            public bool startEnabled { get; set; } = true;
        }

        public sealed class Binding
        {
            public int action { get; set; }
            public string element { get; set; }
            public bool negative { get; set; }
        }

        internal static InputData Load()
        {
            var asset = Resources.Load<TextAsset>("RewiredInputData");
            return asset == null ? new InputData() : JsonSerializer.Deserialize<InputData>(asset.text);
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
