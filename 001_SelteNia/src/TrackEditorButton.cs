/*
 * On a UI button click, triggers Message with Value, unless a track is generating or loading.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrackEditorButton : MonoBehaviour {
    
	public string Message;
	public TMP_Text Text;
	public string Value;

	void Start () {
		GetComponent<Button>().onClick.AddListener(OnPointerClick);
	}
    
	public void OnPointerClick() {
		if (GenerateTrack.IsGeneratingOrLoading)
			return;
		Msg.Trigger(Message, Value);
	}
}
