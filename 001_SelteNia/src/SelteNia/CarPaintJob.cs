/*
 * Describes a car's paint as a main color plus two layers, each with its own color, offset,
 * texture name, rotation, scale and blend. Every instance comes from the private constructor via
 * Blank, Clone or Random and starts with two-element arrays. LoadFrom copies another job's values
 * into those arrays in place, so Clone and Negative give independent copies. Equality compares
 * hash codes built from every field except CopyCounter, so a clone equals its source.
 */
using TMPro;
using UnityEngine;

namespace SelteNia
{
    [System.Serializable]
    public class CarPaintJob
    {
        public string Name;

        /// <summary>
        /// Ovaj counter se poveča za 1 svaki put kada se clon-a paint job. To je kako bi se na browser UI gasio isti paintjob koji se kliknuo i bio odmah neklikabilan, jer ime paint joba ne može biti identifikator nikako
        /// </summary>
        public int CopyCounter;

        public Color MainColor;

        public Color[] Color;

        public Vector2[] Offset;

        public string[] Texture;

        public float[] Rotation;

        public float[] Scale;

        public float[] Blend;

        public bool IsBlank;

        /// <summary>
        /// Works on a clone so this job stays unchanged; only the main and layer colors are
        /// inverted, textures and transforms are kept.
        /// </summary>
        public CarPaintJob Negative
        {
            get
            {
                CarPaintJob n = Clone();

                n.MainColor = n.MainColor.Negative();
                for (int i = 0; i < n.Color.Length; i++)
                {
                    n.Color[i] = n.Color[i].Negative();
                }

                return n;
            }
        }

        /// <summary>
        /// Picks the first color with alpha at least 0.1: main color, then layer 0, then layer 1,
        /// else white. For example, main alpha 0 with layer 0 alpha 1 returns layer 0.
        /// </summary>
        public Color CarColor
        {
            get
            {
                Color c = MainColor;
                if (c.a < 0.1f)
                    c = Color[0];
                if (c.a < 0.1f)
                    c = Color[1];
                if (c.a < 0.1f)
                    c = UnityEngine.Color.white;

                return c;
            }
        }

        /// <summary>
        /// Builds a new instance on each access, so callers can change it without affecting others.
        /// </summary>
        public static CarPaintJob Blank
        {
            get
            {
                CarPaintJob c = new CarPaintJob();
                return c;
            }
        }

        /// <summary>
        /// Private, so every instance gets exactly two slots per layer array; Random indexes them
        /// on that basis.
        /// </summary>
        CarPaintJob()
        {
            Color = new Color[2];
            Offset = new Vector2[2];
            Texture = new string[2];
            Rotation = new float[2];

            Scale = new float[2];
            Blend = new float[2];

            IsBlank = true;

            Name = "Blank";
        }

        public void LoadFrom(CarPaintJob other)
        {
            // Loading always marks the job non-blank, even from a blank source; Clone restores the
            // source's flag afterwards.
            IsBlank = false;
            // Each copy counts one above its source; cloning a job at 2 gives 3.
            CopyCounter = other.CopyCounter + 1;

            Name = other.Name;

            MainColor = other.MainColor;

            // Copies into the existing two-element arrays; Array.Copy throws if a source array is
            // longer, and shorter ones leave the remaining slots unchanged.
            System.Array.Copy(other.Color, Color, other.Color.Length);
            System.Array.Copy(other.Offset, Offset, other.Offset.Length);
            System.Array.Copy(other.Texture, Texture, other.Texture.Length);
            System.Array.Copy(other.Rotation, Rotation, other.Rotation.Length);
            System.Array.Copy(other.Scale, Scale, other.Scale.Length);
            System.Array.Copy(other.Blend, Blend, other.Blend.Length);
        }

        public CarPaintJob Clone()
        {
            CarPaintJob paintJob = new CarPaintJob();

            paintJob.LoadFrom(this);
            paintJob.IsBlank = IsBlank;

            return paintJob;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Two paint jobs are equal when their GetHashCode values match.
            return (obj is CarPaintJob) && (GetHashCode() == obj.GetHashCode());
        }

        public override int GetHashCode()
        {
            // Field hashes are summed, so their order does not matter; CopyCounter is left out so
            // copies hash like their source.
            return 17 +
                MiscUtils.ArrayHashCode(Color) +
                MiscUtils.ArrayHashCode(Offset) +
                MiscUtils.ArrayHashCode(Texture) +
                MiscUtils.ArrayHashCode(Rotation) +
                MiscUtils.ArrayHashCode(Scale) +
                MiscUtils.ArrayHashCode(Blend) +
                IsBlank.GetHashCode() +
                (Name == null ? 0 : Name.GetHashCode()) +
                MainColor.GetHashCode();
        }

        public override string ToString()
        {
            return $"Paint job: [{Name}]";
        }

        public static CarPaintJob Random()
        {
            CarPaintJob p = new CarPaintJob();

            // A random integer suffix distinguishes random jobs by name.
            p.Name = "Random_" + UnityEngine.Random.Range(0, int.MaxValue);

            p.MainColor = GraphicsResources.RandomColor;

            p.IsBlank = false;

            for (int i = 0; i < 2; i++)
            {
                // Stores the texture asset name without its .png suffix.
                string s = GraphicsResources.RandomPaintJob().name.Replace(".png", "");
                p.Texture[i] = s;
                p.Color[i] = GraphicsResources.RandomColor;

                // About half the layers get a rotation: 70% of those pick -90, 0 or 90, the rest a
                // multiple of 45 from -90 to 90; otherwise Rotation keeps its default 0.
                if (UnityEngine.Random.value > 0.5f)
                {
                    if (UnityEngine.Random.value > 0.3f)
                    {
                        p.Rotation[i] = 90 * UnityEngine.Random.Range(-1, 2);
                    }
                    else
                    {
                        p.Rotation[i] = 45 * UnityEngine.Random.Range(-2, 3);
                    }
                }

                // scale and blend
                if (i > 0 && UnityEngine.Random.value > 0.7f)
                {
                    // Only layer 1 can be rescaled, with about a 30% chance, to between 0.8 and
                    // 1.3; layer 0 always stays at 1.
                    p.Scale[i] = UnityEngine.Random.Range(0.8f, 1.3f);
                }
                else
                {
                    p.Scale[i] = 1;
                }

                if (UnityEngine.Random.value > 0.95f) // 5% šanse da paint layer ne postoji
                {
                    p.Blend[i] = 0;
                    p.Texture[i] = null;
                }
                else
                {
                    // Values from 1 to 2 clamp to 1, so about 60% of layers (1 of the 1.65-wide
                    // range) get full blend and the rest fall between 0.35 and 1.
                    p.Blend[i] = Mathf.Clamp01(UnityEngine.Random.Range(0.35f, 2));
                }
            }

            return p;
        }
    }
}
