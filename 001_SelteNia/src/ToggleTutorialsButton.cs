/*
 * Flips the saved tutorials setting on click and keeps the child label reading ON or OFF. The
 * click only saves and broadcasts a message, and the label is refreshed by handlers subscribed to
 * that message while the object is enabled, plus once in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class ToggleTutorialsButton : MonoBehaviour
{
	TMP_Text text;

	void Start()
	{
		text = GetComponentInChildren<TMP_Text>();
		
		var button = this.GetComponent<Button>();
		button.onClick.AddListener( ToggleTutorials );
		SetText();
	}

	void ToggleTutorials()
	{
		// Alternates between the two values: 0 becomes 1 and 1 becomes 0.
		ConfigurationState.ShowTutorials = (ConfigurationState.ShowTutorials + 1)%2;
		ConfigurationState.SaveState();
		
		Msg.Trigger( "msg.on_tutorials_toggled" );
	}

	void SetText()
	{
		text.SetText( $"TUTORIALS: {(ConfigurationState.ShowTutorials == 1 ? "ON" : "OFF")}");
	}

	void TutorialsToggled(int newValue)
	{
		SetText();
	}
	private void OnEnable()
	{
		Msg.Subscribe("msg.on_tutorials_toggled", new UnityAction(SetText));
		Msg.Subscribe("msg.on_tutorials_toggled", new UnityAction<int>(TutorialsToggled));

	}

	private void OnDisable()
	{
		Msg.Unsubscribe("msg.on_tutorials_toggled", new UnityAction(SetText));
		Msg.Unsubscribe("msg.on_tutorials_toggled", new UnityAction<int>(TutorialsToggled));
	}
}
