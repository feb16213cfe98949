/*
 * Drives how one car is drawn. Load picks the sprites, paint materials and colors from a CarSO and
 * its paint job. Update then runs every third frame while the overlay is visible. It swaps the
 * interior sprite to match SteeringDirection and feeds BloodAmount, DirtAmount and DamagePercent
 * into the blend values of the overlay and window materials. Other classes write those fields;
 * CarHealth sets DamagePercent. AnimateJump and the ghost blinking change the scale, sorting order
 * and alpha of the same renderers for a while and put them back afterwards. Load must run before
 * Update, because Update uses the materials and the interior sprites that Load sets up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelteNia
{
	public sealed class CarGraphics : MonoBehaviour
	{
		public Color ColorA => PaintJob.MainColor;

		/// <summary>
		/// This is the color of detail layer 0. Load only applies it to the material when that
		/// layer has a texture name, so it can differ from what is drawn.
		/// </summary>
		public Color ColorB => PaintJob.Color[0];
		
		/// <summary>
		/// Each part keeps its RGB, and its alpha is replaced outright rather than scaled. So
		/// SetAlpha(1) also sets the windows (B) to full alpha, not the 100/255 that Load gave
		/// them. A and B are skipped while they have no sprite, and the shadow takes the value as a
		/// multiplier instead.
		/// </summary>
		internal void SetAlpha(float alpha)
		{
			Base.color = AdjustAlpha(Base.color, alpha);
			TireFR.color = AdjustAlpha(TireFR.color, alpha);
			TireFL.color = AdjustAlpha(TireFL.color, alpha);
			TireRR.color = AdjustAlpha(TireRR.color, alpha);
			TireRL.color = AdjustAlpha(TireRL.color, alpha);
			Overlay.color = AdjustAlpha(Overlay.color, alpha);
			if (A.sprite != null)
			{
				A.color = AdjustAlpha(A.color, alpha);
			}
 
			if (B.sprite != null)
			{
				B.color = AdjustAlpha(B.color, alpha);
			}
 
			Interior.color = AdjustAlpha(Interior.color, alpha);
			racerNameText.color = AdjustAlpha(racerNameText.color, alpha);
			CarShadow.AlphaMultiplier = alpha;
		}

		private Color AdjustAlpha(Color c, float alpha)
		{
			return new Color(c.r, c.g, c.b, alpha);
		}

		/// <summary>
		/// The peak jump height is the speed in km/h times this factor; for example, 100 km/h ×
		/// 0.02 gives a height offset of 2.
		/// </summary>
		public float CarSpeedJumpHeightFactor = 0.020f;
		/// <summary>
		/// This counter is shared by all cars. Each jump that overlaps others lifts its sorting
		/// order 10 higher, so a car that takes off later is drawn above the cars already in the
		/// air.
		/// </summary>
		private static int carsInAir = 0;
		private bool isJumping = false;
		/// <summary>
		/// A call made while a jump is running is ignored. The car grows to pumpScale in half the
		/// duration and shrinks back in the other half. pumpScale = initScale × (1 + duration ×
		/// 0.5), so a 1-second jump peaks at 1.5× scale.
		/// </summary>
		internal void AnimateJump(float duration)
		{
			if (isJumping)
			{
				return;
			}
			isJumping = true;
			carsInAir += 1;
			Vector3 initScale = transform.localScale;
			Vector3 pumpScale = initScale * (1f + duration * 0.5f);
			int origLayerBase = Base.sortingOrder;
			int origLayerInterior = Interior.sortingOrder;
			int origLayerA = A.sortingOrder;
			int origLayerB = B.sortingOrder;
			int origLayerOverlay = Overlay.sortingOrder;
			// All four tires are restored to TireFR's order, so any per-tire difference in sorting
			// order is lost after a jump.
			int origLayerTires = TireFR.sortingOrder;
			// For example, when this is the second car in the air, layerUp = 20.
			int layerUp = 10 * carsInAir;
			float origShadowHeight = CarShadow.Height;
			Base.sortingOrder = origLayerBase + layerUp;
			Interior.sortingOrder = origLayerInterior + layerUp;
			A.sortingOrder = origLayerA + layerUp;
			B.sortingOrder = origLayerB + layerUp;
			Overlay.sortingOrder = origLayerOverlay + layerUp;
			TireFL.sortingOrder = origLayerTires + layerUp;
			TireFR.sortingOrder = origLayerTires + layerUp;
			TireRR.sortingOrder = origLayerTires + layerUp;
			TireRL.sortingOrder = origLayerTires + layerUp;
			// The curve maps the current x scale onto a height: 0 at scale 1, and speed × factor
			// at pumpScale.x. It eases in and out between them and is used on both the way up and
			// the way down.
			AnimationCurve jumpCurve = AnimationCurve.EaseInOut(1f, 0f, pumpScale.x, CarPhysics.SpeedKMH * CarSpeedJumpHeightFactor);
			Weapon.SetGraphicsScale(Weapon.transform.localScale.x, layerUp);
			transform.localPosition = new Vector3(0f, 0f, -1f);
			LeanTween.scale(gameObject, pumpScale, duration * 0.5f).setEaseOutQuad().setOnUpdate((Vector3 sc) =>
			{
				CarShadow.SetHeight(origShadowHeight + jumpCurve.Evaluate(sc.x));
				// The shadow gets the inverse of the current scale; for example, scale 1.5 gives
				// 0.667.
				CarShadow.SetHeightScale(1f / sc.x);
				Weapon.SetGraphicsScale(sc.x, layerUp);
			}).setOnComplete(() =>
			{
				LeanTween.scale(gameObject, initScale, duration * 0.5f).setEaseInQuad().setOnUpdate((Vector3 sc) =>
				{
					CarShadow.SetHeight(origShadowHeight + jumpCurve.Evaluate(sc.x));
					Weapon.SetGraphicsScale(sc.x, layerUp);
					CarShadow.SetHeightScale(1f / sc.x);
				}).setOnComplete(() =>
				{
					// When the second tween completes, it puts back the shadow, the sorting
					// orders, the position and the weapon scale. It then releases this car's slot
					// in carsInAir and allows the next jump.
					CarShadow.SetHeight(origShadowHeight);
					CarShadow.ResetScale();
					Base.sortingOrder = origLayerBase;
					Interior.sortingOrder = origLayerInterior;
					A.sortingOrder = origLayerA;
					B.sortingOrder = origLayerB;
					Overlay.sortingOrder = origLayerOverlay;
					TireFL.sortingOrder = origLayerTires;
					TireFR.sortingOrder = origLayerTires;
					TireRR.sortingOrder = origLayerTires;
					TireRL.sortingOrder = origLayerTires;
					transform.localPosition = new Vector3(0f,0f,0f);
					Weapon.RestoreGraphicsScale();
					carsInAir--;
					this.isJumping = false;
				});
			});
		}

		public UnityEngine.GameObject DeadSprite;
		private bool isPlayer;

		[SerializeField]
		private TMP_Text racerNameText;
		internal CarPaintJob PaintJob;
		internal CarWheels CarWheels;
		internal bool IsGhost;
		internal CarPhysics CarPhysics;
		internal float SteeringDirection;
		/// <summary>
		/// Index 0 is the forward sprite, 1 is left and 2 is right, matching the order in which
		/// Load fills them and SetSteeringView picks them.
		/// </summary>
		private UnityEngine.Sprite[] CarInteriorSprites = new Sprite[3];
		internal float DamagePercent;
		internal float BloodAmount;
		internal float DirtAmount;
		private float lastDirtAmt = -1f;
		/// <summary>
		/// A value of -1 means no sprite has been chosen yet. The cached index lets SetSteeringView
		/// assign a sprite only when the index changes.
		/// </summary>
		private int prevSteeringSprite = -1;
		/// <summary>
		/// Because this starts at 0, the damage blend is not written until DamagePercent differs
		/// from 0.
		/// </summary>
		private float LastDamagePercent = 0f;
		public WithShadow CarShadow;
		public SpriteRenderer Base;
		public SpriteRenderer Interior; // Steering Wheel and Driver
		public SpriteRenderer A; // Body
		public SpriteRenderer Overlay;
		public SpriteRenderer B; // Windows
		public SpriteRenderer TireFL;
		public SpriteRenderer TireFR;
		public SpriteRenderer TireRL;
		public SpriteRenderer TireRR;
		public CarWeapon Weapon;
		public bool IsRendered;
		public SpriteRenderer MinimapMarker;
		public Transform MinimapArrow;

		/// <summary>
		/// When this car has a minimap arrow, the source car must have one too. The arrow stays
		/// hidden for non-player cars.
		/// </summary>
		internal void CopyMinimapIconSizeFrom(Car sourceCar)
		{
			CarGraphics source = sourceCar.CarGraphics;
			MinimapMarker.transform.localScale = source.MinimapMarker.transform.localScale;
			if (MinimapArrow != null)
			{
				MinimapArrow.transform.localScale = source.MinimapArrow.transform.localScale;
				if (!isPlayer)
				{
					MinimapArrow.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// When the CarSO has no paint job, or only a blank one, a random one is used. The sprite
		/// for A is assigned near the end, after its material and detail settings.
		/// </summary>
		internal void Load(CarSO so, bool isPlayer)
		{
			if (DeadSprite != null)
			{
				DeadSprite.SetActive(false);
			}
			this.isPlayer = isPlayer;
			MinimapMarker.transform.localScale = Vector3.one;
			if (MinimapArrow != null)
			{
				MinimapArrow.transform.localScale = Vector3.one;
				if (!isPlayer)
				{
					MinimapArrow.gameObject.SetActive(false);
				}
			}
			this.PaintJob = so.PaintJob;
			if (PaintJob == null || PaintJob.IsBlank)
			{
				PaintJob = CarPaintJob.Random();
			}
			GraphicsResources res = GraphicsResources.Instance;
			res.SetCarSprite(Base, so.GraphicsType, "Base", so.SpritePixelsPerUnit);
			res.SetCarSprite(TireFR, so.GraphicsType, "WheelF", so.SpritePixelsPerUnit);
			res.SetCarSprite(TireFL, so.GraphicsType, "WheelF", so.SpritePixelsPerUnit);
			res.SetCarSprite(TireRR, so.GraphicsType, "WheelR", so.SpritePixelsPerUnit);
			res.SetCarSprite(TireRL, so.GraphicsType, "WheelR", so.SpritePixelsPerUnit);
			res.SetCarSprite(CarShadow.CreateShadowSR(), so.GraphicsType, "Preview", so.SpritePixelsPerUnit);
			Base.transform.localScale = Vector3.one;
			A.transform.localScale = Vector3.one;
			B.transform.localScale = Vector3.one;
			res.SetCarSprite(this.CarInteriorSprites, 0, so.GraphicsType, "Interior_Forward", so.SpritePixelsPerUnit);
			res.SetCarSprite(this.CarInteriorSprites, 1, so.GraphicsType, "Interior_Left", so.SpritePixelsPerUnit);
			res.SetCarSprite(this.CarInteriorSprites, 2, so.GraphicsType, "Interior_Right", so.SpritePixelsPerUnit);
			res.SetCarSprite(Overlay, so.GraphicsType, "PaintMask", so.SpritePixelsPerUnit);
			Overlay.material = GraphicsResources.CarOverlayMaterial();
			A.material = GraphicsResources.CarBodyMaterial();
			A.color = this.PaintJob.MainColor;
			// There are two detail layers, named "_Detail0" and "_Detail1". A layer with a blank
			// texture name gets blend 0, which hides it.
			for (int i = 0; i < 2; i++)
			{
				string _dt_ = "_Detail" + i;
				if (!string.IsNullOrWhiteSpace(this.PaintJob.Texture[i]))
				{
					A.material.SetTexture(_dt_ + "Tex", CachedResources.GetPaintJobTexture(PaintJob.Texture[i]));
					A.material.SetTextureOffset(_dt_ + "Tex", this.PaintJob.Offset[i]);
					A.material.SetColor(_dt_ + "Color", this.PaintJob.Color[i]);
					A.material.SetFloat(_dt_ + "Rot", this.PaintJob.Rotation[i]);
					A.material.SetFloat(_dt_ + "Blend", this.PaintJob.Blend[i]);
					A.material.SetFloat(_dt_ + "Scale", this.PaintJob.Scale[i]);
					// The texture is stretched along x as the rotation moves toward 90°. At 0°, t
					// = 0 and the scale is (1,1). At 30°, t = 0.5 and the scale is (2.5,1)×0.75 =
					// (1.875,0.75). At 90°, it is (4,1)×0.5 = (2,0.5).
					float t = Mathf.Abs(Mathf.Sin(Mathf.Deg2Rad * this.PaintJob.Rotation[i]));
					Vector2 texScale = new Vector2(1f + t * 3f, 1f) * Mathf.Lerp(1f, 0.5f, t);
					A.material.SetTextureScale(_dt_ + "Tex", texScale);
				}
				else
				{
					A.material.SetFloat(_dt_ + "Blend", 0);
				}
			}
			this.MinimapMarker.color = PaintJob.CarColor;
			A.material.SetTexture("_LineArtTex", CachedResources.GetCarPartTexture(so.GraphicsType, "Lines"));
			// The random offsets make the noise, damage and blood patterns differ from car to car.
			Overlay.material.SetTextureOffset("_NoiseTex", UnityEngine.Random.insideUnitCircle);
			Overlay.material.SetTextureOffset("_DamageTex", UnityEngine.Random.insideUnitCircle);
			Overlay.material.SetTextureOffset("_BloodTex", UnityEngine.Random.insideUnitCircle);
			res.SetCarSprite(A, so.GraphicsType, "PaintMask", so.SpritePixelsPerUnit);
			B.material = GraphicsResources.CarWindowMaterial();
			res.SetCarSprite(B, so.GraphicsType, "WindowMask", so.SpritePixelsPerUnit);
			B.color = new Color(1, 1, 1, 100f / 255f);
			Interior.transform.localPosition = so.InteriorOffset;
			Interior.sprite = this.CarInteriorSprites[0];
			// This keeps the cache in step with the forward sprite set on the line above.
			this.prevSteeringSprite = 0;
			CarShadow.Initialize();
		}

		/// <summary>
		/// The minimap arrow updates every frame for the player, even off screen. The rest runs
		/// only on frames whose count is divisible by 3, and only while visible. Blood and dirt
		/// therefore advance by one frame's deltaTime per call, about a third of the change they
		/// would get if run every frame.
		/// </summary>
		private void Update()
		{
			IsRendered = Overlay.isVisible;	
			if (isPlayer)
			{
				UpdateMinimapArrow();
			}

			if (!IsRendered || Time.frameCount % 3 != 0)
			{
				return;
			}
            SetSteeringView();
			// Don't set sprites for replay cars and during car loading
			if (IsGhost || !this.CarWheels.IsSurfacesSet)
			{
				return;
			}
			UpdateBlood();
			UpdateDirt();

			// Both materials are written only when the value has changed since the last pass.
			if (LastDamagePercent != this.DamagePercent)
			{
				LastDamagePercent = this.DamagePercent;
				Overlay.material.SetFloat("_DamageBlend", DamagePercent);
				B.material.SetFloat("_DamageBlend", DamagePercent);
			}
		}

		private void UpdateMinimapArrow()
		{
			var angle = Quaternions.AngleTowardsDirection(CarPhysics.Velocity, transform.rotation);
			MinimapArrow.rotation = angle;
		}

		/// <summary>
		/// Blood fades by speed × 0.01 per second of delta; at speed 50 that is 0.5. Once the
		/// amount falls below 0, nothing more is written until some other code raises it again.
		/// </summary>
		private void UpdateBlood()
		{
			if (BloodAmount >= 0f)
			{
				Overlay.material.SetFloat("_BloodBlend", Mathf.Clamp01(BloodAmount));
				this.BloodAmount -= Time.deltaTime * CarPhysics.VelocityMagnitude * 0.01f;
			}
		}

		internal void EnableCarGhostMode(float duration)
		{
			StartCoroutine(BlinkGraphicsFor(duration));
		}

		/// <summary>
		/// Each cycle takes 0.4 s of real time, and the elapsed-time check uses scaled Time.time.
		/// Every cycle ends with SetAlpha(1), so the car is opaque when the loop ends.
		/// </summary>
		IEnumerator BlinkGraphicsFor(float duration)
		{
			float startTime = Time.time;
			while (Time.time - startTime < duration)
			{
				yield return new WaitForSecondsRealtime(0.2f);
				SetAlpha(0f);
				yield return new WaitForSecondsRealtime(0.2f);
				SetAlpha(1f);
			}
		}

		/// <summary>
		/// On surfaces other than tarmac and snow, dirt grows by 0.006 × speed per second. On
		/// tarmac or snow it shrinks by 0.005 × speed while positive. At speed 100 that is +0.6/s
		/// or -0.5/s. The stored amount can leave 0..1, but only the clamped value reaches the
		/// material.
		/// </summary>
		private void UpdateDirt()
		{
			var so = this.CarWheels.CurrentSurface.SurfaceType;
			float dt = Time.deltaTime;
			if (so != TrackData.Surface.Tarmac && so != TrackData.Surface.Snow)
			{
				this.DirtAmount += dt * 0.2f * this.CarPhysics.VelocityMagnitude * 0.03f;
			}
			else if (this.DirtAmount > 0)
			{
				this.DirtAmount -= dt * this.CarPhysics.VelocityMagnitude * 0.005f;
			}
			Overlay.material.SetFloat("_DirtBlend", Mathf.Clamp01(this.DirtAmount));
		}

		/// <summary>
		/// Steering below -0.33 picks the left sprite, above 0.33 the right sprite, and anything
		/// else the forward sprite. For example, -0.5 shows left and 0.2 shows forward.
		/// </summary>
		private void SetSteeringView()
		{
			float wheel = this.SteeringDirection;
			if (wheel < -0.33f)
			{
				if (this.prevSteeringSprite != 1)
				{
					Interior.sprite = this.CarInteriorSprites[1];
					this.prevSteeringSprite = 1;
				}
			}
			else if (wheel > 0.33f)
			{
				if (this.prevSteeringSprite != 2)
				{
					Interior.sprite = this.CarInteriorSprites[2];
					this.prevSteeringSprite = 2;
				}
			}
			else
			{
				if (this.prevSteeringSprite != 0)
				{
					Interior.sprite = this.CarInteriorSprites[0];
					this.prevSteeringSprite = 0;
				}
			}
		}
	}
}
