using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The start countdown shown over the race: counts whole seconds down on scaled time, then hides
/// and calls back. A cancelled countdown never calls back.
/// </summary>
public class RaceCountdownTimer : MonoBehaviour
{
    public static RaceCountdownTimer Instance;

    public TMP_Text CountdownText;

    Coroutine countdown;

    void Awake()
    {
        Instance = this;
        ShowText(null);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Starts counting from seconds; a countdown already running is replaced.
    /// </summary>
    public void StartCountdown(int seconds, Action onDone)
    {
        CancelCountdown();
        countdown = StartCoroutine(DoCountdown(seconds, onDone));
    }

    public void CancelCountdown()
    {
        if (countdown != null)
        {
            StopCoroutine(countdown);
            countdown = null;
        }
        ShowText(null);
    }

    IEnumerator DoCountdown(int seconds, Action onDone)
    {
        for (int s = seconds; s > 0; s--)
        {
            ShowText(s.ToString());
            yield return new WaitForSeconds(1f);
        }
        countdown = null;
        ShowText(null);
        onDone();
    }

    void ShowText(string text)
    {
        CountdownText.gameObject.SetActive(text != null);
        if (text != null)
        {
            CountdownText.SetText(text);
        }
    }
}
