/*
 * Drives a UI panel whose three buttons each hide it when clicked, and whose cancel label can show
 * a random phrase.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DemoInfoPanel : MonoBehaviour {
	public RectTransform Rekt;

	public TMP_Text PanelText;

	public Button WebsiteButton;
	public Button SteamButton;
	public Button CancelButton;

	private readonly string[] cancelTexts = new[] { "GO AWAY", "SHOO", "BYE", "NO!", "NOT NOW", "BOO" };
	private readonly string[] cancelGoodTexts = new[] { "THANK YOU", "OK", "THANKS", "GOT IT", "GOOD", "SURE" };

	/// <summary>
	/// A true good picks from the friendly list, otherwise the dismissive one; the text goes to the
	/// first TMP_Text under the cancel button.
	/// </summary>
	public void RandomizeCancelText(bool good) {
		CancelButton.GetComponentInChildren<TMP_Text>().SetText(Arrays.RandomFrom(good ? cancelGoodTexts : cancelTexts));
	}

	void Awake() {
		Destroy(gameObject);
	}

	void Start() {
		WebsiteButton.onClick.AddListener(ClosePanel);
		SteamButton.onClick.AddListener(ClosePanel);
		CancelButton.onClick.AddListener(ClosePanel);
	}

	/// <summary>
	/// Deactivates instead of destroying, so the panel object stays in the scene.
	/// </summary>
	void ClosePanel() {
		gameObject.SetActive(false);
	}
}
