// Stand-in for Rewired's actions, map categories, layouts and maps (the Rewired input library is not available here):
// actions and categories come from the input data (InputData); one the data lacks exists once its id or name is used (a
// new name gets a new id from 1000 up). A player's controller maps (one per controller and category) hold the player's
// element maps of that controller type whose action is in that category.
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public sealed class InputAction
    {
        internal string name;

        internal InputAction(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int id { get; }
        public int categoryId { get; internal set; }
        public string descriptiveName => name;
    }

    public sealed class InputMapCategory
    {
        internal readonly int id;
        internal string name;
        internal bool startEnabled = true;

        internal InputMapCategory(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string descriptiveName => name;
    }

    public sealed class InputLayout
    {
        internal InputLayout(string name) { descriptiveName = name; }

        public string descriptiveName { get; }
    }

    public sealed class ActionElementMap
    {
        internal readonly ControllerType controllerType;
        internal readonly bool negative;

        internal ActionElementMap(ControllerType controllerType, int actionId, string elementIdentifierName, bool negative)
        {
            this.controllerType = controllerType;
            this.actionId = actionId;
            this.elementIdentifierName = elementIdentifierName;
            this.negative = negative;
        }

        public int actionId { get; }
        public string elementIdentifierName { get; }
        public string actionDescriptiveName => ReInput.mapping.Action(actionId).descriptiveName;
    }

    public sealed class ControllerMap
    {
        readonly List<ActionElementMap> bindings;
        internal readonly Controller controller;

        internal ControllerMap(Controller controller, int categoryId, List<ActionElementMap> bindings)
        {
            this.controller = controller;
            this.categoryId = categoryId;
            this.bindings = bindings;
            enabled = ReInput.mapping.Category(categoryId).startEnabled;
        }

        public bool enabled { get; set; }
        public int categoryId { get; }
        public int layoutId => 0;

        internal IEnumerable<ActionElementMap> ElementMaps =>
            bindings.Where(b => b.controllerType == controller.type && ReInput.mapping.Action(b.actionId).categoryId == categoryId);
    }
}
