// Stand-in for the FastNoise asset (not available here): seeded 2D noise of the noise types the game asks for, in
// -1..1, at the asset's default frequency of 0.01; fractal types add three octaves (lacunarity 2, gain 0.5). The same
// seed gives the same field. The types that the track data doesn't pick (value, cubic, white) give value noise here.
using System;

public class FastNoise
{
    public enum NoiseType { Value, ValueFractal, Perlin, PerlinFractal, Simplex, SimplexFractal, Cellular, WhiteNoise, Cubic, CubicFractal }

    const float Frequency = 0.01f;
    const int Octaves = 3;
    readonly int seed;
    NoiseType type = NoiseType.Simplex;

    public FastNoise(int seed = 1337) { this.seed = seed; }

    public void SetNoiseType(NoiseType noiseType) => type = noiseType;

    public float GetValue(float x, float y) => Value(x * Frequency, y * Frequency, seed);

    public float GetNoise(float x, float y)
    {
        x *= Frequency;
        y *= Frequency;
        switch (type)
        {
            case NoiseType.Perlin: return Perlin(x, y, seed);
            case NoiseType.PerlinFractal: return Fractal(Perlin, x, y);
            case NoiseType.Simplex: return Simplex(x, y, seed);
            case NoiseType.SimplexFractal: return Fractal(Simplex, x, y);
            case NoiseType.Cellular: return Cellular(x, y);
            default: return Value(x, y, seed);
        }
    }

    float Fractal(Func<float, float, int, float> single, float x, float y)
    {
        float sum = 0f, amp = 1f, bound = 0f;
        for (int o = 0; o < Octaves; o++)
        {
            sum += single(x, y, seed + o) * amp;
            bound += amp;
            amp *= 0.5f;
            x *= 2f;
            y *= 2f;
        }
        return sum / bound;
    }

    static uint Hash(int x, int y, int seed)
    {
        uint h = (uint)seed ^ (uint)x * 0x27d4eb2dU ^ (uint)y * 0x165667b1U;
        h = (h ^ (h >> 15)) * 0x85ebca6bU;
        h = (h ^ (h >> 13)) * 0xc2b2ae35U;
        return h ^ (h >> 16);
    }

    static float Lattice(int x, int y, int seed) => Hash(x, y, seed) / (float)uint.MaxValue * 2f - 1f;
    static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
    static float Lerp(float a, float b, float t) => a + (b - a) * t;
    static int Floor(float f) => (int)Math.Floor(f);

    static float Value(float x, float y, int seed)
    {
        int x0 = Floor(x), y0 = Floor(y);
        float xs = Fade(x - x0), ys = Fade(y - y0);
        return Lerp(Lerp(Lattice(x0, y0, seed), Lattice(x0 + 1, y0, seed), xs), Lerp(Lattice(x0, y0 + 1, seed), Lattice(x0 + 1, y0 + 1, seed), xs), ys);
    }

    // Gradient of a lattice point, one of 8 directions, dotted with the offset to it.
    static float Grad(int x, int y, int seed, float dx, float dy)
    {
        double a = (Hash(x, y, seed) & 7) * Math.PI / 4;
        return (float)(Math.Cos(a) * dx + Math.Sin(a) * dy);
    }

    static float Perlin(float x, float y, int seed)
    {
        int x0 = Floor(x), y0 = Floor(y);
        float dx = x - x0, dy = y - y0, xs = Fade(dx), ys = Fade(dy);
        float a = Lerp(Grad(x0, y0, seed, dx, dy), Grad(x0 + 1, y0, seed, dx - 1, dy), xs);
        float b = Lerp(Grad(x0, y0 + 1, seed, dx, dy - 1), Grad(x0 + 1, y0 + 1, seed, dx - 1, dy - 1), xs);
        return Math.Clamp(Lerp(a, b, ys) * 1.4142f, -1f, 1f);
    }

    static float Simplex(float x, float y, int seed)
    {
        const float F2 = 0.3660254f, G2 = 0.2113249f;
        float s = (x + y) * F2;
        int i = Floor(x + s), j = Floor(y + s);
        float t = (i + j) * G2, x0 = x - (i - t), y0 = y - (j - t);
        int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
        float sum = Corner(i, j, seed, x0, y0)
            + Corner(i + i1, j + j1, seed, x0 - i1 + G2, y0 - j1 + G2)
            + Corner(i + 1, j + 1, seed, x0 - 1 + 2 * G2, y0 - 1 + 2 * G2);
        return Math.Clamp(sum * 70f, -1f, 1f);
    }

    static float Corner(int i, int j, int seed, float dx, float dy)
    {
        float t = 0.5f - dx * dx - dy * dy;
        return t < 0 ? 0 : t * t * t * t * Grad(i, j, seed, dx, dy);
    }

    // The value of the cell whose jittered centre is nearest.
    float Cellular(float x, float y)
    {
        int xr = Floor(x + 0.5f), yr = Floor(y + 0.5f), bx = 0, by = 0;
        float best = float.MaxValue;
        for (int cx = xr - 1; cx <= xr + 1; cx++)
            for (int cy = yr - 1; cy <= yr + 1; cy++)
            {
                float px = cx + Lattice(cx, cy, seed + 1) * 0.45f - x, py = cy + Lattice(cx, cy, seed + 2) * 0.45f - y;
                if (px * px + py * py < best) { best = px * px + py * py; bx = cx; by = cy; }
            }
        return Lattice(bx, by, seed);
    }
}
