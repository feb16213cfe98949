/*
 * Turns a menu button click into the actions set on its fields. A back button only clears its
 * selection and sends the back message. Any other button records itself as LastPressed, then sends
 * a scene switch, a menu switch and a custom message and opens a URL, in that order, for each
 * field that is filled. Start finds the Button and wires the click, and hovering plays a sound.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class MenuButton : MenuObject, IPointerEnterHandler
{
    public static MenuButton LastPressed;


    private Button btn;
    public string SwitchToMenu;
    public string TriggerMessage;
    public int MessageIntParam = -1;
    public string LoadScene;
    public string OpenUrl;
    public bool OpenUrlInOverlay;
    public bool MenuBackButton;

    public string ExtraButtonData;

    public string MessageStringParam;

    public bool IsNotAvailableInDemo = false;
    string demoUnavailableCustomMessage = null;

    void Act()
    {
        MenuSounds.PlayUIOk();
        if (MenuBackButton)
        {

            // Clears the button's selected state before leaving the menu.
            btn.OnDeselect(null);
            Msg.Trigger("msg.on_menu_back");
            return;
        }
        MenuButton.LastPressed = this;


        if (!string.IsNullOrEmpty(LoadScene))
        {
            // With a scene load, the target menu is also stored in MenuSwitch so it is known
            // across the scene change. The switch-menu message below still fires as well.
            if (!string.IsNullOrEmpty(SwitchToMenu))
            {
                MenuSwitch.SwitchToMenu = SwitchToMenu;
            }
            Msg.Trigger("msg.on_switch_scene", LoadScene);
        }
        if (!string.IsNullOrEmpty(SwitchToMenu))
        {
            Msg.Trigger("msg.on_switch_menu", SwitchToMenu);
        }

        if (!string.IsNullOrEmpty(TriggerMessage))
        {
            // -1 means no int parameter. An int wins over the string, and with neither the message
            // goes out bare; for example, MessageIntParam 0 sends 0.
            if (MessageIntParam != -1)
            {
                Msg.Trigger(TriggerMessage, MessageIntParam);
            }
            else if (!string.IsNullOrWhiteSpace(MessageStringParam))
            {
                Msg.Trigger(TriggerMessage, MessageStringParam);
            }
            else
            {
                Msg.Trigger(TriggerMessage);
            }
        }

        if (!string.IsNullOrEmpty(OpenUrl))
        {
            Application.OpenURL(OpenUrl);
        }
    }

    void Start()
    {
        if (btn == null)
        {
            btn = GetComponent<Button>();
            // Without a Button the error is logged and clicks do nothing, but Initialize still
            // runs.
            if (btn == null)
            {
                Debug.LogErrorFormat(gameObject, "Failed to find button on object: {0}", name);
            }
            else
            {
                btn.onClick.AddListener(Act);
            }
        }
        Initialize();
    }

    public void Initialize()
    {
        InitializeSelectable();

        if (btn == null)
            btn = GetComponent<Button>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MenuSounds.PlayUIHover();
    }
}
