/*
 * Places four light transforms using the offsets in the CarSO and switches the headlights and the
 * brake-light alpha. OnDayTime runs with 0 in Start and afterwards on each day-time message while
 * enabled. Any positive value means night, except that 1 gives an AI car night only 30% of the
 * time. Brake writes the rear colors only when the brake state changes. After ForceOn, day-time
 * messages no longer change anything.
 */
using System;
using UnityEngine;

namespace SelteNia
{
	public class CarLights : MonoBehaviour
	{
		public Transform LightFL;
		public Transform LightFR;
		public Transform LightRL;
		public Transform LightRR;
		public SpriteRenderer LightFLSprite;
		public SpriteRenderer LightFRSprite;
		public SpriteRenderer LightRLSprite;
		public SpriteRenderer LightRRSprite;
		internal Car Car;
		private float InitialFrontIntensity = 0.33f;
		private float InitialRearIntensity = 0.3f;
		private float rearIntensity = 0f;
		private float rearIntensityPressed;
		private bool isForcedOn = false;
		private static Vector3 FOFFSET = new Vector3(0f, 0f, -0.15f);
		private static Vector3 ROFFSET = new Vector3(0f, 0f, -0.15f);
		/// <summary>
		/// Because this starts true, the first Brake(false) writes the neutral rear color.
		/// </summary>
		private bool brakeWasOn = true;
		private bool isBrakeLightsEnabled;

		internal void Load(CarSO so)
		{
			LightFR.transform.localPosition = FOFFSET + (Vector3)so.LightFR;
			LightFL.transform.localPosition = FOFFSET + (Vector3)so.LightFL;
			LightRR.transform.localPosition = ROFFSET + (Vector3)so.LightRR;
			LightRL.transform.localPosition = ROFFSET + (Vector3)so.LightRL;
		}

		private void Start()
		{
			this.OnDayTime(0);
			this.isBrakeLightsEnabled = ConfigurationState.ShowBrakeLights == 1;
			if (!this.isBrakeLightsEnabled)
			{
				this.LightRL.gameObject.SetActive(false);
				this.LightRR.gameObject.SetActive(false);
			}
		}

		internal void Brake(bool on)
		{
			if (!this.isBrakeLightsEnabled)
			{
				return;
			}
			if (on && !brakeWasOn)
			{
				brakeWasOn = true;
				Color pressedColor = new Color(1f, 1f, 1f, this.rearIntensityPressed);
				LightRLSprite.color = pressedColor;
				LightRRSprite.color = pressedColor;
			}
			else if (!on && brakeWasOn)
			{
				brakeWasOn = false;
				Color neutralColor = new Color(1f, 1f, 1f, this.rearIntensity);
				LightRLSprite.color = neutralColor;
				LightRRSprite.color = neutralColor;
			}
		}

		private void OnDayTime(int dt)
		{
			if (isForcedOn)
			{
				return;
			}
			bool isNight = false;
			if (dt > 0)
			{
				if (dt == 1 && Car.IsAI)
				{
					if (UnityEngine.Random.value < 0.3f)
					{
						isNight = true;
					}
				}
				else
				{
					isNight = true;
				}
			}

			if (isNight)
			{
				// Above 15 FPS the front alpha is set to 0 in the field itself, so it stays 0 for
				// every later night.
				if (GameRuntime.GetInt(Const.FPS) > 15)
				{
					InitialFrontIntensity = 0f;
				}
				this.rearIntensity = InitialRearIntensity;
				this.rearIntensityPressed = InitialRearIntensity + 1f;
				this.LightFRSprite.color = this.LightFLSprite.color = new Color(1f, 1f, 1f, this.InitialFrontIntensity);
			}
			else
			{
				this.rearIntensity = 0;
				this.rearIntensityPressed = this.InitialRearIntensity;
			}

			this.LightFRSprite.gameObject.SetActive(isNight);
			this.LightFLSprite.gameObject.SetActive(isNight);
		}

		public void ForceOn()
		{
			this.isForcedOn = true;
			this.LightFRSprite.enabled = this.LightFLSprite.enabled = true;
			this.LightFRSprite.gameObject.SetActive(true);
			this.LightFLSprite.gameObject.SetActive(true);
			this.rearIntensity = InitialRearIntensity;
			this.rearIntensityPressed = rearIntensity + 1f;
			if (isBrakeLightsEnabled)
			{
				LightRLSprite.color = new Color(1f, 1f, 1f, this.rearIntensity);
				LightRRSprite.color = new Color(1f, 1f, 1f, this.rearIntensity);
			}
		}

		private void OnEnable()
		{
			Msg.Subscribe<int>("msg.on_day_time_changed", OnDayTime);
		}

		private void OnDisable()
		{
			Msg.Unsubscribe<int>("msg.on_day_time_changed", OnDayTime);
		}
	}
}
