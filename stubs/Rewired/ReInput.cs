// Stand-in for Rewired.ReInput (the Rewired input library is not available here): four players and the system player,
// the actions, categories and default maps of the input data (InputData, loaded at start), the controllers, and the user
// data store (saved bindings in PlayerPrefs, loaded at start over the defaults). Rewired's update runs at the start of each
// engine frame: the controllers' element values are read, each player's action values computed from them, and the
// input-event delegates fire. Host.Reset starts it afresh.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public static partial class ReInput
    {
        static ReInput()
        {
            Host.OnReset += Reset;
            Reset();
        }

        public static bool isReady => true;
        public static PlayerHelper players { get; private set; }
        public static MappingHelper mapping { get; private set; }
        public static ControllerHelper controllers { get; private set; }
        public static UserDataStore userDataStore { get; private set; }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static Player PlayerOrThrow(int playerId) =>
            players.GetPlayer(playerId) ?? throw new ArgumentOutOfRangeException(nameof(playerId), "No Rewired player " + playerId + ".");

        internal static InputData data { get; private set; }

        // As the control mapper's screen assigns an element: it replaces the action's bindings of that direction on that
        // controller type.
        internal static void MapElement(int playerId, int actionId, string elementName, ControllerType controllerType, bool negative)
        {
            mapping.Action(actionId);
            List<ActionElementMap> bindings = PlayerOrThrow(playerId).controllers.maps.bindings;
            bindings.RemoveAll(b => b.controllerType == controllerType && b.actionId == actionId && b.negative == negative);
            bindings.Add(new ActionElementMap(controllerType, actionId, elementName, negative));
        }

        internal static Joystick ConnectJoystick(int playerId, string name)
        {
            Player player = PlayerOrThrow(playerId);
            var joystick = new Joystick(name);
            controllers.joysticks.Add(joystick);
            player.controllers.joysticks.Add(joystick);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(name));
            return joystick;
        }

        internal static Joystick LastJoystick(int playerId)
        {
            Player player = PlayerOrThrow(playerId);
            return player.controllers.joysticks.LastOrDefault() ?? throw new InvalidOperationException(player.descriptiveName + " has no joystick.");
        }

        internal static void DisconnectJoystick(int playerId, Joystick joystick)
        {
            Player player = PlayerOrThrow(playerId);
            player.controllers.joysticks.Remove(joystick);
            player.controllers.maps.Forget(joystick);
            controllers.joysticks.Remove(joystick);
            if (player.controllers.lastActive == joystick) player.controllers.lastActive = null;
            if (controllers.lastActive == joystick) controllers.lastActive = null;
            ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick.name));
        }

        static void Update()
        {
            UpdateStartedEvent?.Invoke(UpdateLoopType.Update);
            controllers.Keyboard.Read();
            controllers.Mouse.Read();
            foreach (Player player in players.All) player.Update();
            foreach (Player player in players.All) player.FireEvents();
            UpdateEndedEvent?.Invoke(UpdateLoopType.Update);
        }

        static void Reset()
        {
            if (!Engine.frameStartHooks.Contains(Update)) Engine.frameStartHooks.Add(Update);
            data = InputData.Load();
            mapping = new MappingHelper();
            controllers = new ControllerHelper();
            players = new PlayerHelper();
            userDataStore = new UserDataStore();
            userDataStore.LoadAll();
            ControllerConnectedEvent = ControllerDisconnectedEvent = null;
            ResetPlatform();
        }

        public sealed class PlayerHelper
        {
            const int SystemPlayerId = 9999999;
            readonly List<Player> players = Enumerable.Range(0, 4).Select(i => new Player(i, "Player " + (i + 1))).ToList();

            public int playerCount => players.Count;
            public IList<Player> Players => players.AsReadOnly();
            public Player SystemPlayer { get; } = new Player(SystemPlayerId, "System");

            public Player GetPlayer(int playerId) =>
                playerId >= 0 && playerId < players.Count ? players[playerId] : playerId == SystemPlayerId ? SystemPlayer : null;

            internal IEnumerable<Player> All => players.Append(SystemPlayer).ToList();
        }

        public sealed class MappingHelper
        {
            readonly List<InputAction> actions = new List<InputAction>();
            readonly Dictionary<int, InputAction> actionsById = new Dictionary<int, InputAction>();
            readonly List<InputMapCategory> categories = new List<InputMapCategory> { new InputMapCategory(0, "Default") };
            readonly Dictionary<(ControllerType, int), InputLayout> layouts = new Dictionary<(ControllerType, int), InputLayout>();

            internal MappingHelper()
            {
                foreach (InputData.Entry c in data.mapCategories)
                {
                    InputMapCategory category = Category(c.id);
                    category.name = c.name;
                    category.startEnabled = c.startEnabled;
                }
                foreach (InputData.Entry a in data.actions)
                {
                    InputAction action = Action(a.id);
                    action.name = a.name;
                    action.categoryId = a.category;
                }
            }

            public IList<InputAction> Actions => actions.AsReadOnly();

            public InputMapCategory GetMapCategory(int categoryId) => Category(categoryId);

            public InputLayout GetLayout(ControllerType controllerType, int layoutId)
            {
                if (!layouts.TryGetValue((controllerType, layoutId), out InputLayout layout))
                    layouts.Add((controllerType, layoutId), layout = new InputLayout(layoutId == 0 ? "Default" : "Layout" + layoutId));
                return layout;
            }

            internal IEnumerable<InputMapCategory> Categories => categories.ToArray();

            internal InputAction Action(int id) => actionsById.TryGetValue(id, out InputAction a) ? a : Add(new InputAction(id, "Action" + id));
            internal InputAction Action(string name) => actions.Find(a => a.name == name) ?? Add(new InputAction(NextId(actions.Select(a => a.id)), name));
            internal InputMapCategory Category(int id) => categories.Find(c => c.id == id) ?? Add(categories, new InputMapCategory(id, "Category" + id));
            internal InputMapCategory Category(string name) =>
                categories.Find(c => c.name == name) ?? Add(categories, new InputMapCategory(NextId(categories.Select(c => c.id)), name));

            InputAction Add(InputAction action)
            {
                actionsById.Add(action.id, action);
                return Add(actions, action);
            }

            static T Add<T>(List<T> list, T item)
            {
                list.Add(item);
                return item;
            }

            // Ids for names start at 1000, clear of the small ids the game uses by number.
            static int NextId(IEnumerable<int> ids) => Math.Max(1000, ids.DefaultIfEmpty(0).Max() + 1);
        }

        public sealed class ControllerHelper
        {
            internal readonly Keyboard Keyboard = new Keyboard();
            internal readonly Mouse Mouse = new Mouse();
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal Controller lastActive;

            public int joystickCount => joysticks.Count;

            public ControllerType GetLastActiveControllerType() => lastActive?.type ?? ControllerType.Keyboard;
        }
    }
}
