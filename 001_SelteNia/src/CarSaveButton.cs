/*
 * Keeps a save button label in step with the edited car: on touched or saved messages it shows
 * SaveText, with an asterisk added while CarEditor.Instance.CurrentCar has unsaved changes.
 */
using TMPro;
using UnityEngine;

public class CarSaveButton : MonoBehaviour
{
    public string SaveText = "Save Car";

    TMP_Text ButtonText;
    void Awake()
    {
        // The label is looked up once; the first TMP_Text found on this object or its children is
        // used.
        ButtonText = GetComponentInChildren<TMP_Text>();
    }

    void OnCarTouched()
    {
        if (CarEditor.Instance.CurrentCar.IsSaved)
        {
            ButtonText.SetText(SaveText);
        } else
        {
            ButtonText.SetText(SaveText + "*");
        }
      
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_ed_car_touched", OnCarTouched);
        Msg.Subscribe("msg.on_ed_car_saved", OnCarTouched);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_ed_car_touched", OnCarTouched);
        Msg.Unsubscribe("msg.on_ed_car_saved", OnCarTouched);
    }
}
