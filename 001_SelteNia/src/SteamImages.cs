using UnityEngine;
using Steamworks;

public static class SteamImages
{
    /// <summary>
    /// fName is not used.
    /// </summary>
    public static Texture2D GetSteamFriendImage(string fName, CSteamID friend)
    {
        return GetSteamImageAsTexture2D(SteamFriends.GetSmallFriendAvatar(friend));
    }

    public static Texture2D GetSteamImageAsTexture2D(int image)
    {
        uint width, height;
        // Get the width and height of the Avatar image
        if (!SteamUtils.GetImageSize(image, out width, out height))
        {
            Debug.LogFormat("Steam image is invalid: {0}", image);
            return null;
        }

        // Four bytes per pixel, RGBA: a 32×32 avatar needs 4096 bytes.
        uint totalBytes = (width * height * 4);

        // Create a buffer to store the image data
        var scratch = new byte[(int)totalBytes];

        // Read the image data into the buffer
        if (!SteamUtils.GetImageRGBA(image, scratch, (int)totalBytes))
        {
            Debug.LogFormat("Steam image is invalid 2: {0}", image);
            return null;
        }

        // Linear texture without mipmaps, so the raw RGBA bytes load unchanged.
        Texture2D dude = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);

        dude.LoadRawTextureData(scratch);

        dude.Apply();

        return FlipTexture(dude); //We flip the texture so it's not upside down when you apply it to a 3d object.
    }

    /// <summary>
    /// Steam rows start at the top and Unity rows at the bottom, so the rows are mirrored
    /// vertically; the unflipped texture is left to the garbage collector.
    /// </summary>
    private static Texture2D FlipTexture(Texture2D original)
    {
        var result = new Texture2D(original.width, original.height);
        var width = original.width;
        var height = original.height;
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                result.SetPixel(x, height - y - 1, original.GetPixel(x, y));
            }
        }
        result.Apply();
        return result;
    }
}
