/*
 * Shows the track length from ON_TRACK_LENGTH messages in metres below 1000 and in kilometres
 * above, e.g. 1250 as 1.25km through TMP's two-decimal format.
 */
using TMPro;
using UnityEngine;

public class TrackLengthView : MonoBehaviour
{
	private TMP_Text text;

	void Start()
	{
		this.text = GetComponentInChildren<TMP_Text>();
	}

	private void OnLength(int length)
	{
		if (length < 1000)
		{
			this.text.SetText("{0}m", length);
		}
		else
		{
			this.text.SetText("{0:2}km", (float)length / 1000);
		}
	}

	private void OnEnable()
	{
		Msg.Subscribe(Msg.ON_TRACK_LENGTH, OnLength);
	}

	private void OnDisable()
	{
		Msg.Unsubscribe(Msg.ON_TRACK_LENGTH, OnLength);
	}
}
