/*
 * While enabled, marks the InRace flag and listens to Rewired controller connect and disconnect
 * events. Outside photo mode, these events and loss of window focus open the pause panel with a
 * reason; focus loss does not pause during loading.
 */
using Rewired;
using UnityEngine;

public class InRace : MonoBehaviour
{
    void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        if (GameRuntime.GetBool(Const.Photo))
        {
            return;
        }

        Msg.Trigger("msg.on_show_pause_panel", args.name + " (disconnected)");
    }

    void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        if (!GameRuntime.GetBool(Const.Photo))
        {
            Msg.Trigger("msg.on_show_pause_panel", args.name + " (connected)");
        }
        // Menu and Race input are reactivated on every connection, including during photo mode.
        Msg.Trigger("msg.on_input_activate_cat", "Menu");
        Msg.Trigger("msg.on_input_activate_cat", "Race");
    }

    void OnEnable()
    {
        GameRuntime.SetParam(Const.InRace, true);
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
        ReInput.ControllerConnectedEvent += OnControllerConnected;
    }

    void OnApplicationFocus(bool focus)
    {
        if (!focus && !LoadingScreen.Instance.IsVisible && !GameRuntime.GetBool(Const.Photo))
        {
            Msg.Trigger("msg.on_show_pause_panel", "lost focus");
        }
    }

    void OnDisable()
    {
        GameRuntime.SetParam(Const.InRace, false);
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
    }
}
