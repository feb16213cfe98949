/*
 * Shows timed HUD messages for one car. Two handlers listen on the same message name, one with a
 * value and one without, and both ignore other cars. After waiting 0.2 s of scaled time, they fill
 * either the label-plus-value layout or the single-message layout and clear the other. Update
 * counts the display time down and hides the panel when it runs out. A sound plays only when a
 * message appears on a hidden panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using SelteNia;

public class RedMessage : MonoBehaviour
{
    const float TimeToShow = 3f;
    public TMP_Text LabelText;
    public TMP_Text ValueText;
    public TMP_Text SingleMessageText;
    public Image ValueBG;
    public Car Car;
    public CanvasGroup cg;

    bool isShowing;
    float timeToShow;
    /// <summary>
    /// These hold the last texts written, so unchanged text is not set again. They start as null,
    /// so the first message clears the other layout.
    /// </summary>
    string lastMsg = null;
    string lastLabel = null;
    string lastValue = null;

    void Start()
    {
        cg.alpha = 0f;
    }

    void Update()
    {
        if (!isShowing)
            return;
        if (timeToShow >= 0f)
        {
            // Counts unscaled time multiplied by TimeScale, so the 3 s display lasts 6 real
            // seconds at TimeScale 0.5.
            timeToShow -= Time.unscaledDeltaTime * ConfigurationState.TimeScale;
        }
        else
        {
            cg.alpha = 0f;
            isShowing = false;
        }
    }

    System.Collections.IEnumerator OnRedMessageWithValueDelayed(GameObject carGO, string label, string value)
    {
        if (Car == null || carGO != Car.gameObject)
        {
            yield break;
        }
        yield return new WaitForSeconds(0.2f);
        if (string.IsNullOrWhiteSpace(value))
        {
            // An empty value ends the current message: with timeToShow at 0, Update subtracts once
            // more and then hides.
            timeToShow = 0f;
            yield break;
        }
        // Alpha below 0.5 counts as hidden, so repeated messages while the panel is shown stay
        // silent.
        bool wasHidden = cg.alpha < 0.5f;
        isShowing = true;
        timeToShow = TimeToShow;
        ValueBG.enabled = true;
        if (lastMsg != "")
        {
            SingleMessageText.SetText("");
            lastMsg = "";
        }
        if (lastLabel != label)
        {
            lastLabel = label;
            LabelText.SetText(label);
        }
        if (lastValue != value)
        {
            lastValue = value;
            ValueText.SetText(value);
        }
        cg.alpha = 1f;
        if (wasHidden)
            PlaySound();
    }

    System.Collections.IEnumerator OnRedMessageDelayed(GameObject carGO, string label)
    {
        if (Car == null || carGO != Car.gameObject)
        {
            yield break;
        }
        yield return new WaitForSeconds(0.2f);
        if (string.IsNullOrWhiteSpace(label))
        {
            timeToShow = 0f;
            yield break;
        }
        bool wasHidden = cg.alpha < 0.5f;
        isShowing = true;
        timeToShow = TimeToShow;
        ValueBG.enabled = false;
        if (lastValue != "")
        {
            lastValue = "";
            ValueText.SetText("");
        }
        if (lastLabel != "")
        {
            LabelText.SetText("");
            lastLabel = "";
        }
        if (label != lastMsg)
        {
            SingleMessageText.SetText(label);
            lastMsg = label;
        }
        cg.alpha = 1f;
        if (wasHidden)
            PlaySound();
    }

    void OnRedMessage(GameObject carGO, string label)
    {
        StartCoroutine(OnRedMessageDelayed(carGO, label));
    }

    void OnRedMessageWithValue(GameObject carGO, string label, string value)
    {
        StartCoroutine(OnRedMessageWithValueDelayed(carGO, label, value));
    }

    void PlaySound()
    {
        AudioResources.PlayHudMessage(true);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_car_red_message", new UnityAction<GameObject, string, string>(OnRedMessageWithValue));
        Msg.Subscribe("msg.on_car_red_message", new UnityAction<GameObject, string>(OnRedMessage));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_car_red_message", new UnityAction<GameObject, string, string>(OnRedMessageWithValue));
        Msg.Unsubscribe("msg.on_car_red_message", new UnityAction<GameObject, string>(OnRedMessage));
    }
}
