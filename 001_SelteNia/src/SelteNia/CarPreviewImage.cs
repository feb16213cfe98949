/*
 * Shows a car in the UI by stacking a shadow sprite, a preview sprite and a paint-mask image whose
 * material carries the paint job. Load picks the sprites for the car's graphics type, stores that
 * type, then calls LoadPaintJob. LoadPaintJob writes the main colour, two detail layers and the
 * line-art texture into the mask material. It needs the stored graphics type for the line art, so
 * calling it before any Load logs an error and skips the lines.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SelteNia
{
	public class CarPreviewImage : MonoBehaviour
	{
		public Image ShadowImage;
		public Image PreviewImage;
		public Image PaintJobMaskImage;
        public CarPaintJob ExpectedPaintJob;
		public Material CarBodyMaterial => this.PaintJobMaskImage.material;
		private string graphicsType;

        [SerializeField] private bool skipShadow;
        public CarPaintJob PreviousVersion = CarPaintJob.Blank;

        public void Load(OwnedCar oc, CarPaintJob pj, GameObject context)
		{
			this.Load(oc.Car, pj, context);
		}

		public void Load(CarSO so, CarPaintJob pj, GameObject context)
		{
			// The material is assigned before any paint value is set, because LoadPaintJob writes
			// into whatever material the mask image holds at that moment.
			this.PaintJobMaskImage.material = GraphicsResources.UICarBodyMaterial();
			graphicsType = so.GraphicsType;
            if (!skipShadow)
            {
                ShadowImage.sprite = CachedResources.GetCarPartSprite(so.GraphicsType, "Preview");
            }
            PreviewImage.sprite = CachedResources.GetCarPartSprite(so.GraphicsType, "Preview");
			PaintJobMaskImage.sprite = CachedResources.GetCarPartSprite(so.GraphicsType, "PaintMask");
			this.LoadPaintJob(pj, true, context);
		}

		/// <summary>
		/// A null paint job is replaced by a random one. When refresh is true, the mask image is
		/// disabled while the material changes and enabled again afterwards.
		/// </summary>
		public void LoadPaintJob(CarPaintJob pj, bool refresh, GameObject context)
		{
			if (pj == null)
			{
				Debug.Log("Trying to load null paint job, falling back to random", gameObject);
				pj = CarPaintJob.Random();
			}

			if (refresh)
			{
				this.PaintJobMaskImage.enabled = false;
			}

			this.PaintJobMaskImage.material.color = pj.MainColor;
			// Handles two detail layers, _Detail0 and _Detail1. A layer with a blank texture name
			// gets blend 0; its other properties keep their earlier values.
			for (int i = 0; i < 2; i++)
			{
				string str = "_Detail" + i;
				if (string.IsNullOrWhiteSpace(pj.Texture[i]))
				{
					PaintJobMaskImage.material.SetFloat(str + "Blend", 0f);
					continue;
				}
				PaintJobMaskImage.material.SetTexture(str + "Tex", CachedResources.GetPaintJobTexture(pj.Texture[i]));
				PaintJobMaskImage.material.SetTextureOffset(str + "Tex", pj.Offset[i]);
				PaintJobMaskImage.material.SetColor(str + "Color", pj.Color[i]);
				PaintJobMaskImage.material.SetFloat(str + "Rot", pj.Rotation[i]);
				PaintJobMaskImage.material.SetFloat(str + "Blend", pj.Blend[i]);
				PaintJobMaskImage.material.SetFloat(str + "Scale", pj.Scale[i]);
				// Widens and shrinks the texture tiling as the rotation moves away from the axes.
				// At 0° f=0 and the scale is (1,1); at 30° f=0.5 and the scale is
				// (2.5,1)*0.75=(1.875,0.75); at 90° f=1 and the scale is (4,1)*0.5=(2,0.5).
				float f = Mathf.Abs(Mathf.Sin(Mathf.Deg2Rad * pj.Rotation[i]));
				Vector2 s = new Vector2(1f + f * 3.0f, 1.0f) * Mathf.Lerp(1, 0.5f, f); 
				PaintJobMaskImage.material.SetTextureScale(str + "Tex", s);
			}

			if (string.IsNullOrWhiteSpace(graphicsType))
			{
				Debug.LogError("Tryling to load car lines when car was not loaded! Graphics type is empty!", gameObject);
			}
			else
			{
				PaintJobMaskImage.material.SetTexture("_LineArtTex", CachedResources.GetCarPartTexture(graphicsType, "Lines"));
			}

			if (refresh)
			{
				this.PaintJobMaskImage.enabled = true;
			}

			// Records the applied paint job, including a random fallback, in PreviousVersion
			// through LoadFrom.
			PreviousVersion.LoadFrom(pj);
		}
	}
}
