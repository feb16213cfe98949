// Stand-in for UnityEngine's RenderTexture and Graphics (the Unity engine is not available here): a render texture holds
// pixels; Graphics.Blit copies a texture's pixels into it (scaled to fit, the material ignored) and makes it the active
// target that Texture2D.ReadPixels reads. Cameras draw nothing into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        Color[] pixels;

        internal static RenderTexture active { get; set; }

        internal RenderTexture(int width, int height, int depth)
        {
            this.width = System.Math.Max(1, width); this.height = System.Math.Max(1, height);
            pixels = new Color[this.width * this.height];
        }

        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp) active = null;
        }

        internal Color GetPixel(int x, int y) => pixels[System.Math.Clamp(y, 0, height - 1) * width + System.Math.Clamp(x, 0, width - 1)];

        internal void CopyFrom(Texture source)
        {
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int sx = x * source.width / width, sy = y * source.height / height;
                    pixels[y * width + x] = source is Texture2D t2 ? t2.GetPixel(sx, sy) : source is RenderTexture rt ? rt.GetPixel(sx, sy) : default;
                }
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest != null && source != null) dest.CopyFrom(source);
            RenderTexture.active = dest;
        }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);
    }
}
