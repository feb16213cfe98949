/*
 * Wires its button to a confirmation dialog; only on confirm does it switch tutorials on, save
 * that setting, broadcast the toggle, then reset tutorial progress and broadcast the reset.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ResetTutorialsButton : MonoBehaviour
{
	private void Awake()
	{
		var button = this.GetComponent<Button>();
		button.onClick.AddListener( ResetTutorials );
	}

	void ResetTutorials()
	{
		DialogInput.Instance.ShowConfirmationDialog(
			"Are you sure you want to mark all tutorials as unseen?",
			OnConfirmReset, null);
	}

	void OnConfirmReset( string result)
	{
		ConfigurationState.ShowTutorials = 1;
		ConfigurationState.SaveState();
		Msg.Trigger( "msg.on_tutorials_toggled" );
		
		Progression.ResetTutorials();
		Msg.Trigger("msg.on_tutorials_reset");
	}
}
