// Stand-in for Rewired.ReInput (the Rewired input library is not available here): four players and the system player,
// the action/category/layout lists and the controllers in memory, and the user data store (bindings in PlayerPrefs,
// loaded at start). Rewired's update runs at the engine's frame end: input-event delegates fire, then the button edges
// roll over. Host.Reset starts it afresh.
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

        internal static void SetAction(int playerId, int actionId, float value, ControllerType source) => PlayerOrThrow(playerId).Set(actionId, value, source);

        internal static void MapElement(int playerId, int actionId, string elementName, ControllerType controllerType)
        {
            mapping.Action(actionId);
            PlayerOrThrow(playerId).controllers.maps.bindings.Add(new ActionElementMap(controllerType, actionId, elementName));
        }

        internal static void ConnectJoystick(int playerId, string name)
        {
            Player player = PlayerOrThrow(playerId);
            var joystick = new Joystick(name);
            controllers.joysticks.Add(joystick);
            player.controllers.joysticks.Add(joystick);
            ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(name));
        }

        internal static void DisconnectJoystick(int playerId)
        {
            Player player = PlayerOrThrow(playerId);
            Joystick joystick = player.controllers.joysticks.LastOrDefault() ?? throw new InvalidOperationException(player.descriptiveName + " has no joystick.");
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
            foreach (Player player in players.All) player.FireEvents();
            foreach (Player player in players.All) player.EndFrame();
            UpdateEndedEvent?.Invoke(UpdateLoopType.Update);
        }

        static void Reset()
        {
            if (!Engine.frameEndHooks.Contains(Update)) Engine.frameEndHooks.Add(Update);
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
            readonly List<Player> players = Enumerable.Range(0, 4).Select(i => new Player("Player " + (i + 1))).ToList();

            public int playerCount => players.Count;
            public IList<Player> Players => players.AsReadOnly();
            public Player SystemPlayer { get; } = new Player("System");

            public Player GetPlayer(int playerId) =>
                playerId >= 0 && playerId < players.Count ? players[playerId] : playerId == SystemPlayerId ? SystemPlayer : null;

            internal IEnumerable<Player> All => players.Append(SystemPlayer).ToList();
        }

        public sealed class MappingHelper
        {
            readonly List<InputAction> actions = new List<InputAction>();
            readonly List<InputMapCategory> categories = new List<InputMapCategory> { new InputMapCategory(0, "Default") };
            readonly Dictionary<(ControllerType, int), InputLayout> layouts = new Dictionary<(ControllerType, int), InputLayout>();

            public IList<InputAction> Actions => actions.AsReadOnly();

            public InputMapCategory GetMapCategory(int categoryId) => Category(categoryId);

            public InputLayout GetLayout(ControllerType controllerType, int layoutId)
            {
                if (!layouts.TryGetValue((controllerType, layoutId), out InputLayout layout))
                    layouts.Add((controllerType, layoutId), layout = new InputLayout(layoutId == 0 ? "Default" : "Layout" + layoutId));
                return layout;
            }

            internal IEnumerable<InputMapCategory> Categories => categories.ToArray();

            internal InputAction Action(int id) => actions.Find(a => a.id == id) ?? Add(actions, new InputAction(id, "Action" + id));
            internal InputAction Action(string name) => actions.Find(a => a.name == name) ?? Add(actions, new InputAction(NextId(actions.Select(a => a.id)), name));
            internal InputMapCategory Category(int id) => categories.Find(c => c.id == id) ?? Add(categories, new InputMapCategory(id, "Category" + id));
            internal InputMapCategory Category(string name) =>
                categories.Find(c => c.name == name) ?? Add(categories, new InputMapCategory(NextId(categories.Select(c => c.id)), name));

            internal void DefineAction(int id, string name, int categoryId)
            {
                foreach (InputAction other in actions) if (other.name == name && other.id != id) other.name = "Action" + other.id;
                InputAction action = Action(id);
                action.name = name;
                action.categoryId = Category(categoryId).id;
            }

            internal void DefineCategory(int id, string name)
            {
                foreach (InputMapCategory other in categories) if (other.name == name && other.id != id) other.name = "Category" + other.id;
                Category(id).name = name;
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
