/*
 * Lets player 0's horizontal axis move whichever registered slider is currently selected. Sliders
 * register through a static instance that exists only while this component is enabled.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs early so that instance is set before other components' OnEnable register their sliders;
/// registrations made while instance is null are dropped.
/// </summary>
[DefaultExecutionOrder(-100)]
public class ControllerSliderRegistry : MonoBehaviour
{
    private const float SlideSpeed = 0.5f;
    private static ControllerSliderRegistry instance;

    private readonly List<Slider> sliders = new List<Slider>();
    private Player player;

    public static void Register(Slider slider)
    {
        instance?.sliders.Add(slider);
    }

    public static void Unregister(Slider slider)
    {
        instance?.sliders.Remove(slider);
    }

    public static void BindPlayer()
    {
        if (instance != null)
            instance.player = ReInput.players.GetPlayer(0);
    }

    private void Start()
    {
        BindPlayer();
    }

    private void Update()
    {
        if (player == null)
            return;

        var horizontal = player.GetAxis(8);

        if (Mathf.Abs(horizontal) < 0.01f)
            return;

        var currentlySelected = GameInput.UINavigationCrutch.CurrentlySelected;

        if (currentlySelected == null)
            return;

        for (var i = 0; i < sliders.Count; i++)
        {
            var slider = sliders[i];

            if (currentlySelected == slider.gameObject)
            {
                // At full deflection the value moves 0.5 per second, so going from 0 to 1 takes
                // two seconds. Clamp01 assumes the slider runs from 0 to 1.
                var val = slider.value + horizontal * Time.deltaTime * SlideSpeed;
                val = Mathf.Clamp01(val);

                // Skipping equal values avoids firing onValueChanged while the slider is pinned at
                // either end.
                if (val != slider.value)
                    slider.value = val;
            }
        }
    }

    private void OnEnable()
    {
        instance = this;
    }

    private void OnDisable()
    {
        sliders.Clear();
        instance = null;
    }
}
