/*
 * Turns UI events into scene-switch and menu-switch messages that carry the given name.
 */
using UnityEngine;

public class GenericMenu : MonoBehaviour
{
    public void LoadScene(string sceneName)
    {
        Msg.Trigger("msg.on_switch_scene", sceneName);
    }

    public void SwitchToMenu(string name)
    {
        Msg.Trigger("msg.on_switch_menu", name);
    }
}
