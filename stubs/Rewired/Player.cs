// Stand-in for Rewired.Player (the Rewired input library is not available here): each update (once a frame) an action's
// value is computed from the player's bindings in the enabled maps of the player's controllers: the bound element's value
// (negated for a negative binding) of the largest size wins, and its controller becomes the last active one; all are zero
// while the player is not playing. A button is its value above zero, and down/up compare with the value of the last
// update. Input-event delegates fire after each update (Update loop only), vibration keeps its levels.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        sealed class ActionState
        {
            public float value, previous;
            public ControllerType? source;
        }

        sealed class EventEntry
        {
            public Action<InputActionEventData> callback;
            public UpdateLoopType updateLoop;
            public InputActionEventType eventType;
            public int actionId;
        }

        readonly Dictionary<int, ActionState> actions = new Dictionary<int, ActionState>();
        readonly List<EventEntry> events = new List<EventEntry>();
        readonly float[] vibration = new float[2], vibrationUntil = new float[2];

        internal Player(int id, string descriptiveName)
        {
            this.id = id;
            this.descriptiveName = descriptiveName;
            controllers = new ControllerHelper(this);
        }

        internal int id { get; }

        public string descriptiveName { get; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; }

        public float GetAxis(int actionId) => Value(actionId);
        public float GetAxisRaw(int actionId) => Value(actionId);
        public bool GetButton(int actionId) => Value(actionId) > 0f;
        public bool GetButtonDown(int actionId) => Value(actionId) > 0f && State(actionId).previous <= 0f;
        public bool GetButtonUp(int actionId) => Value(actionId) <= 0f && State(actionId).previous > 0f;

        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            if (controllers.joystickCount == 0 || motorIndex < 0 || motorIndex >= vibration.Length) return;
            vibration[motorIndex] = Mathf.Clamp01(motorLevel);
            vibrationUntil[motorIndex] = duration > 0f ? Time.unscaledTime + duration : float.MaxValue;
        }

        public float GetVibration(int motorIndex) =>
            motorIndex >= 0 && motorIndex < vibration.Length && Time.unscaledTime < vibrationUntil[motorIndex] ? vibration[motorIndex] : 0f;

        public void StopVibration()
        {
            Array.Clear(vibration, 0, vibration.Length);
            Array.Clear(vibrationUntil, 0, vibrationUntil.Length);
        }

        public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId)
        {
            ReInput.mapping.Action(actionId);
            events.Add(new EventEntry { callback = callback, updateLoop = updateLoop, eventType = eventType, actionId = actionId });
        }

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, int actionId) =>
            events.RemoveAll(e => e.callback == callback && e.updateLoop == updateLoop && e.eventType == eventType && e.actionId == actionId);

        public void RemoveInputEventDelegate(Action<InputActionEventData> callback) => events.RemoveAll(e => e.callback == callback);

        internal void Update()
        {
            foreach (ActionState state in actions.Values) (state.previous, state.value, state.source) = (state.value, 0f, null);
            if (!isPlaying) return;
            foreach (ActionElementMap binding in controllers.maps.bindings)
            {
                int categoryId = ReInput.mapping.Action(binding.actionId).categoryId;
                foreach (Controller controller in controllers.All)
                {
                    if (controller.type != binding.controllerType || !controllers.maps.Map(controller, categoryId).enabled) continue;
                    float value = controller.Element(binding.elementIdentifierName) * (binding.negative ? -1f : 1f);
                    ActionState state = State(binding.actionId);
                    if (Math.Abs(value) <= Math.Abs(state.value)) continue;
                    (state.value, state.source) = (value, binding.controllerType);
                    controllers.lastActive = ReInput.controllers.lastActive = controller;
                }
            }
        }

        internal ControllerType? SourceOf(int actionId) => State(actionId).source;

        internal float Previous(int actionId) => State(actionId).previous;

        internal void FireEvents()
        {
            foreach (EventEntry e in events.ToArray())
            {
                if (e.updateLoop != UpdateLoopType.Update || !events.Contains(e)) continue;
                if (!Fires(e.eventType, Value(e.actionId), Previous(e.actionId))) continue;
                try { e.callback(new InputActionEventData(this, e.actionId, e.eventType)); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        static bool Fires(InputActionEventType type, float value, float previous)
        {
            switch (type)
            {
                case InputActionEventType.ButtonPressed: return value > 0f;
                case InputActionEventType.ButtonJustPressed:
                case InputActionEventType.ButtonDown: return value > 0f && previous <= 0f;
                case InputActionEventType.ButtonJustReleased: return value <= 0f && previous > 0f;
                case InputActionEventType.AxisActiveOrJustInactive: return value != 0f || previous != 0f;
                default: return false;
            }
        }

        ActionState State(int actionId)
        {
            if (!actions.TryGetValue(actionId, out ActionState state))
            {
                ReInput.mapping.Action(actionId);
                actions.Add(actionId, state = new ActionState());
            }
            return state;
        }

        float Value(int actionId) => State(actionId).value;

        public sealed class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal Controller lastActive;

            internal ControllerHelper(Player player) { maps = new MapHelper(player, this); }

            public int joystickCount => joysticks.Count;
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();
            public Keyboard Keyboard => ReInput.controllers.Keyboard;
            public MapHelper maps { get; }

            public Controller GetLastActiveController() => lastActive;

            internal IEnumerable<Controller> All => new Controller[] { Keyboard, ReInput.controllers.Mouse }.Concat(joysticks);

            public sealed class MapHelper
            {
                readonly Player player;
                readonly ControllerHelper controllers;
                readonly List<ControllerMap> maps = new List<ControllerMap>();
                internal readonly List<ActionElementMap> bindings = new List<ActionElementMap>();

                internal MapHelper(Player player, ControllerHelper controllers)
                {
                    this.player = player;
                    this.controllers = controllers;
                    foreach (ControllerType type in new[] { ControllerType.Keyboard, ControllerType.Joystick })
                        bindings.AddRange(ReInput.data.Defaults(player.id, type));
                }

                public IList<ControllerMap> GetMaps(Controller controller) => ReInput.mapping.Categories.Select(c => Map(controller, c.id)).ToList();
                public IEnumerable<ControllerMap> GetAllMaps() => controllers.All.SelectMany(c => GetMaps(c)).ToList();
                public ControllerMap GetFirstMapInCategory(Controller controller, int categoryId) => Map(controller, ReInput.mapping.Category(categoryId).id);

                public void SetMapsEnabled(bool state, string categoryName)
                {
                    int categoryId = ReInput.mapping.Category(categoryName).id;
                    foreach (ControllerMap map in GetAllMaps()) if (map.categoryId == categoryId) map.enabled = state;
                }

                public int GetElementMapsWithAction(int actionId, bool skipDisabledMaps, List<ActionElementMap> results) =>
                    Collect(null, actionId, skipDisabledMaps, results);

                public int GetElementMapsWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps, List<ActionElementMap> results) =>
                    Collect(controllerType, actionId, skipDisabledMaps, results);

                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps) =>
                    With(null, actionId, skipDisabledMaps).FirstOrDefault();

                public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps) =>
                    With(null, ReInput.mapping.Action(actionName).id, skipDisabledMaps).FirstOrDefault();

                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) =>
                    With(controllerType, ReInput.mapping.Action(actionName).id, skipDisabledMaps).FirstOrDefault();

                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    maps.RemoveAll(m => m.controller.type == controllerType);
                    bindings.RemoveAll(b => b.controllerType == controllerType);
                    bindings.AddRange(ReInput.data.Defaults(player.id, controllerType));
                }

                internal ControllerMap Map(Controller controller, int categoryId)
                {
                    ControllerMap map = maps.Find(m => m.controller == controller && m.categoryId == categoryId);
                    if (map == null) maps.Add(map = new ControllerMap(controller, categoryId, bindings));
                    return map;
                }

                internal void Forget(Controller controller) => maps.RemoveAll(m => m.controller == controller);

                int Collect(ControllerType? controllerType, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
                {
                    results.Clear();
                    results.AddRange(With(controllerType, actionId, skipDisabledMaps));
                    return results.Count;
                }

                IEnumerable<ActionElementMap> With(ControllerType? controllerType, int actionId, bool skipDisabledMaps)
                {
                    ReInput.mapping.Action(actionId);
                    return GetAllMaps()
                        .Where(m => (controllerType == null || m.controller.type == controllerType) && (m.enabled || !skipDisabledMaps))
                        .SelectMany(m => m.ElementMaps.Where(e => e.actionId == actionId))
                        .ToList();
                }
            }
        }
    }
}
