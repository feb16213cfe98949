using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent singleton for the modal dialog: information (OK only), confirmation (OK and Cancel),
/// input (an editable field) and read-only (a field that shows a name to confirm). The menu
/// navigation waits on "msg.on_dialog_visible" and "msg.on_dialog_hidden".
/// </summary>
public class DialogInput : MonoBehaviour
{
    public static DialogInput Instance;

    public GameObject Window;
    public TMP_Text HeaderText;
    public TMP_InputField InputField;
    public TMP_Text InputPlaceholder;
    public Button BtnOk;
    public Button BtnCancel;
    public Image AvatarImage;

    /// <summary>
    /// Shown beside the next dialog only; cleared when that dialog opens.
    /// </summary>
    public Sprite OneTimeAvatar { get; set; }

    Action<string> onOk;
    Action onCancel;
    bool isVisible;
    Vector3 windowPosition;

    public bool IsVisible { get { return isVisible; } }

    void Awake()
    {
        // As with the loading screen, only the first instance survives scene loads.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            BtnOk.onClick.AddListener(OnOk);
            BtnCancel.onClick.AddListener(OnCancel);
            windowPosition = Window.transform.localPosition;
            Window.SetActive(false);
        }
        else
            Destroy(gameObject);
    }

    public void ShowInformationDialog(string text, Action<string> onClose = null)
    {
        Show(text, null, null, false, false, onClose, null);
    }

    public void ShowConfirmationDialog(string text, Action<string> onConfirm, Action onCancel = null)
    {
        Show(text, null, null, false, true, onConfirm, onCancel);
    }

    /// <summary>
    /// OK passes the entered text; Cancel calls back with nothing.
    /// </summary>
    public void ShowInputDialog(string header, string placeholder, string initialText, Action<string> onConfirm, Action onCancel)
    {
        Show(header, placeholder, initialText, true, true, onConfirm, onCancel);
        InputField.interactable = true;
    }

    /// <summary>
    /// The text is shown in a field that cannot be edited, and OK passes it back.
    /// </summary>
    public void ShowReadOnlyDialog(string header, string text, Action<string> onConfirm)
    {
        Show(header, null, text, true, true, onConfirm, null);
        InputField.interactable = false;
    }

    void Show(string header, string placeholder, string inputText, bool withInput, bool withCancel, Action<string> ok, Action cancel)
    {
        onOk = ok;
        onCancel = cancel;

        HeaderText.SetText(header ?? "");
        InputField.text = inputText ?? "";
        InputField.gameObject.SetActive(withInput);
        InputPlaceholder.SetText(placeholder ?? "");
        AvatarImage.sprite = OneTimeAvatar;
        AvatarImage.gameObject.SetActive(OneTimeAvatar != null);
        OneTimeAvatar = null;
        BtnCancel.gameObject.SetActive(withCancel);

        Window.SetActive(true);
        var wasVisible = isVisible;
        isVisible = true;

        if (withInput && InputField.interactable)
            InputField.Select();
        else
            BtnOk.Select();

        if (!wasVisible)
            Msg.Trigger("msg.on_dialog_visible");
    }

    /// <summary>
    /// Closes the dialog without calling back.
    /// </summary>
    public void HideDialog()
    {
        onOk = null;
        onCancel = null;
        if (!isVisible)
            return;
        isVisible = false;
        LeanTween.cancel(Window);
        Window.transform.localPosition = windowPosition;
        Window.SetActive(false);
        Msg.Trigger("msg.on_dialog_hidden");
    }

    /// <summary>
    /// Shakes the window sideways to draw attention, on unscaled time so it works while paused.
    /// </summary>
    public void Shake()
    {
        if (!isVisible)
            return;
        LeanTween.cancel(Window);
        Window.transform.localPosition = windowPosition;
        LeanTween.moveLocal(Window, windowPosition + Vector3.right * 20f, 0.5f).setEase(LeanTweenType.easeShake).setIgnoreTimeScale(true);
    }

    /// <summary>
    /// The dialog is closed before the callback runs, so a callback can open the next dialog.
    /// </summary>
    void OnOk()
    {
        var callback = onOk;
        var text = InputField.text;
        MenuSounds.PlayUIOk();
        HideDialog();
        if (callback != null)
            callback(text);
    }

    void OnCancel()
    {
        var callback = onCancel;
        MenuSounds.PlayUICancel();
        HideDialog();
        if (callback != null)
            callback();
    }
}
