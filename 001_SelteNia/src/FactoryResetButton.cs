using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// After a confirmation, deletes the settings and the saves and quits. IsDeletePending stays set
/// until the game exits, so the save calls on the way out do not write the data back.
/// </summary>
public class FactoryResetButton : MonoBehaviour
{
    public static bool IsDeletePending;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Confirm);
    }

    void Confirm()
    {
        DialogInput.Instance.ShowConfirmationDialog("Are you sure you want to delete all settings and saved progress? The game will exit.", _ => DoReset(), null);
    }

    void DoReset()
    {
        IsDeletePending = true;
        ConfigurationState.ResetToDefaults();
        PlayerPrefs.Save();
        FileUtils.ClearDirectory(CachedResources.CustomDataDir + "Saves");
        Application.Quit();
    }
}
