/*
 * On click, sends a scene switch to TargetSceneName. If the last menu input was a joystick and the
 * cursor is hidden, it shows a dialog asking for mouse and keyboard instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenEditorMenuButton : MonoBehaviour
{
    Button btn;
    public string TargetSceneName;
    void Start()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(MaybeOpenEditor);
    }

    private void MaybeOpenEditor()
    {
        if (ConfigurationState.LastUsedMenuInputIsJoystick && !Cursor.visible)
        {
            DialogInput.Instance.ShowInformationDialog("Please use mouse and keyboard input to access the Editor.", OnClickOk);
        }
        else
        {
            Msg.Trigger("msg.on_switch_scene", TargetSceneName);
        }
    }


    private void OnClickOk(string a)
    {
        // ignored
    }
}
