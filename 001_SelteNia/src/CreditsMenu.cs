/*
 * Plays the end-game credits. Once the loading screen is hidden, the scroll moves from above the
 * top (1.15) down past the bottom (-0.15), then returns to the Main Menu. The skip button appears
 * 10 s after the loading screen hides.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class CreditsMenu : BaseMenu
{   
    [SerializeField] UnityEngine.UI.ScrollRect scroll;
    [SerializeField] UnityEngine.UI.Button skipButton;
    [SerializeField] TMP_Text creditsText;

	void Start()
	{
		skipButton.onClick.AddListener(this.OnSkipDialog);
	}

	protected override void OnSwitchedIn()
	{
        Msg.Trigger("msg.on_discord_activity", "Main Menu", "End Game Credits");
		skipButton.gameObject.SetActive(false);
		StartCoroutine(ScrollCredits());
		StartCoroutine(EnableSkipButton());
	}

	void OnSkipDialog ()
	{
		// Both coroutines are stopped so `ScrollCredits` cannot trigger a second menu switch after
		// skipping.
		StopAllCoroutines();
		SwitchToMenu("Main Menu");
	}

	IEnumerator EnableSkipButton()
	{
		while (LoadingScreen.Instance.IsVisible)
			yield return null;
		yield return new WaitForSeconds(10);
		skipButton.gameObject.SetActive(true);
		skipButton.interactable = true;
		GameInput.UINavigationCrutch.SelectObject(skipButton);
	}

	IEnumerator ScrollCredits()
	{
        scroll.verticalNormalizedPosition = 1.15f;
        while (LoadingScreen.Instance.IsVisible)
			yield return null;

		while (scroll.verticalNormalizedPosition > -0.15f)
		{
            // The scroll moves 0.01 of normalized height per second of scaled time, so the 1.3
            // range takes about 130 s at normal time scale.
            scroll.verticalNormalizedPosition -= 0.01f * Time.deltaTime;
			yield return null;
		}

		SwitchToMenu("Main Menu");
	}

    void OnEnable()
    {
        SubscribeMenuEvents();
    }

    void OnDisable()
    {
        StopAllCoroutines();
        CancelInvoke();
        UnsubscribeMenuEvents();
    }
}
