/*
 * Fills a menu panel with car selection buttons when either of two bus messages arrives. One
 * message lists factory cars followed by custom cars; the other lists only custom cars. Each
 * rebuild first destroys the old buttons, then creates one prefab button per car and gives it an
 * action string that the button reads. The handlers are registered only while the component is
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using System.Collections;

public class BaseCarPanel : MonoBehaviour
{
	public TMP_Text PanelTitleText;
	public CarSelectButton CarSelectButtonPrefab;
	public Transform CarButtonContainer;

	void Clear()
	{
		foreach (var button in CarButtonContainer.GetComponentsInChildren<CarSelectButton>())
			Destroy(button.gameObject);
	}

	void OnBaseCar()
	{
		Clear();
		PanelTitleText.SetText("SELECT BASE CAR");

		foreach (var car in CarEditor.Instance.FactoryCars.OrderBy(c => c.SpeedIndex))
		{
			var button = Instantiate(CarSelectButtonPrefab);
			button.Action = "New";
			button.transform.SetParent(CarButtonContainer);
			// SetParent keeps the world transform, which can leave an odd local scale under a
			// scaled parent, so the scale is reset to one.
			button.transform.localScale = Vector3.one;
			button.Load(car);
		}

		AppendCustomCars("New");
	}

	void OnOpenCar()
	{
		Clear();

		if(GameResources.Instance.AllCustomCars().Count == 0) {
			StartCoroutine(GoBackWithWarning());
		}
		else {
			PanelTitleText.SetText("SELECT CAR");
			AppendCustomCars("Open");
		}

	}

	IEnumerator GoBackWithWarning()
	{
		yield return null; // wait until all components have been initialized.
		Msg.Trigger("msg.on_menu_back");
		// A second frame passes between the back message and the dialog, so the listeners of the
		// back message run before the dialog opens.
		yield return null;
		DialogInput.Instance.ShowInformationDialog("You don't have any cars yet! Create a new car and save it first.");
		DialogInput.Instance.Shake();
	}

	void AppendCustomCars(string action)
	{
		foreach (var custom in GameResources.Instance.AllCustomCars())
		{
			var button = Instantiate(CarSelectButtonPrefab);
			button.Action = action;
			button.transform.SetParent(CarButtonContainer);
			button.transform.localScale = Vector3.one;
			button.Load(custom);
		}
	}

	void OnEnable()
	{
		Msg.Subscribe("msg.on_ed_car_select_base_menu", OnBaseCar);
		Msg.Subscribe("msg.on_ed_car_open_menu", OnOpenCar);
	}

	void OnDisable()
	{
		Msg.Unsubscribe("msg.on_ed_car_select_base_menu", OnBaseCar);
		Msg.Unsubscribe("msg.on_ed_car_open_menu", OnOpenCar);
	}
}
