/*
 * F9 broadcasts a toggle message that disables every canvas, except those carrying
 * ExemptFromWholeUIHiding, and later restores them. Each canvas's enabled state is remembered at
 * hide time and restored on show. Toggles are ignored while the loading screen or a dialog is
 * visible.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HideWholeUI : MonoBehaviour
{
    /// <summary>
    /// Keyed by canvas instance ID. It is filled when hiding and cleared after showing.
    /// </summary>
    Dictionary<int, bool> memoryEnabled = new Dictionary<int, bool>();
    Canvas rootCanvas;

    /// <summary>
    /// Static, so IsHidden can be read without an instance. Start resets it to visible.
    /// </summary>
    static bool visible = true;
    public static bool IsHidden { get { return !visible; } }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F9))
        {
            Msg.Trigger("msg.on_toggle_whole_ui");
        }
    }

    void Start()
    {
        visible = true;
        rootCanvas = FindObjectsOfType<Canvas>().First((c) => c.isRootCanvas);
    }

    void OnToggleUi()
    {
        if(LoadingScreen.Instance.IsVisible || DialogInput.Instance.IsVisible)
        {
            return;
        }

        visible = !visible;
        foreach (Canvas c in FindObjectsOfType<Canvas>())
        {
            if (c.GetComponent<ExemptFromWholeUIHiding>())
            {
                continue;
            }

            if (!visible)
            {
                memoryEnabled.Add(c.GetInstanceID(), c.enabled);
                c.enabled = false;
            }
            else
            {
                // Canvases with no stored entry, such as those created while hidden, are left as
                // they are.
                if (memoryEnabled.ContainsKey(c.GetInstanceID()))
                {
                    c.enabled = memoryEnabled[c.GetInstanceID()];
                }
            }
        }

        if (visible)
        {
            memoryEnabled.Clear();
        }
    }
    void OnEnable()
    {
        Msg.Subscribe("msg.on_toggle_whole_ui", OnToggleUi);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_toggle_whole_ui", OnToggleUi);
    }
}
