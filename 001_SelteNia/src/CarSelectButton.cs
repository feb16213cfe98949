/*
 * Fills a car choice button with the car's preview sprite and model name and keeps the car. On
 * click it hands that car to the car editor, as the base of a new car or as a custom car to open,
 * chosen by the Action string.
 */
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CarSelectButton : MonoBehaviour
{
	public Image CarImage;
	public TMP_Text TitleText;
	public Button Btn;
    public string Action;

	private CarSO so;

	public void Load(CarSO car)
	{
		so = car;
		CarImage.sprite = CachedResources.GetCarPartSprite(car.GraphicsType, "Preview");
		TitleText.SetText(car.Model);
		Btn.onClick.AddListener(OnClicked);
		name = $"CarSelectButton_{car.Model}";
	}

	void OnClicked()
	{
		// Any Action other than "New" or "Open" makes the click do nothing.
		switch (Action)
		{
			case "New":
                CarEditor.Instance.NewCarBasedOn(so);
                break;
			case "Open":
                CarEditor.Instance.OpenCustomCar(so);
                break;
		}
	}
}
