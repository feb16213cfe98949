using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

// Received a message? Box it up and export! o_o
// Just a little do-dad for sending messages around the game.
// Currently dictates sounds to play like item clicks, etc
// also good for like "hey this is happening" level stuff
public static class Msg {
    /// <summary>
    /// Each payload shape has its own dictionary, so one event name used with different payload
    /// types makes separate events. A Trigger only reaches listeners subscribed with the same
    /// parameter types; a mismatch finds no entry and does nothing.
    /// </summary>
    static Dictionary<string, UnityEvent> eventDict = new Dictionary<string, UnityEvent>();
    static Dictionary<string, UnityEvent<Vector3>> eventDictVector3 = new Dictionary<string, UnityEvent<Vector3>>();
    static Dictionary<string, UnityEvent<Vector3, int>> eventDictVector3Int = new Dictionary<string, UnityEvent<Vector3, int>>();
    static Dictionary<string, UnityEvent<GameObject, Vector3, int>> eventDictGOVector3Int = new Dictionary<string, UnityEvent<GameObject, Vector3, int>>();
    static Dictionary<string, UnityEvent<GameObject, int>> eventDictGOInt = new Dictionary<string, UnityEvent<GameObject, int>>();
    static Dictionary<string, UnityEvent<GameObject>> eventDictGO = new Dictionary<string, UnityEvent<GameObject>>();
    static Dictionary<string, UnityEvent<GameObject, GameObject>> eventDictGOPair = new Dictionary<string, UnityEvent<GameObject, GameObject>>();
    static Dictionary<string, UnityEvent<GameObject, string>> eventDictGOString = new Dictionary<string, UnityEvent<GameObject, string>>();
    static Dictionary<string, UnityEvent<GameObject, string, string>> eventDictGOString2 = new Dictionary<string, UnityEvent<GameObject, string, string>>();
    static Dictionary<string, UnityEvent<string, string>> eventDictStringPair = new Dictionary<string, UnityEvent<string, string>>();
    static Dictionary<string, UnityEvent<string, int>> eventDictStringInt = new Dictionary<string, UnityEvent<string, int>>();
    static Dictionary<string, UnityEvent<bool, bool>> eventDictBoolPair = new Dictionary<string, UnityEvent<bool, bool>>();
    static Dictionary<string, UnityEvent<int>> eventDictInt = new Dictionary<string, UnityEvent<int>>();
    static Dictionary<string, UnityEvent<int, int>> eventDictInt2 = new Dictionary<string, UnityEvent<int, int>>();
    static Dictionary<string, UnityEvent<float>> eventDictFloat = new Dictionary<string, UnityEvent<float>>();
    static Dictionary<string, UnityEvent<string>> eventDictString = new Dictionary<string, UnityEvent<string>>();
    static Dictionary<string, UnityEvent<string[]>> eventDictStringArray = new Dictionary<string, UnityEvent<string[]>>();
    static Dictionary<string, UnityEvent<bool>> eventDictBool = new Dictionary<string, UnityEvent<bool>>();
    /// <summary>
    /// This dictionary is fired only through TriggerObj, not through a Trigger overload.
    /// </summary>
    static Dictionary<string, UnityEvent<MsgObject>> eventDisctMsgObject = new Dictionary<string, UnityEvent<MsgObject>>();




    /// <summary>
    /// The typed events are created through these subclasses. The argument-less event at 258 is
    /// created as a plain UnityEvent.
    /// </summary>
    private class Vector3IntEvent : UnityEvent<Vector3, int> { }
    private class GOIntEvent : UnityEvent<GameObject, int> { }
    private class GOEvent : UnityEvent<GameObject> { }
    private class GOPairEvent : UnityEvent<GameObject, GameObject> { }
    private class GOStringEvent : UnityEvent<GameObject, string> { }
    private class GOString2Event : UnityEvent<GameObject, string, string> { }
    private class StringPairEvent : UnityEvent<string, string> { }
    private class StringIntEvent : UnityEvent<string, int> { }
    private class BoolPairEvent : UnityEvent<bool, bool> { }
    private class IntEvent : UnityEvent<int> { }
    private class Int2Event : UnityEvent<int, int> { }
    private class FloatEvent : UnityEvent<float> { }
    private class StringEvent : UnityEvent<string> { }
    private class StringArrayEvent : UnityEvent<string[]> { }
    private class BoolEvent : UnityEvent<bool> { }
    private class MsgObjectEvent : UnityEvent<MsgObject> { }





    // Event Nonsense

    public static void Subscribe(string ev, UnityAction listener) {
        UnityEvent t;
        // A null event name makes the dictionary lookup throw ArgumentNullException. The same
        // holds for every Subscribe, Unsubscribe and Trigger here.
        if(eventDict.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new UnityEvent();
            // An entry is created on the first subscribe to a name and is never removed, even
            // after its last listener unsubscribes.
            eventDict.Add (ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<Vector3, int> listener) {
        // The Subscribe methods below all follow the same rule: reuse the event stored under the
        // name, or create and store one before adding the listener.
        UnityEvent<Vector3, int> t;
        if(eventDictVector3Int.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new Vector3IntEvent();
            eventDictVector3Int.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<GameObject, int> listener) {
        UnityEvent<GameObject, int> t;
        if(eventDictGOInt.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new GOIntEvent();
            eventDictGOInt.Add(ev, t);
            t.AddListener (listener);
        }
    }


    public static void Subscribe(string ev, UnityAction<GameObject> listener) {
        UnityEvent<GameObject> t;
        if(eventDictGO.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new GOEvent();
            eventDictGO.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<GameObject, GameObject> listener) {
        UnityEvent<GameObject, GameObject> t;
        if(eventDictGOPair.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new GOPairEvent();
            eventDictGOPair.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<GameObject, string> listener) {
        UnityEvent<GameObject, string> t;
        if(eventDictGOString.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new GOStringEvent();
            eventDictGOString.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<GameObject, string, string> listener) {
        UnityEvent<GameObject, string, string> t;
        if(eventDictGOString2.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new GOString2Event();
            eventDictGOString2.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<string, string> listener) {
        UnityEvent<string, string> t;
        if(eventDictStringPair.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new StringPairEvent();
            eventDictStringPair.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<string, int> listener) {
        UnityEvent<string, int> t;
        if(eventDictStringInt.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new StringIntEvent();
            eventDictStringInt.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<int> listener) {
        UnityEvent<int> t;
        if(eventDictInt.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new IntEvent();
            eventDictInt.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<int, int> listener) {
        UnityEvent<int, int> t;
        if(eventDictInt2.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new Int2Event();
            eventDictInt2.Add(ev, t);
            t.AddListener (listener);
        }
    }


    /// <summary>
    /// Float listeners must be added through SubscribeFloat, while firing them uses the plain
    /// Trigger overload.
    /// </summary>
    public static void SubscribeFloat(string ev, UnityAction<float> listener) {
        UnityEvent<float> t;
        if(eventDictFloat.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new FloatEvent();
            eventDictFloat.Add(ev, t);
            t.AddListener (listener);
        }
    }


    public static void Subscribe(string ev, UnityAction<string> listener) {
        UnityEvent<string> t;
        if(eventDictString.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new StringEvent();
            eventDictString.Add(ev, t);
            t.AddListener (listener);
        }
    }

    public static void Subscribe(string ev, UnityAction<string[]> listener) {
        UnityEvent<string[]> t;
        if(eventDictStringArray.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new StringArrayEvent();
            eventDictStringArray.Add(ev, t);
            t.AddListener (listener);
        }
    }

    /// <summary>
    /// Bool listeners go through SubscribeBool and UnsubscribeBool, but are fired with the plain
    /// Trigger overloads.
    /// </summary>
    public static void SubscribeBool(string ev, UnityAction<bool> listener) {
        UnityEvent<bool> t;
        if(eventDictBool.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new BoolEvent();
            eventDictBool.Add(ev, t);
            t.AddListener (listener);
        }
    }

    /// <summary>
    /// This overload takes two bools, so a bool-pair event and a single-bool event with the same
    /// name stay separate.
    /// </summary>
    public static void SubscribeBool(string ev, UnityAction<bool, bool> listener) {
        UnityEvent<bool, bool> t;
        if(eventDictBoolPair.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new BoolPairEvent();
            eventDictBoolPair.Add(ev, t);
            t.AddListener (listener);
        }
    }


    public static void Subscribe(string ev, UnityAction<MsgObject> listener) {
        UnityEvent<MsgObject> t;
        if(eventDisctMsgObject.TryGetValue (ev, out t)) {
            // An existing event: add new listener
            t.AddListener (listener);
        } else {
            // Doesn't exist: add to the dictionary, and add listener to the new event.
            t = new MsgObjectEvent();
            eventDisctMsgObject.Add(ev, t);
            t.AddListener (listener);
        }
    }



    // Unsubscribe

    public static void Unsubscribe(string ev, UnityAction listener) {
        // Unsubscribe never creates an entry. An unknown name, or a listener that was never added,
        // leaves everything unchanged.
        UnityEvent t;
        if(eventDict.TryGetValue(ev, out t)) {
            // Removal matches the delegate, so pass the same delegate instance that was
            // subscribed. A fresh lambda with the same body is a different delegate and stays
            // subscribed.
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<Vector3, int> listener) {
        UnityEvent<Vector3, int> t;
        if(eventDictVector3Int.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<GameObject, int> listener) {
        UnityEvent<GameObject, int> t;
        if(eventDictGOInt.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<GameObject> listener) {
        UnityEvent<GameObject> t;
        if(eventDictGO.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<GameObject, GameObject> listener) {
        UnityEvent<GameObject, GameObject> t;
        if(eventDictGOPair.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<GameObject, string> listener) {
        UnityEvent<GameObject, string> t;
        if(eventDictGOString.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<GameObject, string, string> listener) {
        UnityEvent<GameObject, string, string> t;
        if(eventDictGOString2.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<string, string> listener) {
        UnityEvent<string, string> t;
        if(eventDictStringPair.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<string, int> listener) {
        UnityEvent<string, int> t;
        if(eventDictStringInt.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<int> listener) {
        UnityEvent<int> t;
        if(eventDictInt.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<int, int> listener) {
        UnityEvent<int, int> t;
        if(eventDictInt2.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void UnsubscribeFloat(string ev, UnityAction<float> listener) {
        UnityEvent<float> t;
        if(eventDictFloat.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<string> listener) {
        UnityEvent<string> t;
        if(eventDictString.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void Unsubscribe(string ev, UnityAction<string[]> listener) {
        UnityEvent<string[]> t;
        if(eventDictStringArray.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void UnsubscribeBool(string ev, UnityAction<bool> listener) {
        UnityEvent<bool> t;
        if(eventDictBool.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }

    public static void UnsubscribeBool(string ev, UnityAction<bool, bool> listener) {
        UnityEvent<bool, bool> t;
        if(eventDictBoolPair.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }


    public static void Unsubscribe(string ev, UnityAction<MsgObject> listener) {
        UnityEvent<MsgObject> t;
        if(eventDisctMsgObject.TryGetValue(ev, out t)) {
            t.RemoveListener (listener);
        }
    }




    // Triggers

    public static void Trigger(string ev) {
        // Triggering a name with no subscriber does nothing, so an event fired before anyone
        // subscribes is lost rather than queued.
        UnityEvent t;
        if(eventDict.TryGetValue (ev, out t)) {
            // Listeners run synchronously inside this call, before Trigger returns.
            t.Invoke ();
        }
    }

    public static void Trigger(string ev, Vector3 vector, int num) {
        UnityEvent<Vector3, int> t;
        if (eventDictVector3Int.TryGetValue (ev, out t)) {
            t.Invoke(vector, num);
        }
    }

    public static void Trigger(string ev, GameObject go, int num) {
        UnityEvent<GameObject, int> t;
        if (eventDictGOInt.TryGetValue (ev, out t)) {
            t.Invoke(go, num);
        }
    }

    public static void Trigger(string ev, GameObject go) {
        UnityEvent<GameObject> t;
        if (eventDictGO.TryGetValue (ev, out t)) {
            t.Invoke(go);
        }
    }

    public static void Trigger(string ev, GameObject go, GameObject go2) {
        UnityEvent<GameObject, GameObject> t;
        if (eventDictGOPair.TryGetValue (ev, out t)) {
            t.Invoke(go, go2);
        }
    }

    public static void Trigger(string ev, GameObject go, string str) {
        UnityEvent<GameObject, string> t;
        if (eventDictGOString.TryGetValue (ev, out t)) {
            t.Invoke(go, str);
        }
    }

    public static void Trigger(string ev, GameObject go, string str, string str2) {
        UnityEvent<GameObject, string, string> t;
        if (eventDictGOString2.TryGetValue (ev, out t)) {
            t.Invoke(go, str, str2);
        }
    }

    public static void Trigger(string ev, string str1, string str2) {
        UnityEvent<string, string> t;
        if (eventDictStringPair.TryGetValue (ev, out t)) {
            t.Invoke(str1, str2);
        }
    }

    public static void Trigger(string ev, string str1, int int1) {
        UnityEvent<string, int> t;
        if (eventDictStringInt.TryGetValue (ev, out t)) {
            t.Invoke(str1, int1);
        }
    }

    public static void Trigger(string ev, int data) {
        UnityEvent<int> t;
        if (eventDictInt.TryGetValue (ev, out t)) {
            t.Invoke(data);
        }
    }

    public static void Trigger(string ev, int data, int data2) {
        UnityEvent<int, int> t;
        if (eventDictInt2.TryGetValue (ev, out t)) {
            t.Invoke(data, data2);
        }
    }

    /// <summary>
    /// An int argument such as Trigger(ev, 5) resolves to the int overload and looks in
    /// eventDictInt, not the float dictionary. Pass a float, for example 5f, to reach
    /// SubscribeFloat listeners.
    /// </summary>
    public static void Trigger(string ev, float data) {
        UnityEvent<float> t;
        if (eventDictFloat.TryGetValue (ev, out t)) {
            t.Invoke(data);
        }
    }

    public static void Trigger(string ev, string data) {
        UnityEvent<string> t;
        if (eventDictString.TryGetValue (ev, out t)) {
            t.Invoke(data);
        }
    }

    public static void Trigger(string ev, string[] data) {
        UnityEvent<string[]> t;
        if (eventDictStringArray.TryGetValue (ev, out t)) {
            t.Invoke(data);
        }
    }

    public static void Trigger(string ev, bool data) {
        UnityEvent<bool> t;
        if (eventDictBool.TryGetValue (ev, out t)) {
            t.Invoke(data);
        }
    }

    public static void Trigger(string ev, bool data, bool data2) {
        UnityEvent<bool, bool> t;
        if (eventDictBoolPair.TryGetValue (ev, out t)) {
            t.Invoke(data, data2);
        }
    }



    /// <summary>
    /// This is named TriggerObj rather than Trigger, so firing a MsgObject event needs this method.
    /// </summary>
    public static void TriggerObj(string ev, MsgObject data) {
        UnityEvent<MsgObject> t;
        if (eventDisctMsgObject.TryGetValue (ev, out t)) {
            t.Invoke(data);
        }
    }

    // Event names that the game uses as constants; each equals the string literal used elsewhere for the same event.
    public const string ON_ED_TEST_DRIVE = "msg.on_ed_test_drive";
    public const string ED_UNDO_STATE = "msg.on_ed_undo_state";
    public const string ED_REDO_STATE = "msg.on_ed_redo_state";
    public const string ED_UNTOGGLE_OTHERS = "msg.on_ed_untoggle_others";
    public const string ED_NO_ACTION = "msg.on_ed_no_action";
    public const string ON_WEATHER_DISABLED = "msg.on_weather_disabled";
    public const string ON_UNPAUSE = "msg.on_unpause";
    public const string ON_TRACK_LENGTH = "msg.on_track_length";
    public const string ON_PLAY_MODE = "msg.on_play_mode";
    public const string ON_PAUSE = "msg.on_pause";
    public const string ON_MINIMAP_ZOOM = "msg.on_minimap_zoom";
    public const string ON_MENU_BACK = "msg.on_menu_back";
    public const string ED_TRACK_UPDATE = "msg.on_ed_track_update";
    public const string ED_TRACK_LAP_TIME = "msg.on_ed_track_lap_time";
    public const string ED_TRACK_EDITOR_HELP = "msg.on_ed_track_editor_help";
    public const string ED_SAVE_STATE = "msg.on_ed_save_state";
    public const string ED_RELOAD_TRACK_NO_ZOOM = "msg.on_ed_reload_track_no_zoom";
    public const string ED_INIT_STATE = "msg.on_ed_init_state";
    public const string ED_COLLIDER_SWITCH = "msg.on_ed_collider_switch";
    public const string ED_ACTION = "msg.on_ed_action";

    // Generic forms: they reach the same typed dictionaries as the plain overloads above
    // (a float or bool payload reaches the float or bool events).
    public static void Subscribe<T>(string ev, UnityAction<T> listener) { Route("Subscribe", ev, listener); }
    public static void Subscribe<T0, T1>(string ev, UnityAction<T0, T1> listener) { Route("Subscribe", ev, listener); }
    public static void Unsubscribe<T>(string ev, UnityAction<T> listener) { Route("Unsubscribe", ev, listener); }
    public static void Unsubscribe<T0, T1>(string ev, UnityAction<T0, T1> listener) { Route("Unsubscribe", ev, listener); }

    static void Route(string verb, string ev, System.Delegate listener) {
        foreach (var m in typeof(Msg).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)) {
            var ps = m.GetParameters();
            if (!m.IsGenericMethod && m.Name.StartsWith(verb) && ps.Length == 2 && ps[1].ParameterType == listener.GetType()) {
                m.Invoke(null, new object[] { ev, listener });
                return;
            }
        }
        throw new System.ArgumentException("No event for payload " + listener.GetType().Name + ": " + ev);
    }

}
